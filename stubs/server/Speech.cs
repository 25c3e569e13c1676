using System.Collections.Specialized;
using System.Net;
namespace StubServer
{
    public static partial class Program
    {
        static bool Speech(HttpListenerContext ctx, string path, NameValueCollection q, byte[] raw, string auth) => false;
    }
}
