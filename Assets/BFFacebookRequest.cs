/// <summary>
/// One incoming Facebook request: who sent it, its text, and its kind in data ("help" gives
/// energy when accepted).
/// </summary>
public class BFFacebookRequest {
	public string id;
	public string fromName;
	public string message;
	public string data;

	public BFFacebookRequest(string id, string fromName, string message, string data) {
		this.id = id;
		this.fromName = fromName;
		this.message = message;
		this.data = data;
	}
}
