// A stand-in for the PI Online web service, which can't be had here. It answers the calls that
// PocketInformantLib's PIService makes (sign-in, sessions, and reading, writing and deleting the
// objects of each collection), keeping each user's data in memory. Callers reach it through
// PIService's own settings: UseSSL = false and Proxy = new WebProxy("http://127.0.0.1:PORT").
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PocketInformantOnline
{
	public class OnlineServer
	{
		class User
		{
			public string Id = Guid.NewGuid().ToString("N"), Uid = Guid.NewGuid().ToString(), Email, Password;
			public Dictionary<string, Dictionary<string, JObject>> Objects = new Dictionary<string, Dictionary<string, JObject>>();
			public Dictionary<string, Dictionary<string, DateTime>> Deleted = new Dictionary<string, Dictionary<string, DateTime>>();
			public Dictionary<string, DateTime> LastEdit = new Dictionary<string, DateTime>(), LastDelete = new Dictionary<string, DateTime>();
		}

		// the collections whose newest write and delete a session reports, with the names of PISession's fields
		static readonly Dictionary<string, string> Kinds = new Dictionary<string, string> {
			{ "calendars", "Calendar" }, { "locations", "Location" }, { "alarms", "Alarm" }, { "contexts", "Context" }, { "folders", "Folder" },
			{ "tags", "Tag" }, { "notes", "Note" }, { "tasks", "Task" }, { "events", "Event" }, { "exceptions", "Exception" }
		};
		static readonly DateTime Never = new DateTime(0, DateTimeKind.Utc);

		readonly Dictionary<string, User> _users = new Dictionary<string, User>(); // by email
		readonly Dictionary<string, User> _sessions = new Dictionary<string, User>(); // by sessionID
		readonly HttpListener _listener = new HttpListener();

		public int Port { get; }

		// port 0 takes a free port
		public OnlineServer(int port)
		{
			if (port == 0) {
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			Port = port;
			_listener.Prefixes.Add(string.Format("http://*:{0}/", port));
		}

		public void AddUser(string email, string password)
		{
			lock (_users) _users[email] = new User { Email = email, Password = password };
		}

		public void Start()
		{
			_listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			_listener.Close();
		}

		void Serve()
		{
			while (true) {
				HttpListenerContext context;
				try {
					context = _listener.GetContext();
				} catch (Exception) { // the listener was stopped
					return;
				}
				HttpListenerRequest request = context.Request;
				string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
				string answer;
				lock (_users) answer = JsonConvert.SerializeObject(Answer(request.HttpMethod, request.Url.AbsolutePath.Trim('/'), request.QueryString, body));
				byte[] bytes = Encoding.UTF8.GetBytes(answer);
				context.Response.ContentType = "application/json; charset=utf-8";
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
		}

		static object Error(int id, string msg)
		{
			return new { error = new { id, msg } };
		}

		object Answer(string method, string path, NameValueCollection query, string body)
		{
			DateTime now = DateTime.UtcNow;
			User user;
			if (path == "users/auth") {
				if (!_users.TryGetValue(query["email"] ?? "", out user) || user.Password != query["password"])
					return Error(22, "Incorrect email or password");
				return new { user = new { uid = user.Uid, id = user.Id, email = user.Email } };
			}
			if (path == "session/start") {
				user = _users.Values.FirstOrDefault(u => u.Id == query["userID"]);
				if (user == null)
					return Error(31, "Unknown user");
				string sessionID = Guid.NewGuid().ToString("N");
				_sessions[sessionID] = user;
				var session = new JObject { ["sessionID"] = sessionID, ["userID"] = user.Id, ["deviceID"] = query["deviceID"], ["ver"] = 1 };
				foreach (var kind in Kinds) {
					session["last" + kind.Value + "Edit"] = user.LastEdit.GetValueOrDefault(kind.Key, Never);
					session["last" + kind.Value + "Delete"] = user.LastDelete.GetValueOrDefault(kind.Key, Never);
				}
				return new { session };
			}
			if (path == "session/end")
				return _sessions.Remove(query["sessionID"] ?? "") ? (object)new { status = "ok" } : Error(32, "Session invalid or expired");
			if (!_sessions.TryGetValue(query["sessionID"] ?? "", out user))
				return Error(33, "Session invalid or expired");

			if (!user.Objects.ContainsKey(path)) {
				user.Objects[path] = new Dictionary<string, JObject>();
				user.Deleted[path] = new Dictionary<string, DateTime>();
			}
			Dictionary<string, JObject> objects = user.Objects[path];
			Dictionary<string, DateTime> deleted = user.Deleted[path];
			var ids = new List<string>();
			if (method == "POST") {
				foreach (JObject entry in JObject.Parse(body)[path]) {
					string uid = (string)entry["uid"];
					entry["lastUpdated"] = now;
					objects[uid] = entry;
					deleted.Remove(uid);
					ids.Add(uid);
				}
				user.LastEdit[path] = now;
				return new { status = "ok", lastSeen = now, ids };
			}
			if (method == "DELETE") {
				foreach (string uid in query.GetValues("id") ?? new string[0]) {
					if (objects.Remove(uid)) {
						deleted[uid] = now;
						user.LastDelete[path] = now;
						ids.Add(uid);
					}
				}
				return new { ids };
			}

			DateTime after = query["modAfter"] == null ? Never : DateTime.Parse(query["modAfter"], CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
			if (query["deleted"] == "1")
				return new { ids = deleted.Where(d => d.Value > after).Select(d => d.Key) };
			List<JObject> changed = objects.Values.Where(o => (DateTime)o["lastUpdated"] > after).OrderBy(o => (DateTime)o["lastUpdated"]).ToList();
			int offset = int.Parse(query["offset"] ?? "0"), bucketSize = int.Parse(query["bucketSize"]);
			var answer = new JObject { [path] = new JArray(changed.Skip(offset).Take(bucketSize)) };
			if (offset + bucketSize < changed.Count)
				answer["offset"] = (offset + bucketSize).ToString();
			return answer;
		}
	}
}
