/*
 * Shows one of three bundled HTML documents in a WebBrowser, chosen by the type string "policy",
 * "agreement" or "userplan". After each load the page is zoomed to the screen scale, and its first
 * links are rewritten to call ExecuteTag on the HtmlScriptEvent exposed as window.external, so
 * they open external pages instead of navigating inside the control. If loading the HTML into the
 * control throws, the document is written to a temp file, opened externally, and the window
 * returns to the main page.
 */
using IWshRuntimeLibrary;
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using File = System.IO.File;
using mshtml;

namespace taldevo.ui
{
	public partial class PageWebView : Page
	{
		public PageWebView(MainWindow father, string type)
		{
			this.InitializeComponent();
			this.father = father;
			PageWebView.filePath = "";
			this.CamWeb.LoadCompleted += new System.Windows.Navigation.LoadCompletedEventHandler(this.CamWeb_LoadCompleted);
			this.CamWeb.Navigated += new System.Windows.Navigation.NavigatedEventHandler(this.CamWeb_Navigated);
			this.CamWeb.ObjectForScripting = new HtmlScriptEvent();
			this.type = type;
			this.isSwitch = true;
			try
			{
				if (type != null)
				{
					if (!(type == "policy"))
					{
						if (!(type == "agreement"))
						{
							if (type == "userplan")
							{
								this.CamWeb.NavigateToString(taldevo.Properties.Resources.UserPlan);
							}
						}
						else
						{
							this.CamWeb.NavigateToString(taldevo.Properties.Resources.UserAgreement);
						}
					}
					else
					{
						this.CamWeb.NavigateToString(taldevo.Properties.Resources.PrivacyPolicy);
					}
				}
			}
			catch (Exception ex)
			{
				try
				{
					string dir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Temp\\RalteViaTemp";
					this.GenerateFile(type, dir);
					// An unknown type leaves filePath empty, so this Start throws and the inner
					// catch handles it.
					System.Diagnostics.Process.Start(PageWebView.filePath);
					this.isSwitch = false;
					father.SwitchPage("main");
					Console.WriteLine("[LOAD STATIC WEB] [" + ex.Message + "]");
				}
				catch (Exception ex2)
				{
					Console.WriteLine("[OPEN STATIC WEB] [" + ex2.Message + "]");
				}
			}
		}

		private void CamWeb_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
		{
			// The zoom uses the scale squared: at 1.25 the value is (int)(1.5625*100) = 156.
			Utils.SetZoom(this.CamWeb, (int)(this.dpiX * this.dpiX * 100.0));
			mshtml.IHTMLElementCollection elementsByTagName = (this.CamWeb.Document as HTMLDocument).getElementsByTagName("a");
			// Each case assumes enough links exist: two for policy (tags 0 and 1), one for
			// agreement (tag 2) and userplan (tag 1); these tags must match
			// HtmlScriptEvent.ExecuteTag.
			if (this.type != null)
			{
				if (!(this.type == "policy"))
				{
					if (!(this.type == "agreement"))
					{
						if (this.type != "userplan")
						{
							return;
						}
						((IHTMLElement)elementsByTagName.item(0, Type.Missing)).setAttribute("href", "javascript:window.external.ExecuteTag(1);", 1);
					}
					else
					{
						((IHTMLElement)elementsByTagName.item(0, Type.Missing)).setAttribute("href", "javascript:window.external.ExecuteTag(2);", 1);
					}
				}
				else
				{
					((IHTMLElement)elementsByTagName.item(0, Type.Missing)).setAttribute("href", "javascript:window.external.ExecuteTag(0);", 1);
					((IHTMLElement)elementsByTagName.item(1, Type.Missing)).setAttribute("href", "javascript:window.external.ExecuteTag(1);", 1);
				}
			}
		}

		/// <summary>
		/// Writes the document for type as UTF-8 into dir and records its path in the static
		/// filePath. For an unknown type no path is set, the write throws, and the catch leaves
		/// filePath empty.
		/// </summary>
		public void GenerateFile(string type, string dir)
		{
			string content = "";
			if (!Directory.Exists(dir))
			{
				Directory.CreateDirectory(dir);
			}
			if (type != null)
			{
				if (!(type == "agreement"))
				{
					if (!(type == "policy"))
					{
						if (type == "userplan")
						{
							PageWebView.filePath = dir + "\\UserPlan.html";
							content = taldevo.Properties.Resources.UserPlan;
						}
					}
					else
					{
						PageWebView.filePath = dir + "\\PrivacyPolicy.html";
						content = taldevo.Properties.Resources.PrivacyPolicy;
					}
				}
				else
				{
					PageWebView.filePath = dir + "\\UserAgreement.html";
					content = taldevo.Properties.Resources.UserAgreement;
				}
			}
			try
			{
				byte[] bytes = Encoding.UTF8.GetBytes(content);
				using (FileStream fileStream = new FileStream(PageWebView.filePath, FileMode.Create))
				{
					fileStream.Write(bytes, 0, bytes.Length);
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("[STATIC GENERATE EX] [" + ex.Message + "]");
				PageWebView.filePath = "";
			}
		}

		private void CamWeb_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
		{
			this.SetWebBrowserSilent(this.CamWeb, true);
		}

		/// <summary>
		/// Sets Silent on the ActiveX browser held in the control's private _axIWebBrowser2 field,
		/// which suppresses script error dialogs; if the field is missing or still null, nothing
		/// happens.
		/// </summary>
		private void SetWebBrowserSilent(System.Windows.Controls.WebBrowser webBrowser, bool silent)
		{
			FieldInfo fieldInfo = typeof(System.Windows.Controls.WebBrowser).GetField("_axIWebBrowser2", BindingFlags.Instance | BindingFlags.NonPublic);
			if (fieldInfo != null)
			{
				object value = fieldInfo.GetValue(webBrowser);
				if (value != null)
				{
					value.GetType().InvokeMember("Silent", BindingFlags.SetProperty, null, value, new object[]
					{
						silent
					});
				}
			}
		}

		private void InstallationaClick(object sender, RoutedEventArgs e)
		{
			this.father.SwitchPage("main");
		}

		/// <summary>
		/// Static, so it is shared by all instances; the constructor resets it before each load.
		/// </summary>
		public static string filePath = "";

		private double dpiX = Utils.GetScreenScale();

		private MainWindow father;

		public bool isSwitch = true;

		private string type;
	}
}
