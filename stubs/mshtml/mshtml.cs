// Stand-in for the Microsoft.mshtml COM interop assembly: only the members the installer calls.
// Each interface asks the WebBrowser's document for IDispatch and is InterfaceIsIDispatch without DispIds,
// so every call reaches the real document late-bound, by member name (IDispatch::GetIDsOfNames, then Invoke).
using System.Runtime.InteropServices;

namespace mshtml
{
    [ComImport, Guid("00020400-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface HTMLDocument
    {
        IHTMLElementCollection getElementsByTagName(string v);
    }

    [ComImport, Guid("00020400-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLElementCollection
    {
        object item(object name, object index);
    }

    [ComImport, Guid("00020400-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLElement
    {
        void setAttribute(string strAttributeName, object AttributeValue, int lFlags);
    }
}
