/*
 * Final installer page: its button saves the power and start-at-login choices, then starts a
 * hidden cmd.exe that deletes App.dataPath and opens the desktop shortcut, and finally kills this
 * process.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace taldevo.ui
{
	public partial class PageFinish : Page
	{
		public PageFinish(MainWindow father)
		{
			this.father = father;
			// The close button, hidden while PageInstalling runs, is shown again here.
			this.father.winClose.Visibility = Visibility.Visible;
			this.InitializeComponent();
		}

		private void BtnClisk(object sender, RoutedEventArgs e)
		{
			this.initReg();
			Thread.Sleep(300);
			string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
			StringBuilder param = new StringBuilder();
			// The single ping with a one-second timeout acts only as a delay, so rd runs after
			// this process has been killed below.
			param.Append(" /C ping 1.1.1.1 -n 1 -w 1000 > Nul");
			param.Append(" & rd /s /q \"" + App.dataPath + "\"");
			param.Append(" & explorer.exe \"" + folderPath + "\\小爱鼠标.lnk\"");
			App.Info(param.ToString());
			Process process = new Process();
			ProcessStartInfo processStartInfo = new ProcessStartInfo("cmd.exe", param.ToString());
			processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
			processStartInfo.CreateNoWindow = true;
			process.StartInfo = processStartInfo;
			process.Start();
			App.release();
			Process.GetCurrentProcess().Kill();
		}

		public void initReg()
		{
			bool isChecked = this.StartUp.IsChecked.Value;
			Utils.setPower(this.PowerNote.IsChecked.Value ? 1 : 0);
			if (isChecked)
			{
				Utils.AddRun();
				return;
			}
			Utils.DeleteRun();
		}

		private MainWindow father;
	}
}
