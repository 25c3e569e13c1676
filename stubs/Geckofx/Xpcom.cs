// Stand-in for GeckoFX (the embedded Firefox engine, not to be had here): engine start-up, preferences and the
// cookie manager. There is no engine to load; the cookies are those GeckoWebBrowser keeps for its HTTP requests.
using System.Collections.Generic;
using System.Net;

namespace Gecko
{
    public static class Xpcom
    {
        private const string CookieManagerContract = "@mozilla.org/cookiemanager;1";
        private static readonly CookieManager cookieManager = new CookieManager();
        internal static CookieContainer Cookies = new CookieContainer();

        public static bool EnableProfileMonitoring { get; set; }

        /// <summary>没有引擎文件需要加载</summary>
        public static void Initialize(string binDirectory) { }

        public static void Shutdown() { }

        public static T GetService<T>(string contractId) =>
            contractId == CookieManagerContract && cookieManager is T service ? service : default(T);

        public static T QueryInterface<T>(object obj) => obj is T t ? t : default(T);

        private class CookieManager : nsICookieManager
        {
            public void RemoveAll() => Cookies = new CookieContainer();
        }
    }

    public interface nsICookieManager
    {
        void RemoveAll();
    }

    public class GeckoPreferences
    {
        private readonly Dictionary<string, object> prefs = new Dictionary<string, object>();

        public static GeckoPreferences User { get; } = new GeckoPreferences();

        public object this[string prefName]
        {
            get { prefs.TryGetValue(prefName, out object value); return value; }
            set { prefs[prefName] = value; }
        }
    }
}
