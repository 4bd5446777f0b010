// Reads a task's title, due date and start date as Toodledo gives them (Unix seconds),
// prints its dates, status and priority, keeps it in a ToodleDoObjectCache and prints it as read back.
//   dotnet run --project examples/ToodledoExample -- "Pay rent" 1766016000 1765929600
using System;
using System.Collections.Generic;
using System.IO;
using ToodledoLib;

namespace ToodledoExample
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var task = new ToodleDoTask();
            task.id = "1";
            task.title = args[0];
            task.duedate = args[1];
            task.startdate = args[2];
            task.priority = "0";
            Print("Task", task);

            var cache = new ToodleDoObjectCache();
            cache.CachePath = Path.Combine(Path.GetTempPath(), "ToodledoExample");
            cache.CacheWrite(new List<ToodleDoTask> { task });
            Print("Cached", cache.CacheRead<ToodleDoTask>()[task.id]);
        }

        static void Print(string label, ToodleDoTask task)
        {
            Console.WriteLine("{0}: {1}, due {2:u}, starts {3:u}, status {4}, priority {5}", label, task.title, task.DueDate, task.StartDate, task.Status, task.Priority);
        }
    }
}
