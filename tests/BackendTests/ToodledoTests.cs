/*
 * Runs xunit checks on the Toodledo classes: ToodleDoTask's typed dates, status and priority built
 * from the string fields that hold Unix seconds and codes, ToodleDoAccountInfo's and
 * ToodleDoNote's dates, and ToodleDoObjectCache. The expected dates are Dec18 plus whole hours or
 * days. They compare equal to the UTC results because DateTime equality compares ticks only and
 * ignores Kind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using ToodledoLib;
using Xunit;
using Status = ToodledoLib.ToodleDoTask.ToodleDoTaskStatus;
using Priority = ToodledoLib.ToodleDoTask.ToodleDoTaskPriority;

public class ToodledoTests
{
    // 1766016000 is 2025-12-18 00:00:00 UTC
    static readonly DateTime Dec18 = new DateTime(2025, 12, 18);

    [Fact]
    public void TaskDatesComeFromTheToodledoFields()
    {
        // Offsets from 1766016000 (Dec 18): duetime is 41400 s (11.5 h) earlier, startdate is
        // 86400 s earlier, and added is 172800 s earlier.
        var task = new ToodleDoTask { duedate = "1766016000", duetime = "1765974600", startdate = "1765929600", added = "1765843200", completed = "0", repeat = "0" };
        Assert.Equal(Dec18.AddHours(12.5), task.DueDate); // the due time's time of day (2025-12-17 12:30) on the due date
        Assert.Equal(Dec18.AddDays(-1), task.StartDate);
        Assert.Equal(Dec18.AddDays(-2), task.Created);
        // When modified is unset, ModifiedDate is DateTime.MinValue, not the 1970 epoch.
        Assert.Equal(DateTime.MinValue, task.ModifiedDate);
        task.modified = "1766019600";
        Assert.Equal(Dec18.AddHours(1), task.ModifiedDate);
        Assert.True(task.HasDueDate && task.HasStartDate);
        Assert.False(task.Completed || task.IsRepeating);
        task.completed = "1766023200";
        task.repeat = "1";
        Assert.Equal(Dec18.AddHours(2), task.CompletedDate);
        Assert.True(task.Completed && task.IsRepeating);

        task.DueDate = Dec18.AddHours(30);
        // Dec18 plus 30 h is Dec 19 06:00, which is split into its midnight, 1766016000 + 86400,
        // and the full time, 1766016000 + 108000.
        Assert.Equal(("1766102400", "1766124000"), (task.duedate, task.duetime));
        task.DueDate = new DateTime(4501, 1, 1);
        Assert.Equal(("0", "0"), (task.duedate, task.duetime));
        task.DueDate = Dec18.AddHours(30);
        task.SetDueDate(Dec18.AddHours(9));
        // SetDueDate keeps only the day: 09:00 on Dec 18 gives duedate 1766016000, its midnight.
        Assert.Equal("1766016000", task.duedate);
        task.SetDueDate(new DateTime(4501, 1, 1));
        // The 4501-01-01 value clears both fields to "0", and HasDueDate is then false.
        Assert.Equal(("0", "0"), (task.duedate, task.duetime));
        Assert.False(task.HasDueDate);
        task.startdate = null;
        Assert.False(task.HasStartDate);
    }

    [Fact]
    public void TaskStatusPriorityLengthAndRemind()
    {
        var task = new ToodleDoTask { priority = "-1" };
        Assert.Equal(Status.None, task.Status);
        // Length and Remind are 0 when their fields are unset, and an unset status gives
        // Status.None.
        Assert.Equal((0, 0), (task.Length, task.Remind));
        Assert.Equal(Priority.Negative, task.Priority);
        task.status = "5";
        task.length = "45";
        task.remind = "60";
        Assert.Equal((Status.Waiting, 45, 60), (task.Status, task.Length, task.Remind));
        task.Status = Status.Someday;
        task.Priority = Priority.Top;
        // The setters write the numeric codes back as strings: Someday gives "8" and Top gives
        // "3".
        Assert.Equal(("8", "3"), (task.status, task.priority));
    }

    [Fact]
    public void AccountAndNoteDates()
    {
        var account = new ToodleDoAccountInfo { lastedit_folder = "1766019600", lastedit_context = "1766023200", lastedit_goal = "1766026800", lastedit_location = "1766030400",
            lastedit_task = "1766034000", lastdelete_task = "1766037600", lastedit_notebook = "1766041200", lastdelete_notebook = "1766044800" };
        // Each field is 3600 s after the previous one, from 1766019600 (Dec18 01:00) to 1766044800
        // (Dec18 08:00).
        Assert.Equal(Enumerable.Range(1, 8).Select(h => Dec18.AddHours(h)), new[] { account.LastEditFolder, account.LastEditContext, account.LastEditGoal,
            account.LastEditLocation, account.LastEditTask, account.LastDeleteTask, account.LastEditNotebook, account.LastDeleteNotebook });
        // An account field that is unset gives the 1970 epoch, unlike the note below, whose unset
        // dates give DateTime.MinValue.
        Assert.Equal(new DateTime(1970, 1, 1), new ToodleDoAccountInfo().LastEditTask);

        var note = new ToodleDoNote();
        Assert.Equal((DateTime.MinValue, DateTime.MinValue), (note.ModifiedDate, note.Created));
        note.modified = "1766016000";
        note.added = "1765929600";
        Assert.Equal((Dec18, Dec18.AddDays(-1)), (note.ModifiedDate, note.Created));
    }

    [Fact]
    public void ObjectCacheKeepsEachTypeEncrypted()
    {
        var cache = new ToodleDoObjectCache { CachePath = Path.Combine(Directory.CreateTempSubdirectory().FullName, "me") };
        Assert.False(cache.CacheExists<ToodleDoTask>());
        cache.CacheWrite(new List<ToodleDoTask> { new ToodleDoTask { id = "1", title = "a" }, new ToodleDoTask { id = "2", title = "b" } });
        cache.CacheWrite(new List<ToodleDoFolder> { new ToodleDoFolder { id = "1", name = "Home" } });
        // Task 2 is replaced by ID and task 3 is added, while the separately cached folders stay
        // untouched.
        cache.CacheUpdate(new List<ToodleDoTask> { new ToodleDoTask { id = "2", title = "B" }, new ToodleDoTask { id = "3", title = "c" } });
        cache.CacheRemove<ToodleDoTask>(new[] { "1" });
        // Removing with null leaves the cached folder in place, as the read of "Home" below shows.
        cache.CacheRemove<ToodleDoFolder>(null);
        Assert.True(cache.CacheExists<ToodleDoTask>());
        Assert.Equal(new[] { "B", "c" }, cache.CacheRead<ToodleDoTask>().Values.Select(t => t.title).OrderBy(t => t));
        Assert.Equal("Home", cache.CacheRead<ToodleDoFolder>()["1"].name);
        // The task cache file is not readable as XML, so the test expects each type's cache to be
        // stored in some other form.
        Assert.Throws<XmlException>(() => new XmlDocument().Load(cache.GetObjectCachePath<ToodleDoTask>()));
    }
}
