/*
 * Lets page script open one of three fixed web addresses by passing a numeric tag to ExecuteTag,
 * which hands the matching URL to Process.Start.
 */
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;//interface com
using System.Diagnostics;
namespace taldevo.ui
{
    /// <summary>
    /// ComVisible exposes the public members to COM callers, so script can call ExecuteTag.
    /// </summary>
    [ComVisible(true)]
    public class HtmlScriptEvent
    {
        /*
            * js 脚本通过 ExecuteTag 调用不同的方法
            * */
        public void ExecuteTag(int tag)
        {
            // Tags 0, 1 and 2 each open one URL; any other tag matches no case and does nothing.
            switch (tag)
            {
                case 0:
                    Process.Start(cylerenUrl);
                    break;
                case 1:
                    Process.Start(userAgreementUrl);
                    break;
                case 2:
                    Process.Start(privacyUrl);
                    break;
            }
        }

        /// <summary>
        /// 首页
        /// </summary>
        private string cylerenUrl = "http://www.vendor.example/";

        private string userAgreementUrl = "https://privacy.brand.example/assistant-sdk/zh_CN/";

        private string privacyUrl = "http://www.vendor.example/mouse/privacy.html";
    }
}
