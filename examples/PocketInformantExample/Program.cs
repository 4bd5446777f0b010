// Signs in to PI Online (here the stand-in in stubs/), inserts a task for each title,
// refreshes the local cache and prints the tasks as read back from it.
//   dotnet run --project examples/PocketInformantExample -- 8080 me@example.org secret "Buy milk" "Call Ann"
using System;
using System.IO;
using System.Net;
using PocketInformantLib;

namespace PocketInformantExample
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			var context = new PISessionContext();
			context.Credentials = new NetworkCredential(args[1], args[2]);
			var service = new PIService(context);
			service.UseSSL = false;
			service.Proxy = new WebProxy("http://127.0.0.1:" + args[0]);
			service.CachePath = Directory.CreateTempSubdirectory("PocketInformantExample").FullName + Path.DirectorySeparatorChar;

			try {
				PIUser user = service.Authenticate();
				Console.WriteLine("Signed in as {0}", user.email);
			} catch (PIInvalidCredentials e) {
				Console.Error.WriteLine(e.Message);
				return 1;
			}

			for (int i = 3; i < args.Length; i++) {
				var task = new PITask();
				task.title = args[i];
				service.Insert(task);
			}
			service.RefereshCache(true, true, true);
			foreach (PITask task in service.Get<PITask>(true)) {
				Console.WriteLine("{0}  {1}  last updated {2:o}", task.uid, task.title, task.lastUpdated);
			}
			service.SessionEnd();
			return 0;
		}
	}
}
