/*
 * The window collects a feedback description, a problem type and contact details, and checks them
 * as they are typed. On submit it zips recent log folders and posts everything as multipart form
 * data. Submit starts BgworkChange on a new thread. That thread reads the control values back
 * through the Dispatcher, calls PackLog and then UploadFeedBack, deletes the zip, and passes the
 * result text back to the UI. IsEnable recomputes the submit button from the description, the
 * over-length warning and the contact hint, so the validation handlers call it after updating
 * those. ImageAnimate is a separate Image control that downloads its Url on a background thread
 * and decodes it into a frozen BitmapImage.
 */
using taldevo.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Newtonsoft.Json;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Web;
using System.Windows.Resources;
using taldevo.ui;
using Control = System.Windows.Controls.Control;

namespace taldevo.ui
{
    public partial class FeedBackWindow : Window
    {
        private ConfManager CFM;
        private DeviceManager DM;
        /// <summary>
        /// Set to true in the constructor and to false in Window_Closing, so outside code can tell
        /// whether this window instance is still open.
        /// </summary>
        public bool isShow;// 是否展示中
        public int type = 0;
        /// <summary>
        /// Copied from CFM.conf in InitView.
        /// </summary>
        public string pid_vid;
        public FeedBackWindow(ConfManager CFM)
        {
            this.CFM = CFM;
            this.DM = DeviceManager.Entity();
            InitializeComponent();
            InitView();
            cnt.Focus();
            Closing += Window_Closing;
            isShow = true;
            // Both text boxes share one handler, which tells them apart by the control's Name.
            cnt.SelectionChanged += Cnt_SelectionChanged;
            contact_input.SelectionChanged += Cnt_SelectionChanged;
        }

        /// <summary>
        /// Reports the selected text of whichever box raised the event through App.radioEvent code
        /// 1045. Window_Deactivated and UIHide send null with the same code.
        /// </summary>
        private void Cnt_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (((System.Windows.Controls.TextBox) sender).Name == "cnt")
            {
                App.radioEvent(1045,cnt.SelectedText);
            }
            else
            {
                App.radioEvent(1045, contact_input.SelectedText);
            }
        }

        void Window_Deactivated(object sender, EventArgs e)
        {
            App.radioEvent(1045, null);
        }

