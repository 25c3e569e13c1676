/*
 * A WPF grid control that wraps a text box and changes its behaviour according to a mode string
 * kept in Tag, which SetType picks from a display label. InputTextBox.Tag usually mirrors that
 * mode, but it also carries short-lived states such as "error", "setimg", "errorSetimg" and
 * "DelBTN", which the handlers check and reset. In "app" mode it scans the Start Menu folders for
 * .exe and .lnk entries and offers them in a combo box filtered by the typed text. In "miot" mode
 * it builds a two-level popup from the UserManager device data, and a background thread fetches an
 * intention string for the chosen command. The check methods write a message into errHint, switch
 * the box to an error state and return true when the input is rejected. Two events report delete
 * clicks and when a native file dialog opens and closes.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Text.RegularExpressions;

namespace taldevo.ui
{
	public partial class CustomTextBox : Grid
	{
		/// <summary>
		/// Raised by the delete button with the name "DelBTN" and this box's index.
		/// </summary>
		public delegate void OnCustomTextBoxClick(string evt, object obj);
		public event OnCustomTextBoxClick onCustomTextBoxClick;
		/// <summary>
		/// Raised with true before a file or folder dialog opens, and with false about 500 ms after
		/// it closes, from a worker thread.
		/// </summary>
		public delegate void OnCustomTextisDialog(bool isDialog);
		public event OnCustomTextisDialog onCustomTextisDialog;

		public List<FileInfo> appList;
		/// <summary>
		/// Keeps the first non-empty text given to SetType for each label, so a later call with
		/// empty text can restore it; Clear empties it.
		/// </summary>
		private Dictionary<string, string> OldValue = new Dictionary<string, string>();
		public string Text { get { return this.InputTextBox.Text; } set { this.InputTextBox.Text = value; } }
		/// <summary>
		/// Sent with the delete event; SetIndex marks the delete button "hold" when the value is
		/// greater than 0.
		/// </summary>
		public int index;
		/// <summary>
		/// The chosen application file; GetAppPath returns its full path while the box is in the
		/// "setimg" state.
		/// </summary>
		public FileInfo tmpInfo;
		private UserManager UM;
		public XaMiot_devices_DeviceData choseDevice;
		public string choseContent;
		/// <summary>
		/// Maps a device's real_did to the raw JSON fragments of its commands, as built by
		/// RegexDeviceDictionary.
		/// </summary>
		public Dictionary<string, List<string>> devicesDic;
		/// <summary>
		/// checkExe treats null as still loading and an empty string as nothing chosen.
		/// </summary>
		public string Intention_str;
		/// <summary>
		/// Shared countdown of 10 ms ticks that run2check threads decrement; each keystroke in
		/// "app" mode resets it to 5.
		/// </summary>
		private int time;
		public CustomTextBox()
		{
			InitializeComponent();
			UM = UserManager.Entity();
			this.appList = new List<FileInfo>();
		}

		public CustomTextBox(string type, int index, int width)
		{
			InitializeComponent();
			UM = UserManager.Entity();
			// The raw type string is stored on both the control and the inner text box until
			// SetType replaces it.
			InputTextBox.Tag = this.Tag = type;
			this.Width = width;
			this.HorizontalAlignment = HorizontalAlignment.Left;
			this.appList = new List<FileInfo>();
			this.SetIndex(index);
		}

		public void SetType(string type, string text)
		{
			// Only the first non-empty text is remembered for a label; later values do not
			// overwrite it.
			if (!string.IsNullOrEmpty(text) && !OldValue.ContainsKey(type))
			{
				OldValue.Add(type, text);
			}
			if(string.IsNullOrEmpty(text) && OldValue.ContainsKey(type))
			{
				text = OldValue[type];
			}
			// Reset to the default margin here; path-like modes widen it further down.
			Scroll.Margin = new Thickness(2);
			switch (type)
			{
				case "一句话回复":
					this.Tag = "answer";
					break;

				case "输入文本":
					this.Tag = "input";
					break;

				case "打开网页":
					this.Tag = "web";
					break;

				case "NewExecute":
					this.Tag = "unEnable";
					break;

				case "打开文件":
					this.Tag = "file";
					break;

				case "打开文件夹":
					this.Tag = "folder";
					break;

				case "打开软件":
					this.Tag = "app";
					// A stored path that still exists is shown as its file name without the
					// extension, so "C:\Tools\Foo.exe" becomes "Foo". A missing path gets a
					// placeholder text and icon, but the box still enters "setimg". Empty text
					// opens the chooser instead.
					if (!string.IsNullOrEmpty(text))
					{
						InputTextBox.Tag = AppIcon.Tag = this.Tag = "setimg";
						if (File.Exists(text))
						{
							this.tmpInfo = new FileInfo(text);
							UIHelper.setPathIconToImage(text, this.AppIcon);
							text = Path.GetFileName(text).Replace(".exe", "").Replace(".lnk", "");
						}
						else
						{
							text = "应用已不存在/未选择";
							this.AppIcon.Source = UIHelper.initImgSource("/res/image/TrainingPlan_NoExe_Icon.png");
						}
					}
					else
					{
						initAppChoseComboBox();
						showAppChoseComboBox();
					}
					break;

				case "智能家居":
					this.Tag = "miot";
					this.Intention_str = text;
					if (string.IsNullOrEmpty(text))
					{
						InitMiot1stListBox();
					}
					else
					{
						// The text is a JSON list of intentions. The box shows the first device
						// name and the query of the first intention, such as "Lamp/turn on", while
						// Intention_str keeps the raw JSON that checkExe requires.
						List<XaMiot_Device_Intention> intentions = Newtonsoft.Json.JsonConvert.DeserializeObject<List<XaMiot_Device_Intention>>(text);
						text = intentions[0].to_operate_alias_devices[0].name + "/" + intentions[0].query;
					
						App.Debug("编辑的意图:" + this.Intention_str);
					}
					break;

				default:
					this.Tag = type;
					break;
			}

			if (this.Tag.ToString() == "app" || this.Tag.ToString() == "setimg" || 
				this.Tag.ToString() == "file" || this.Tag.ToString() == "folder")
			{
				// Leaves 30 px on the right for the app, file and folder modes.
				Scroll.Margin = new Thickness(2, 2, 30, 2);
			}

			this.InputTextBox.Tag = this.Tag;
			// Text is assigned last, so the TextChanged handler it triggers already sees the final
			// Tag.
			this.Text = text;

		}

		public void SetIndex(int index)
		{
			this.index = index;
			if (index > 0)
			{
				DelBTN.Tag = "hold";
			}
		}

		private void InputTextChanged(object sender, TextChangedEventArgs e)
		{
			// Any edit clears a previous error state.
			if ((string)InputTextBox.Tag == "error")
			{
				InputTextBox.Tag = this.Tag;
			}

			if (this.Text.Length == 0)
			{
				// The "DelBTN" marker survives this line, so the check below can consume it and
				// return early.
				InputTextBox.Tag = ((string)InputTextBox.Tag != "DelBTN") ? this.Tag : InputTextBox.Tag;
				this.AppChose.IsDropDownOpen = false;
				switch ((string)this.Tag)
				{
					case "app":
						this.AppChose.IsDropDownOpen = true;
						initAppChoseComboBox();
						showAppChoseComboBox();
						break;

					case "miot":
						InitMiot1stListBox();
						break;
				}

				if ((string)InputTextBox.Tag == "DelBTN")
				{
					InputTextBox.Tag = this.Tag;
					return;
				}
			}
			else if ((string)this.Tag == "app")
			{
				// While an app is already chosen, edits start no new lookup. Otherwise a thread
				// waits for a pause in typing and then refreshes the list.
				if ((string)InputTextBox.Tag != "setimg")
				{
					this.time = 5;
					new Thread(run2check) { IsBackground = true }.Start();
				}
				
			}
			else if ((string)this.Tag == "names")
			{
				// Live checks only run near the limit; see checkString.
				checkString(10, false);
			}
			else if ((string)this.Tag == "answer")
			{
				checkString(1000, false);
			}
			if((string)this.Tag == "query")
			{
				checkString(20, false);
				LenLimat.Content = this.Text.Length.ToString() + "/20";
			}

			// Typed text without "/" is wiped, so only values picked as "device/command" remain.
			if((string)this.Tag == "miot" && !Text.Contains("/"))
			{
				this.Text = "";
			}

			if(this.Tag == "input")
			{
				if(Text.Length > 1000)
				{
					InputTextBox.Tag = "error";
					errHint.Content = "最多输入1000个字符";
				}
				else
				{
					InputTextBox.Tag = "input";
					errHint.Content = "";
				}
			}

			// Keeps the caret end visible in long or multi-line content.
			if(Text.Length > 0)
			{
				InputTextBox.ScrollToEnd();
			}
		}

		/// <summary>
		/// Handles the two image buttons by name. Search reopens the mode's chooser, and DelBTN
		/// empties the box and raises the delete event. Exceptions are only logged.
		/// </summary>
		public void BtnClick(object btn, MouseButtonEventArgs e)
		{
			try
			{
				switch (((Image)btn).Name)
				{
					case "Search":
						switch (this.Tag as string)
						{
							case "app":
							case "setimg":
							case "errorSetimg":
								initAppChoseComboBox();
								showAppChoseComboBox();
								break;

							case "file":
								onCustomTextisDialog?.Invoke(true);
								System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
								openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
								openFileDialog.Multiselect = false;
								openFileDialog.Title = "请选择文件";
								openFileDialog.Filter = "所有的文件(*.*)|*.*";
								if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
								{
									this.Text = openFileDialog.FileName;
								}
								// Lowers the dialog flag after a short delay on a separate thread.
								new System.Threading.Thread(() =>
								{
									System.Threading.Thread.Sleep(500);
									onCustomTextisDialog?.Invoke(false);
								}).Start();
								break;
							case "folder":
								onCustomTextisDialog?.Invoke(true);
								System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
								if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
								{
									this.Text = folderBrowserDialog.SelectedPath;
								}
								new System.Threading.Thread(() =>
								{
									System.Threading.Thread.Sleep(500);
									onCustomTextisDialog?.Invoke(false);
								}).Start();
								break;

							case "miot":
								InitMiot1stListBox();
								break;

						}
						break;
					case "DelBTN":
						// Deleting a chosen app returns the box to plain "app" mode.
						this.Tag = (this.Tag.ToString() == "setimg" || this.Tag.ToString() == "errorSetimg") ? "app" : this.Tag;
						// The marker tells InputTextChanged to restore the mode tag and stop once
						// the text becomes empty.
						InputTextBox.Tag = "DelBTN";
						Text = "";
						LenLimat.Content = "0/20";
						onCustomTextBoxClick?.Invoke(((Image)btn).Name, index);
						break;
				}
			}
			catch (Exception e2)
			{
				App.Debug("[CUSTOM TEXT BOX]"+e2.Message);
			}
		}

		/// <summary>
		/// Backspace in a picked "miot" or "setimg" value clears the whole entry instead of one
		/// character, because those values are only valid when chosen from a list. InputTextBox.Tag
		/// is what decides this.
		/// </summary>
		private void InputTextKeyDown(object sender, KeyEventArgs e)
		{
			TextBox input = sender as TextBox;
			if (e.Key == Key.Back)
			{
				if((string)input.Tag == "miot")
				{
					this.choseContent = null;
					this.Intention_str = null;
					Text = "";
				}
				if ((string)input.Tag == "setimg" || (string)input.Tag == "errorSetimg")
				{
					this.tmpInfo = null;
					this.Tag = input.Tag = "app";
					Text = "";
				}
			}
		}

		/// <summary>
		/// Clicking the box itself opens the same dialogs as the Search button; here the folder
		/// dialog is rooted at the desktop.
		/// </summary>
		private void InputTextDown(object sender, MouseButtonEventArgs e)
		{
			if ((string)this.Tag == "file")
			{
				onCustomTextisDialog?.Invoke(true);
				System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
				openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
				openFileDialog.Multiselect = false;
				openFileDialog.Title = "请选择文件";
				openFileDialog.Filter = "所有的文件(*.*)|*.*";
				if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					this.Text = openFileDialog.FileName;
				}
				new System.Threading.Thread(() =>
				{
					System.Threading.Thread.Sleep(500);
					onCustomTextisDialog?.Invoke(false);
				}).Start();
			}
			else if ((string)this.Tag == "folder")
			{
				onCustomTextisDialog?.Invoke(true);
				System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
				folderBrowserDialog.RootFolder = System.Environment.SpecialFolder.DesktopDirectory;
				if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					this.Text = folderBrowserDialog.SelectedPath;
				}
				new System.Threading.Thread(() =>
				{
					System.Threading.Thread.Sleep(500);
					onCustomTextisDialog?.Invoke(false);
				}).Start();
			}
		}

		private void InputTextPreDown(object sender, MouseButtonEventArgs e)
		{
			switch (this.Tag as string)
			{
				case "miot":
					this.InitMiot1stListBox();
					break;

				default:
					break;
			}
		}

		private void InputTextSelectionChanged(object sender, RoutedEventArgs e)
		{
			// Forwards the selected text to App.radioEvent under the given code.
			App.radioEvent(1045, ((TextBox)sender).SelectedText);
		}

		private void MiotPopupDown(object sender, MouseButtonEventArgs e)
		{
			MiotPopup.IsOpen = false;
		}


		/// <summary>
		/// Hovering a device row highlights it alone and fills the second column with that device's
		/// commands from devicesDic, keyed by real_did. A device with no entry, or an empty list,
		/// gets a single unsupported row instead.
		/// </summary>
		private void MiotFirstEnter(object sender, EventArgs e)
		{
			Grid g = sender as Grid;
			foreach (Grid _g in this.First.Children)
			{
				if (_g != g)
				{
					_g.Background = (Brush)new BrushConverter().ConvertFrom(@"#FFF");
				}
			}
			g.Background = (Brush)new BrushConverter().ConvertFrom(@"#992B8DFF");
			this.choseDevice = g.Tag as XaMiot_devices_DeviceData;
			this.Second.Children.Clear();
			if (this.devicesDic.Keys.Contains(choseDevice.real_did) && this.devicesDic[this.choseDevice.real_did].Count != 0)
			{
				foreach (string str in this.devicesDic[this.choseDevice.real_did])
				{
					try
					{
						AddMiotItem(str, this.Second);
					}
					catch (Exception)
					{
						// A fragment that fails to parse, even with the retry in AddMiotItem, is
						// logged and skipped.
						App.Debug("REGEX FAILED PATTERN:" + str);
					}
				}
			}
			else
			{
				AddMiotItem("Load_Fail", this.Second);
				App.Debug("REAL DID read analysis: " + choseDevice.real_did);
			}

			// Hover and click handlers go only on rows whose text is neither empty nor the
			// unsupported message, so those rows cannot be chosen.
			foreach (Grid g2 in this.Second.Children)
			{

				try
				{
					foreach (var item in g2.Children)
					{
						string type = ((TextBlock)item).Text;
						if (type != null)
						{
							switch (type)
							{
								case "":
									continue;
								case "当前设备尚不支持":
									continue;
							}
						}

						g2.MouseEnter += MiotLv2GridEnter;
						g2.MouseLeave += MiotLv2GridLeave;
						g2.MouseLeftButtonDown += MiotLv2GridDown;
					}
				}
				catch (Exception ex)
				{
					App.Debug("LV2:" + ex.Message);
				}

			}

			// Adds or removes row definitions until there is one per command row.
			while (this.Second.RowDefinitions.Count != this.Second.Children.Count)
			{
				if (this.Second.RowDefinitions.Count < this.Second.Children.Count)
				{
					this.Second.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				}
				if (this.Second.RowDefinitions.Count > this.Second.Children.Count)
				{
					this.Second.RowDefinitions.RemoveAt(0);
				}
			}

			if (this.Second.Children.Count > 0)
			{
				this.Second_Grid.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// The row's Tag holds the command JSON. The box shows "device/content", and a background
		/// thread calls Load_Intention_Device repeatedly until it returns non-null. Until then
		/// Intention_str stays null, so checkExe asks the user to save again.
		/// </summary>
		private void MiotLv2GridDown(object sender, MouseButtonEventArgs e)
		{
			this.Intention_str = null;
			Grid g = sender as Grid;
			this.choseContent = g.Tag as string;
			this.InputTextBox.Text = choseDevice.name + "/" + JsonConvert.DeserializeObject<XaMiot_Content_details>(choseContent).content;
			MiotPopup.IsOpen = false;
			new Thread(() =>
			{
				while (this.Intention_str == null)
				{
					this.Intention_str = HttpHelper.Load_Intention_Device(this.choseDevice, this.choseContent, AsrManager.Entity().getToken());
				}
			}).Start();
		}

		private void MiotLv2GridLeave(object sender, MouseEventArgs e)
		{
			Grid g = sender as Grid;
			g.Background = (Brush)new BrushConverter().ConvertFrom(@"#FFF");
		}

		private void MiotLv2GridEnter(object sender, MouseEventArgs e)
		{
			Grid g = sender as Grid;
			g.Background = (Brush)new BrushConverter().ConvertFrom(@"#992B8DFF");
		}

		/// <summary>
		/// Resetting SelectedIndex to -1 lets the same item fire SelectionChanged again next time.
		/// The resulting change event has no ComboBoxItem, so the pattern check below ignores it.
		/// </summary>
		private void DropDownClosed(object sender, EventArgs e)
		{
			AppChose.Visibility = Visibility.Hidden;
			AppChose.SelectedIndex = -1;
		}

		private void AppChoceSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (AppChose.SelectedItem is ComboBoxItem item)
			{
				tmpInfo = item.Tag as FileInfo;
				// Setting "setimg" before the text stops InputTextChanged from starting another
				// lookup.
				InputTextBox.Tag = AppIcon.Tag = "setimg";

				UIHelper.setPathIconToImage(tmpInfo.FullName, AppIcon);
				InputTextBox.Text = item.Content as string;
			}
		}

		/// <summary>
		/// Rebuilds appList from the per-user and the all-users Start Menu trees, searched
		/// recursively, and then sorts the list by file name. Any exception is swallowed.
		/// </summary>
		public void initAppChoseComboBox()
		{
			try
			{
				appList.Clear();
				string prefix = @"C:\ProgramData\Microsoft\Windows\Start Menu\";
				string personPrefix = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
				personPrefix += @"\Microsoft\Windows\Start Menu\";
				List<string> pths = new List<string>();
				if (Directory.Exists(personPrefix))
				{
					pths.AddRange(Directory.GetFileSystemEntries(personPrefix));
				}
				if (Directory.Exists(prefix))
				{
					pths.AddRange(Directory.GetFileSystemEntries(prefix));
				}
				foreach (string _pths in pths)
				{
					FindByShortCuts(_pths);
				}

				appList = appList.OrderBy((FileInfo it) => { return it.Name; }).ToList();
			}
			catch
			{

			}
		}

		/// <summary>
		/// Lists the apps whose file name contains the trimmed text, ignoring case and with
		/// apostrophes removed; "note" matches "Notepad.lnk". When nothing matches, every app is
		/// listed. The drop-down opens only if there are items.
		/// </summary>
		public void showAppChoseComboBox()
		{
			AppChose.Visibility = Visibility.Visible;

			AppChose.Items.Clear();

			foreach (FileInfo info in appList)
			{


				if (info.Name.ToLower().Contains(this.Text.Trim().ToLower().Replace("'", "")))
				{
					ComboBoxItem com = new ComboBoxItem {
						Tag = info,
						Content = info.Name.Replace(".exe", "").Replace(".lnk", "")
					};
					
					AppChose.Items.Add(com);
				}
			}
			if (AppChose.Items.Count == 0)
			{
				foreach (FileInfo info in appList)
				{
					ComboBoxItem com = new ComboBoxItem{
						Tag = info,
						Content = info.Name.Replace(".exe", "").Replace(".lnk", "")
					};
					AppChose.Items.Add(com);
				}
			}
			AppChose.IsDropDownOpen = AppChose.HasItems;
		}

		/// <summary>
		/// Files are kept only when their name ends in ".exe" or ".lnk", compared case-sensitively.
		/// Anything else is treated as a directory and searched, and folders that cannot be read
		/// are skipped.
		/// </summary>
		public void FindByShortCuts(string file)
		{
			if (File.Exists(file))
			{
				FileInfo info = new FileInfo(file);
				if (info.Name.EndsWith(".exe") || info.Name.EndsWith(".lnk"))
				{
					this.appList.Add(info);
				}
			}
			else
			{
				try
				{
					foreach (string dir in Directory.GetFileSystemEntries(file))
					{
						FindByShortCuts(dir);
					}
				}
				catch
				{

				}
			}
		}


		//获取APP真实路径
		public string GetAppPath()
		{
			if (this.InputTextBox.Tag.Equals("setimg") && this.tmpInfo != null)
			{
				return this.tmpInfo.FullName;
			}
			return this.Text;
		}

		/// <summary>
		/// Compares each app name without its extension to the trimmed input, case-sensitively. The
		/// first match becomes tmpInfo.
		/// </summary>
		private bool isAppHave(string name)
		{
			foreach (FileInfo appInfo in appList)
			{
				if (appInfo.Name.Replace(".exe", "").Replace(".lnk", "") == name.Trim())
				{
					this.tmpInfo = new FileInfo(appInfo.FullName);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Reloads the device data. When it is present, rebuilds devicesDic and preselects the
		/// device whose name starts the current text; with empty text nothing is preselected.
		/// </summary>
		public XaMiot initMiot()
		{
			XaMiot UM_XaMiot = UserManager.Entity().reGetMiot();
			if (UM_XaMiot != null)
			{
				devicesDic = RegexDeviceDictionary();
				foreach (XaMiot_devices xa in UM.xaMiot.devices)
				{
					if (string.IsNullOrEmpty(this.Text))
					{
						break;
					}
					if (this.Text.StartsWith(xa.device.name))
					{
						choseDevice = xa.device;
						break;
					}

				}
			}
			return UM_XaMiot;
		}

		/// <summary>
		/// Opens the device popup with StaysOpen set, so it survives the click that opened it, and
		/// lists one hover row per device. With no devices, or with data still missing, it shows an
		/// error instead and closes the popup. A counter thread turns StaysOpen off later.
		/// </summary>
		public void InitMiot1stListBox()
		{
			this.Second_Grid.Visibility = Visibility.Hidden;
			try
			{
				this.MiotPopup.IsOpen = true;
				this.MiotPopup.StaysOpen = true;
				this.First.Children.Clear();
				initMiot();
				if (UM.xaMiot != null)
				{
					if (UM.xaMiot.devices.Count != 0)
					{
						foreach (XaMiot_devices xa in UM.xaMiot.devices)
						{
							try
							{
								this.First.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
								TextBlock _name = new TextBlock()
								{
									Text = xa.device.name,
									Margin = new Thickness(20, 0, 0, 0),
									VerticalAlignment = VerticalAlignment.Center,
									FontSize = 14
								};
								Grid _g = new Grid();
								_g.Height = 30;
								_g.VerticalAlignment = VerticalAlignment.Center;
								_g.Margin = new Thickness(6, 0, 0, 0);
								_g.Tag = xa.device;
								_g.Children.Add(_name);
								_g.MouseEnter += MiotFirstEnter;

								Grid.SetRow(_g, this.First.Children.Count);
								this.First.Children.Add(_g);
							}
							catch (Exception ex)
							{
								App.Debug(ex.StackTrace);
								App.Debug(ex.Message);
							}
						}
					}
					else
					{
						this.errHint.Content = "没有发现可以操作的设备，快去米家app添加吧";
						InputTextBox.Tag = "error";
						this.MiotPopup.IsOpen = false;
					}
				}
				else
				{
					this.errHint.Content = "正在获取智能家居，请稍后";
					InputTextBox.Tag = "error";
					this.MiotPopup.IsOpen = false;
				}
				new Thread(Popup_StaysopenCounter).Start();

			}
			catch (Exception ex)
			{
				App.Error("initMiotComboBox Fail" + ex.Message);
			}
		}

		/// <summary>
		/// "Load_Fail" produces an unsupported row with no Tag. Other strings are parsed as command
		/// JSON, and the fragment is retried with "}}" appended, since the detail pattern can stop
		/// before the closing braces. The row index is the current child count.
		/// </summary>
		public void AddMiotItem(string str/*Regex*/, Grid targetGrid)
		{
			Grid g = new Grid();
			g.Height = 30;
			TextBlock _name = new TextBlock();
			if (str != null && str == "Load_Fail")
			{
				_name.Text = "当前设备尚不支持";
			}
			else
			{
				try
				{
					_name.Text = JsonConvert.DeserializeObject<XaMiot_Alias_Content_details>(str).content;
					g.Tag = str;
				}
				catch (Exception)
				{
					_name.Text = JsonConvert.DeserializeObject<XaMiot_Alias_Content_details>(str + "}}").content;
					g.Tag = str + "}}";
				}
			}
			_name.Margin = new Thickness(20, 0, 10, 0);
			_name.VerticalAlignment = VerticalAlignment.Center;
			_name.FontSize = 14;
			g.Children.Add(_name);
			Grid.SetRow(g, targetGrid.Children.Count);
			g.VerticalAlignment = VerticalAlignment.Center;
			targetGrid.Children.Add(g);
			g.Margin = new Thickness(10, 0, 0, 0);
		}

		public void Clear()
		{
			// "clear" replaces the mode until SetType is called again.
			InputTextBox.Tag = this.Tag = "clear";
			this.errHint.Content = "";
			this.Text = "";
			OldValue.Clear();
		}

		/// <summary>
		/// Spins until the shared countdown reaches zero, then on the UI thread, at idle priority,
		/// loads the app list if it is empty and opens the filtered drop-down.
		/// </summary>
		private void run2check()
		{
			while (this.time-- > 0)
			{
				Thread.Sleep(10);
			}

			this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new ThreadStart(() =>
			{
				if (this.appList.Count == 0)
				{
					initAppChoseComboBox();
				}
				showAppChoseComboBox();
				AppChose.IsDropDownOpen = true;
			}));
		}

		/// <summary>
		/// Returns true when the input is rejected. A message already shown in the error state is
		/// carried forward, so the value stays rejected unless a later rule replaces the message.
		/// Empty text always fails. Quotes around a path are stripped in file, app and folder
		/// modes, so "\"C:\a.txt\"" is checked as C:\a.txt.
		/// </summary>
		public bool checkExe()
		{
			string text = null;
			if (this.InputTextBox.Tag.Equals("error"))
			{
				text = (string)this.errHint.Content;
			}
			if(this.Text == "")
			{
				text = "内容不能为空";
			}
			else
			{
				if (this.Text.StartsWith("\"") && this.Text.EndsWith("\""))
				{
					if (this.Tag == "file" || this.Tag == "app" || this.Tag == "folder")
					{
						this.Text = this.Text.Replace("\"", "");
					}
				}
				switch (this.Tag as string)
				{
					case "answer":
						// checkString sets the error state itself, so this returns without the
						// styling below.
						if (checkString(1000, true))
						{
							return true;
						}
						break;

					case "input":
						if (Text.Length > 1000)
						{
							text = "最多输入1000个字符";
						}
						break;

					case "app":
						// A typed name becomes valid only if it matches a scanned app, which
						// switches the box to "setimg" and loads the icon.
						if (!isAppHave(this.Text))
						{
							text = "不支持该应用";
						}
						else
						{
							InputTextBox.Tag = "setimg";
							UIHelper.setPathIconToImage(tmpInfo.FullName, AppIcon);
						}
						break;

					case "setimg":
						// Accepted unless the text is the missing-app placeholder and no file can
						// be found for it.
						if (this.Text != "应用已不存在/未选择" && (this.tmpInfo != null || this.isAppHave(this.Text)))
						{

						}
						else
						{
							text = "不支持该应用";
						}
						break;
					case "file":
						// Besides existence, the check rejects a path with a leading space or a
						// space before a backslash.
						if (!File.Exists(this.Text) || this.Text.Contains(" \\") || this.Text.StartsWith(" "))
						{
							text = "文件路径无法识别";
						}
						break;

					case "web":
						if (!Utils.CheckUrl(this.Text))
						{
							text = "未包含正确的URL格式";
						}
						break;

					case "miot":
						if (this.Intention_str == null)
						{
							text = "正在连接智能家居，请重新保存";
						}else
						if(this.Intention_str.Length == 0)
						{
							text = "尚未选择智能家居";
						}
						break;

					case "folder":
						if (!Directory.Exists(this.Text) || this.Text.Contains(" \\") || this.Text.StartsWith(" "))
						{
							text = "文件夹路径无法识别";
						}
						break;

				}
			}

			if (text != null)
			{
				// The error style follows the mode, so "setimg" keeps its icon variant and
				// "unEnable" has its own error state.
				switch (this.Tag.ToString())
				{
					case "setimg":
						InputTextBox.Tag = "errorSetimg";
						break;

					case "unEnable":
						InputTextBox.Tag = "unEnableError";
						break;
					default:
					InputTextBox.Tag = "error";
					break;
				}
				errHint.Content = text;
				AppChose.IsDropDownOpen = false;
			}
			else
			{
				// On success, a chosen app keeps its "setimg" state.
				if (InputTextBox.Tag != "setimg")
				{
					InputTextBox.Tag = this.Tag;
				}
			}

			return text != null;
		}

		/// <summary>
		/// Returns true when the shortcut name is invalid or taken. It first applies the
		/// 10-character rules. Names in SET.ShortcutXa or SET.ShortcutSystem are always taken. Any
		/// other name is taken when a shortcut with the same title, ignoring case, has a type other
		/// than opSkill.id.
		/// </summary>
		public bool checkShortcut(List<ShortcutViewBuild> shortcuts, Skill opSkill)
		{
			bool isNameTaken = false;
			if (checkString(10, true))
			{
				return true;
			}
			if(!SET.ShortcutXa.Contains(Text) && !SET.ShortcutSystem.Contains(Text))
			{
				foreach (ShortcutViewBuild item in shortcuts)
				{
					if (item != null && item.title.ToLower() == Text.ToLower())
					{
						if(opSkill == null || item.type != opSkill.id)
							isNameTaken = true;
					}
				}
			}
			else
			{
				isNameTaken = true;
			}

			if (isNameTaken)
			{
				InputTextBox.Tag = "error" ;
				errHint.Content = "捷径名称已存在";
			}
			else
			{
				InputTextBox.Tag = this.Tag;
			}

			return isNameTaken;
		}

		/// <summary>
		/// Returns true and shows the first failing rule's message when the text is rejected.
		/// Outside submit, checks start only once the length reaches len - 1, so with len 10 a
		/// 9-character text is the first one checked. Length counts UTF-16 units. Allowed
		/// characters are ASCII letters, digits and the CJK ideograph range, plus whitespace except
		/// in "names" mode.
		/// </summary>
		public bool checkString(int len,bool isSubmit)
		{
			string str = null;
			if(Text.Length < len - 1 && !isSubmit)
			{
				return false;
			}
			if (Text == "")
			{
				str = "内容不能为空";
			}
			else if ((this.Tag.ToString() == "answer" ||
				this.Tag.ToString() == "query" ||
				this.Tag.ToString() == "names") && this.Text.Trim() == "")
			{
				str = "内容不能为空";
			}else if (Text.Count() > len)
			{
				str = "最多输入" + len + "个字符";
			}
			else if (this.Tag.ToString() == "names" && !Regex.IsMatch(Text, @"^[a-zA-Z0-9一-龥]+$"))
			{
				str = "内容包含特殊字符";
			}
			else if (!Regex.IsMatch(Text, @"^[a-zA-Z0-9一-龥\s]+$"))
			{
				str = "内容包含特殊字符";
			}
			else if (Regex.IsMatch(Text, @"\p{Cs}"))
			{
				str = "内容包含表情字符";
			}


			if (str != null)
			{
				InputTextBox.Tag = "error";
				this.errHint.Content = str;
			}
			else
			{
				InputTextBox.Tag = this.Tag;
			}

			return str != null;

		}

		/// <summary>
		/// Returns true at once if the box is already in error. Otherwise it applies the
		/// 20-character and character-set rules, then compares the text, ignoring case, with every
		/// trigger item of every skill except opskill. A duplicate overrides any earlier message.
		/// </summary>
		public bool checkQuery(List<Skill> skills, Skill opskill)
		{
			if((string)InputTextBox.Tag == "error")
			{
				return true;
			}
			string str = null;
			if (Text == "")
			{
				str = "内容不能为空";
			}
			else if (Text.Count() > 20)
			{
				str = "最多输入" + 20 + "个字符";
			}
			else if (!Regex.IsMatch(Text, @"^[a-zA-Z0-9一-龥]+$"))
			{
				str = "内容包含特殊字符";
			}
			foreach (Skill skill in skills)
			{
				if (opskill == null || opskill.id != skill.id)
				{
					foreach (Query_Items query_item in skill.trigger.items)
					{
						if(query_item != null && query_item.value.ToLower() == this.Text.ToLower())
						{
							InputTextBox.Tag = "error";
							str = "已存在相同的问法";
						}
					}
				}
			}

				if (str != null)
			{
				InputTextBox.Tag = "error";
				this.errHint.Content = str;
			}
			else
			{
				InputTextBox.Tag = this.Tag;
			}
			return str != null;
		}

		/// <summary>
		/// Cuts origin_String into one chunk per device, running from {"name":" to "icon", and
		/// pairs the i-th chunk with devices[i]. Command fragments come from that chunk's
		/// alias_instructions section. The key is the device's real_did, or the did found in the
		/// chunk when real_did is an empty string. For a repeated key the first list is kept.
		/// </summary>
		public Dictionary<string, List<string>> RegexDeviceDictionary()
		{
			this.devicesDic = new Dictionary<string, List<string>>();
			Regex RegexExample = new Regex("(?:\\{\"name\":\").*?(\"icon\")");//1st str
			Regex RegexName = new Regex("(?<=\\{\"name\":\")[^\\[\\]]+(?=\",\"type\")", RegexOptions.Multiline | RegexOptions.Singleline);
			Regex RegexDid = new Regex("(?<=\"real_did\":\")[^\\[\\]]+(?=\",\"alias_names\")", RegexOptions.Multiline | RegexOptions.Singleline);
			Regex Regex_para_explain = new Regex("(?:\"alias_instructions\").*?(\"icon\")");//格式
			Regex Regex_Detail = new Regex("\\{\"content\":[^\\[\\]\\{\\}:,]+,\"slot_value\"\\:[^\\[\\],]+", RegexOptions.Multiline | RegexOptions.Singleline);

			
			MatchCollection matches = RegexExample.Matches(UM.xaMiot.origin_String);//第一个
			
			for (int i = 0; i < matches.Count; i++)
			{
				string realdid = "";
				realdid = UM.xaMiot.devices[i].device.real_did;

				App.Debug("Devices:" + matches[i].Value);

				Match devices_name = RegexName.Match(matches[i].Value);
				Match devices_did = RegexDid.Match(matches[i].Value);
				Match devices_param = Regex_para_explain.Match(matches[i].Value);
				MatchCollection gets = Regex_Detail.Matches(devices_param.Value);
				List<string> ms = new List<string>();
				for (int j = 0; j < gets.Count; j++)
				{
					ms.Add(gets[j].Value);
				}
				
				if (realdid != null && realdid == "")
				{
					if (!devicesDic.ContainsKey(devices_did.Value))
					{
						devicesDic.Add(devices_did.Value, ms);
					}
				}
				else
				{
					if (!devicesDic.ContainsKey(realdid))
					{
						devicesDic.Add(realdid, ms);
					}
				}

			}
			return devicesDic;
		}

		/// <summary>
		/// Waits about 500 ms (50 × 10 ms), then turns StaysOpen off on the UI thread, so later
		/// outside clicks close the popup.
		/// </summary>
		private void Popup_StaysopenCounter()
		{
			for(int i = 50; i > 0; i--)
			{
				Thread.Sleep(10);
			}
			this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(()=>{
			MiotPopup.StaysOpen = false; }));
		}
	};
}
