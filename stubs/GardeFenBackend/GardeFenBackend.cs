// Stand-in for the GardeFen backend: serves the experiments of its data file on this machine only, and prints the analytics hits sent to it.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

// GET /experiments?applicationId=&applicationKey=&userId=&sessionId=[&since=][&staging=1]
// answers {userId, sessionId, username, mostRecentUpdate, variations} with the variations of the data
// file updated after "since" (all of them without it); a wrong application id or key is refused
// with 403 and {"error": ...}. The staging flag is accepted and serves the same data.
// GET /collect takes a Measurement Protocol hit (the SDK's goals and timings) and prints it.
public class GardeFenBackend
{
	readonly HttpListener listener = new HttpListener();
	readonly string dataFile;

	public GardeFenBackend(int port, string dataFile)
	{
		this.dataFile = dataFile;
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
	}

	public static void Main(string[] args)
	{
		if (args.Length < 1) {
			Console.WriteLine("usage: GardeFenBackend PORT [EXPERIMENTS_FILE]");
			return;
		}
		string file = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "experiments.json");
		GardeFenBackend backend = new GardeFenBackend(int.Parse(args[0]), file);
		backend.Start();
		Console.WriteLine("GardeFen backend on http://127.0.0.1:" + args[0] + "/ serving " + file);
		Task.Delay(-1).Wait();
	}

	public void Start()
	{
		listener.Start();
		Task.Run(Serve);
	}

	public void Stop()
	{
		listener.Close();
	}

	async Task Serve()
	{
		while (listener.IsListening) {
			HttpListenerContext context;
			try {
				context = await listener.GetContextAsync();
			} catch (Exception) {
				return;
			}
			try {
				Answer(context);
			} catch (Exception e) {
				Reply(context.Response, 500, new JsonObject { ["error"] = e.Message });
			}
		}
	}

	void Answer(HttpListenerContext context)
	{
		var query = context.Request.QueryString;
		JsonObject data = JsonNode.Parse(File.ReadAllText(dataFile)).AsObject();
		if (context.Request.Url.AbsolutePath == "/collect") {
			Console.WriteLine("GardeFen backend: hit " + WebUtility.UrlDecode(context.Request.Url.Query.TrimStart('?')));
			Reply(context.Response, 200, new JsonObject());
			return;
		}
		if (context.Request.Url.AbsolutePath != "/experiments") {
			Reply(context.Response, 404, new JsonObject { ["error"] = "unknown path" });
			return;
		}
		if (query["applicationId"] != (string)data["applicationId"] || query["applicationKey"] != (string)data["applicationKey"]) {
			Reply(context.Response, 403, new JsonObject { ["error"] = "wrong application id or key" });
			return;
		}
		JsonArray all = data["variations"].AsArray();
		DateTime since = string.IsNullOrEmpty(query["since"]) ? DateTime.MinValue : Utc(query["since"]);
		var updated = all.Where(v => Updated(v) > since).Select(v => v.DeepClone());
		DateTime mostRecent = all.Select(Updated).DefaultIfEmpty(DateTime.MinValue).Max();
		Console.WriteLine("GardeFen backend: " + (string)data["applicationId"] + " user " + query["userId"] + (since == DateTime.MinValue ? "" : " since " + query["since"]));
		Reply(context.Response, 200, new JsonObject {
			["userId"] = string.IsNullOrEmpty(query["userId"]) ? "u-" + Guid.NewGuid().ToString("N") : query["userId"],
			["sessionId"] = "s-" + Guid.NewGuid().ToString("N"),
			["username"] = (string)data["username"],
			["mostRecentUpdate"] = mostRecent.ToString("o"),
			["variations"] = new JsonArray(updated.ToArray())
		});
	}

	static DateTime Updated(JsonNode variation)
	{
		return Utc((string)variation["updatedAt"]);
	}

	static DateTime Utc(string time)
	{
		return DateTime.Parse(time, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
	}

	static void Reply(HttpListenerResponse response, int status, JsonObject body)
	{
		byte[] bytes = Encoding.UTF8.GetBytes(body.ToJsonString());
		response.StatusCode = status;
		response.ContentType = "application/json";
		response.ContentLength64 = bytes.Length;
		response.OutputStream.Write(bytes, 0, bytes.Length);
		response.Close();
	}
}
