/*
 * Wraps a JSON web service for a personal-information account. It signs in with the context's
 * credentials, opens a server session, and runs get, insert, update and delete calls for each
 * object type, keeping results in the context's local object cache. Every request goes through
 * GetResponseString, and SendRequestJson turns the JSON reply into an XmlDocument under a
 * "response" root so that XmlSerializer can build typed objects from its elements. The per-type
 * private calls take the endpoint name from the type's XmlRoot attribute, call SessionStart before
 * each attempt, and retry when the server reports an expired session. RefereshCache compares the
 * edit and delete timestamps of a fresh session with the session saved in the cache to decide
 * which type caches to reload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Xml;
using System.Xml.Serialization;

using Newtonsoft.Json;

namespace PocketInformantLib {
	/// <summary>
	/// Holds one session context and its connection settings; the session, user and last-response
	/// time are mutable state shared by all methods, and none of the shown code takes a lock around
	/// them.
	/// </summary>
	public class PIService {

		// Constants
		private string _deviceId = "gSyncitv3";
		/// <summary>
		/// Combined with "https" or "http", chosen from _useSSL, to form every request URL.
		/// </summary>
		private string _host = "pocketinformantonline.appspot.com";

		// Internal state variables
		private PISessionContext _context;
		private IWebProxy _proxy; // http proxy if one is necessary for this site
		/// <summary>
		/// Copied straight to HttpWebRequest.Timeout, where -1 is Timeout.Infinite.
		/// </summary>
		private int _timeout = -1; // timeout of one request, in ms, -1 means timeout not set
        private bool _keepAlive = true; // set keepalive on requests
		/// <summary>
		/// When false, GetResponseString turns off Expect100Continue on the request's ServicePoint,
		/// which .NET shares among requests to the same host; when true, the ServicePoint's
		/// existing setting is left as it is.
		/// </summary>
		private bool _expect100Continue; // Http Expect is turned off unless explicitly enabled
        private bool _useSSL = true; // Default to HTTPS connections
		private string _cachePath; // location to save objects cache files
        /// <summary>
        /// Starts at MinValue, so IsSessionAlive returns false until some request has completed.
        /// </summary>
        private DateTime _lastResponse = DateTime.MinValue; // track the time of the last response so we know when we need to re-authenticate sessions

		// Session user settings
        private int _sessionRetry = 5; // the number of times to retry the session before giving up
        /// <summary>
        /// Measured against the local time since the last response, not against any expiry the
        /// server reports.
        /// </summary>
        private TimeSpan _sessionTimeout = TimeSpan.FromSeconds(30); // you do not expect a client to start another request before a default 30 second timeout has expired
		
		public int SessionRetry{ 
			get{return _sessionRetry;}
			set{_sessionRetry = value;}
		}
		
		public TimeSpan SessionTimeout {
			get {return _sessionTimeout;}
			set {_sessionTimeout = value;}
		}

		/// <summary>
		/// The user name is appended by plain string concatenation, so a cache path of "C:\cache\"
		/// and user "ann" give "C:\cache\ann"; the setter needs Context.Credentials to be set
		/// already.
		/// </summary>
		public string CachePath {
			get{ return _cachePath;}
			set{ _cachePath = value;
                _context.Cache.CachePath = _cachePath + _context.Credentials.UserName;
			}
		}

		/// <summary>
		/// Re-derives the cache path from the new context's credentials, so the assigned context
		/// must already have a Cache and Credentials.
		/// </summary>
		public PISessionContext Context {
			get{ return _context;}
			set{ _context = value;
                _context.Cache.CachePath = _cachePath + _context.Credentials.UserName;
			}
		}

		public IWebProxy Proxy {
			set{ _proxy = value; }
			get{ return _proxy;}
		}

		public int RequestTimeout {
			get {
				return _timeout;
			}
			set {
				_timeout = value;
			}
		}

		public bool Expect100Continue {
			get {
				return _expect100Continue;
			}
			set {
				_expect100Continue = value;
			}
		}

        public bool KeepAlive {
            get {
                return _keepAlive;
            }
            set {
                _keepAlive = value;
            }
        }

        public bool UseSSL {
            get {
                return _useSSL;
            }
            set {
                _useSSL = value;
            }
        }

		// Constructors
		public PIService(PISessionContext context){
			// Replaces any cache the context had with a new one; _cachePath is still null here, so
			// the cache path is just the user name until CachePath is assigned.
			_context = context;
			_context.Cache = new PIObjectCache();
			_context.Cache.CachePath = _cachePath + _context.Credentials.UserName;
		}

		/// <summary>
		/// Credentials are not set here; they have to be on the context before CachePath,
		/// Authenticate or ResetLocalCache read them.
		/// </summary>
		public PIService() {
			_context = new PISessionContext();
			_context.Cache = new PIObjectCache();
		}

		/// <summary>
		/// SessionEnd sends a network request only when a session is still held on the context.
		/// </summary>
		~PIService(){
			try {
				SessionEnd();
			} catch (Exception) {
				// the finalizer thread can't report a failure, so the session is left to expire on the server
			}
		}

		
		/// <summary>
		/// Stores the returned user on the context, where SessionStart reads its id for the
		/// session/start request.
		/// </summary>
		public PIUser Authenticate(){
			_context.Cache.CachePath = _cachePath + _context.Credentials.UserName;
			_context.User = GetAuthorization();
			return _context.User;
		}


		/// <summary>
		/// Sends the escaped email and password as query parameters to users/auth; ThrowIfError
		/// turns an error element into an exception, with code 22 becoming PIInvalidCredentials.
		/// </summary>
		private PIUser GetAuthorization() {
			string urlParams = string.Format("email={0}&password={1}", Uri.EscapeDataString(_context.Credentials.UserName), Uri.EscapeDataString(_context.Credentials.Password));
            XmlDocument xmlResponse = SendRequestJson(string.Format("{0}://{1}/users/auth?{2}", (_useSSL ? "https" : "http"), _host, urlParams));

			ThrowIfError(xmlResponse);
			// //response finds the wrapper root added by SendRequestJson, and the user object is
			// taken to be its first child.
			XmlNodeReader nodeReader = new XmlNodeReader(xmlResponse.DocumentElement.SelectSingleNode("//response").ChildNodes[0]);
			XmlSerializer serializer = new XmlSerializer(typeof(PIUser));
			PIUser user = (PIUser)serializer.Deserialize(nodeReader);
			return user;
		}

		/// <summary>
		/// Decides locally without asking the server; e.g. with the default 30 s timeout, a
		/// response 12 s ago gives true and one 30 s or more ago gives false.
		/// </summary>
		public bool IsSessionAlive(){
			if (_context.Session != null){
                TimeSpan timediff = DateTime.Now - _lastResponse;
                if (timediff.TotalSeconds < _sessionTimeout.TotalSeconds) { // return true only if we know the session is still alive
                    return true;
                }
            }
			return false;
		}

		public PISession SessionStart(){
			if (IsSessionAlive()) return _context.Session;
			
			// Ending first drops a session that is held but judged stale, so a new one is
			// requested; SessionEnd tolerates the server's expired-session code.
			SessionEnd();
			
			// Sometimes the server claims a session has expired when it is in fact still available.
			// So clear out the current session if it has expired.
			Authenticate();

            // Up to SessionRetry attempts with a 10-second pause after each failure; with the
            // default 5, four failures cost 40 s of waiting before the fifth failure is rethrown,
            // while a message starting "Error 31" is rethrown at once.
            for (int i = 1; i <= _sessionRetry; i++) {
                try {
                    string urlParams = string.Format("userID={0}&deviceID={2}&ver=1.0&apiKey={1}", _context.User.id, _context.ApiKey, "gSyncit");
                    XmlDocument xmlResponse = SendRequestJson(string.Format("{0}://{1}/session/start?{2}", (_useSSL ? "https" : "http"), _host, urlParams));

                    ThrowIfError(xmlResponse);
                    XmlNodeReader nodeReader = new XmlNodeReader(xmlResponse.DocumentElement.SelectSingleNode("//response").ChildNodes[0]);
                    XmlSerializer serializer = new XmlSerializer(typeof(PISession));
                    _context.Session = (PISession)serializer.Deserialize(nodeReader);

                    return _context.Session;
                } catch (Exception e) {
                    if (i == _sessionRetry || e.Message.StartsWith("Error 31")) { // 31 == account not enabled
                        throw e;
                    }
                    Thread.Sleep(TimeSpan.FromSeconds(10));
                    continue; // try again
                }
            }
            // Reached only when SessionRetry is below 1, since every attempt either returns,
            // rethrows or continues to the next one.
            return null; // never should be hit
        }
		
		public void SessionEnd(){
			if (_context.Session != null){
				string urlParams = string.Format("sessionID={0}", _context.Session.sessionID);
                XmlDocument xmlResponse = SendRequestJson(string.Format("{0}://{1}/session/end?{2}", (_useSSL ? "https" : "http"), _host, urlParams));

				// Any other error code is thrown before the next line, so the session stays on the
				// context when the server rejects the end call for another reason.
				if (IsError(xmlResponse) && GetErrorCode(xmlResponse) != 32){ // 32 == session invalid or expired
					ThrowIfError(xmlResponse);
				}
				_context.Session = null;
			}
		}

		/// <summary>
		/// Deletes the cache files of the eleven listed types; removing the PISession file makes
		/// the next RefereshCache treat every type as new.
		/// </summary>
		public void ResetLocalCache() {
			_context.Cache.CachePath = _cachePath + _context.Credentials.UserName;

			// Delete each file type
			string[] cacheFiles = {
				_context.Cache.GetObjectCachePath<PISession>(),
				_context.Cache.GetObjectCachePath<PICalendar>(),
                _context.Cache.GetObjectCachePath<PILocation>(),
                _context.Cache.GetObjectCachePath<PIAlarm>(),
                _context.Cache.GetObjectCachePath<PIFolder>(),
                _context.Cache.GetObjectCachePath<PITag>(),
                _context.Cache.GetObjectCachePath<PINote>(),
                _context.Cache.GetObjectCachePath<PITask>(),
                _context.Cache.GetObjectCachePath<PIEvent>(),
                _context.Cache.GetObjectCachePath<PIContext>(),
                _context.Cache.GetObjectCachePath<PIEventException>()
			};

			// Only files that exist are deleted; a missing file is skipped.
			foreach (string cacheFile in cacheFiles) {
				if (File.Exists(cacheFile)) {
					File.Delete(cacheFile);
				}
			}

		}

		public void RefereshCache(bool notes, bool tasks, bool events) {
            // Always grab the latest session
            SessionEnd();
            // Ending and restarting forces a fresh session from the server, whose timestamps carry
            // the latest edit and delete times to compare against.
            PISession currentSession = SessionStart();

			// The cache is read as a keyed collection; only its first value is used as the
			// previous sync point.
			var previousSessions = _context.Cache.CacheRead<PISession>();
			if (previousSessions.Count == 0) {
				// With this blank entry the previous timestamps are PISession's defaults, and they
				// are also passed below as the since-values for each refresh.
				previousSessions.Add("", new PISession()); // first time through populate all the caches so they are fully downloaded on first sync
			}
			PISession previousSession = previousSessions.Values.First<PISession>();

			// refresh each relevant object cache if there is actually any work to do
			if (!_context.Cache.CacheExists<PICalendar>() || previousSession.lastCalendarDelete != currentSession.lastCalendarDelete || previousSession.lastCalendarEdit != currentSession.lastCalendarEdit)
				RefreshCache<PICalendar>(previousSession.lastCalendarEdit, previousSession.lastCalendarDelete);
			
			// Each type is reloaded when its cache file is missing or either its edit or delete
			// timestamp has moved; the previous timestamps limit the download to changes since the
			// last sync.
			if (!_context.Cache.CacheExists<PILocation>() || previousSession.lastLocationDelete != currentSession.lastLocationDelete || previousSession.lastLocationEdit != currentSession.lastLocationEdit)
				RefreshCache<PILocation>(previousSession.lastLocationEdit, previousSession.lastLocationDelete);

			if (!_context.Cache.CacheExists<PIAlarm>() || previousSession.lastAlarmDelete != currentSession.lastAlarmDelete || previousSession.lastAlarmEdit != currentSession.lastAlarmEdit)
				RefreshCache<PIAlarm>(previousSession.lastAlarmEdit, previousSession.lastAlarmDelete);

			if (!_context.Cache.CacheExists<PIContext>() || previousSession.lastContextDelete != currentSession.lastContextDelete || previousSession.lastContextEdit != currentSession.lastContextEdit)
				RefreshCache<PIContext>(previousSession.lastContextEdit, previousSession.lastContextDelete);

			if (!_context.Cache.CacheExists<PIFolder>() || previousSession.lastFolderDelete != currentSession.lastFolderDelete || previousSession.lastFolderEdit != currentSession.lastFolderEdit)
				RefreshCache<PIFolder>(previousSession.lastFolderEdit, previousSession.lastFolderDelete);

			if (!_context.Cache.CacheExists<PITag>() || previousSession.lastTagDelete != currentSession.lastTagDelete || previousSession.lastTagEdit != currentSession.lastTagEdit)
				RefreshCache<PITag>(previousSession.lastTagEdit, previousSession.lastTagDelete);

            // Calendars, locations, alarms, contexts, folders and tags are checked on every call,
            // while notes, tasks and events are checked only when their flag is set.
            if (notes){
			    if (!_context.Cache.CacheExists<PINote>() || previousSession.lastNoteDelete != currentSession.lastNoteDelete || previousSession.lastNoteEdit != currentSession.lastNoteEdit)
				    RefreshCache<PINote>(previousSession.lastNoteEdit, previousSession.lastNoteDelete);
            }

            if (tasks){
			    if (!_context.Cache.CacheExists<PITask>() || previousSession.lastTaskDelete != currentSession.lastTaskDelete || previousSession.lastTaskEdit != currentSession.lastTaskEdit)
				    RefreshCache<PITask>(previousSession.lastTaskEdit, previousSession.lastTaskDelete);
            }

            if (events)
            {
			    if (!_context.Cache.CacheExists<PIEvent>() || previousSession.lastEventDelete != currentSession.lastEventDelete || previousSession.lastEventEdit != currentSession.lastEventEdit)
				    RefreshCache<PIEvent>(previousSession.lastEventEdit, previousSession.lastEventDelete);
            }

            // Event exceptions follow the events flag, so they refresh together with events.
            if (events)
            {
                if (!_context.Cache.CacheExists<PIEventException>() || previousSession.lastExceptionDelete != currentSession.lastExceptionDelete || previousSession.lastExceptionEdit != currentSession.lastExceptionEdit)
                    RefreshCache<PIEventException>(previousSession.lastExceptionEdit, previousSession.lastExceptionDelete);
            }

			// The new session is saved as the sync point only after every refresh above succeeded;
			// an exception earlier leaves the old one, so the next call repeats the same
			// comparisons.
			var newSessions = new List<PISession>();
			newSessions.Add(currentSession);
			_context.Cache.CacheWrite<PISession>(newSessions);
		}


		/// <summary>
		/// Removes deleted objects first, then merges objects changed after modAfter into the
		/// cache; when the type has no cache file, modAfter becomes MinValue so GetObjects sends no
		/// modAfter and downloads everything.
		/// </summary>
		public void RefreshCache<T>(DateTime modAfter, DateTime deleteAfter) {
			// Each private request below also calls SessionStart before it is sent.
			if( ! IsSessionAlive())
				Authenticate();
			if (!_context.Cache.CacheExists<T>())
				modAfter = DateTime.MinValue;
			
			// The ids array is passed to CacheRemove as the server returned it, including when it
			// is null.
			string[] deletedIds = GetDeletedObjects<T>(deleteAfter).ids;
			_context.Cache.CacheRemove<T>(deletedIds);

			List<T> freshCache = Get<T>(modAfter);
			_context.Cache.CacheUpdate<T>(freshCache);
		}

		/// <summary>
		/// Always asks the server and leaves the cache unchanged.
		/// </summary>
		public List<T> Get<T>(DateTime modifiedSinceUtc){
			return GetObjects<T>(modifiedSinceUtc);
		}

		/// <summary>
		/// true reads the cached values; false downloads every object of the type without writing
		/// the result to the cache.
		/// </summary>
		public List<T> Get<T>(bool useCache) {
			if (useCache){
				return new List<T>(_context.Cache.CacheRead<T>().Values);
			} else {
				return GetObjects<T>(DateTime.MinValue);
			}
		}

        /// <summary>
        /// Looks only in the local cache and returns default(T), null for classes, when the id is
        /// absent.
        /// </summary>
        public T Get<T>(string id) {
            var cache = _context.Cache.CacheRead<T>();
            return cache.ContainsKey(id) ? cache[id] : default(T);
        }
        

		/// <summary>
		/// Collects cached events of one calendar, then appends cached exceptions whose parentEvent
		/// equals the uid of a collected event; adding them to a List of PIEvent requires
		/// PIEventException to derive from PIEvent.
		/// </summary>
		public List<PIEvent> GetEvents(string calendarId){
            var events = new List<PIEvent>();
            foreach (PIEvent evt in Get<PIEvent>(true))
            {
                if (evt.cal == calendarId) events.Add(evt);
            }

            var exceptions = Get<PIEventException>(true);
            foreach(var exception in exceptions){
                // The scan runs over the growing list, so exceptions appended earlier are part of
                // it too.
                if(events.Where(piEvent => piEvent.uid == exception.parentEvent).Count() > 0) {
                    events.Add(exception);
                }
            }
            return events;
        }

        /// <summary>
        /// Matches on the date part only, so an occurrence at 09:00 matches an original start at
        /// 17:00 on the same day; the first match wins and null means none.
        /// </summary>
        public PIEventException GetExceptionOccurrence(string calendarId, string parentEventId, DateTime originalStartDate)
        {
            List<PIEventException> exceptions = GetEventExceptions(calendarId, parentEventId);
            foreach (PIEventException exc in exceptions)
            {
                if (exc.occurrence.Date == originalStartDate.Date) return exc;
            }
            return null;
        }

        /// <summary>
        /// calendarId is accepted, but the filter uses only parentEvent.
        /// </summary>
        public List<PIEventException> GetEventExceptions(string calendarId, string parentEventId)
        {
            List<PIEventException> exceptions = new List<PIEventException>();
            foreach (PIEventException ex in Get<PIEventException>(true))
            {
                if (ex.parentEvent == parentEventId) exceptions.Add(ex);
            }
            return exceptions;
        }

        /// <summary>
        /// Downloads every contact from the server on each call and compares uids without regard to
        /// case.
        /// </summary>
        public PIContact GetContact(string uid) {
            List<PIContact> contacts = Get<PIContact>(false);
            foreach (PIContact contact in contacts) {
                if (string.Compare(contact.uid, uid, true) == 0) {
                    return contact;
                }
            }
            return null;
        }

        /// <summary>
        /// Downloads every attachment on each call, then keeps those whose item matches uid without
        /// regard to case.
        /// </summary>
        public List<PIAttachment> GetAttachmentsForEntity(string uid) {
            var attachmentCache = Get<PIAttachment>(false);
            var attachmentsForEntity = new List<PIAttachment>();
            foreach (PIAttachment attachment in attachmentCache) {
                if (string.Compare(attachment.item, uid, true) == 0) {
                    attachmentsForEntity.Add(attachment);
                }
            }
            return attachmentsForEntity;
        }

        /// <summary>
		/// Alarms
		/// </summary>
		public List<PIAlarm> GetAlarmsForEntity(string uid)
		{
            // Reads alarms from the cache, so alarms missing from the last refresh are not found.
            var alarmCache = Get<PIAlarm>(true);
            var alarmsForEntity = new List<PIAlarm>();
            foreach (PIAlarm alarm in alarmCache)
            {
                if (string.Compare(alarm.item, uid, true) == 0)
                {
                    alarmsForEntity.Add(alarm);
                }
            }
            return alarmsForEntity;
		}


        /// <summary>
        /// Locations
        /// </summary>
        public PILocation GetLocationForEntity(string uid) {
            // Returns the first cached location whose item matches uid without regard to case, or
            // null when there is none.
            var locationCache = Get<PILocation>(true);
            foreach (PILocation location in locationCache) {
                if (string.Compare(location.item, uid, true) == 0) {
                    return location;
                }
            }
            return null;
        }


        /// <summary>
        /// Shared Functions
        /// </summary>
        public T[] GetByTitle<T>(string title) {
            List<T> items = Get<T>(true);
            List<T> itemsWithTitle = new List<T>();
            foreach (T item in items) {
				PIEntity entity = item as PIEntity;
				if (String.Compare(entity.title, title, true) == 0) {
                    itemsWithTitle.Add(item);
                }
            }
            return itemsWithTitle.ToArray();
        }

        /// <summary>
        /// GetDeletedObjects then subtracts one second unless the value is MinValue; e.g. a local
        /// 10:00:05 becomes its UTC equivalent and is sent one second earlier.
        /// </summary>
        public PIResponse GetDeleted<T>(DateTime modifiedSince) {
            // delete time intentionally converted to UTC and not adjusted further!
            return GetDeletedObjects<T>(modifiedSince.ToUniversalTime());
        }

        /// <summary>
        /// Chooses by the local cache rather than the server, so an object that exists remotely but
        /// is not cached goes to Insert.
        /// </summary>
        public T Upsert<T>(T entry)
        {
			PIEntity entity = entry as PIEntity;
			T pItem = Get<T>(entity.uid);
			if ( pItem != null)
			{
				// member exists
				return Update<T>(entry);
			}
			else {
                return Insert<T>(entry);
            }
        }

        /// <summary>
        /// The server's lastSeen replaces each entry's lastUpdated after the call, and only this
        /// entry is written into the cache.
        /// </summary>
        public T Update<T>(T entry) {
            List<T> entries = new List<T>();
            entries.Add(entry);

            PIResponse response = UpdateObject<T>(entries.ToArray());
			for (int x = 0; x < entries.Count; x++) {
				(entries[x] as PIEntity).lastUpdated = response.lastSeen;
			}

			_context.Cache.CacheUpdate<T>(entries); // update just the changed items
			return entries[0];
        }

        /// <summary>
        /// Stamps UtcNow before sending so the serialized JSON carries it, then overwrites the
        /// stamp with the server's lastSeen for the cache.
        /// </summary>
        public List<T> Update<T>(List<T> entries) {
            DateTime updatedTime = DateTime.UtcNow;
			for (int x = 0; x < entries.Count; x++) {
				(entries[x] as PIEntity).lastUpdated = updatedTime;
			}
			
			PIResponse response = UpdateObject<T>(entries.ToArray());
 			for (int x = 0; x < entries.Count; x++) {
				(entries[x] as PIEntity).lastUpdated = response.lastSeen;
			}

			_context.Cache.CacheUpdate<T>(entries); // update just the changed items
            return entries;
        }

		/// <summary>
		/// Unlike the list overload, lastUpdated is not stamped before sending, so the JSON carries
		/// whatever value the entry already had.
		/// </summary>
		public T Insert<T>(T entry) {
			List<T> entries = new List<T>();
			entries.Add(entry);

            PIResponse response = InsertObject<T>(entries.ToArray());
			for (int x = 0; x < entries.Count; x++) {
				(entries[x] as PIEntity).lastUpdated = response.lastSeen;
			}

			_context.Cache.CacheUpdate<T>(entries); // update just the changed items
			return entries[0];
		}

		/// <summary>
		/// Same order as the list Update: local UTC stamp, POST, then the server's lastSeen before
		/// the cache is updated.
		/// </summary>
		public List<T> Insert<T>(List<T> entries) {
            DateTime updatedTime = DateTime.UtcNow;
			for (int x = 0; x < entries.Count; x++) {
				(entries[x] as PIEntity).lastUpdated = updatedTime;
			}
			
			PIResponse response = InsertObject<T>(entries.ToArray());
 			for (int x = 0; x < entries.Count; x++) {
				(entries[x] as PIEntity).lastUpdated = response.lastSeen;
			}
			
			_context.Cache.CacheUpdate<T>(entries); // update just the changed items
			return entries;
		}
		
		/// <summary>
		/// Removes whatever ids the server reported from the cache, and returns the entry only when
		/// its uid is among them, otherwise default(T).
		/// </summary>
		public T Delete<T>(T entry){
			List<T> entries = new List<T>();
			entries.Add(entry);

			PIResponse response = DeleteObject<T>(entries.ToArray());
			_context.Cache.CacheRemove<T>(response.ids);
			
			if (response.ids != null){
				foreach (string id in response.ids){
					if (id == (entry as PIEntity).uid){
						return entry;
					}
				}
			}
			return default(T);
		}

       	
    	/// <summary>
    	/// A null or empty list returns an empty list without any request; otherwise only entries
    	/// whose uid the server confirmed are returned.
    	/// </summary>
    	public List<T> Delete<T>(List<T> entries){
			if (entries == null || entries.Count == 0){
				return new List<T>();
			}
			
			PIResponse response = DeleteObject<T>(entries.ToArray());
			_context.Cache.CacheRemove<T>(response.ids);
			
			List<T> deletedEntries = new List<T>();
			if (response.ids != null){
				foreach (T entry in entries){
					foreach (string id in response.ids){
						if ((entry as PIEntity).uid == id){
							deletedEntries.Add(entry);
							break;
						}
					}
				}
			}
			return deletedEntries;
		}


		// Private interface functions
		
		// we have to retrive and delete objects one type at a time because generics is NOT overloading
		private List<T> GetObjectByID<T>(string id){
			XmlRootAttribute root = (XmlRootAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(XmlRootAttribute));
            string rootElement = root.ElementName; // singular because we're only ever grabbing a single object by uid
			XmlDocument xmlResponse = null;

			// Get the Object
			for (int i = 1; i <= _sessionRetry; i++) {
				try {
                    SessionStart();
                    string urlParams = string.Format("sessionID={0}&id={1}&deviceID={2}", _context.Session.sessionID, id, _deviceId);
					xmlResponse = SendRequestJson(string.Format("{0}://{1}/{3}?{2}", (_useSSL ? "https" : "http"), _host, urlParams, rootElement));
					ThrowIfError(xmlResponse);
				} catch (Exception e){
					if ((i < _sessionRetry && e.Message.StartsWith("Error 33"))) { // 33 == session expired
						_context.Session = null;
						continue; // try again
					} else {
						throw e;
					}
				}
				break;
			}

			return ParseObjects<T>(xmlResponse, rootElement);
		}

		// we have to retrive and delete objects one type at a time because generics is NOT overloading
		private List<T> GetObjects<T>(DateTime modAfter){
			XmlRootAttribute root = (XmlRootAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(XmlRootAttribute));
			string rootElement = root.ElementName;
			
			int bucketSize = 100; // max number of records to grab per request
			string offset = null;
			
			List<T> allObjects = new List<T>();
			List<T> currentObjects = new List<T>();
			
			do {
				XmlDocument xmlResponse = null;
				// Grab the next bucket of 100 objects
				for (int i = 1; i <= _sessionRetry; i++) {
					try {
						SessionStart();
						string urlParams = string.Format("sessionID={0}&bucketSize={1}&deviceID={2}", _context.Session.sessionID, bucketSize, _deviceId);
						if (modAfter != DateTime.MinValue){
							// The "o" format gives a round-trip ISO 8601 string that is
							// URL-encoded; e.g. a modAfter of 10:00:05 is sent as 10:00:04.
							urlParams += "&modAfter=" + HttpUtility.UrlEncode(modAfter.AddSeconds(-1).ToString("o")); // grab trashed objects deleted 1 second before base dt
						}
						if (offset != null){
							urlParams += "&offset=" + offset;
						}
						xmlResponse = SendRequestJson(string.Format("{0}://{1}/{3}?{2}", (_useSSL ? "https" : "http"), _host, urlParams, rootElement));
						ThrowIfError(xmlResponse);
					} catch (Exception e){
						if ((i < _sessionRetry && e.Message.StartsWith("Error 33"))) { // 33 == session expired
							_context.Session = null;
							continue; // try again
						} else {
							throw e;
						}
					}
					break;
				}
				
				// Duplicates are dropped within one page only, so the same uid appearing on two
				// pages is added twice.
				currentObjects = ParseObjects<T>(xmlResponse, rootElement);
				allObjects.AddRange(currentObjects);
				// A null offset, meaning no offset element in the reply, ends the loop.
				offset = GetCursorOffset(xmlResponse);
			} while (offset != null);
			
			return allObjects;
		}
		/// <summary>
		/// Asks the type's endpoint with deleted=1 and returns the parsed response, whose ids list
		/// the deleted objects.
		/// </summary>
		private PIResponse GetDeletedObjects<T>(DateTime modAfter){
			XmlRootAttribute root = (XmlRootAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(XmlRootAttribute));
			string rootElement = root.ElementName;
			XmlDocument xmlResponse = null;
			
			for (int i = 1; i <= _sessionRetry; i++) {
				try {
					SessionStart();
					// MinValue is sent unchanged because AddSeconds(-1) on DateTime.MinValue
					// throws ArgumentOutOfRangeException.
					string urlParams = string.Format("sessionID={0}&deviceID={1}&modAfter={2}&deleted=1", _context.Session.sessionID, _deviceId, HttpUtility.UrlEncode((modAfter == DateTime.MinValue ? modAfter : modAfter.AddSeconds(-1)).ToString("o")));
					xmlResponse = SendRequestJson(string.Format("{0}://{1}/{3}?{2}", (_useSSL ? "https" : "http"), _host, urlParams, rootElement));
					ThrowIfError(xmlResponse);
				} catch (Exception e){
					if ((i < _sessionRetry && e.Message.StartsWith("Error 33"))) { // 33 == session expired
						_context.Session = null;
						continue; // try again
					} else {
						throw e;
					}
				}
				break;
			}
		    // ParseObject deserializes the whole "response" document into PIResponse and does not
		    // use its rootElement argument.
		    return ParseObject<PIResponse>(xmlResponse, "response");
		}
		/// <summary>
		/// POSTs the objects as a JSON body of the form {"R" : [...]}, where R is the type's
		/// XmlRoot name, with ISO dates and null properties left out.
		/// </summary>
		private PIResponse InsertObject<T>(T[] objs){
			XmlRootAttribute root = (XmlRootAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(XmlRootAttribute));
			string rootElement = root.ElementName;
			XmlDocument xmlResponse = null;

			for (int i = 1; i <= _sessionRetry; i++) {
				try {
                    SessionStart();
					string urlParams = string.Format("sessionID={0}&deviceID={1}", _context.Session.sessionID, _deviceId);
					
					JsonSerializerSettings jsonSettings = new JsonSerializerSettings();
                    jsonSettings.DateFormatHandling = DateFormatHandling.IsoDateFormat;
                    jsonSettings.NullValueHandling = NullValueHandling.Ignore;
					string json = string.Format("{{\"{0}\" : {1}}}", rootElement, JsonConvert.SerializeObject(objs, Newtonsoft.Json.Formatting.None, jsonSettings));
					xmlResponse = SendRequestJson(string.Format("{0}://{1}/{3}?{2}", (_useSSL ? "https" : "http"), _host, urlParams, rootElement), json, "POST");
					ThrowIfError(xmlResponse);
				} catch (Exception e){
                    if ((i < _sessionRetry && e.Message.StartsWith("Error 33"))) { // 33 == session expired
                        _context.Session = null;
                        continue; // try again
                    } else {
                        throw e;
                    }
                }
                break;
            }
			
			return ParseObject<PIResponse>(xmlResponse, "response");
		}
		/// <summary>
		/// Builds the same POST to the same URL as InsertObject; the body differs only in spacing.
		/// </summary>
		private PIResponse UpdateObject<T>(T[] objs){
			XmlRootAttribute root = (XmlRootAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(XmlRootAttribute));
			string rootElement = root.ElementName;
			XmlDocument xmlResponse = null;

			for (int i = 1; i <= _sessionRetry; i++) {
				try {
					SessionStart();
					string urlParams = string.Format("sessionID={0}&deviceID={1}", _context.Session.sessionID, _deviceId);
					
					JsonSerializerSettings jsonSettings = new JsonSerializerSettings();
                    jsonSettings.DateFormatHandling = DateFormatHandling.IsoDateFormat;
                    jsonSettings.NullValueHandling = NullValueHandling.Ignore;
					string json = string.Format("{{ \"{0}\" : {1} }}", rootElement, JsonConvert.SerializeObject(objs, Newtonsoft.Json.Formatting.None, jsonSettings));
					xmlResponse = SendRequestJson(string.Format("{0}://{1}/{3}?{2}", (_useSSL ? "https" : "http"), _host, urlParams, rootElement), json, "POST");
					ThrowIfError(xmlResponse);
				} catch (Exception e){
					if ((i < _sessionRetry && e.Message.StartsWith("Error 33"))) { // 33 == session expired
						_context.Session = null;
						continue; // try again
					} else {
						throw e;
					}
				}
				break;
			}
			return ParseObject<PIResponse>(xmlResponse, "response");
		}
		/// <summary>
		/// Sends each non-empty uid as a repeated id parameter in a DELETE with no body; entries
		/// with an empty uid are skipped, so a list of only such entries sends no id at all.
		/// </summary>
		private PIResponse DeleteObject<T>(T[] objs){
			XmlRootAttribute root = (XmlRootAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(XmlRootAttribute));
			string rootElement = root.ElementName;
			XmlDocument xmlResponse = null;

			for (int i = 1; i <= _sessionRetry; i++) {
				try {
					SessionStart();
					string urlParams = string.Format("sessionID={0}&deviceID={1}", _context.Session.sessionID, _deviceId);
					foreach (T entry in objs){
						if (! String.IsNullOrEmpty((entry as PIEntity).uid)){
							urlParams += "&id=" + (entry as PIEntity).uid;
						}
					}
					xmlResponse = SendRequestJson(string.Format("{0}://{1}/{3}?{2}", (_useSSL ? "https" : "http"), _host, urlParams, rootElement), null, "DELETE");
					ThrowIfError(xmlResponse);
				} catch (Exception e){
					if ((i < _sessionRetry && e.Message.StartsWith("Error 33"))) { // 33 == session expired
						_context.Session = null;
						continue; // try again
					} else {
						throw e;
					}
				}
				break;
			}
			PIResponse response = ParseObject<PIResponse>(xmlResponse, "response");
			return response; // return non-null response if all goes according to plan
		}

		/// <summary>
		/// Reads from the document element, which SendRequestJson names "response".
		/// </summary>
		private T ParseObject<T>(XmlDocument xmlDocument, string rootElement) {
			XmlSerializer serializer = new XmlSerializer(typeof(T));
			XmlNodeReader nodeReader = new XmlNodeReader(xmlDocument.DocumentElement);
			return (T)serializer.Deserialize(nodeReader);
		}

		/// <summary>
		/// Finds every element named rootElement anywhere in the reply and deserializes it; each
		/// must have a uid because SortedList rejects null keys, and for a duplicate uid the first
		/// element is kept.
		/// </summary>
		private List<T> ParseObjects<T>(XmlDocument xmlDocument, string rootElement) {
			XmlNodeList nodes = xmlDocument.SelectNodes("//" + rootElement);

			var rawObjects = new SortedList<string, T>();
			XmlSerializer serializer = new XmlSerializer(typeof(T));
			foreach (XmlElement element in nodes){
				XmlNodeReader nodeReader = new XmlNodeReader(element);
				T entry = (T)serializer.Deserialize(nodeReader);
				if (!rawObjects.ContainsKey((entry as PIEntity).uid )){
					rawObjects.Add((entry as PIEntity).uid, entry);
				}
			}

			// SortedList orders by uid ascending, so the reversed list is descending; uids "a",
			// "c", "b" come back as "c", "b", "a".
			return new List<T>(rawObjects.Values.Reverse());
		}

		/// <summary>
		/// Returns the error id parsed with Convert.ToInt16, or 0 when there is no error element or
		/// it has no id child.
		/// </summary>
		private int GetErrorCode(XmlDocument xmlDocument) {
			XmlElement err = xmlDocument.SelectSingleNode("//error") as XmlElement;
			if (err != null && err["id"] != null) {
				return Convert.ToInt16(err["id"].InnerText);
			}
			return 0;
		}

		private bool IsError(XmlDocument xmlDocument){
			XmlElement err = xmlDocument.SelectSingleNode("//error") as XmlElement;
			return (err != null);
		}

		/// <summary>
		/// Works on raw text that failed JSON conversion, such as the XML error string
		/// GetResponseString builds from an HTML page; null or text that is not XML returns quietly
		/// so the caller throws its own failure.
		/// </summary>
		private void ThrowIfError(string response) {
			if (response == null) return;

            XmlDocument doc = null;
            try {
                doc = new XmlDocument();
                doc.LoadXml(response);
            } catch {
                // ignore not well formed xml errors and return
                // (in some instances the response is valid but not needed, e.g. response to logout)
                return;
            }

			XmlElement err = doc.SelectSingleNode("//error") as XmlElement;
			if (err != null) {
				// Error 22 = incorrect credentials
				if (err["id"].InnerText == "22") {
					throw new PIInvalidCredentials(string.Format("Error {0}: {1}", err["id"].InnerText, err["msg"].InnerText));
				} else {
					throw new Exception(string.Format("Error {0}: {1}", err["id"].InnerText, err["msg"].InnerText));
				}
			}
		}
		
		/// <summary>
		/// An error element is expected to carry both id and msg children.
		/// </summary>
		private void ThrowIfError(XmlDocument xmlDocument) {
			XmlElement err = xmlDocument.SelectSingleNode("//error") as XmlElement;
			if (err != null) {
				// Error 22 = incorrect credentials
				if (err["id"].InnerText == "22") {
					throw new PIInvalidCredentials(string.Format("Error {0}: {1}", err["id"].InnerText, err["msg"].InnerText));
				} else {
					throw new Exception(string.Format("Error {0}: {1}", err["id"].InnerText, err["msg"].InnerText));
				}
			}
		}
		
		/// <summary>
		/// The offset element's text is passed back unchanged as the next page's cursor.
		/// </summary>
		private string GetCursorOffset(XmlDocument xmlDocument) {
			XmlElement node = xmlDocument.SelectSingleNode("//offset") as XmlElement;
			if (node != null) {
				return node.InnerText;
			}
			return null;
		}


		/// <summary>
		/// Wraps the JSON in a "response" root so the XPath lookups elsewhere find it;
		/// _lastResponse is updated in finally, so a failed request still counts as recent for
		/// IsSessionAlive.
		/// </summary>
		public XmlDocument SendRequestJson(string uri){
			string content = null;
			try {
				content = GetResponseString(uri, null, "GET");
				return JsonConvert.DeserializeXmlNode(content, "response");
			} catch (Exception e) {
				throw new Exception("Failed to parse response: " + content, e);
			} finally {
				_lastResponse = DateTime.Now;
			}
		}

		/// <summary>
		/// Unlike the GET overload, _lastResponse moves only after a successful read, and on
		/// failure ThrowIfError(content) is tried first so an XML error string raises the "Error N:
		/// msg" exception.
		/// </summary>
		public XmlDocument SendRequestJson(string uri, string postData, string method) {
			string content = null;
			try {
				content = GetResponseString(uri, postData, method);
                _lastResponse = DateTime.Now;
				return JsonConvert.DeserializeXmlNode(content, "response");
			} catch (Exception e) {
				ThrowIfError(content); // if the response is an error, serialize error and throw exception
				throw new Exception("Failed to parse response: " + content, e);
			}
		}

		// Main Request function
		public string GetResponseString(string url, string poststring, string method) {
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			
			// A new container is made per request and seeded with the context's cookies; cookies
			// set by the response are not copied back to the context.
			request.CookieContainer = new CookieContainer();
			request.CookieContainer.Add(_context.Cookies);

			// JSON content type and accept headers are set only when a body is sent.
			if (poststring != null) {
				request.ContentType = "application/json; charset=utf-8";
				request.Accept = "application/json, text/javascript, */*";
			}
			
			request.KeepAlive = _keepAlive;
			request.Timeout = _timeout;
			request.Proxy = _proxy;
			if (!_expect100Continue) {
				request.ServicePoint.Expect100Continue = false;
			}

			request.Method = method;

			// ContentLength is set from the UTF-8 byte count before the body is written, as
			// HttpWebRequest requires.
			if (poststring != null) {
				byte[] requestBytes = Encoding.UTF8.GetBytes(poststring);
				request.ContentLength = requestBytes.Length;

				Stream requestStream = request.GetRequestStream();
				requestStream.Write(requestBytes, 0, requestBytes.Length);
				requestStream.Close();
			}

			string responseString = null;
			try {
				// HttpWebRequest already throws WebException for error statuses, so the OK check
				// below rejects other success codes such as 201 or 204.
				HttpWebResponse objHttpWebResponse = request.GetResponse() as HttpWebResponse;
				if (objHttpWebResponse == null){
					throw new NullReferenceException();
				}
				if (objHttpWebResponse.StatusCode != HttpStatusCode.OK) {
					objHttpWebResponse.Close();
					throw new Exception(objHttpWebResponse.StatusDescription);
				}

				using (StreamReader responseStream = new StreamReader(objHttpWebResponse.GetResponseStream(), Encoding.UTF8)) {
					responseString = responseStream.ReadToEnd();
				}
			} catch (WebException e) {
				if (e.Response == null) {
					throw;
				}
				using (StreamReader responseStream = new StreamReader(e.Response.GetResponseStream(), Encoding.UTF8)) {
					responseString = responseStream.ReadToEnd();
					Match match = Regex.Match(responseString, "<h1>(.*)</h1>", RegexOptions.None);
					if (match.Success) {
						// The id is the WebExceptionStatus value, e.g. 7 for ProtocolError, not
						// the HTTP status code; a body without an h1 is returned as if it were a
						// normal reply.
						return "<error><id>" + (int)e.Status + "</id><msg>" + match.Groups[1].Value + "</msg></error>";
					}
				}
			}

			return responseString;
		}

	}
}
