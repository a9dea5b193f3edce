/*
 * Lists the player's BFFacebook requests as cells in a scroll panel and rebuilds them whenever
 * BFFacebook reports a change while enabled. The select-all checkbox and the cell checkboxes are
 * kept in step. Accepting passes the checked requests to BFFacebook, rebuilds the list and closes
 * the panel. The cells list is only scratch space, filled from the panel's controls and cleared
 * within each handler.
 */
using UnityEngine;
using System.Collections.Generic;

public class PZRequestsController : MonoBehaviour {

	public dfCheckbox selectAllCheckbox;
	public dfScrollPanel panel;
	public dfLabel noRequestsLabel;

	List<dfControl> cells = new List<dfControl>();

	public void OnEnable () {
		BFFacebook.SharedInstance.OnFBChanged += UpdateData;
		BFFacebook.SharedInstance.Login(null);
	}

	public void OnDisable () {
		BFFacebook.SharedInstance.OnFBChanged -= UpdateData;
	}

	public void UpdateData() {
		// Copies the controls first, because removing them while iterating panel.Controls would
		// change the collection being read.
		cells.AddRange(panel.Controls);
		foreach(dfControl cell in cells) {
			panel.RemoveControl(cell);
			Destroy(cell.gameObject);
		}

		panel.ScrollPosition = Vector2.zero;
		cells.Clear();

		dfControl ctrl;
		foreach(BFFacebookRequest rqst in BFFacebook.SharedInstance.requests) {
			ctrl = panel.AddPrefab(Resources.Load<GameObject>("RequestCellPanel"));
			var cellController = ctrl.GetComponent<PZRequestCellController>();
			cellController.UpdateWithRequest(rqst);
			// Each cell reports its checkbox changes so that select-all can follow.
			cellController.checkboxChanged += HandleChildCheckboxChanged;
		}

		noRequestsLabel.IsVisible = BFFacebook.SharedInstance.requests.Count == 0;
	}

	public void HandleAcceptAll() {
		PZEvent.TrackEvent(PZEvent.Facebook.AcceptRequests);
		List<BFFacebookRequest> rqsts = new List<BFFacebookRequest>();

		cells.AddRange(panel.Controls);
		foreach(dfControl ctrl in cells) {
			var cellController = ctrl.GetComponent<PZRequestCellController>();

			// get the ones that are checked
			if (cellController.selectedCheckbox.IsChecked) {
				rqsts.Add(cellController.request);
			}
		}

		cells.Clear();

		BFFacebook.SharedInstance.ProcessRequests (rqsts);
		UpdateData ();
		GetComponent<BFManagedControl>().ClosePanel();
	}

	public void HandleCheckboxChanged() {
		bool check = !this.selectAllCheckbox.IsChecked;
		cells.AddRange(panel.Controls);
		foreach(dfControl ctrl in cells) {
			var cellController = ctrl.GetComponent<PZRequestCellController>();
			cellController.selectedCheckbox.IsChecked = check;
		}

		cells.Clear();
		selectAllCheckbox.IsChecked = !check;
	}

	public void HandleChildCheckboxChanged() {
		// Select-all ends up ticked only if every cell is ticked; with no cells it stays ticked.
		bool check = true;
		cells.AddRange(panel.Controls);
		foreach(dfControl ctrl in cells) {
			var cellController = ctrl.GetComponent<PZRequestCellController>();
			if (!cellController.selectedCheckbox.IsChecked) {
				check = false;
				break;
			}
		}

		cells.Clear();
		selectAllCheckbox.IsChecked = check;
	}
}
