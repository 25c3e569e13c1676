/*
 * Installs the application into a chosen folder while showing progress. The constructor starts two
 * threads: RunPage scrolls an image carousel while isRun is true, and RunUnpack clears earlier
 * installs and extracts files from an embedded resource. RunUnpack then plays a paced progress
 * sequence, sets registry entries, creates shortcuts, refreshes the shell and switches to the
 * finish page. Both threads touch the UI only through Dispatcher.Invoke, and RunUnpack clears
 * isRun on success and on failure so the carousel thread ends.
 */
using taldevo.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace taldevo.ui
{
	public partial class PageInstalling : Page
	{
		public PageInstalling(MainWindow father, string path)
		{
			// Backslash runs are collapsed before the path is stored, because UnPack joins entry
			// names onto it by plain concatenation.
			path = this.removeDuplicateCharacters(path);
			this.unpackedFiles = new List<string>();
			this.instalPath = path;
			this.father = father;
			this.father.winClose.Visibility = Visibility.Hidden;
			this.InitializeComponent();
			new Thread(new ThreadStart(this.RunPage)).Start();
			new Thread(new ThreadStart(this.RunUnpack)).Start();
		}

		/// <summary>
		/// Collapses each run of backslashes to one: when a second consecutive backslash is seen it
		/// is removed and the scan restarts. For C:\\\a (three backslashes) the backslash at index
		/// 3 is removed twice, giving C:\a; other characters are untouched.
		/// </summary>
		public string removeDuplicateCharacters(string s)
		{
			string result = s;
			int slashCount = 0;
			for (int i = 0; i < result.Length; i++)
			{
				if ("\\" == result.Substring(i, 1))
				{
					slashCount++;
				}
				else
				{
					slashCount = 0;
				}
				if (slashCount > 1)
				{
					result = result.Remove(i, 1);
					i = 0;
					slashCount = 0;
				}
			}
			return result;
		}

		private void RunUnpack()
		{
			this.appCheck();
			if (!Directory.Exists(this.instalPath))
			{
				Directory.CreateDirectory(this.instalPath);
			}
			string unpackResult = this.UnPack(this.instalPath);
			if (!unpackResult.Equals("true"))
			{
				this.father.ShowWarning("安装失败", unpackResult);
				if (App.isDebug)
				{
					App.Error("UnPack err:" + unpackResult);
				}
				// Clearing isRun also stops the carousel thread after the warning.
				this.isRun = false;
				return;
			}
			// Needs Mi Smart Mouse.exe among the unpacked files, or GetVersionInfo throws on this worker
			// thread.
			App.version = FileVersionInfo.GetVersionInfo(this.instalPath + "\\Mi Smart Mouse.exe").ProductVersion;
			// Progress here is paced, not measured: extraction is already done, and each name
			// shows for time*1000/count ms, so the loop lasts about time seconds. With 4 files the
			// bar reads 0, 22, 45, 67, waiting 2000 ms per step.
			for (int i = 0; i < this.unpackedFiles.Count; i++)
			{
				double p = (double)i / this.unpackedFiles.Count * 90.0;
				this.setProgress((int)p, this.unpackedFiles[i]);
				Thread.Sleep(this.time * 1000 / this.unpackedFiles.Count);
			}
			Utils.AddSecurityControllToDir(this.instalPath);
			this.setProgress(95, "添加注册表");
			Utils.AddAppReg(this.instalPath, this.father.isUserPlan ? 1 : 0);
			Thread.Sleep(2000);
			this.setProgress(100, "创建快捷方式");
			Utils.CreateShortcut(this.instalPath);
			Thread.Sleep(2000);
			// SHCNE_ASSOCCHANGED with null items asks the shell to refresh associations and cached
			// icons.
			PageInstalling.SHChangeNotify(PageInstalling.HChangeNotifyEventID.SHCNE_ASSOCCHANGED, PageInstalling.HChangeNotifyFlags.SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);
			this.isRun = false;
			this.father.SwitchPage("finish");
		}

		private void appCheck()
		{
			if (Directory.Exists(App.dataPath))
			{
				Utils.ClearDir(App.dataPath);
			}
			if (Directory.Exists(App.beforPath))
			{
				Utils.DeleteDir(App.beforPath);
				Utils.DeleteAppReg();
				Utils.DeleteRun();
				Thread.Sleep(100);
				Utils.DeleteShortcut();
				Thread.Sleep(100);
			}
		}

		private void offsetPPT(int i)
		{
			this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate()
			{
				this.PPT.ScrollToHorizontalOffset(i);
			}));
		}

		/// <summary>
		/// Advances the carousel 10 pixels every 10 ms, pausing 2.7 s at offsets 0, 500 and 1000.
		/// On reaching 1500, (4-1)*500, it jumps straight back to 0. isRun is checked only between
		/// steps, so a pause in progress still finishes.
		/// </summary>
		private void RunPage()
		{
			int offset = 0;
			int pageCount = 4;
			int pageWidth = 500;
			while (this.isRun)
			{
				if (offset % pageWidth == 0)
				{
					Thread.Sleep(2700);
				}
				offset += 10;
				this.offsetPPT(offset);
				Thread.Sleep(10);
				if (offset == (pageCount - 1) * pageWidth)
				{
					this.offsetPPT(offset = 0);
				}
			}
		}

		private void setProgress(int p, string hint)
		{
			this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate()
			{
				this.Tmp.Text = hint;
				this.Progress.Value = p;
				this.Title.Text = string.Concat(new string[]
				{
					"正在安装（",
					p.ToString(),
					"%），请稍候..."
				});
			}));
		}

		/// <summary>
		/// Extracts each record of the embedded resource into toFolder. A record is a 4-byte
		/// big-endian name length, the name, a 4-byte big-endian data length, then the data; the
		/// loop ends when fewer than 4 bytes remain. Success is the exact string "true", which
		/// RunUnpack compares against; any other result is a message for the warning dialog.
		/// </summary>
		private string UnPack(string toFolder)
		{
			if (toFolder == null || !Directory.Exists(toFolder))
			{
				return "路径未正确配置";
			}
			using (Stream manifestResourceStream = Assembly.LoadFile(Assembly.GetExecutingAssembly().Location).GetManifestResourceStream("taldevo.PackSource.pkres"))
			{
				try
				{
					byte[] lenBuffer = new byte[4];
					while (manifestResourceStream.Read(lenBuffer, 0, lenBuffer.Length) == lenBuffer.Length)
					{
						byte[] nameBuffer = new byte[this.getLen(lenBuffer)];
						if (manifestResourceStream.Read(nameBuffer, 0, nameBuffer.Length) != this.getLen(lenBuffer))
						{
							return "获取名称长度失败...";
						}
						if (manifestResourceStream.Read(lenBuffer, 0, lenBuffer.Length) != lenBuffer.Length)
						{
							return "获取名称失败...";
						}
						// The name is appended to toFolder as is, so it must carry its own leading
						// separator; a \..\tmpfile segment is rewritten to \tmpfile.
						string fileName = Encoding.Default.GetString(nameBuffer, 0, nameBuffer.Length).Replace("\\..\\tmpfile", "\\tmpfile");
						if (!this.ReadFile(manifestResourceStream, toFolder + fileName, this.getLen(lenBuffer)))
						{
							return "获取文件失败:" + Encoding.Default.GetString(nameBuffer, 0, nameBuffer.Length);
						}
					}
				}
				catch (Exception ex)
				{
					return "未知错误..." + ex.Message;
				}
			}
			return "true";
		}

		/// <summary>
		/// Copies exactly len bytes from the resource stream to pathFile, creating its directory
		/// first. A short read returns false, since later records would no longer line up. If the
		/// output file cannot be created and App.isMy(pathFile) is false, the bytes are still read
		/// but discarded, keeping the stream aligned; if it is true, extraction stops.
		/// </summary>
		private bool ReadFile(Stream file, string pathFile, int len)
		{
			bool result;
			try
			{
				Console.WriteLine("正在处理：" + len.ToString() + " " + pathFile);
				FileInfo fileInfo = new FileInfo(pathFile);
				if (!Directory.Exists(fileInfo.Directory.FullName))
				{
					Directory.CreateDirectory(fileInfo.Directory.FullName);
				}
				FileStream fileStream = null;
				try
				{
					fileStream = new FileStream(pathFile, FileMode.Create, FileAccess.ReadWrite);
				}
				catch (Exception)
				{
					if (App.isMy(pathFile))
					{
						return false;
					}
				}
				byte[] buffer = new byte[1024];
				int written = 0;
				while (written < len)
				{
					// Reads min(remaining, 1024): for len 2500 the chunks are 1024, 1024 and 452.
					int count = (len - written > buffer.Length) ? buffer.Length : (len - written);
					if (file.Read(buffer, 0, count) != count)
					{
						try
						{
							if (fileStream != null)
							{
								fileStream.Close();
							}
						}
						catch
						{
						}
						Console.WriteLine("读写失败！");
						return false;
					}
					if (fileStream != null)
					{
						fileStream.Write(buffer, 0, count);
					}
					written += count;
				}
				if (fileStream != null)
				{
					fileStream.Close();
				}
				Utils.AddSecurityControllToFile(pathFile);
				// Only written entries reach unpackedFiles, which drives the progress text.
				this.unpackedFiles.Add(pathFile);
				result = true;
			}
			catch
			{
				return false;
			}
			return result;
		}

		/// <summary>
		/// Reads 4 bytes as a big-endian integer: 00 00 01 02 gives 258.
		/// </summary>
		public int getLen(byte[] lens)
		{
			int value = 0;
			value |= lens[0] << 24;
			value |= lens[1] << 16;
			value |= lens[2] << 8;
			return value | lens[3];
		}

		[DllImport("shell32.dll", EntryPoint = "SHChangeNotify")]
		public static extern void SHChangeNotify(PageInstalling.HChangeNotifyEventID wEventId, PageInstalling.HChangeNotifyFlags uFlags, IntPtr dwItem1, IntPtr dwItem2);

		private MainWindow father;

		/// <summary>
		/// Read by RunPage's thread and cleared by RunUnpack when it finishes or fails.
		/// </summary>
		private bool isRun = true;

		private string instalPath;

		/// <summary>
		/// Seconds over which RunUnpack's paced progress loop spreads its steps.
		/// </summary>
		private int time = 8;

		private List<string> unpackedFiles;

		[Flags]
		public enum HChangeNotifyEventID
		{
			SHCNE_ALLEVENTS = 2147483647,
			SHCNE_ASSOCCHANGED = 134217728,
			SHCNE_ATTRIBUTES = 2048,
			SHCNE_CREATE = 2,
			SHCNE_DELETE = 4,
			SHCNE_DRIVEADD = 256,
			SHCNE_DRIVEADDGUI = 65536,
			SHCNE_DRIVEREMOVED = 128,
			SHCNE_EXTENDED_EVENT = 67108864,
			SHCNE_FREESPACE = 262144,
			SHCNE_MEDIAINSERTED = 32,
			SHCNE_MEDIAREMOVED = 64,
			SHCNE_MKDIR = 8,
			SHCNE_NETSHARE = 512,
			SHCNE_NETUNSHARE = 1024,
			SHCNE_RENAMEFOLDER = 131072,
			SHCNE_RENAMEITEM = 1,
			SHCNE_RMDIR = 16,
			SHCNE_SERVERDISCONNECT = 16384,
			SHCNE_UPDATEDIR = 4096,
			SHCNE_UPDATEIMAGE = 32768
		}

		[Flags]
		public enum HChangeNotifyFlags
		{
			SHCNF_DWORD = 3,
			SHCNF_IDLIST = 0,
			SHCNF_PATHA = 1,
			SHCNF_PATHW = 5,
			SHCNF_PRINTERA = 2,
			SHCNF_PRINTERW = 6,
			SHCNF_FLUSH = 4096,
			SHCNF_FLUSHNOWAIT = 8192
		}
	}
}
