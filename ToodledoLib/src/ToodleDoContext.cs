/*
 * Bundles the state used to talk to the service: a cookie collection, a token, a key, network
 * credentials and an object cache. Each sits behind a get/set property that stores whatever it is
 * given, null included, with no checks. The application token can only be read.
 */
using System.Net;
using System.Web;
namespace ToodledoLib
{
    public class ToodleDoContext
    {
        /// <summary>
        /// With no setter, this initializer is the only place the application token is set.
        /// </summary>
        string _appToken = "YOUR_APP_TOKEN";
        string _key;
        string _token;
        /// <summary>
        /// The credential and cookie fields start as empty objects, so reading them before any set
        /// returns an object and not null; _key, _token and _cache start as null.
        /// </summary>
        NetworkCredential _credentials = new NetworkCredential();
        CookieCollection _cookies = new CookieCollection();
        ToodleDoObjectCache _cache;

        public CookieCollection Cookies
        {
            get { return _cookies; }
            set { _cookies = value; }
        }

        public string Token
        {
            get { return _token; }
            set { _token = value; }
        }

        public string AppToken
        {
            get { return _appToken; }
        }

        public NetworkCredential Credentials
        {
            get { return _credentials; }
            set { _credentials = value; }
        }

        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        public ToodleDoObjectCache Cache
        {
            get { return _cache; }
            set { _cache = value; }
        }
    }
}
