/*
 * Keeps a per-user clipboard history in a window placed beside a parent window, and pastes entries
 * back on request. A Win32 clipboard listener calls OnClipboardUpdated. On a worker thread it
 * turns a single .png/.jpg file, a bitmap, RTF, Unicode text or a DIB into bytes. It stores them
 * in a file named by their MD5 hash and inserts the path after the pinned entries. user.clipboards
 * and MainGrid's children are kept index-aligned: capture, pin, unpin and delete change both and
 * renumber the views. Views are built by loadData when the window is shown, and discarded after
 * about five minutes hidden; the IsCutting and loading flags block capture during pastes, loads
 * and pauses.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using TextBox = System.Windows.Controls.TextBox;
using Clipboard = System.Windows.Clipboard;
using DataFormats = System.Windows.DataFormats;
using IDataObject = System.Windows.Forms.IDataObject;
using TextRange = System.Windows.Documents.TextRange;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Runtime.InteropServices.ComTypes;
using Image = System.Drawing.Image;
using Size = System.Windows.Size;
using System.Diagnostics;

namespace taldevo
{
    /// <summary>
    /// ShortcutClipboard.xaml 的交互逻辑
    /// </summary>
    public partial class ShortcutClipboard : Window
    {
        #region "剪切板"

        [DllImport("User32.dll")]
        private static extern bool AddClipboardFormatListener(IntPtr hwnd);

        [DllImport("User32.dll")]
        private static extern int CountClipboardFormats();

        [DllImport("user32.dll")]
        private static extern IntPtr GetClipboardData(uint uFormat);

        [DllImport("user32.dll")]
        private static extern uint EnumClipboardFormats(uint format);

        [DllImport("user32.dll")]
        private static extern bool OpenClipboard(IntPtr hWndNewOwner);

        [DllImport("user32.dll")]
        private static extern bool CloseClipboard();

        [DllImport("kernel32.dll")]
        public static extern UIntPtr GlobalSize(IntPtr hMem);

        [DllImport("GdiPlus.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        private static extern int GdipCreateBitmapFromGdiDib(IntPtr pBIH, IntPtr pPix, out IntPtr pBitmap);
        /// <summary>
        /// Parent window: supplies CFM, the anchor position for ShowMain, and the isClipBoardExist
        /// switch checked before each capture.
        /// </summary>
        private ShortcutWindow father;
        ConfManager CFM;
        UserInfo user;
        /// <summary>
        /// True while MainGrid holds no built views; ShowMain then starts loadData, while captures
        /// and logins only update the grid when this is false.
        /// </summary>
        bool isRelease = true;
        /// <summary>
        /// Serves both as the pause flag set by event 8011 and as a busy flag: a capture or paste
        /// sets it so further clipboard updates, including the one caused by our own paste, are
        /// ignored.
        /// </summary>
        private bool IsCutting = false;
        /// <summary>
        /// True while loadData is filling the grid; rePrint clears it to stop a running load early.
        /// </summary>
        private bool loading = false;
        /// <summary>
        /// Set by run2release while it counts down; ShowMain clears it to cancel the pending
        /// release of the views.
        /// </summary>
        private bool releaseing = false;
        /// <summary>
        /// Upper bound for both user.clipboards and MainGrid's children; the entry pushed to index
        /// 30 is dropped and its file deleted.
        /// </summary>
        private int MAX_SIZE = 30;
        /// <summary>
        /// 20 MiB (20,971,520 bytes), checked only for RTF data through isPass.
        /// </summary>
        private int DATA_MAX_SIZE = (1024 * 1024 * 20);

        const int WM_CLIPBOARDUPDATE = 0x031D;
        HwndSource _hwndSource;
        /// <summary>
        /// Show() runs before initClipboardHooker because the window needs a real HWND before it
        /// can be registered as a clipboard listener.
        /// </summary>
        public ShortcutClipboard(ShortcutWindow father)
        {
            InitializeComponent();
            this.father = father;
            this.CFM = father.CFM;
            App.onRadioBroadcast += OnEvent;
            Show();
            initClipboardHooker(this);
        }

        /// <summary>
        /// Handles the app-wide broadcast: 7002 re-reads the user info and rebuilds the list if it
        /// is currently built, 8011 stores its bool payload in IsCutting, and 8012 hides the window
        /// unless the mouse is over it or a load is running.
        /// </summary>
        public void OnEvent(int evt, object obj)
        {
            switch (evt)
            {

                case 7002:
                    user = CFM.GetUserInfo();
                    if (!isRelease)
                        new Thread(rePrint).Start();
                    break;
                case 8011:
                    Console.WriteLine("CLIPBOARD_MONITOR_PAUSE = "+((bool)obj).ToString());
                    IsCutting = (bool)obj;
                    break;
                case 8012:
                    if (!IsMouseOver && !loading)
                        HideMain();
                    break;
            }
        }

        /// <summary>
        /// Runs on the UI thread from the window hook; IsCutting is set first and must be cleared
        /// on every early return or capture stays blocked for good.
        /// </summary>
        private void OnClipboardUpdated()
        {
            Console.WriteLine("ISCUTTING =" + IsCutting);
            if (!IsCutting && !loading)
            {
                IsCutting = true;
                if (user == null)
                    user = CFM.GetUserInfo();
                IDataObject iData = System.Windows.Forms.Clipboard.GetDataObject();
                if (iData == null)
                {
                    IsCutting = false;
                    return;
                }
                
                var format = iData.GetFormats();

                string path = null;
                // Of file drops, only a single file ending in .png or .jpg is kept, as a path to
                // read from disk; any other drop is ignored entirely rather than falling through
                // to the other formats.
                if (format.Contains(DataFormats.FileDrop))
                {
                    if (Clipboard.GetFileDropList().Count == 1)
                    {
                        string name = Clipboard.GetFileDropList()[0].ToLower();
                        if (name.EndsWith(".png") || name.EndsWith(".jpg"))
                        {
                            path = Clipboard.GetFileDropList()[0];

                        }
                        else
                        {
                            IsCutting = false;
                            return;
                        }
                    }
                    else
                    {
                        IsCutting = false;
                        return;
                    }

                }
                else
                {
                    Console.WriteLine("fileName:" + path);
                }
                // The rest runs on a worker thread, and formats are tried in a fixed order: file
                // path, Bitmap, RTF, Unicode text, DIB; the first match wins.
                new Thread(delegate ()
                {

                    try
                    {
                        byte[] content;
                        string exName = "";
                        if (path != null)//explorer file
                        {
                            FileStream fileOnDisk = new FileStream(path, FileMode.Open);
                            BinaryReader r = new BinaryReader(fileOnDisk);
                            content = r.ReadBytes((int)fileOnDisk.Length);
                            r.Close();
                            fileOnDisk.Close();
                            exName = "png";
                        }
                        else if (format.Contains(DataFormats.Bitmap))//image
                        {
                            BitmapSource image;
                            using (Bitmap bmp = (Bitmap)iData.GetData(System.Windows.Forms.DataFormats.Bitmap))
                            {
                                image = ui.prtsc.PrtscUtil.ToBitmapSource(bmp);
                            }

                            MemoryStream stream = new MemoryStream();
                            PngBitmapEncoder encoder = new PngBitmapEncoder();
                            encoder.Frames.Add(BitmapFrame.Create(image));
                            encoder.Save(stream);
                            content = stream.ToArray();
                            stream.Close();
                            exName = "png";

                        }
                        else if (format.Contains(DataFormats.Rtf))
                        {
                            // RTF is size-checked against DATA_MAX_SIZE before it is read;
                            // oversized or unmeasurable data skips the capture.
                            if (!isPass(DataFormats.GetDataFormat(DataFormats.Rtf)))
                            {
                                IsCutting = false;
                                return;
                            }
                            content = Encoding.Default.GetBytes((string)iData.GetData(DataFormats.Rtf));
                            exName = "rtf";
                        }
                        else if (format.Contains(DataFormats.UnicodeText))
                        {
                            string txt = (string)iData.GetData(DataFormats.UnicodeText);
                            // Backslashes are doubled because the saved file gets the rtf
                            // extension and is later loaded as RTF, where a single backslash would
                            // start a control word.
                            var s = Encoding.Default.GetBytes(txt.Replace(@"\", @"\\"));
                            content = Encoding.Convert(Encoding.Default, Encoding.UTF8, s);
                            exName = "rtf";
                        }
                        else if (format.Contains(DataFormats.Dib))
                        {
                            // The DIB bytes are parsed by CF_DIBV5ToBitmap and re-encoded as PNG
                            // like the Bitmap case.
                            MemoryStream mss = iData.GetData("DeviceIndependentBitmap") as System.IO.MemoryStream;
                            BitmapSource image;
                            using (Bitmap bmp = CF_DIBV5ToBitmap(mss.ToArray()))
                            {
                                image = ui.prtsc.PrtscUtil.ToBitmapSource(bmp);
                            }
                            MemoryStream stream = new MemoryStream();
                            PngBitmapEncoder encoder = new PngBitmapEncoder();
                            encoder.Frames.Add(BitmapFrame.Create(image));
                            encoder.Save(stream);
                            content = stream.ToArray();
                            stream.Close();
                            exName = "png";
                            mss.Close();
                        }
                        else
                        {
                            IsCutting = false;
                            return;
                        }

                        // Files live under userInfoPath/CB/<usrid>/ with the MD5 of the content as
                        // name, so identical content maps to the same file and is written only
                        // once.
                        string p = App.userInfoPath + "/CB/" + CFM.usrid + "/";
                        path = p + Utils.GetFileMd5Hash(content) + "." + exName;

                        if (!File.Exists(path))
                        {
                            if (!Directory.Exists(p))
                                Directory.CreateDirectory(p);
                            FileStream fs = new FileStream(path, FileMode.Create, FileAccess.ReadWrite);
                            fs.Write(content, 0, content.Length);
                            fs.Flush();
                            fs.Dispose();
                        }

                        // A path already in the list is not added again. New entries go in at
                        // topSize, the first unpinned slot. Example: with 30 entries and topSize 2
                        // the insert makes 31, and the entry now at index 30 is removed along with
                        // its file.
                        if (!user.clipboards.Contains(path) && File.Exists(path))
                        {
                            user.clipboards.Insert(user.topSize, path);
                            if (user.clipboards.Count > MAX_SIZE)
                            {
                                if (File.Exists(user.clipboards[MAX_SIZE]))
                                    File.Delete(user.clipboards[MAX_SIZE]);
                                user.clipboards.RemoveAt(MAX_SIZE);
                            }
                            // The list is persisted before the view is touched; when the views are
                            // released, only the list changes and the next ShowMain rebuilds from
                            // it.
                            CFM.WriteConf();
                            if (!isRelease)
                                if (exName == "png")
                                    insortView(user.topSize, user.topSize, path, dealBitmap(new Bitmap(new MemoryStream(content))), true);//stream
                                else
                                    insortView(user.topSize, user.topSize, path, new MemoryStream(content), true);//stream
                        }

                    }
                    catch (Exception e)
                    {
                        // Failures are only logged; the code after the catch still clears
                        // IsCutting so capture resumes.
                        App.Error("Clipboard error:" + e.StackTrace);
                    }
                    GC.Collect();
                    IsCutting = false;

                }).Start();
            }

        }

        /// <summary>
        /// Blocking Invoke at ApplicationIdle: the calling worker waits until the UI is idle and
        /// the view is built. isCheck false appends at row index (used by loadData); true inserts a
        /// fresh capture at topSize, trims to MAX_SIZE and renumbers every view.
        /// </summary>
        private void insortView(int topSize, int index, string name, Stream stream, bool isCheck)
        {

            this.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new ThreadStart(delegate
            {
                var view = new ClipboardView(topSize, index, this);
                try
                {
                    // RTF entries are shown in the rich text box; any other extension is decoded
                    // as an image from the stream.
                    if (name.EndsWith(".rtf"))
                    {
                        view.Scroll.Visibility = Visibility.Visible;
                        TextRange textRange = new TextRange(view.clipboard_RTB.Document.ContentStart, view.clipboard_RTB.Document.ContentEnd);
                        textRange.Load(stream, DataFormats.Rtf);
                        view.clipboard_RTB.Document.PageWidth = 320;
                    }
                    else
                    {
                        view.ImageView.Visibility = Visibility.Visible;
                        view.ImageView.Source = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);//stream
                    }
                }
                catch (Exception e)
                {
                    // Any load failure shows a placeholder image instead, so the row still exists
                    // and indexes stay aligned with user.clipboards.
                    view.ImageView.Height = 100;
                    view.ImageView.Visibility = Visibility.Visible;
                    view.ImageView.Source = UIHelper.initImgSource("/res/image/file_broke.png");
                    App.Error(" insortView error:" + e.StackTrace);
                }
                finally
                {
                    // The stream is owned here and closed in all cases, including after a failed
                    // load.
                    try
                    {
                        if (stream != null)
                        {
                            stream.Close();
                            stream.Dispose();
                        }

                    }
                    catch { }
                }
                if (!isCheck)
                {
                    MainGrid.Children.Add(view);
                    MainGrid.RowDefinitions.Add(new RowDefinition());
                    Grid.SetRow(view, index);
                }
                else
                {

                    // Inserting at topSize mirrors the position used in user.clipboards, keeping
                    // grid child i in step with list entry i.
                    MainGrid.Children.Insert(user.topSize, view);
                    MainGrid.RowDefinitions.Add(new RowDefinition());
                    if (MainGrid.Children.Count > MAX_SIZE)
                    {
                        MainGrid.Children.RemoveAt(MAX_SIZE);
                        MainGrid.RowDefinitions.RemoveAt(MAX_SIZE);
                    }
                    // After an insert, every child's row and stored index shift, so all of them
                    // are reassigned rather than only the new one.
                    for (int i = 0; i < MainGrid.Children.Count; i++)
                    {
                        Grid.SetRow(MainGrid.Children[i], i);
                        ((ClipboardView)MainGrid.Children[i]).setIndex(user.topSize, i);
                    }
                }
                GC.Collect();
            }));
        }

        /// <summary>
        /// Opens the notes popup on MouseEnter and closes it on any other routed mouse event wired
        /// to this handler.
        /// </summary>
        private void Notes_MouseEvent(object sender, System.Windows.Input.MouseEventArgs e)
        {
            switch (e.RoutedEvent.Name)
            {
                case "MouseEnter":
                    NotesPopup.IsOpen = true;
                    break;
                default:
                    NotesPopup.IsOpen = false;
                    break;
            }
        }
        /// <summary>
        /// IsCutting is raised first so the clipboard change made here is not captured back into
        /// the history.
        /// </summary>
        public void paste(int inxex)
        {
            IsCutting = true;
            string name = user.clipboards[inxex];
            FileStream sw = null;
            try
            {
                sw = new FileStream(name, FileMode.Open);
                // Images are read fully into memory and set as a clipboard image; everything else
                // is loaded as RTF into a throwaway RichTextBox and copied from there.
                if (name.EndsWith(".png") || name.EndsWith(".jpg"))
                {
                    BinaryReader r = new BinaryReader(sw);
                    MemoryStream ms = new MemoryStream(r.ReadBytes((int)sw.Length));
                    r.Close();
                    BitmapImage image = new BitmapImage();
                    image.BeginInit();
                    image.StreamSource = ms;
                    image.EndInit();
                    System.Windows.Clipboard.SetImage(image);
                }
                else
                {
                    System.Windows.Controls.RichTextBox r = new System.Windows.Controls.RichTextBox();
                    r.Selection.Load(sw, DataFormats.Rtf);
                    r.Copy();
                }
                sw.Close();
                // The window is hidden before the keystroke so the paste goes to whichever window
                // is active after the hide.
                HideMain();
                // IsCutting is cleared only once the dispatcher is idle, so the update message
                // from this clipboard write is handled while capture is still blocked.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new ThreadStart(delegate
                {
                    IsCutting = false;
                }));
                // Sends Control and V through InputUtil to paste into the target window; the
                // success path returns here and skips the cleanup below.
                InputUtil.SendKeys(new Keys[] { Keys.ControlKey, Keys.V });
                return;
            }
            catch (Exception e)
            {
                App.Error(e.StackTrace);
                try
                {
                    if (sw != null)
                    {
                        sw.Close();
                    }

                }
                catch (Exception e1)
                {
                    App.Error(e1.StackTrace);
                }
            }

            HideMain();
            IsCutting = false;
        }
        /// <summary>
        /// Entries below topSize are pinned. Pinning grows topSize and moves the entry to 0.
        /// Unpinning shrinks topSize first and moves the entry to the new topSize, just after the
        /// remaining pins. Example: topSize 3, unpin index 0 → topSize 2, entry moved to index 2.
        /// </summary>
        public void top(int index, bool isTop)
        {
            if (!isTop)
            {
                user.topSize--;
                var clipPath = user.clipboards[index];
                user.clipboards.RemoveAt(index);
                user.clipboards.Insert(user.topSize, clipPath);
                var clipView = MainGrid.Children[index];
                MainGrid.Children.RemoveAt(index);
                MainGrid.Children.Insert(user.topSize, (ClipboardView)clipView);
            }
            else
            {
                user.topSize++;
                var clipPath = user.clipboards[index];
                user.clipboards.RemoveAt(index);
                user.clipboards.Insert(0, clipPath);
                var clipView = MainGrid.Children[index];
                MainGrid.Children.RemoveAt(index);
                MainGrid.Children.Insert(0, (ClipboardView)clipView);
            }


            // Moving a child changes the positions of the others, so all views get new rows and
            // indexes.
            for (int i = 0; i < MainGrid.Children.Count; i++)
            {
                ClipboardView view = (ClipboardView)MainGrid.Children[i];
                view.setIndex(user.topSize, i);
                Grid.SetRow(view, i);
            }
            CFM.WriteConf();
        }



        /// <summary>
        /// Removes the entry, its file and its view together; refused during a load because
        /// loadData is still adding views by index.
        /// </summary>
        public void delete(int index)
        {
            if (loading)
            {
                App.Debug("User Del Clipboard data While Clipboard Loading");
                return;
            }
            // Deleting a pinned entry shrinks the pinned range so topSize still counts the pinned
            // items.
            if (index < user.topSize)
                user.topSize--;
            if (File.Exists(user.clipboards[index]))
                File.Delete(user.clipboards[index]);
            user.clipboards.RemoveAt(index);
            MainGrid.Children.RemoveAt(index);
            for (int i = 0; i < MainGrid.Children.Count; i++)
            {
                ClipboardView view = (ClipboardView)MainGrid.Children[i];
                view.setIndex(user.topSize, i);
                Grid.SetRow(view, i);
            }
            CFM.WriteConf();
        }

        /// <summary>
        /// Clearing loading stops a running loadData loop after its current item; the 200 ms pause
        /// gives that loop time to exit before a new load clears the grid.
        /// </summary>
        private void rePrint()
        {
            if (loading)
            {
                loading = false;
                Thread.Sleep(200);
            }
            loadData();
        }
        /// <summary>
        /// Runs on a worker thread. The grid is cleared synchronously at Send priority before any
        /// view is queued, then one view per entry is added in order.
        /// </summary>
        private void loadData()
        {
            isRelease = false;
            loading = true;
            this.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(delegate
            {
                MainGrid.Children.Clear();
                MainGrid.RowDefinitions.Clear();
            }));
            for (int i = 0; i < user.clipboards.Count && loading; i++)
            {
                Stream stream = null;
                try
                {
                    // A failed read leaves stream null, but insortView is still called so each
                    // list entry keeps a grid row.
                    stream = GetStream(user.clipboards[i]);
                }
                catch (Exception e)
                {
                    App.Error(e.StackTrace);
                }
                insortView(user.topSize, i, user.clipboards[i], stream, false);
            }
            loading = false;
        }

        /// <summary>
        /// RTF files are copied whole into memory; images are turned into a JPEG thumbnail by
        /// dealBitmap.
        /// </summary>
        public Stream GetStream(string name)
        {
            MemoryStream ms = new MemoryStream();
            if (name.EndsWith(".rtf"))
            {
                FileStream file = new FileStream(name, FileMode.Open, FileAccess.Read);
                byte[] bytes = new byte[file.Length];
                file.Read(bytes, 0, (int)file.Length);
                ms.Write(bytes, 0, (int)file.Length);
                file.Close();
            }
            else
            {
                ms = dealBitmap(new Bitmap(name));
            }
            return ms;
        }

        /// <summary>
        /// Scales the image to fit 346 wide then 160 high and saves it as JPEG at quality 18.
        /// Example: 800x600 → 346x259.5 → about 213x160. The source bitmap is disposed here, and
        /// the returned stream is rewound to 0.
        /// </summary>
        private MemoryStream dealBitmap(Bitmap sourceImage)
        {
            MemoryStream memStream = new MemoryStream();
            EncoderParameters paras = new EncoderParameters(1);
            paras.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 18L);

            float w = sourceImage.Width;
            float h = sourceImage.Height;
            if (w > 346)
            {
                w = 346;
                h = (w / sourceImage.Width) * h;
            }
            if (h > 160)
            {
                w = (160f / h) * w;
                h = 160;
            }

            Image destImg = new Bitmap((int)w, (int)h);
            Graphics graphics = Graphics.FromImage(destImg);
            graphics.DrawImage(sourceImage, 0, 0, w, h);
            graphics.Dispose();
            sourceImage.Dispose();
            destImg.Save(memStream, GetEncoderInfo("image/jpeg"), paras);
            destImg.Dispose();
            memStream.Position = 0;
            return memStream;
        }


        /// <summary>
        /// Linear search of the installed GDI+ encoders by MIME type; returns null when none
        /// matches.
        /// </summary>
        private ImageCodecInfo GetEncoderInfo(String mimeType)
        {
            int j;
            ImageCodecInfo[] encoders;
            encoders = ImageCodecInfo.GetImageEncoders();
            for (j = 0; j < encoders.Length; ++j)
            {
                if (encoders[j].MimeType == mimeType)
                    return encoders[j];
            }
            return null;
        }

        /// <summary>
        /// Refreshes the user info and rebuilds the list on a worker thread only if views are
        /// currently built.
        /// </summary>
        public void UserLogin()
        {
            user = CFM.GetUserInfo();
            if (!isRelease)
                new Thread(loadData).Start();
        }
        /// <summary>
        /// Clearing releaseing cancels any pending release countdown. The window opens to the right
        /// of the parent, or to its left with a 10 px gap if it would pass the primary screen's
        /// right edge. Example: parent at 1500, width 300, this width 400 on a 1920 screen → 2200
        /// &gt; 1920 → Left 1090.
        /// </summary>
        public void ShowMain()
        {
            releaseing = false;
            Height = 690;
            if ((father.Left + father.Width + this.Width) > SystemParameters.PrimaryScreenWidth)
                Left = father.Left - this.Width - 10;
            else Left = (father.Left + father.Width);
            Top = father.Top;
            if (user == null)
                user = CFM.GetUserInfo();
            if (isRelease)
                new Thread(loadData).Start();
            Show();
            Activate();
        }
        /// <summary>
        /// Marshals onto the UI thread so it can be called from worker threads, then starts the
        /// release countdown.
        /// </summary>
        private void HideMain()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate
            {
                Hide();
                NotesPopup.IsOpen = false;
                new Thread(run2release).Start();
            }));

        }
        /// <summary>
        /// Waits up to 30,000 × 10 ms, about 5 minutes. If ShowMain clears releaseing first the
        /// views are kept. Otherwise the grid is emptied and isRelease set so the next ShowMain
        /// reloads, followed by three GC passes 8 s apart.
        /// </summary>
        private void run2release()
        {
            releaseing = true;
            int i = 6000 * 5;
            while (releaseing && i-- > 0)
            {
                Thread.Sleep(10);
            }
            if (i <= 0)
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate
                {
                    MainGrid.Children.Clear();
                    MainGrid.RowDefinitions.Clear();
                    isRelease = true;
                    new Thread(delegate ()
                    {
                        int r = 3;
                        while (r-- > 0)
                        {
                            Thread.Sleep(8000);
                            GC.Collect();
                        }
                    }).Start();
                }));
            }
            releaseing = false;
        }
        /**
         * 窗口最小化隐藏
         */
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing is cancelled and turned into a hide, so the window and its clipboard
            // listener stay alive.
            e.Cancel = true;
            HideMain();
        }

        private void Window_Deactivated(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// After dragging, the window is clamped to the primary screen with a 20 px right margin, a
        /// 40 px bottom margin and no negative position.
        /// </summary>
        private void DragWindow(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
            var screenW = SystemParameters.PrimaryScreenWidth;
            var screenH = SystemParameters.PrimaryScreenHeight;
            if ((Left + this.Width + 20) > SystemParameters.PrimaryScreenWidth)
            {
                Left = SystemParameters.PrimaryScreenWidth - this.Width - 20;
            }
            if ((Top + this.Height + 40) > SystemParameters.PrimaryScreenHeight)
            {
                Top = SystemParameters.PrimaryScreenHeight - this.Height - 40;
            }
            if (Left < 0) Left = 0;
            if (Top < 0) Top = 0;
        }

        private void MainClick(object sender, RoutedEventArgs e)
        {
            switch (((System.Windows.Controls.Button)sender).Name)
            {
                case "Close":
                    HideMain();
                    break;
            }
        }


        #region"监听剪切板"

        /// <summary>
        /// Measures a clipboard format's data size with the clipboard opened and closed around it.
        /// Data over DATA_MAX_SIZE, or any exception, rejects the capture.
        /// </summary>
        private bool isPass(DataFormat df)
        {
            try
            {
                OpenClipboard(IntPtr.Zero);
                int size = getClipboardDataSize(df.Id);
                CloseClipboard();
                if (size > DATA_MAX_SIZE)
                    return false;
            }
            catch (Exception e)
            {
                App.Error(e.StackTrace);
                return false;
            }
            return true;

        }

        /// <summary>
        /// GlobalSize reports the allocated size of the clipboard's global memory block, which can
        /// be larger than the data itself.
        /// </summary>
        private int getClipboardDataSize(int id)
        {
            int size = (int)GlobalSize(GetClipboardData((uint)id));
            App.Debug("size:" + size + " " + (size / 1024 / 1024) + "M");
            return size;
        }

        /// <summary>
        /// Returns zero without setting handled, so the message still reaches other hooks and
        /// default processing.
        /// </summary>
        private IntPtr OnHooked(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {

            if (msg == WM_CLIPBOARDUPDATE)
            {
                if (father.isClipBoardExist)
                    OnClipboardUpdated();
            }

            return new IntPtr();
        }

        /// <summary>
        /// Laid over the start of the DIB bytes; CF_DIBV5ToBitmap uses only bV5Size, bV5Width,
        /// bV5Height and bV5SizeImage.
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
        }

        /// <summary>
        /// 获取bmp文件
        /// </summary>
        public static Bitmap CF_DIBV5ToBitmap(byte[] data)
        {
            // Checks the buffer length against the header, then pins the array so its address
            // stays fixed while GDI+ reads pixels from it.
            if (data == null || data.Length < Marshal.SizeOf(typeof(BITMAPV5HEADER)))
                throw new ArgumentException("DIB data is too short");
            GCHandle hbitmap_data = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                BITMAPV5HEADER header = (BITMAPV5HEADER)(Marshal.PtrToStructure(hbitmap_data.AddrOfPinnedObject(), typeof(BITMAPV5HEADER)));

                if (header.bV5Width <= 0 || header.bV5Height <= 0)
                    throw new ArgumentException("DIB dimensions are invalid");
                // Row stride is derived as bV5SizeImage / height and must cover at least 3 bytes
                // per pixel, since the pixels are read as 24-bit RGB. The header plus all rows
                // must fit inside the buffer.
                long stride = header.bV5SizeImage / header.bV5Height;
                if (stride < (long)header.bV5Width * 3 || stride > int.MaxValue)
                    throw new ArgumentException("DIB stride is invalid");
                if ((long)header.bV5Size + stride * header.bV5Height > data.Length)
                    throw new ArgumentException("DIB pixel data exceeds buffer");

                // DIB rows are stored bottom-up, so scan0 points at the last row and a negative
                // stride walks upward. Example: height 50, stride 300 → scan0 = base + bV5Size +
                // 49 × 300.
                Bitmap tk = new Bitmap(header.bV5Width,
                        header.bV5Height,
                        -(int)(header.bV5SizeImage / header.bV5Height),
                        PixelFormat.Format24bppRgb,
                        new IntPtr(hbitmap_data.AddrOfPinnedObject().ToInt32() + (int)(header.bV5Size) + (header.bV5Height - 1) * (int)(header.bV5SizeImage / header.bV5Height)));
                // A Bitmap built on scan0 reads the caller's memory, so it is copied before the
                // pinned buffer is freed in finally.
                Bitmap copy = new Bitmap(tk);
                tk.Dispose();
                return copy;
            }
            finally
            {
                hbitmap_data.Free();
            }
        }

        #endregion

        /// <summary>
        /// Registers the window's HWND as a clipboard format listener; the message hook is attached
        /// only if registration succeeds.
        /// </summary>
        private void initClipboardHooker(Window window)
        {
            WindowInteropHelper helper = new WindowInteropHelper(window);
            _hwndSource = HwndSource.FromHwnd(helper.Handle);
            if (AddClipboardFormatListener(_hwndSource.Handle))
            {
                this._hwndSource.AddHook(OnHooked);
            }

        }

        #endregion
    }
}
