using System.Diagnostics;
using System.Runtime.InteropServices;

namespace taldevo.ui
{
	[ComVisible(true)]
	public class HtmlScriptEvent
	{
		/// <summary>
		/// Tags match the values put into the rewritten hrefs. Unknown tags are ignored.
		/// </summary>
		public void ExecuteTag(int tag)
		{
			switch (tag)
			{
			case 0:
				Process.Start(this.url_0);
				return;
			case 1:
				Process.Start(this.url_1);
				return;
			case 2:
				Process.Start(this.url_2);
				return;
			default:
				return;
			}
		}

		private string url_0 = "http://www.vendor.example/";

		private string url_1 = "https://developers.assistant.example/documents/Home?type=/api/doc/render_markdown/new/AssistantPrivacy";

		private string url_2 = "http://www.vendor.example/mouse/privacy.html";
	}
}
