/*
 * Keeps a capped, on-disk history of clipboard contents for the current user and shows it as a
 * list window. At construction the window registers as a clipboard-format listener. Each
 * WM_CLIPBOARDUPDATE message runs OnClipboardUpdated, which captures the data on a worker thread,
 * writes it to a per-user folder under a content-derived name, and passes the file path to setNew.
 * UM.user.clipboards and the observable items list are kept index-aligned: the first topSize
 * entries are pinned and new entries go directly after them. setNew, SetTop and DelItem change
 * both lists and then persist them through CFM.WriteConf. The shared isCutting flag blocks new
 * captures while one is running or while Paste writes back to the clipboard.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Documents;
using System.Windows.Threading;
using Point = System.Windows.Point;
using static taldevo.Utils;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Markup;
using System.IO.Compression;

namespace taldevo.ui.shortcut
{
    /// <summary>
    /// Clipboard_MKII.xaml 的交互逻辑
    /// </summary>
    public partial class Clipboard_MKII : Window, IComponentConnector, IStyleConnector
    {
        /// <summary>
        /// One list item per path in UM.user.clipboards, in the same order. Insert and remove calls
        /// use the same index on both lists, so the two must never drift apart.
        /// </summary>
        private ObservableCollection<Clipboard_List_Item> items = new ObservableCollection<Clipboard_List_Item>();
        /// <summary>
        /// While true, OnClipboardUpdated ignores updates. It is set during a capture and during
        /// Paste, and event 8011 can also set it from outside.
        /// </summary>
        public bool isCutting = false;
        public bool isMouseOnListItem = false;
        UserManager UM;
        ConfManager CFM;
        ShortcutWindow SW;
        /// <summary>
        /// Cap on stored entries. setNew drops the last entry when the list holds exactly this
        /// many, and capture stops once topSize reaches it.
        /// </summary>
        int MAX_SIZE = 200;
        /// <summary>
        /// Largest RTF payload isPass accepts: 20971520 = 20 × 1024 × 1024 bytes.
        /// </summary>
        public int DATA_MAX_SIZE = 20971520;

        /// <summary>
        /// Height applied by ShowMain; the constructor starts the window at height 0.
        /// </summary>
        double SHOW_HEIGHT = 650;
        /// <summary>
        /// Screen scale factor, used in DragWindow to turn screen bounds in device pixels into WPF
        /// units.
        /// </summary>
        double Scale;
        /// <summary>
        /// Stays false until event 4028 has filled the list, so clipboard updates that arrive
        /// before or during a reload are not captured.
        /// </summary>
        bool isLoadUI = false;
        /// <summary>
        /// Shows the window at zero height far off-screen so it gets a native handle for
        /// initClipboardHooker without being seen. ShowMain later restores the height and position.
        /// </summary>
        public Clipboard_MKII(ShortcutWindow shortcutWindow)
        {
            InitializeComponent();
            UM = UserManager.Entity();
            SW = shortcutWindow;
            CFM = shortcutWindow.CFM;
            // CloseMain removes this subscription again.
            App.onRadioBroadcast += OnEvent;
            Scale = GetScreenScale();
            Height = 0;
            Left = -99999;
            Show();
            Activate();
            initClipboardHooker(this);
        }

        /// <summary>
        /// 訊息接收
        /// </summary>
        public void OnEvent(int evt, Object obj)
        {
            switch (evt)
            {
                case 4028:
                    // Cleared first so OnClipboardUpdated skips captures while the list is being
                    // rebuilt.
                    isLoadUI = false;
                    Dispatcher.Invoke(DispatcherPriority.Normal, (ThreadStart)(() =>
                    {
                        items.Clear();
                        UserInfo userInfo = ((UserInfo)obj);
                        // Clamps the pinned count to the list length so later Insert(topSize, …)
                        // calls stay in range; for example, topSize 5 with 3 entries becomes 3.
                        if (userInfo.topSize > userInfo.clipboards.Count)
                        {
                            userInfo.topSize = userInfo.clipboards.Count;
                        }
                        for (int i = 0; i < userInfo.clipboards.Count; i++)
                        {
                            items.Add(new Clipboard_List_Item(userInfo, i, this));
                        }
                        // Setting the source to null before reassigning makes the ListBox rebind
                        // to the refreshed collection.
                        listbox.ItemsSource = null;
                        listbox.ItemsSource = items;
                        isLoadUI = true;
                    }));
                    break;
                case 8011:
                    // The payload must be a bool; it lets other code pause or resume capture.
                    isCutting = (bool)obj;
                    break;
                case 8012:
                    ButtonCheck();
                    break;
                case 8014:
                    ShowMain(true);
                    break;
                case 7023:
                    CloseMain();
                    break;
            }
        }

        /// <summary>
        /// 檢測游標是否超出範圍
        /// </summary>
        public void ButtonCheck()
        {
            if (Visibility == Visibility.Visible)
            {
                if (!IsMouseOver)
                {
                    HideMain();
                }
            }
        }

        /// <summary>
        /// Opens the notes popup on MouseEnter; every other routed event this handler is attached
        /// to closes it.
        /// </summary>
        private void Notes_MouseEvent(object sender, MouseEventArgs e)
        {
            if (e.RoutedEvent == Mouse.MouseEnterEvent)
            {
                NotesPopup.IsOpen = true;//鼠标移动到文本区域内
            }
            else
            {
                NotesPopup.IsOpen = false;
            }
        }

        #region 功能按鈕
        /// <summary>
        /// Dispatches on the button's Name. "Close" only hides the window, so the clipboard
        /// listener keeps running.
        /// </summary>
        private void MainClick(object sender, RoutedEventArgs e)
        {
            switch (((Button)sender).Name)
            {
                case "Close":
                    HideMain();
                    break;
            }
        }
        #endregion

        #region 系統剪貼簿事件
        /// <summary>
        /// Runs on the UI thread from OnHooked. It captures only when no capture or paste is in
        /// progress, the list is loaded, and fewer than MAX_SIZE entries are pinned. isCutting is
        /// set before any work and is reset on the exit paths shown below.
        /// </summary>
        private void OnClipboardUpdated()
        {
            if (!isCutting && isLoadUI && UM.user.topSize < MAX_SIZE)
            {
                isCutting = true;
                try
                {
                    IDataObject iData = null;
                    // If the clipboard cannot be read here, this update is skipped and the flag is
                    // released.
                    try
                    {
                        iData = Clipboard.GetDataObject();
                    }
                    catch (Exception e)
                    {
                        isCutting = false;
                        return;//不為空反而報錯
                    }
                    if (iData != null)
                    {
                        var Format = iData.GetFormats();//獲取當前數據類型    
                        string FilePathName = null;
                        // A file-drop update is captured only when it holds exactly one file
                        // ending in .png or .jpg (case-insensitive). The file's bytes are copied,
                        // not its path.
                        if (Format.Contains(DataFormats.FileDrop))
                        {
                            if (Clipboard.GetFileDropList().Count == 1)
                            {
                                if (Clipboard.GetFileDropList()[0].ToLower().EndsWith(".png") || Clipboard.GetFileDropList()[0].ToLower().EndsWith(".jpg"))
                                {
                                    FilePathName = Clipboard.GetFileDropList()[0];
                                    try
                                    {
                                        // The file is read on a worker thread and stored under the
                                        // MD5 of its bytes with a .png extension, whatever the
                                        // source extension was.
                                        new Thread(new ThreadStart(delegate
                                        {
                                            try
                                            {
                                                FileStream fs = new FileStream(FilePathName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                                                BinaryReader br = new BinaryReader(fs);
                                                byte[] photo = br.ReadBytes((int)fs.Length);
                                                br.Close();
                                                fs.Close();
                                                string path = App.userInfoPath + "/CB/" + UM.user.id + "/";
                                                string exName = "png";
                                                string file = path + Utils.GetFileMd5Hash(photo) + "." + exName;
                                                // Identical content maps to the same name, so an
                                                // existing copy is reused. setNew then ignores the
                                                // path if it is already listed.
                                                if (!File.Exists(file))
                                                {
                                                    if (!Directory.Exists(path))
                                                    {
                                                        Directory.CreateDirectory(path);
                                                    }
                                                    FileStream fileStream = new FileStream(file, FileMode.Create, FileAccess.ReadWrite);
                                                    fileStream.Write(photo, 0, photo.Length);
                                                    fileStream.Flush();
                                                    fileStream.Close();
                                                    fileStream.Dispose();
                                                }
                                                setNew(file);
                                            }
                                            catch (Exception exx)
                                            {
                                                isCutting = false;
                                                App.Debug("Clipboard Update:" + exx.Message);
                                            }
                                        })).Start();
                                    }
                                    finally
                                    {
                                        isCutting = false;
                                    }
                                }
                                else
                                {
                                    isCutting = false;
                                }
                            }
                            else
                            {
                                isCutting = false;
                            }
                        }
                        else
                        {
                            // Formats are tried in a fixed order and the first match wins: Bitmap,
                            // then Rtf, then UnicodeText, then Dib. For example, data offered as
                            // both Rtf and UnicodeText is stored as rtf.
                            new Thread(new ThreadStart(delegate
                            {
                                try
                                {
                                    byte[] buf;
                                    string exName = null;
                                    if (FilePathName != null)
                                    {
                                        FileStream fx = new FileStream(FilePathName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                                        BinaryReader brx = new BinaryReader(fx);
                                        buf = brx.ReadBytes((int)fx.Length);
                                        brx.Close();
                                        fx.Close();
                                        exName = "png";
                                    }
                                    else if (Format.Contains(DataFormats.Bitmap))
                                    {
                                        // The WPF bitmap is re-encoded to PNG in memory before it
                                        // is hashed and saved.
                                        InteropBitmap bmp = (InteropBitmap)iData.GetData(DataFormats.Bitmap);
                                        MemoryStream ms = new MemoryStream();
                                        PngBitmapEncoder encoder = new PngBitmapEncoder();
                                        encoder.Frames.Add(BitmapFrame.Create(bmp)); encoder.Save(ms);
                                        buf = ms.ToArray();
                                        ms.Close();
                                        exName = "png";
                                    }
                                    else if (Format.Contains(DataFormats.Rtf))
                                    {
                                        // Rejects the RTF before reading it when its native size
                                        // is zero, larger than DATA_MAX_SIZE, or larger than the
                                        // available memory reported by GetAvailMemory.
                                        if (!isPass(DataFormats.GetDataFormat(DataFormats.Rtf.ToString())))
                                        {
                                            isCutting = false;
                                            return;
                                        }
                                        // RTF bytes are not held here. They are written later on
                                        // the UI thread, which also sets FilePathName.
                                        buf = null;
                                        exName = "rtf";
                                    }
                                    else if (Format.Contains(DataFormats.UnicodeText))
                                    {

                                        string txt = "";
                                        // Waits 500 ms, then reads the text from the data object.
                                        // If that yields null, blank text or an exception, it
                                        // reads again with Clipboard.GetText on the UI thread.
                                        Thread.Sleep(500);
                                        try
                                        {
                                            txt = (string)iData.GetData(DataFormats.UnicodeText, true);
                                            if (txt == null || txt.Replace(" ", "") == "")
                                            {
                                                Dispatcher.Invoke(DispatcherPriority.Normal, (ThreadStart)delegate
                                                {
                                                    txt = Clipboard.GetText();
                                                });
                                            }
                                        }
                                        catch (Exception exx)
                                        {
                                            Dispatcher.Invoke(DispatcherPriority.Normal, (ThreadStart)delegate
                                            {
                                                txt = Clipboard.GetText();
                                            });
                                        }
                                        // Text made only of spaces is dropped: "   " becomes ""
                                        // after Replace. Only spaces are removed, so text of just
                                        // tabs or newlines is still stored.
                                        if (txt == null || txt.Replace(" ", "") == "")
                                        {
                                            isCutting = false;
                                            return;
                                        }
                                        // Stored as UTF-16 to match the Encoding.Unicode reader in
                                        // Paste.
                                        buf = Encoding.Unicode.GetBytes(txt);
                                        exName = "txt";//通用文本

                                    }
                                    else if (Format.Contains(DataFormats.Dib))
                                    {
                                        // Reads the raw DIB stream, converts it to a BitmapSource,
                                        // and re-encodes it to PNG like the Bitmap branch.
                                        MemoryStream data = iData.GetData("DeviceIndependentBitmap") as MemoryStream;
                                        // The DIB bytes are turned into a GDI bitmap and then into
                                        // a BitmapSource, as the first clipboard panel does.
                                        BitmapSource img;
                                        using (Bitmap bmp = ShortcutClipboard.CF_DIBV5ToBitmap(data.ToArray()))
                                        {
                                            img = prtsc.PrtscUtil.ToBitmapSource(bmp);
                                        }
                                        MemoryStream ms = new MemoryStream();
                                        PngBitmapEncoder encoder = new PngBitmapEncoder();
                                        encoder.Frames.Add(BitmapFrame.Create(img)); encoder.Save(ms);
                                        buf = ms.ToArray();
                                        ms.Close();
                                        exName = "png";
                                        data.Close();
                                    }
                                    else
                                    {
                                        isCutting = false;
                                        return;
                                    }
                                    // Every stored entry goes to App.userInfoPath/CB/<user id>/.
                                    string folder = App.userInfoPath + "/CB/" + UM.user.id + "/";
                                    if (exName == "rtf")
                                    {
                                        // Runs synchronously on the UI thread because it builds a
                                        // RichTextBox. Because the invoke waits, FilePathName is
                                        // already assigned when setNew runs after it.
                                        Dispatcher.Invoke(DispatcherPriority.Normal, (ThreadStart)delegate
                                        {
                                            try
                                            {
                                                RichTextBox richTextBoxTest = new RichTextBox();
                                                // Pasting into a scratch RichTextBox gives the plain
                                                // text, which is used both for the file name and for
                                                // the length check.
                                                richTextBoxTest.Paste();
                                                TextRange allText = new TextRange(richTextBoxTest.Document.ContentStart, richTextBoxTest.Document.ContentEnd);
                                                // Named by the plain text's GetHashCode.
                                                // StreamWriter overwrites any existing file of that
                                                // name, and setNew then skips a path that is already
                                                // listed.
                                                FilePathName = folder + allText.Text.GetHashCode().ToString() + ".rtf";
                                                if (!Directory.Exists(folder))
                                                {
                                                    Directory.CreateDirectory(folder);
                                                }
                                                using (StreamWriter writer = new StreamWriter(FilePathName))
                                                {
                                                    writer.Write(iData.GetData(System.Windows.DataFormats.Rtf, true));
                                                }
                                                // For plain text over 300 characters, a companion
                                                // UTF-16 file is written next to the .rtf: "x.rtf"
                                                // gets "x_.txt". setNew and DelItem delete it
                                                // together with the .rtf.
                                                if (allText.Text.Length > 300)
                                                {
                                                    //text
                                                    string dataText = (string)iData.GetData(System.Windows.DataFormats.UnicodeText);
                                                    buf = Encoding.Unicode.GetBytes(dataText);
                                                    if (!File.Exists(FilePathName.Replace(".rtf", "_.txt")))
                                                    {
                                                        if (!Directory.Exists(folder))
                                                        {
                                                            Directory.CreateDirectory(folder);
                                                        }
                                                        FileStream fileStream = new FileStream(FilePathName.Replace(".rtf", "_.txt"), FileMode.Create, FileAccess.ReadWrite);
                                                        fileStream.Write(buf, 0, buf.Length);
                                                        fileStream.Flush();
                                                        fileStream.Close();
                                                        fileStream.Dispose();
                                                        App.Debug("---------------------------txt data for reading RTF ");
                                                    }
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                // Errors are logged and the flag released, but
                                                // setNew is still called after the invoke returns.
                                                // It adds nothing unless the named file exists.
                                                App.Error(e.Message);
                                                isCutting = false;
                                            }

                                        });
                                    }
                                    else if (exName == "png" || exName == "txt")
                                    {
                                        // PNG and text entries are named by the lowercase hex MD5
                                        // of their bytes and written only if no file with that
                                        // name exists.
                                        FilePathName = folder + Utils.GetFileMd5Hash(buf) + "." + exName;
                                        if (!File.Exists(FilePathName))
                                        {
                                            if (!Directory.Exists(folder))
                                            {
                                                Directory.CreateDirectory(folder);
                                            }
                                            FileStream fileStream = new FileStream(FilePathName, FileMode.Create, FileAccess.ReadWrite);
                                            fileStream.Write(buf, 0, buf.Length);
                                            fileStream.Flush();
                                            fileStream.Close();
                                            fileStream.Dispose();
                                        }
                                    }
                                    setNew(FilePathName);
                                }
                                catch (Exception e)
                                {
                                    App.Error("Clipboard error:" + e.StackTrace);
                                    App.Error("Clipboard msg:" + e.Message);
                                    isCutting = false;
                                    return;
                                }
                                // Forces a collection after large buffers such as decoded images,
                                // then releases the capture flag.
                                GC.Collect();
                                isCutting = false;
                            })).Start();
                        }
                    }
                    else
                    {
                        isCutting = false;
                    }
                }
                catch (Exception ex)
                {
                    App.Debug("[ON CLIPBOARD UPDATED] [" + ex.Message + "]");
                    isCutting = false;
                }
            }
        }
        /// <summary>
        /// 複製
        /// </summary>
        public void Paste(string path,bool isBroken)
        {
            if (isBroken)
            {
                return;
            }
            isCutting = true;
            FileStream fs = null;
            try
            {
                
                if (path.EndsWith(".png") || path.EndsWith(".jpg"))
                {
                    fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    BinaryReader br = new BinaryReader(fs);
                    MemoryStream ms = new MemoryStream(br.ReadBytes((int)fs.Length));
                    br.Close();
                    // The image is decoded from an in-memory copy of the file, so the FileStream
                    // can be closed in the finally block.
                    BitmapImage src = new BitmapImage();
                    src.BeginInit();
                    src.StreamSource = ms;
                    src.EndInit();
                    Clipboard.SetImage(src);
                }
                else if (path.EndsWith(".rtf"))
                {
                    fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    RichTextBox richTextBoxTes2 = new RichTextBox();
                    // Loads the RTF into a scratch RichTextBox selection; Copy then puts that rich
                    // content on the clipboard.
                    richTextBoxTes2.Selection.Load(fs, DataFormats.Rtf);
                    richTextBoxTes2.Copy();
                }
                else if (path.EndsWith(".txt"))
                {
                    fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    StreamReader reader = new StreamReader(fs, Encoding.Unicode);
                    StringBuilder fileContents = new StringBuilder();
                    // ReadLine plus AppendLine ends every line with Environment.NewLine, so the
                    // pasted text gains a trailing newline: "ab" becomes "ab\r\n".
                    while (!reader.EndOfStream)
                    {
                        fileContents.AppendLine(reader.ReadLine());
                    }
                    DataObject dataObj = new DataObject();
                    dataObj.SetText(fileContents.ToString());
                    Clipboard.SetDataObject(dataObj);
                }
            }
            catch (Exception e)
            {
                App.Error("Clipboard Paste:" + e.StackTrace);
                App.Error("Clipboard Paste msg:" + e.Message);
            }finally
            {
                try
                {
                    if (fs != null)
                    {
                        fs.Close();
                        fs.Dispose();
                    }
                       
                }
                catch (Exception e)
                {
                    App.Error(e.StackTrace);
                    App.Error(e.Message);
                }
                HideMain();
                // Ctrl+V is sent after the window is hidden, so the keystroke goes to whatever
                // window has focus then.
                InputUtil.SendKeys(System.Windows.Forms.Keys.ControlKey, System.Windows.Forms.Keys.V);
                // Cleared once the posted clipboard update for this write has been handled.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new ThreadStart(delegate
                {
                    isCutting = false;
                }));
            }
        }


        /// <summary>
        /// 写入或者设置新内容
        /// </summary>
        private void setNew(string fileName)
        {
            if (!UM.user.clipboards.Contains(fileName) && File.Exists(fileName))
            {
                
                //底部将会被抛弃
                if (UM.user.clipboards.Count == MAX_SIZE)
                {
                    if (File.Exists(UM.user.clipboards[MAX_SIZE - 1]))
                    {
                        // Item collection changes are marshalled to the UI thread because setNew
                        // is called from capture worker threads.
                        Dispatcher.Invoke(DispatcherPriority.Normal, (ThreadStart)(() =>
                        {
                            try
                            {
                                items.RemoveAt(MAX_SIZE - 1);
                            }
                            catch (Exception e)
                            {
                                App.Debug("[CLIPBOARD REMOVE] [" + e.Message + "]");
                            }
                        }));
                        File.Delete(UM.user.clipboards[MAX_SIZE - 1]);
                        if(UM.user.clipboards[MAX_SIZE - 1].EndsWith("rtf") && File.Exists(UM.user.clipboards[MAX_SIZE - 1].Replace(".rtf", "_.txt")))
                        {
                            File.Delete(UM.user.clipboards[MAX_SIZE - 1].Replace(".rtf", "_.txt"));
                        }
                    }
                    UM.user.clipboards.RemoveAt(MAX_SIZE - 1);
                }
                //头部插入
                
                UM.user.clipboards.Insert(UM.user.topSize, fileName);
                Dispatcher.Invoke(DispatcherPriority.Normal, (ThreadStart)(() =>
                {
                    // The item is built from the list after the insert, so index topSize already
                    // points at the new path.
                    items.Insert(UM.user.topSize, new Clipboard_List_Item(UM.user, UM.user.topSize, this));
                }));
                CFM.WriteConf();
            }
        }
        #endregion

        #region 界面事件
        /// <summary>
        /// After a drag, finds the screen under the mouse and pulls the window back inside it,
        /// keeping 80 units clear on the right and 40 at the bottom. Screen bounds are device
        /// pixels divided by Scale. For example, with Scale 1.5 and a right edge of 2880, the limit
        /// is 1920; a 400-wide window then gets at most Left = 1920 − 400 − 80 = 1440.
        /// </summary>
        private void DragWindow(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DragMove();
            }
            catch (Exception e1)
            {
                App.Debug("[DRAG CLIPBOARD] [" + e1.Message + "]");
            }
            if (System.Windows.Forms.Screen.AllScreens.Count() != 0)
            {
                Utils.POINT point = Utils.GetMouseLoc();
                foreach (var scr in System.Windows.Forms.Screen.AllScreens)
                {
                    if (point.X >= scr.Bounds.X)
                    {
                        if (point.X < scr.Bounds.Right)
                        {
                            if (point.Y >= scr.Bounds.Y)
                            {
                                if (point.Y < scr.Bounds.Bottom)
                                {
                                    if (Left + Width + 80 > scr.Bounds.Right / Scale)
                                    {
                                        Left = scr.Bounds.Right / (Scale) - Width - 80;
                                    }
                                    if (Top + Height + 40 > scr.Bounds.Bottom / Scale)
                                    {
                                        Top = scr.Bounds.Bottom / (Scale) - Height - 40;
                                    }
                                    // The left and top clamps run last, so on a screen too small
                                    // for the window the top-left corner stays visible.
                                    if (Left < scr.Bounds.X / Scale)
                                    {
                                        Left = scr.Bounds.X / (Scale);
                                    }
                                    if (Top < scr.Bounds.Y / Scale)
                                    {
                                        Top = scr.Bounds.Y / (Scale);
                                    }
                                    // Only the first screen containing the mouse is used.
                                    return;
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region 界面控制

        /// <summary>
        /// Hides the window rather than closing it and closes the notes popup. Going through the
        /// dispatcher lets non-UI threads call it.
        /// </summary>
        private void HideMain()
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, (ThreadStart)(() =>
            {
                Hide();
                NotesPopup.IsOpen = false;
            }));
            
        }

        /// <summary>
        /// With isASR true (as event 8014 sends) the window opens at the fixed position 300,100;
        /// otherwise it opens at the shortcut window's top-left corner.
        /// </summary>
        public void ShowMain(bool isASR)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, (ThreadStart)(() =>
            {
                Height = SHOW_HEIGHT;
                if (!isASR)
                {
                    Left = SW.Left;
                    Top = SW.Top;
                }
                else
                {
                    Left = 300;
                    Top = 100;
                }
                Show();
                Activate();
            }));
        }

        /// <summary>
        /// Removes the broadcast subscription before closing, so events stop reaching this window.
        /// </summary>
        public void CloseMain()
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, (ThreadStart)(() =>
            {
                App.onRadioBroadcast -= OnEvent;
                base.Close();
            }));
        }
        #endregion

        #region Native
        /// <summary>
        /// Win32 message sent to windows registered through AddClipboardFormatListener whenever the
        /// clipboard contents change.
        /// </summary>
        const int WM_CLIPBOARDUPDATE = 0x031D;

        [DllImport("user32.dll", SetLastError = true)]
        static extern int RegisterClipboardFormat(string lpszFormat);

        [DllImport("User32.dll")]
        static extern bool AddClipboardFormatListener(IntPtr hwnd);

        [DllImport("User32.dll")]
        static extern int CountClipboardFormats();

        [DllImport("user32.dll")]
        static extern IntPtr GetClipboardData(uint uFormat);

        [DllImport("user32.dll")]
        static extern int EnumClipboardFormats(uint format);

        [DllImport("user32.dll")]
        static extern bool OpenClipboard(IntPtr hWndNewOwner);

        [DllImport("user32.dll")]
        static extern bool CloseClipboard();

        /// <summary>
        /// Returns the byte size of a global memory handle; getClipboardDataSize applies it to a
        /// clipboard data handle.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern UIntPtr GlobalSize(IntPtr hMem);

        /// <summary>
        /// Kept as a field so the message hook added in initClipboardHooker stays attached for the
        /// window's lifetime.
        /// </summary>
        private HwndSource _hwndSource;

        /// <summary>
        /// Reacts only when the shortcut window reports the clipboard feature is on. It returns
        /// zero and leaves handled unchanged, so other hooks still see every message.
        /// </summary>
        private IntPtr OnHooked(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_CLIPBOARDUPDATE)
            {
                if (SW.isClipBoardExist)
                {
                    App.Debug("SYSTEM CLIPBOARD CHANGE");
                    OnClipboardUpdated();
                }
            }
            return IntPtr.Zero;
        }
        /// <summary>
        /// Needs the window already shown so WindowInteropHelper has a handle. The hook is added
        /// only if listener registration succeeds.
        /// </summary>
        private void initClipboardHooker(Window window)
        {
            var wih = new WindowInteropHelper(window);
            _hwndSource = HwndSource.FromHwnd(wih.Handle);
            if (AddClipboardFormatListener(_hwndSource.Handle))
            {
                _hwndSource.AddHook(new HwndSourceHook(OnHooked));
            }

        }

        #endregion
        #region WindowEvents

        /// <summary>
        /// Cancels every close request and hides the window instead, which keeps the clipboard
        /// listener alive.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            HideMain();
        }

        /// <summary>
        /// Scrolls 95 units per wheel event in the wheel's direction, whatever the Delta size,
        /// unless the mouse is over the ScrollViewer's first Border child. This relies on the
        /// template placing a ScrollViewer at child 0 of the ListBox and a Border at child 0 of
        /// that.
        /// </summary>
        public void listbox_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scrollViewer = VisualTreeHelper.GetChild(this.listbox, 0) as ScrollViewer;
            Border border = VisualTreeHelper.GetChild(scrollViewer,0) as  Border;
            if (!border.IsMouseOver)
            {
                if (e.Delta < 0)
                {
                    //滚轮向下
                    scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + 95);
                }
                else
                {
                    //滚轮向上
                    scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - 95);
                }
            }
        }

        #endregion
        #region 独立方法
        /// <summary>
        /// Returns the 32-character lowercase hex MD5 of the file's contents, or "" if the file
        /// cannot be opened or read.
        /// </summary>
        public string GetFileMd5Hash(string strFileFullPath)
        {
            FileStream fs = null;
            try
            {
                fs = new FileStream(strFileFullPath, FileMode.Open);
                MD5CryptoServiceProvider md5CSP = new MD5CryptoServiceProvider();
                string result = BitConverter.ToString(md5CSP.ComputeHash(fs)).Replace("-", "");

                fs.Close();
                return result.ToLower();
            }
            catch
            {
                if (fs != null)
                {
                    fs.Close();
                }
                return "";
            }
        }
        /// <summary>
        /// Same digest computed from an in-memory byte array; it returns "" on any exception, such
        /// as a null array.
        /// </summary>
        public string GetFileMd5Hash(byte[] file)
        {
            try
            {
                MD5CryptoServiceProvider md5CSP = new MD5CryptoServiceProvider();
                return BitConverter.ToString(md5CSP.ComputeHash(new MemoryStream(file))).Replace("-", "").ToLower();
            }
            catch
            {
                return "";
            }
        }
        /// <summary>
        /// Opens the clipboard with no owner, reads the byte size of the requested format, and
        /// closes it. For RTF the format id comes from RegisterClipboardFormat("Rich Text Format"),
        /// which returns the existing id for an already registered name. A size of 0, one above
        /// DATA_MAX_SIZE (25 MB = 26214400 &gt; 20971520), or one above the available memory
        /// returns false, as does any exception.
        /// </summary>
        private bool isPass(DataFormat df)
        {
            try
            {
                OpenClipboard(IntPtr.Zero);
                int checkSize = 0;
                if (df != DataFormats.GetDataFormat(DataFormats.Rtf.ToString()))
                {
                    checkSize = getClipboardDataSize(df.Id);
                    CloseClipboard();
                }
                else
                {
                    EnumClipboardFormats(0);

                    int pf = RegisterClipboardFormat("Rich Text Format");

                    checkSize = getClipboardDataSize(pf);

                    CloseClipboard();
                }
                // Integer division rounds the megabyte figure down: 3000000 bytes logs as 2M.
                App.Debug("DATA SIZE = " + (checkSize).ToString() + "  " + (checkSize / 1024 / 1024).ToString() + "M");
                if (checkSize > GetAvailMemory(true) || checkSize > DATA_MAX_SIZE || checkSize == 0)
                {
                    return false;//内存大小过大或者不足
                }
            }
            catch (Exception e)
            {
                App.Error(e.StackTrace);
                return false;
            }
            return true;
        }
        /// <summary>
        /// The clipboard must already be open, as isPass ensures. GlobalSize's unsigned size is
        /// cast through uint to int.
        /// </summary>
        private int getClipboardDataSize(int id)
        {
            int checkSize;
            // 获取剪贴板数据大小
            checkSize = (int)(uint)GlobalSize(GetClipboardData((uint)id));

            App.Debug("size:" + checkSize.ToString() + " " + (checkSize / 1024 / 1024).ToString() + "M");

            return checkSize;
        }
        /// <summary>
        /// Builds a 24bpp Bitmap directly over the pinned DIB bytes instead of copying pixels.
        /// Stride is bV5SizeImage / bV5Height, and because DIB rows are stored bottom-up, Scan0
        /// points at the last row and the stride is negative. For example, SizeImage 30000 and
        /// Height 100 give stride 300 and a start at base + bV5Size + 99 × 300.
        /// </summary>
        public static System.Drawing.Bitmap CF_DIBV5ToBitmap(byte[] data)
        {
            GCHandle pinnedObject = GCHandle.Alloc(data, GCHandleType.Pinned);
            BITMAPV5HEADER header = (BITMAPV5HEADER)Marshal.PtrToStructure(pinnedObject.AddrOfPinnedObject(), typeof(BITMAPV5HEADER));
            Bitmap result = new Bitmap(header.bV5Width, header.bV5Height, -(int)(header.bV5SizeImage / header.bV5Height),
                System.Drawing.Imaging.PixelFormat.Format24bppRgb,
                new IntPtr(pinnedObject.AddrOfPinnedObject().ToInt32() + (int)header.bV5Size + (header.bV5Height - 1)
                * (int)(header.bV5SizeImage / header.bV5Height)));
            pinnedObject.Free();
            return result;
        }
        /// <summary>
        /// Header laid out for Marshal.PtrToStructure over the start of the DIB bytes. The fields
        /// used above (bV5Size, bV5Width, bV5Height, bV5SizeImage) fall at offsets 0, 4, 8 and 20,
        /// matching the Win32 header.
        /// </summary>
        public struct BITMAPV5HEADER
        {
            public uint bV5Size;
            public int bV5Width;
            public int bV5Height;
            public ushort bV5Planes;
            public ushort bV5BitCount;
            public uint bV5Compression;
            public uint bV5SizeImage;
            public int bV5XPelsPerMeter;
            public int bV5YPelsPerMeter;
            public ushort bV5ClrUsed;
            public ushort bV5ClrImportant;
            public ushort bV5RedMask;
            public ushort bV5GreenMask;
            public ushort bV5BlueMask;
            public ushort bV5AlphaMask;
            public ushort bV5CSType;
            public IntPtr bV5Endpoints;
            public ushort bV5GammaRed;
            public ushort bV5GammaGreen;
            public ushort bV5GammaBlue;
            public ushort bV5Intent;
            public ushort bV5ProfileData;
            public ushort bV5ProfileSize;
            public ushort bV5Reserved;
        };
        #endregion
        #region 置顶 - 删除item
        /// <summary>
        /// Pinning increments topSize (clamped to the list length) and moves the entry to index 0
        /// in both lists. Unpinning decrements topSize (not below 0) and moves the entry to the
        /// first unpinned slot: with 3 pinned, unpinning index 0 leaves topSize 2 and puts the
        /// entry at index 2. The item's path must be in the list, because FindIndex returning −1
        /// makes the indexer throw.
        /// </summary>
        public void SetTop(Clipboard_List_Item list_Item, bool isSetTop)
        {
            int index = UM.user.clipboards.FindIndex((item) => item.Equals(list_Item.path));
            string key = UM.user.clipboards[index];
            if (isSetTop)
            {
                UM.user.topSize++;
                if (UM.user.topSize > UM.user.clipboards.Count)
                {
                    UM.user.topSize = UM.user.clipboards.Count;
                }
                //置顶
                UM.user.clipboards.Remove(key);
                UM.user.clipboards.Insert(0, key);
                items.Remove(list_Item);
                items.Insert(0, list_Item);
            }
            else
            {
                UM.user.topSize--;
                if (UM.user.topSize < 0)
                {
                    UM.user.topSize = 0;
                }
                UM.user.clipboards.Remove(key);
                UM.user.clipboards.Insert(UM.user.topSize, key);
                items.Remove(list_Item);
                items.Insert(UM.user.topSize, list_Item);
            }

            CFM.WriteConf();
        }
        /// <summary>
        /// 删除
        /// </summary>
        public void DelItem(Clipboard_List_Item list_Item)
        {
            try
            {
                int index = UM.user.clipboards.FindIndex((item) => item.Equals(list_Item.path));
                if (index <= UM.user.clipboards.Count - 1)
                {
                    string key = UM.user.clipboards[index];
                    UM.user.clipboards.Remove(key);
                    items.Remove(list_Item);
                    if (list_Item.SetTop.IsChecked == true)
                    {
                        UM.user.topSize--;
                    }
                    CFM.WriteConf();
                    File.Delete(list_Item.path);
                    if (list_Item.path.EndsWith("rtf") && File.Exists(list_Item.path.Replace(".rtf", "_.txt")))
                    {
                        File.Delete(list_Item.path.Replace(".rtf", "_.txt"));
                    }
                    GC.Collect();
                }

            }
            catch (Exception e)
            {
                App.Debug("[CLIPBOARD DEL] [" + e.Message + "]");
            }
        }
        #endregion
    }
}
