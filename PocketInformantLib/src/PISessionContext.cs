/*
 * Bundles the per-session state: credentials, the application token, the signed-in user, cookies,
 * the session record and the object cache.
 */
using System.Xml.Serialization;
using System.Net;

namespace PocketInformantLib
{
	[XmlRoot("contexts")]
	public class PISessionContext
	{
		/// <summary>
		/// Credentials and cookies start as empty objects, while user, session and cache stay null
		/// until assigned.
		/// </summary>
		private NetworkCredential _credentials = new NetworkCredential();
		private string _appToken = "YOUR_APP_TOKEN";
		private PIUser _user;
		private CookieCollection _cookies = new CookieCollection();
		private PISession _session;
		private PIObjectCache _objectCache;

		public PIObjectCache Cache
		{
			get { return _objectCache; }
			set { _objectCache = value; }
		}

		public PISession Session
		{
			get { return _session; }
			set { _session = value; }
		}

		public CookieCollection Cookies
		{
			get { return _cookies; }
			set { _cookies = value; }
		}

		public PIUser User
		{
			get { return _user; }
			set { _user = value; }
		}

		/// <summary>
		/// Read-only: it returns the token the field was initialized with.
		/// </summary>
		public string ApiKey
		{
			get { return _appToken; }
		}

		public NetworkCredential Credentials
		{
			get { return _credentials; }
			set { _credentials = value; }
		}
	}

}
