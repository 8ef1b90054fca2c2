// Stand-in for the game's server (not rebuilt): answers, on 127.0.0.1, what the game asks at sign-in and after
// (create_account, timestamps, the game world, the user's flags, version_check, initialize_device, analytics).
// Users live in memory; the game world and a new user's data come from game_world.json beside this assembly.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace GameServer {
	public class Server {
		class User {
			public int id;
			public string signedRequest;
			public JsonObject data; // user, currencies and user_game_world, copied from new_user
		}

		static HttpListener listener;
		static string url;
		static JsonObject world;
		static readonly Dictionary<string, User> users = new Dictionary<string, User>();
		static readonly object gate = new object();

		// Starts the server on a free port of 127.0.0.1; returns its address, e.g. "http://127.0.0.1:5123".
		public static string Start() {
			lock (gate) {
				if (listener != null) return url;
				World();
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				int port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
				url = "http://127.0.0.1:" + port;
				listener = new HttpListener();
				listener.Prefixes.Add(url + "/");
				listener.Start();
				new Thread(Serve) { IsBackground = true, Name = "GameServer" }.Start(listener);
				return url;
			}
		}

		// game_world.json: the game world and new_user, whose user_game_world gets a record for every ingredient,
		// none bought yet (FakeServer counts a recipe's ingredients over these keys).
		public static JsonObject World() {
			lock (gate) {
				if (world != null) return world;
				string file = Path.Combine(Path.GetDirectoryName(typeof(Server).Assembly.Location), "game_world.json");
				world = JsonNode.Parse(File.ReadAllText(file)).AsObject();
				JsonObject owned = world["new_user"]["user_game_world"].AsObject();
				foreach (var ingredient in world["game_world"]["ingredients"].AsObject())
					if (!owned.ContainsKey(ingredient.Key))
						owned[ingredient.Key] = new JsonObject { ["id"] = ingredient.Key, ["type"] = "Ingredient", ["quantity"] = 0, ["progress"] = "available" };
				return world;
			}
		}

		static void Serve(object state) {
			var http = (HttpListener)state;
			while (http.IsListening) {
				HttpListenerContext context;
				try { context = http.GetContext(); } catch (Exception) { return; }
				int status = 200;
				JsonObject answer;
				lock (gate) answer = Answer(context.Request, ref status);
				byte[] body = Encoding.UTF8.GetBytes(answer.ToJsonString());
				context.Response.StatusCode = status;
				context.Response.ContentType = "application/json";
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			}
		}

		static JsonObject Answer(HttpListenerRequest request, ref int status) {
			string path = request.Url.AbsolutePath;
			string name = path.Substring(path.LastIndexOf('/') + 1);
			Dictionary<string, string> form = ReadForm(request);
			string signedRequest;
			form.TryGetValue("signed_request", out signedRequest);
			User user = null;
			if (signedRequest != null) users.TryGetValue(signedRequest, out user);

			switch (name) {
			case "create_account.json":
				user = new User { id = users.Count + 1 };
				user.signedRequest = SignedRequest(user.id);
				user.data = world["new_user"].DeepClone().AsObject();
				users[user.signedRequest] = user;
				return new JsonObject { ["data"] = new JsonObject { ["user_id"] = user.id, ["signed_request"] = user.signedRequest } };
			case "timestamps.json":
			case "user_timestamps.json":
				var timestamps = new JsonObject { ["game_world"] = 1 };
				if (user != null) {
					timestamps["user_game_world"] = 1;
					timestamps["user"] = 1;
				}
				timestamps["globals"] = 1;
				return new JsonObject { ["timestamps"] = timestamps };
			case "game_world.json":
				return new JsonObject { ["timestamps"] = new JsonObject { ["game_world"] = 1 }, ["game_world"] = world["game_world"].DeepClone() };
			case "globals.json":
				return new JsonObject { ["timestamps"] = new JsonObject { ["globals"] = 1 }, ["globals"] = new JsonObject() };
			case "user_game_world.json":
				if (user == null) return Error("Not signed in");
				return new JsonObject { ["timestamps"] = new JsonObject { ["user_game_world"] = 1 }, ["user_game_world"] = user.data["user_game_world"].DeepClone() };
			case "user.json":
				if (user == null) return Error("Not signed in");
				return new JsonObject {
					["timestamps"] = new JsonObject { ["user"] = 1 },
					["user"] = UserAnswer(user),
					["currencies"] = user.data["currencies"].DeepClone()
				};
			case "version_check.json":
				return new JsonObject { ["data"] = new JsonObject { ["latest_version"] = true, ["force_update"] = false } };
			case "initialize_device.json":
			case "analytics.json":
				return new JsonObject { ["data"] = new JsonObject() };
			default:
				status = 404;
				return Error("Unknown request " + path);
			}
		}

		static JsonObject UserAnswer(User user) {
			JsonObject answer = user.data["user"].DeepClone().AsObject();
			answer["id"] = user.id;
			answer["signed_request"] = user.signedRequest;
			return answer;
		}

		static JsonObject Error(string message) {
			return new JsonObject { ["error"] = new JsonObject { ["message"] = message } };
		}

		static string SignedRequest(int id) {
			string payload = Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"user_id\":\"" + id + "\",\"algorithm\":\"HMAC-SHA256\"}"));
			string signature = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
			return (signature + "." + payload).Replace('+', '-').Replace('/', '_').Replace("=", "");
		}

		// Form fields of a POST (urlencoded) and of the query string.
		static Dictionary<string, string> ReadForm(HttpListenerRequest request) {
			var form = new Dictionary<string, string>();
			string body = request.HasEntityBody ? new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd() : string.Empty;
			body = request.Url.Query.TrimStart('?') + "&" + body;
			foreach (string pair in body.Split('&')) {
				int eq = pair.IndexOf('=');
				if (eq > 0) form[WebUtility.UrlDecode(pair.Substring(0, eq))] = WebUtility.UrlDecode(pair.Substring(eq + 1));
			}
			return form;
		}
	}
}
