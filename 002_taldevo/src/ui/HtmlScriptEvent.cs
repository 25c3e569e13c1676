/*
 * Opens one of three fixed web pages in the system's default handler when page script passes tag
 * 0, 1 or 2; any other tag is ignored.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace taldevo.ui
{
	/// <summary>
	/// ComVisible lets the WPF WebBrowser expose an instance to page script as window.external.
	/// </summary>
	[ComVisible(true)]
	public class HtmlScriptEvent
	{
		public void ExecuteTag(int tag)
		{
			switch (tag)
			{
			case 0:
				Process.Start(this.homeUrl);
				return;
			case 1:
				Process.Start(this.assistantPrivacyUrl);
				return;
			case 2:
				Process.Start(this.privacyUrl);
				return;
			default:
				return;
			}
		}

		private string homeUrl = "http://www.vendor.example/";

		private string assistantPrivacyUrl = "https://developers.assistant.example/documents/Home?type=/api/doc/render_markdown/new/AssistantPrivacy";

		private string privacyUrl = "http://www.vendor.example/mouse/privacy.html";
	}
}
