// Starts the stand-in for the PI Online web service (see OnlineServer.cs):
//   dotnet run --project stubs/PocketInformantOnline -- --port 8080 --user me@example.org:secret
using System;
using System.Collections.Generic;
using System.Threading;

namespace PocketInformantOnline
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			int port = 8080;
			var users = new List<string>();
			for (int i = 0; i + 1 < args.Length; i += 2) {
				if (args[i] == "--port") port = int.Parse(args[i + 1]);
				else if (args[i] == "--user") users.Add(args[i + 1]);
			}

			var server = new OnlineServer(port);
			foreach (string user in users) {
				int colon = user.IndexOf(':');
				server.AddUser(user.Substring(0, colon), user.Substring(colon + 1));
			}
			server.Start();
			Console.WriteLine("PI Online stand-in listening on http://*:{0}/ with {1} user(s); Ctrl+C stops it", server.Port, users.Count);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
