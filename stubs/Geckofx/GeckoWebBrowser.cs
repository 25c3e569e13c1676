// Stand-in for GeckoFX's GeckoWebBrowser (the embedded Firefox engine, not to be had here): a WinForms control that
// draws no page. Navigate requests the address over HTTP on a worker thread, follows redirects and raises
// Navigating for each address, then Navigated and DocumentCompleted, or NavigationError, on the thread that navigated.
using System;
using System.ComponentModel;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Gecko.Events;

namespace Gecko
{
    public class GeckoWebBrowser : Control
    {
        private const int MaxRedirects = 20;
        private GeckoDocument document = new GeckoDocument();
        private int navigation;

        public event EventHandler<GeckoNavigatingEventArgs> Navigating;
        public event EventHandler<GeckoNavigatedEventArgs> Navigated;
        public event EventHandler<GeckoDocumentCompletedEventArgs> DocumentCompleted;
        public event EventHandler<GeckoNavigationErrorEventArgs> NavigationError;
        public event EventHandler<DomMouseEventArgs> DomClick;

        /// <summary>页面不运行脚本，不会要求开新窗口</summary>
        public event EventHandler<GeckoCreateWindowEventArgs> CreateWindow { add { } remove { } }

        public GeckoDocument Document => document;
        public GeckoDocument DomDocument => document;
        /// <summary>
        /// An object with no members in this stub; GeckoFX's GeckoWindow wraps the page's DOM
        /// window.
        /// </summary>
        public GeckoWindow Window { get; } = new GeckoWindow();
        public bool UseHttpActivityObserver { get; set; }

        /// <summary>页面不绘制，鼠标下没有链接</summary>
        public string StatusText => "";

        /// <summary>点击控件即点击空白页面的 body</summary>
        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            DomClick?.Invoke(this, new DomMouseEventArgs(document.Body, document));
        }

        /// <summary>新的导航取代尚未结束的旧导航，旧导航不再发出事件</summary>
        public void Navigate(string url)
        {
            int id = Interlocked.Increment(ref navigation);
            SynchronizationContext ui = SynchronizationContext.Current;
            new Thread(() => Load(url, id, ui)) { IsBackground = true }.Start();
        }

        private void Load(string url, int id, SynchronizationContext ui)
        {
            void Raise(Action raise)
            {
                SendOrPostCallback call = _ => { if (id == navigation) raise(); };
                if (ui == null) call(null);
                else ui.Send(call, null);
            }
            void Fail(string address) => Raise(() => NavigationError?.Invoke(this, new GeckoNavigationErrorEventArgs(address)));

            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
            {
                Fail(url);
                return;
            }
            for (int hops = 0; ; hops++)
            {
                GeckoNavigatingEventArgs navigating = new GeckoNavigatingEventArgs(uri);
                Raise(() => Navigating?.Invoke(this, navigating));
                if (navigating.Cancel || id != navigation) return;
                if (hops > MaxRedirects)
                {
                    Fail(uri.AbsoluteUri);
                    return;
                }
                Uri next = null;
                try
                {
                    // Only the status and the Location header are used and the body is never read,
                    // whereas GeckoFX loads and renders the content.
                    WebRequest request = WebRequest.Create(uri);
                    if (request is HttpWebRequest http)
                    {
                        http.AllowAutoRedirect = false;
                        http.CookieContainer = Xpcom.Cookies;
                    }
                    using (WebResponse response = request.GetResponse())
                    {
                        string location = response.Headers["Location"];
                        if (response is HttpWebResponse r && (int)r.StatusCode / 100 == 3 && location != null) next = new Uri(uri, location);
                    }
                }
                catch (WebException e) when (e.Response != null)
                {
                    // 服务器答复了错误码：照样显示该页
                    e.Response.Close();
                }
                catch (Exception)
                {
                    Fail(uri.AbsoluteUri);
                    return;
                }
                if (next == null) break;
                uri = next;
            }
            Raise(() =>
            {
                // Each finished navigation swaps in a new empty document, so elements a caller
                // added to the old one are lost; GeckoFX swaps in the parsed page instead.
                document = new GeckoDocument();
                Navigated?.Invoke(this, new GeckoNavigatedEventArgs(uri));
                DocumentCompleted?.Invoke(this, new GeckoDocumentCompletedEventArgs(uri));
            });
        }
    }

    public class GeckoWindow
    {
        internal GeckoWindow() { }
    }

    public class GeckoNavigatedEventArgs : EventArgs
    {
        internal GeckoNavigatedEventArgs(Uri uri) => Uri = uri;

        public Uri Uri { get; }
    }

    public class GeckoCreateWindowEventArgs : CancelEventArgs
    {
    }
}

namespace Gecko.Events
{
    public class GeckoNavigatingEventArgs : CancelEventArgs
    {
        internal GeckoNavigatingEventArgs(Uri uri) => Uri = uri;

        public Uri Uri { get; }
    }

    public class GeckoDocumentCompletedEventArgs : EventArgs
    {
        internal GeckoDocumentCompletedEventArgs(Uri uri) => Uri = uri;

        public Uri Uri { get; }
    }

    public class GeckoNavigationErrorEventArgs : EventArgs
    {
        internal GeckoNavigationErrorEventArgs(string uri) => Uri = uri;

        public string Uri { get; }
    }
}

namespace Gecko.JQuery
{
    public class JQueryExecutor
    {
        public JQueryExecutor(GeckoWindow window) { }

        /// <summary>没有脚本引擎：脚本不执行，返回 null</summary>
        public object ExecuteJQuery(string jQuery) => null;
    }
}
