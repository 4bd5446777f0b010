/*
 * Runs xunit checks on PIService, PIObjectCache and the PI entity classes. The constructor starts
 * an OnlineServer with one account, and Service() builds clients that reach it over plain HTTP
 * through a proxy on its port, each with a cache folder under one temp directory. Dispose ends
 * every recorded session, then stops the server, then deletes that directory. Most tests write
 * through a service, read back from the server or from the service's local cache, and compare
 * titles. The last two tests need no server and check the object cache and the date and flag rules
 * of the entities.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Xml;
using PocketInformantLib;
using PocketInformantOnline;
using Xunit;

// Each test runs PIService against its own in-process stand-in for PI Online (stubs/PocketInformantOnline)
public class PIServiceTests : IDisposable
{
	/// <summary>
	/// Port 0 makes OnlineServer take a free loopback port, so the server that xunit builds for
	/// each test does not collide with the others.
	/// </summary>
	readonly OnlineServer _server = new OnlineServer(0);
	/// <summary>
	/// Every service made by Service() is recorded here so that Dispose can end its session;
	/// services built directly in a test are not in this list.
	/// </summary>
	readonly List<PIService> _services = new List<PIService>();
	/// <summary>
	/// Ends with "/" because cache folder names are appended by plain string concatenation, as in
	/// _dir + "a/".
	/// </summary>
	readonly string _dir = Directory.CreateTempSubdirectory().FullName + "/";

	/// <summary>
	/// The account must exist and the listener must be running before any test body makes its first
	/// request.
	/// </summary>
	public PIServiceTests()
	{
		_server.AddUser("me@example.org", "secret");
		_server.Start();
	}

	// PIService's finalizer ends its session: end each one while the stand-in still answers
	public void Dispose()
	{
		foreach (PIService service in _services) service.SessionEnd();
		_server.Stop();
		// Recursive, so it also removes the "a/" and "b/" folders and any cache files the tests
		// wrote.
		Directory.Delete(_dir, true);
	}

	/// <summary>
	/// A different cacheFolder gives a second client on the same account with its own local cache,
	/// which Reads and RefereshCache use to make changes that the first client has not seen.
	/// </summary>
	PIService Service(string cacheFolder = "a/")
	{
		var context = new PISessionContext { Credentials = new NetworkCredential("me@example.org", "secret") };
		var service = new PIService(context) { UseSSL = false, Proxy = new WebProxy("http://127.0.0.1:" + _server.Port), CachePath = _dir + cacheFolder };
		Directory.CreateDirectory(service.CachePath);
		_services.Add(service);
		return service;
	}

	/// <summary>
	/// Sorting makes the comparisons independent of the order in which the server or the cache
	/// returns the entities, for example {"two","ONE"} becomes ["ONE","two"].
	/// </summary>
	static string[] Titles(IEnumerable<PIEntity> entities)
	{
		return entities.Select(e => e.title).OrderBy(t => t).ToArray();
	}

	[Fact]
	public void SignIn()
	{
		Assert.Equal("me@example.org", Service().Authenticate().email);
		// Built without a context and not added to _services, so Dispose never ends a session for
		// it.
		var service = new PIService { UseSSL = false, Proxy = new WebProxy("http://127.0.0.1:" + _server.Port), CachePath = _dir };
		service.Context.Credentials = new NetworkCredential("me@example.org", "wrong");
		// OnlineServer answers users/auth with error 22 when the password does not match, and the
		// test expects PIService to turn that answer into PIInvalidCredentials.
		Assert.Throws<PIInvalidCredentials>(() => service.Authenticate());
	}

	[Fact]
	public void Sessions()
	{
		PIService service = Service();
		PISession session = service.SessionStart();
		Assert.True(service.IsSessionAlive());
		// While the session is alive, a second SessionStart is expected to hand back the same
		// object rather than open a new session.
		Assert.Same(session, service.SessionStart());
		service.SessionEnd();
		Assert.False(service.IsSessionAlive());

		// a session that the server no longer knows: ending it is quiet, a call starts a new one
		service.SessionStart().sessionID = "gone";
		service.SessionEnd();
		service.SessionStart().sessionID = "gone";
		// This insert meets error 33 for the unknown session, and the test expects a new session
		// to be started and the insert still to be stored.
		service.Insert(new PITask { title = "a" });
		Assert.NotEqual("gone", service.Context.Session.sessionID);
		Assert.Equal(new[] { "a" }, Titles(service.Get<PITask>(false)));

		// a service dropped with its session open after the server has gone: its finalizer does not end the process
		var gone = new OnlineServer(0);
		gone.AddUser("me@example.org", "secret");
		gone.Start();
		Abandon(gone);
		gone.Stop();
		// Collecting and then waiting runs the abandoned service's finalizer while its server is
		// already closed; the test passes if the process survives this.
		GC.Collect();
		GC.WaitForPendingFinalizers();
	}

	/// <summary>
	/// Keeps the PIService local to this frame so that it is unreachable once Abandon returns; if
	/// it were inlined, the reference could stay live in Sessions until after GC.Collect.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	static void Abandon(OnlineServer server)
	{
		var context = new PISessionContext { Credentials = new NetworkCredential("me@example.org", "secret") };
		new PIService(context) { UseSSL = false, Proxy = new WebProxy("http://127.0.0.1:" + server.Port) }.SessionStart();
	}

	[Fact]
	public void Writes()
	{
		PIService service = Service();
		PITask one = service.Insert(new PITask { title = "one" });
		List<PITask> two = service.Insert(new List<PITask> { new PITask { title = "two" }, new PITask { title = "three" } });
		one.title = "ONE";
		service.Update(one);
		two[0].title = "TWO";
		two[1].title = "THREE";
		service.Update(two);
		var four = new PITask { title = "four" };
		// The first Upsert inserts and the second updates, so four titles, not five, are expected
		// below.
		service.Upsert(four);
		four.title = "FOUR";
		service.Upsert(four);
		Assert.Equal(new[] { "FOUR", "ONE", "THREE", "TWO" }, Titles(service.Get<PITask>(false)));
		Assert.Equal(new[] { "FOUR", "ONE", "THREE", "TWO" }, Titles(service.Get<PITask>(true)));
		// OnlineServer stamps lastUpdated on each POST, and the test expects Upsert to copy that
		// stamp back onto the caller's object.
		Assert.Equal(service.Get<PITask>(false).Single(t => t.uid == four.uid).lastUpdated, four.lastUpdated);

		// Delete is expected to return the same object when the server removed it, and null on a
		// second try, because DELETE lists only the IDs it actually removed.
		Assert.Same(one, service.Delete(one));
		Assert.Null(service.Delete(one));
		Assert.Equal(two, service.Delete(two));
		Assert.Equal(new[] { "FOUR" }, Titles(service.Get<PITask>(false)));
		Assert.Equal(new[] { "FOUR" }, Titles(service.Get<PITask>(true)));
	}

	[Fact]
	public void Reads()
	{
		PIService service = Service();
		// 150 tasks, so that a full read may have to follow OnlineServer's offset and bucketSize
		// paging across several pages.
		service.Insert(Enumerable.Range(0, 150).Select(i => new PITask { title = "old" }).ToList());
		// Keeps the 150 old tasks clearly older than since, so that Get(since) returns only the
		// two inserts made after it.
		Thread.Sleep(1500);
		DateTime since = DateTime.UtcNow;
		PITask fresh = service.Insert(new PITask { title = "new" });
		// Inserted by a second client with its own cache, so the server holds 152 tasks but this
		// service's cache holds only 151.
		Service("b/").Insert(new PITask { title = "elsewhere" });

		Assert.Equal(new[] { "elsewhere", "new" }, Titles(service.Get<PITask>(since)));
		// The counts show which read goes where: Get(false) reads the server and sees "elsewhere",
		// while Get(true) reads this service's local cache and does not.
		Assert.Equal(152, service.Get<PITask>(false).Count);
		Assert.Equal(151, service.Get<PITask>(true).Count);
		Assert.Equal("new", service.Get<PITask>(fresh.uid).title);
		Assert.Null(service.Get<PITask>("none"));
	}

	[Fact]
	public void RefereshCache()
	{
		PIService first = Service(), second = Service("b/");
		PITask kept = second.Insert(new PITask { title = "kept" }), gone = second.Insert(new PITask { title = "gone" });
		second.Insert(new PINote { title = "note" });
		// Flags (true, true, true) are expected to load both tasks and notes into first's cache.
		first.RefereshCache(true, true, true);
		Assert.Equal(new[] { "gone", "kept" }, Titles(first.Get<PITask>(true)));
		Assert.Equal(new[] { "note" }, Titles(first.Get<PINote>(true)));

		// first's session is still open: the next refresh still sees the changes made since it started
		kept.title = "changed";
		second.Update(kept);
		second.Delete(gone);
		second.Insert(new PITask { title = "added" });
		second.Insert(new PINote { title = "second note" });
		// With the first flag false, the test expects the tasks to pick up the update, the delete
		// and the insert, while the cached notes stay as they were without "second note".
		first.RefereshCache(false, true, true);
		Assert.Equal(new[] { "added", "changed" }, Titles(first.Get<PITask>(true)));
		Assert.Equal(new[] { "note" }, Titles(first.Get<PINote>(true)));
	}

	[Fact]
	public void Lookups()
	{
		PIService service = Service();
		var meeting = new PIEvent { title = "meeting", cal = "work" };
		service.Insert(new List<PIEvent> { meeting, new PIEvent { title = "lunch", cal = "home" } });
		PIEventException moved = service.Insert(new PIEventException { title = "moved", parentEvent = meeting.uid, occurrence = new DateTime(2026, 12, 21, 9, 0, 0) });
		service.Insert(new PIEventException { title = "other", parentEvent = "none" });
		service.Insert(new PIAlarm { item = meeting.uid, relativeTrigger = 600 });
		service.Insert(new PILocation { item = meeting.uid, title = "Room 1" });
		service.Insert(new PIAttachment { item = meeting.uid, title = "agenda" });
		PIContact contact = service.Insert(new PIContact { vCard = "BEGIN:VCARD" });

		// "moved" counts as a "work" event through its parentEvent; "other" points at an unknown
		// parent and "lunch" is in another calendar, so neither appears.
		Assert.Equal(new[] { "meeting", "moved" }, Titles(service.GetEvents("work")));
		Assert.Equal(moved.uid, service.GetEventExceptions("work", meeting.uid).Single().uid);
		// The occurrence is at 09:00 but is found by a midnight date on the same day; the next day
		// gives null.
		Assert.Equal(moved.uid, service.GetExceptionOccurrence("work", meeting.uid, new DateTime(2026, 12, 21)).uid);
		Assert.Null(service.GetExceptionOccurrence("work", meeting.uid, new DateTime(2026, 12, 22)));
		// Upper-casing the uid shows that the alarm lookup is expected to ignore case, as the
		// title lookup with "MEETING" below does.
		Assert.Equal(600, service.GetAlarmsForEntity(meeting.uid.ToUpper()).Single().relativeTrigger);
		Assert.Equal("Room 1", service.GetLocationForEntity(meeting.uid).title);
		Assert.Null(service.GetLocationForEntity("none"));
		Assert.Equal("agenda", service.GetAttachmentsForEntity(meeting.uid).Single().title);
		Assert.Equal("BEGIN:VCARD", service.GetContact(contact.uid).vCard);
		Assert.Null(service.GetContact("none"));
		Assert.Equal(meeting.uid, service.GetByTitle<PIEvent>("MEETING").Single().uid);
	}

	[Fact]
	public void GetDeletedAndResetLocalCache()
	{
		PIService service = Service();
		PITask task = service.Insert(new PITask());
		service.Delete(task);
		// A deletion made just before is expected to count for a time taken right after it, while
		// a time one minute ahead finds none and gives null ids rather than an empty list.
		Assert.Equal(new[] { task.uid }, service.GetDeleted<PITask>(DateTime.UtcNow).ids);
		Assert.Null(service.GetDeleted<PITask>(DateTime.UtcNow.AddMinutes(1)).ids);

		service.RefereshCache(true, true, true);
		Assert.NotEmpty(Directory.GetFiles(service.CachePath));
		service.ResetLocalCache();
		// ResetLocalCache is expected to remove every file that the refresh wrote into CachePath.
		Assert.Empty(Directory.GetFiles(service.CachePath));
	}

	[Fact]
	public void ObjectCache()
	{
		var cache = new PIObjectCache { CachePath = _dir + "me" };
		PINote a = new PINote { title = "a" }, b = new PINote { title = "b" };
		Assert.False(cache.CacheExists<PINote>());
		cache.CacheWrite(new List<PINote> { a, b });
		b.title = "B";
		// The update replaces b by uid and adds c, and a is then removed, which leaves B and c.
		cache.CacheUpdate(new List<PINote> { b, new PINote { title = "c" } });
		cache.CacheRemove<PINote>(new[] { a.uid });
		Assert.True(cache.CacheExists<PINote>());
		Assert.Equal(new[] { "B", "c" }, Titles(cache.CacheRead<PINote>().Values));
		// The cache file is not readable as XML, so the test expects its contents to be stored in
		// some other form.
		Assert.Throws<XmlException>(() => new XmlDocument().Load(cache.GetObjectCachePath<PINote>()));
	}

	[Fact]
	public void EntityRules()
	{
		var task = new PITask();
		// 4501-01-01 serves as the "no date" value for these three properties when nothing is set.
		Assert.Equal((new DateTime(4501, 1, 1), new DateTime(4501, 1, 1), new DateTime(4501, 1, 1)), (task.DueDate, task.StartDate, task.CompletionDate));
		Assert.False(task.HasDueDate || task.Completed || task.IsRepeating);
		task.DueDate = new DateTime(2026, 12, 18, 9, 30, 0);
		task.StartDate = new DateTime(2026, 12, 17);
		task.CompletionDate = new DateTime(2026, 12, 19);
		Assert.Equal(("2026-12-18T09:30:00", "2026-12-17T00:00:00", "2026-12-19T00:00:00"), (task.dueDate, task.startDate, task.compDate));
		Assert.Equal((new DateTime(2026, 12, 18, 9, 30, 0), new DateTime(2026, 12, 17)), (task.DueDate, task.StartDate));
		Assert.True(task.HasDueDate);
		task.dueDate = "4600-01-01T00:00:00";
		// A stored date later than 4501-01-01, such as 4600, also counts as no due date.
		Assert.False(task.HasDueDate);
		task.DueDate = new DateTime(4501, 1, 1);
		task.StartDate = new DateTime(1, 1, 1);
		task.CompletionDate = new DateTime(1, 1, 1);
		// Both the 4501 value and year 1 clear the string fields to null.
		Assert.Equal(((string)null, (string)null, (string)null), (task.dueDate, task.startDate, task.compDate));
		task.complete = 100;
		task.recurrence = new PIRecurrence();
		// A recurrence without creationTz is not enough for IsRepeating; it becomes true once
		// creationTz is set.
		Assert.False(task.IsRepeating);
		task.recurrence.creationTz = "UTC";
		Assert.True(task.Completed && task.IsRepeating);

		var evt = new PIEvent { StartDateUTC = new DateTime(2026, 12, 18, 9, 0, 0), EndDateUTC = new DateTime(4501, 1, 1) };
		Assert.Equal(("2026-12-18T09:00:00", (string)null), (evt.startDate, evt.endDate));
		// An end date cleared with 4501 reads back as year 1, not as 4501.
		Assert.Equal((new DateTime(2026, 12, 18, 9, 0, 0), new DateTime(1, 1, 1)), (evt.StartDateUTC, evt.EndDateUTC));

		var alarm = new PIAlarm { triggerDate = "2026-12-18T08:45:00" };
		Assert.Equal((PIAlarm.ReminderTypeEnum.Date, new DateTime(2026, 12, 18, 8, 45, 0)), (alarm.ReminderType, alarm.TriggerDate));
		alarm.relativeTrigger = 900;
		alarm.TriggerDate = new DateTime(1, 1, 1);
		// relativeTrigger is in seconds, so 900 gives MinutesBefore with a 15-minute span.
		Assert.Equal((PIAlarm.ReminderTypeEnum.MinutesBefore, TimeSpan.FromMinutes(15), new DateTime(1, 1, 1)), (alarm.ReminderType, alarm.TimeSpanBefore, alarm.TriggerDate));

		var recurrence = new PIRecurrence();
		Assert.Equal(new DateTime(1, 1, 1), recurrence.EndDate);
		recurrence.EndDate = new DateTime(2027, 1, 31);
		Assert.Equal(("2027-01-31T00:00:00", new DateTime(2027, 1, 31)), (recurrence.endDate, recurrence.EndDate));
		recurrence.EndDate = new DateTime(4501, 1, 1);
		// As with the task dates, 4501-01-01 clears the string field to null.
		Assert.Null(recurrence.endDate);
	}
}