        /// <summary>
        /// 窗口关闭事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The close is never vetoed. Clearing isShow here covers closes from the title button,
            // from UIHide and from the system.
            e.Cancel = false;
            this.isShow = false;

        }

        /// <summary>
        /// 初始化UI
        /// </summary>
        void InitView()
        {
            question_input.ItemsSource = SET.questionType;
            select_contact.ItemsSource = SET.contactType;
            this.pid_vid = CFM.conf.pid_vid;
        }

        //设置最前
        public void OnTop()
        {
            // Dispatcher.Invoke makes this callable from any thread, and it blocks the caller
            // until Activate has run on the UI thread.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
            {
                this.Activate();
            }));
        }

        //收起窗口
        public void UIHide()
        {
            // The selection report is cleared before closing. UIHide is also called from the
            // runHide worker thread, which is why Close goes through the Dispatcher.
            App.radioEvent(1045, null);
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
            {
                this.Close();
            }));
        }

        #region 窗口事件

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void BtnClick_FeedBack(object sender, RoutedEventArgs e)
        {
            string Tag = ((System.Windows.Controls.Button)sender).Tag as string;
            if (Tag == "10")
            {
                UIHide();
            }
        }

        /// <summary>
        /// Tag "0" closes the window, and only Tag "9" submits. A null or any other tag does
        /// nothing. Submitting is refused while the over-length warning is shown, and an empty
        /// description shows the hint instead. The upload starts only when AppState.IsLogin returns
        /// true.
        /// </summary>
        private void Submit(object sender, RoutedEventArgs e)
        {
            string Tag = ((System.Windows.Controls.Button)sender).Tag as string;
            if (Tag != null)
            {
                if (Tag == "0")
                {
                    UIHide();
                    return;
                }
                if (Tag != "9")
                {
                    return;
                }

                if (this.warm.Visibility == Visibility.Visible)
                {
                    return;
                }
                if (this.cnt.Text.Length > 0)
                {
                    this.hint.Visibility = Visibility.Hidden;
                    if(AppState.IsLogin(true, "请先登录小米帐号再使用"))
                    {
                        //发送反馈
                        new Thread(new ThreadStart(BgworkChange)).Start();
                        // The button is disabled right after the worker starts so a second click
                        // cannot start a second upload. BgworkChange re-enables it only on
                        // failure.
                        this.SubmitBtn.IsEnabled = false;
                    }
                }
                else
                {
                    this.hint.Visibility = Visibility.Visible;
                }
            }
        }

        void runHide()
        {
            // Runs on its own thread, so the 1.5 s wait keeps the success tip visible without
            // blocking the UI, and then the window closes.
            Thread.Sleep(1500);
            UIHide();
        }

        void runHideTip()
        {
            Thread.Sleep(1500);
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
            {
                this.TipBar.Visibility = Visibility.Hidden;
            }));
        }

        void BgworkChange()
        {
            string configNo = "YOUR_FEEDBACK_CONFIG_NO";
            string targetApp = App.version;
            // A missing version reported by DM.Mouse is sent as "1.0.0". The dongle version below
            // works the same way.
            string macVersion = this.DM.Mouse.mouseVersion==null?"1.0.0": this.DM.Mouse.mouseVersion;
            string dongleVersion = this.DM.Mouse.dongleVersion == null ? "1.0.0" : this.DM.Mouse.dongleVersion;
            string DescText = "";
            string ProblemType = "";
            string contact = "";
            // The worker thread cannot touch controls, so the values are read on the UI thread.
            // Invoke blocks until they are set, so the ReqParam built below already has them.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
            {
                contact = "【" + SET.contactType[this.select_contact.SelectedIndex] + "】" + contact_input.Text;
                DescText = this.cnt.Text;
                ProblemType = SET.questionType[this.question_input.SelectedIndex];
            }));

            ReqParam rp = new ReqParam(configNo, "windows", targetApp, macVersion, dongleVersion, ProblemType, DescText, contact);

            string Ret = "";
            string ZipPath;

            // PackLog assigns ZipPath even when it fails, so both branches can delete a zip it
            // left behind.
            if (PackLog(out ZipPath))
            {
                string zipName = ZipPath.Substring(ZipPath.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                Ret = UploadFeedBack(rp, ZipPath, zipName);
                if (File.Exists(ZipPath))
                {
                    File.Delete(ZipPath);
                }
            }
            else
            {
                if (File.Exists(ZipPath))
                {
                    File.Delete(ZipPath);
                }
                Ret = "提交失败，请重试";
            }

            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
            {
                // Success is recognised only by the exact success text that UploadFeedBack
                // returns. Any other text, whether a server rejection or a network error, shows
                // the failed icon, re-enables the button and hides the tip after 1.5 s. On success
                // the window closes after 1.5 s.
                if (Ret != "反馈信息已发送")
                {
                    this.TipsImg.Source = UIHelper.initImgSource("/res/image/failed_icon.png");
                    this.SubmitBtn.IsEnabled = true;
                    new Thread(new ThreadStart(runHideTip)).Start();
                }
                else
                {
                    this.TipsImg.Source = UIHelper.initImgSource("/res/image/success_icon.png");
                    new Thread(new ThreadStart(runHide)).Start();
                }
                this.Tips.Text = Ret;
                this.TipBar.Visibility = Visibility.Visible;
            }));
        }

        /// <summary>
        /// 反馈上传
        /// </summary>
        /// <param name="rp">参数结构体</param>
        /// <param name="filePath">zip文件路径</param>
        /// <param name="fileName">zip文件名</param>
        /// <returns></returns>
        string UploadFeedBack(ReqParam rp, string filePath, string fileName)
        {
            // The whole multipart body is built in memory first so ContentLength can be set before
            // the request stream is opened. The boundary is the current tick count in hex.
            using (MemoryStream ms = new MemoryStream())
            {
                var boundary = string.Format("----{0}", DateTime.Now.Ticks.ToString("x"));
                var startBoundary = string.Format("--{0}\r\n", boundary);
                var endBoundary = string.Format("\r\n--{0}--\r\n", boundary);

                var startBoundarybyte = System.Text.Encoding.UTF8.GetBytes(startBoundary);
                var endBoundarybyte = System.Text.Encoding.UTF8.GetBytes(endBoundary);
                // The layout is: start boundary, then each public property of rp as a field
                // followed by another start boundary, then the file part header, the file bytes
                // and the end boundary. With two properties that gives --B, field1, --B, field2,
                // --B, file header, bytes, --B--.
                ms.Write(startBoundarybyte, 0, startBoundarybyte.Length);
                if (rp != null)
                {
                    var properties = rp.GetType().GetProperties();
                    foreach (var item in properties)
                    {
                        // Field names are the property names found by reflection, so renaming a
                        // ReqParam property renames the form field. A null value formats as empty
                        // text.
                        var sb = string.Format("Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}\r\n{2}", item.Name, item.GetValue(rp), startBoundary);
                        byte[] postHeaderBytes = System.Text.Encoding.UTF8.GetBytes(sb);
                        ms.Write(postHeaderBytes, 0, postHeaderBytes.Length);
                    }
                }

                //定义post头部
                var header = string.Format("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: application/octet-stream\r\n\r\n", "formData", fileName);
                var fbuffer = System.Text.Encoding.UTF8.GetBytes(header);
                ms.Write(fbuffer, 0, fbuffer.Length);

                //写入文件
                const int bufferLength = 1048576;
                var buffer = new byte[bufferLength];
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var size = fs.Read(buffer, 0, bufferLength);
                    while (size > 0)
                    {
                        ms.Write(buffer, 0, size);
                        size = fs.Read(buffer, 0, bufferLength);
                    }
                }
                //添加尾部边界
                ms.Write(endBoundarybyte, 0, endBoundarybyte.Length);

                var data = ms.ToArray();
                //创建请求
                var request = (HttpWebRequest)HttpWebRequest.Create(new Uri(App.feedbackUrl, UriKind.RelativeOrAbsolute));
                request.Method = "POST";
                request.Timeout = 10000;
                request.ContentType = string.Format("multipart/form-data; boundary={0}", boundary);
                request.ContentLength = data.Length;
                // Any exception inside this block returns the network error text. That includes
                // the 10 s timeout, an HTTP error status (GetResponse throws WebException for
                // one), unparsable JSON, or a null result from empty JSON.
                try
                {
                    //发送请求
                    using (var stream = request.GetRequestStream())
                    {
                        stream.Write(data, 0, data.Length);
                        stream.Close();
                    }

                    using (System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)request.GetResponse())
                    {
                        //获取服务器的响应信息.
                        using (System.IO.StreamReader sr =
                                    new System.IO.StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8))
                        {
                            string responseText = sr.ReadToEnd();
                            sr.Close();
                            var result = JsonConvert.DeserializeObject<XaFeedBackRes>(responseText);
                            // The upload counts as accepted only when status is 1 and code is
                            // 10000 together.
                            if (result.status == 1 && result.code == 10000)
                            {
                                return "反馈信息已发送";
                            }
                            else
                            {
                                return "提交失败，请重试";
                            }
                        }
                    }

                }
                catch
                {
                    return "网络异常，请检查网络连接";
                }
            }
        }

        private void cnt_GotFocus(object sender, RoutedEventArgs e)
        {
            this.hint.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Packs the log folders for the current month and the previous month, named
        /// log/&lt;year&gt;/&lt;month&gt; with the month not zero-padded. For example, in January
        /// 2024 it looks for log/2024/1 and log/2023/12, and either folder is skipped if it does
        /// not exist.
        /// </summary>
        bool PackLog(out string fileName)
        {
            string CurrentPath = AppDomain.CurrentDomain.BaseDirectory;
            if (CurrentPath[CurrentPath.Length - 1] != Path.DirectorySeparatorChar)
            {
                CurrentPath += Path.DirectorySeparatorChar;
            }
            string DirPath = CurrentPath + "log";

            // A missing log folder gives an empty list. The call runs on the worker thread,
            // before anything is zipped or uploaded.
            string[] LogDirList = Directory.Exists(DirPath) ? Directory.GetFileSystemEntries(DirPath) : new string[0];
            int year = DateTime.Now.Year;

            int mon = DateTime.Now.Month;
            string mon0 = (mon).ToString() ?? "";
            string Path_YM = DirPath + $"{Path.DirectorySeparatorChar}{year}{Path.DirectorySeparatorChar}" + mon0;

            // January wraps to December of the previous year, which is why Path_year_0 is worked
            // out from mon1.
            int mon1 = (mon - 1 == 0 ? 12 : mon - 1);
            string mon1_str = (mon1).ToString() ?? "";
            int Path_year_0 = (mon1 == 12 ? year - 1 : year);
            string Path_YM_1 = DirPath + $"{Path.DirectorySeparatorChar}{Path_year_0}" + $"{Path.DirectorySeparatorChar}" + mon1_str;

            List<string> packFiles = new List<string>();

            if (Directory.Exists(Path_YM))
            {
                packFiles.Add(Path_YM);
            }
            if (Directory.Exists(Path_YM_1))
            {
                packFiles.Add(Path_YM_1);
            }

            // The zip is written inside the current year's log folder, for example
            // log/2024/2024_01_15_log.zip. fileName is always assigned before ZipPack runs, even
            // when no folder was found. The result of ZipUtil.ZipPack decides success.
            fileName = DirPath + $"{Path.DirectorySeparatorChar}" + $"{year}" + $"{Path.DirectorySeparatorChar}" + $"{DateTime.Now.ToString("yyyy_MM_dd_")}" + "log.zip";
            return ZipUtil.ZipPack(packFiles.ToArray(), fileName);
        }

        #endregion

        #region 描述信息栏校验相关

        /// <summary>
        /// When the text reaches MaxLength, the warning is shown and the button disabled without
        /// calling IsEnable. IsEnable reads warm.Visibility, so the warning must be updated before
        /// IsEnable is called.
        /// </summary>
        private void cnt_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (cnt.Text.Length >= cnt.MaxLength)
            {
                this.warm.Visibility = Visibility.Visible;
                this.SubmitBtn.IsEnabled = false;
                return;
            }
            else
            {
                this.warm.Visibility = Visibility.Hidden;
            }
            IsEnable();
        }

        private void cnt_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (cnt.Text.Length > 0)
            {
                IsEnable();
            }
            else
            {
                this.SubmitBtn.IsEnabled = false;
            }
        }
        #endregion

        #region 联系信息栏校验相关

        /// <summary>
        /// The hint is cleared and the button recomputed on every change, but the format check
        /// waits until the text is longer than a threshold for the selected type. Index 0 needs
        /// more than 5 characters, index 1 more than 4, index 2 more than 5 and index 3 more than
        /// 10; any other index is not checked here. For example, with type 3, 8 characters are not
        /// checked but 11 are.
        /// </summary>
        private void contact_input_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            this.contact_hint.Content = string.Empty;
            IsEnable();
            if (contact_input.Text == "" || contact_input.Text.Length <= 4)
            {
                return;
            }

            int contactLength =-1;
            switch (select_contact.SelectedIndex)
            {
                case 0:
                    contactLength =5;
                    break;
                case 1:
                    contactLength =4;
                    break;
                case 2:
                    contactLength =5;
                    break;
                case 3:
                    contactLength =10;
                    break;
            }

            if (contactLength ==-1)
            {
                return;
            }

            if (contact_input.Text.Length> contactLength)
            {
                DealContact();
            }
            else
            {
                this.contact_hint.Content = string.Empty;
            }

        }

        /// <summary>
        /// An empty contact only recomputes the button, which stays disabled because the contact
        /// length is 0. Non-empty text gets the full check whatever its length.
        /// </summary>
        private void LostFocus(object sender, RoutedEventArgs e)
        {
            if (contact_input.Text == "")
            {
                IsEnable();
                return;
            }
            DealContact();
        }

        private void SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            //切换联系方式类型时，若联系方式输入框带有值，则重新校验
            if (contact_input.Text != "")
            {
                DealContact();
            }
        }

        /// <summary>
        /// Utils.CheckContact decides validity for the selected type index. The hint text ends with
        /// the selected type's display text.
        /// </summary>
        void DealContact()
        {
            if (!Utils.CheckContact(select_contact.SelectedIndex, contact_input.Text))
            {
                this.contact_hint.Content = string.Concat("请输入正确的", select_contact.SelectedItem?.ToString());
            }
            else
            {
                this.contact_hint.Content = string.Empty; ;
            }
            IsEnable();
        }

        #endregion
        /// <summary>
        /// 是否置灰提交按钮
        /// </summary>
        private void IsEnable()
        {
            // contact_hint.Content is an object, so == here compares references. Handlers must
            // clear it with string.Empty itself for the button to enable.
            this.SubmitBtn.IsEnabled = cnt.Text.Length > 0 && warm.Visibility != Visibility.Visible
                && contact_input.Text.Length > 0
                && contact_hint.Content == string.Empty;
        }

    }

    /// <summary>
    /// Once a load has started, isLode makes later Url changes be ignored, so the image is loaded
    /// at most once per instance.
    /// </summary>
    public class ImageAnimate : System.Windows.Controls.Image
    {
        private bool isLode = false;

        public string Url
        {
            get { return (string)GetValue(UrlProperty); }
            set { SetValue(UrlProperty, value); }
        }
        public static readonly DependencyProperty UrlProperty = DependencyProperty.Register(
            "Url", typeof(string), typeof(ImageAnimate), new PropertyMetadata(null, OnUrlPropertyChanged));
        private static void OnUrlPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ImageAnimate)d).initImage();
        }

        public void initImage()
        {
            if (isLode) { return; }
            new Thread(new ThreadStart(loadImage)).Start();
        }

        void loadImage()
        {
            isLode = true;
            string url = "";
            // The dependency property is read on the owning UI thread, and Invoke blocks until url
            // is filled in.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
            {
                url = Url;
            }));
            // A null or empty download leaves Source unchanged and logs nothing.
            byte[] imgByte = HttpHelper.GetStream(url);
            if (imgByte != null && imgByte.Length > 0)
            {
                try
                {
                    BitmapImage bp = null;
                    // WebP is chosen whenever ".webp" appears anywhere in the URL, and only the
                    // first decoded frame is shown.
                    if (url.Contains(".webp"))//decode webp
                    {
                        App.Debug("Decode webp.....");
                        var bitmapList = WebpDecoder.DecodeFromWebPDataPointer(imgByte);
                        if (bitmapList != null && bitmapList.Count > 0)
                        {
                            bp = BitmapToBitmapImage(bitmapList[0]);
                        }
                    }
                    else
                    {
                        bp = new BitmapImage();
                        bp.BeginInit();
                        // OnLoad reads the whole stream during EndInit, and Freeze lets the bitmap
                        // be built on this worker thread and then assigned on the UI thread.
                        bp.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                        bp.CacheOption = BitmapCacheOption.OnLoad;
                        bp.StreamSource = new MemoryStream(imgByte);
                        bp.EndInit();
                        bp.Freeze();
                    }
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        if (bp != null)
                        {
                            this.Source = bp;
                        }
                        else
                        {
                            App.Debug("image lode err:" + url);
                        }
                    }));
                }
                catch
                {
                    App.Debug("image lode err:" + url);
                }
            }
        }
        /// <summary>
        /// Re-encodes the GDI bitmap as PNG into memory. OnLoad is required because the stream is
        /// disposed when the using block ends, right after EndInit.
        /// </summary>
        public BitmapImage BitmapToBitmapImage(Bitmap bitmap)
        {
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                ms.Position = 0;
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.StreamSource = ms;
                bitmapImage.EndInit();
                bitmapImage.Freeze();
                return bitmapImage;
            }
        }
    }
}
