/*
 * Opens and closes a menu by playing one of two tween groups while flipping an open flag. On
 * Awake, every Vector3 tween in both groups has its start and end x/y shifted by twice the scene
 * manager's DX and DY.
 */
using UnityEngine;

public class PZMainMenuController : MonoBehaviour {

	public dfTweenGroup openMenuTweenGroup;
	public dfTweenGroup closeMenuTweenGroup;

	private bool menuIsOpen = false;

	public void Awake (){
		BFScenesManager sceneMngr = BFScenesManager.SharedInstance;
		float DX = sceneMngr.getDX()*2;
		float DY = sceneMngr.getDY()*2;
		foreach (dfTweenVector3 tween in openMenuTweenGroup.Tweens){
			tween.StartValue = new Vector3(tween.StartValue.x + DX,tween.StartValue.y + DY, tween.StartValue.z);
			tween.EndValue = new Vector3(tween.EndValue.x + DX,tween.EndValue.y + DY, tween.EndValue.z);
		}
		foreach (dfTweenVector3 tween in closeMenuTweenGroup.Tweens){
			tween.StartValue = new Vector3(tween.StartValue.x + DX,tween.StartValue.y + DY, tween.StartValue.z);
			tween.EndValue = new Vector3(tween.EndValue.x + DX,tween.EndValue.y + DY, tween.EndValue.z);
		}
	}

	public void ToggleMenu (){
		// Toggles are ignored while either group is playing. This keeps menuIsOpen from flipping
		// mid-animation and falling out of step with what is on screen.
		if (openMenuTweenGroup.IsPlaying||closeMenuTweenGroup.IsPlaying) return;
		menuIsOpen = !menuIsOpen;
		if (menuIsOpen){
			openMenuTweenGroup.Play();
		} else {
			closeMenuTweenGroup.Play();
		}
	}
}
