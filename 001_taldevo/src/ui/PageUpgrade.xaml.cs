/*
 * Runs an upgrade of the app package, the mouse firmware and the USB receiver firmware, one step
 * at a time in the fixed order app, mouse, dongle, with each step on a background thread. Each
 * step downloads its package and checks its MD5; in debug mode it takes a local file instead. The
 * app package is then unpacked into a tmp folder, while a firmware path is handed on through a
 * broadcast event, and firmware progress and outcome come back through OnEvent. setSuccess
 * advances index and starts the next step, and setFail stops and offers retry or skip buttons;
 * every UI change goes through Dispatcher.Invoke. runClose unsubscribes and deletes the package
 * files used, and when the app was unpacked it starts a hidden cmd script that copies the new
 * files over the install folder and relaunches the app.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using System.Net;
using System.Security.AccessControl;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Threading;

namespace taldevo.ui
{
    /// <summary>
    /// PageUpgrade.xaml 的交互逻辑
    /// </summary>
    public partial class PageUpgrade : Page
    {
        /// <summary>
        /// Results from DownLoad and UnPack, plus device failures raised from OnEvent. setFail
        /// turns each into a hint and decides whether retry and skip buttons are offered. Only PASS
        /// lets a step go on.
        /// </summary>
        public enum Event : int
        {
            //PASS
            PASS, 
            //FTP下载文件错误
            ERROR_DOWNLOAD, 
            //MD5
            ERROR_MD5, 
            //鼠标电量过低
            ERROR_POWER,
            //休眠
            ERROR_SLEEP,      
            //文件创建
            ERROR_FILE, 
            //文件路径不对
            ERROR_PATH,       
            //读取文件名长度错误
            ERROR_NAME_LEN,         
            //读取文件名错误
            ERROR_NAME,       
            //解压错误
            ERROR_UNPACK, 
            //未知错误
            ERROR_UNKNOW,
            //未连接鼠标
            ERROR_UNMOUSE,
            //未连接USB接收器
            ERROR_UNDONGLE,
            //正在升级
            ERROR_OTAING,
            //OTA错误
            ERROR_OTA
        }
        /// <summary>
        /// Owning window. It supplies the config, the version info, the debug file names in
        /// otaType, the device manager used for the mouse and receiver checks, and the close
        /// control shown and hidden here.
        /// </summary>
        private PromptUpgradeWindow father;
        /// <summary>
        /// Ordered step names "app", "mouse" and "dongle". index selects the current one and also
        /// the label at the same position in Step.Children.
        /// </summary>
        private List<String> list;
        /// <summary>
        /// Package paths recorded by each step whether it succeeded or not. runClose deletes them.
        /// </summary>
        private List<String> deletePath;
        /// <summary>
        /// Position of the running step in list. Only setSuccess and the skip button advance it.
        /// </summary>
        private int index = 0;
        /// <summary>
        /// Set only after the app package unpacks cleanly. It makes runClose run the
        /// file-replacement script instead of just hiding the window.
        /// </summary>
        private bool isDealApp = false;
        /// <summary>
        /// Unpack target, App.appPath + "\tmp". The replacement script copies from it and then
        /// removes it.
        /// </summary>
        private String dealPath;

        /// <summary>
        /// True while the current step may proceed. Every step sets it at the start, and sleep,
        /// failure or firmware success clear it. The download loop stops when it drops, and
        /// progress events are ignored while it is false.
        /// </summary>
        private bool canOTA;
        /// <summary>
        /// Set when the window passes otaType. Steps then use local files in App.dataPath and skip
        /// the download and the MD5 check.
        /// </summary>
        private bool isDbug = false;
        private ConfManager CFM;
        /// <summary>
        /// Keeps a second stopOta thread from starting while one is already waiting.
        /// </summary>
        private bool isStopOta;

        private VersionInfo versionInfo;

        public DeviceManager DM;
        public AppState AS;

        /// <summary>
        /// Handshake with stopOta: stopOta raises this flag, and any progress event clears it,
        /// which tells stopOta the firmware update is still alive.
        /// </summary>
        private bool isCanOta;

        /// <summary>
        /// Set by allDone. After that, OnEvent ignores every event.
        /// </summary>
        private bool isSuccess;

        /// <summary>
        /// Builds the step list in the order app, mouse, dongle. In debug mode the list comes from
        /// which file names otaType contains; otherwise it comes from which version targets are
        /// non-null. The constructor then subscribes OnEvent and starts the first step.
        /// </summary>
        public PageUpgrade(PromptUpgradeWindow father)
        {
            this.father = father;
            CFM = father.CFM;
            this.versionInfo = father.versionInfo;
            DM = DeviceManager.Entity();
            AS = AppState.Entity();

            InitializeComponent();
            App.onRadioBroadcast += OnEvent;
            list = new List<string>();
            deletePath = new List<string>();
           
            // otaType is tested with Contains, so it can select several steps: when it contains
            // both "mouse.bin" and "dongle.bin", list becomes ["mouse", "dongle"].
            if (father.otaType != null)
            {
                isDbug = true;
                if (father.otaType.Contains("PackSource.pkres"))
                {
                    list.Add("app");
                }
                if (father.otaType.Contains("mouse.bin"))
                {
                    list.Add("mouse");
                }
                if (father.otaType.Contains("dongle.bin"))
                {
                    list.Add("dongle");
                }
            }
            else
            {
                if (versionInfo.appTo != null)
                {
                    list.Add("app");
                }
                if (versionInfo.mouseTo != null)
                {
                    list.Add("mouse");
                }
                if (versionInfo.dongleTo != null)
                {
                    list.Add("dongle");
                }
            }
            // 设置界面
            UIElementCollection uic = Step.Children;
            // Labels in Step pair with list by position. The first list.Count labels get their
            // step text and the "wait" tag, and the rest are hidden. The first step is then
            // started on a background thread.
            for (int i = 0; i < uic.Count; i++)
            {
                Label l = (Label)uic[i];

                if (list.Count > i)
                {
                    l.Tag = "wait";
                    l.Content = getState(i);
                }
                else
                {
                    l.Visibility = Visibility.Hidden;
                }
            }
            (new Thread(upgread)).Start();
        }
        /// <summary>
        /// Broadcast handler that runs on whatever thread raised the event. Any exception inside it
        /// is swallowed.
        /// </summary>
        public void OnEvent(int state, object obj)
        {
            try
            {
                if (isSuccess)
                {
                    return;
                }
                switch (state)
                {
                    // Sleep ends the step with neither retry nor skip offered. Clearing canOTA
                    // also stops a running download loop.
                    case 19:// 鼠标休眠
                        canOTA = false;
                        setFail(Event.ERROR_SLEEP);
                        break;
                    case 210:// 鼠标拔出
                        {
                            // Only firmware steps react to unplugging. stopOta then waits for a
                            // progress event before declaring the update lost.
                            if (!isStopOta)
                            {
                                if (list[index] != "app")
                                {
                                    (new Thread(stopOta)).Start();
                                }
                            }
                        }
                        break;
                    case 211:// 升级进度
                        {
                            // Progress that arrives after a failure or success is dropped here,
                            // because both of those paths clear canOTA first.
                            if (!canOTA)
                            {
                                return;
                            }
                            BtEvent b = (BtEvent)obj;
                            // Clearing this tells a waiting stopOta that progress still arrives,
                            // so stopOta ends without failing.
                            if (isCanOta)
                            {
                                isCanOta = false;
                            }
                            switch (b.status)
                            {
                                case 0x00:// 升级成功
                                case 0xff:// 升级中
                                    {
                                        // Firmware progress fills the bar above the download's
                                        // first 10%; for example, progress 50 gives 10 + 45 = 55.
                                        setValue((int)(10 + b.progress * 0.9));
                                        if (b.status == 0x00)
                                        {
                                            canOTA = false;
                                            setSuccess();
                                        }
                                        break;
                                    }
                                // Any status other than 0x00 or 0xff counts as a failed update,
                                // with no retry offered.
                                default:
                                    {
                                        canOTA = false;
                                        setFail(Event.ERROR_OTAING);
                                        break;
                                    }
                            }
                            break;
                        }
                }
            }
            catch (Exception e)
            {
            }
        }
        /// <summary>
        /// Polls every 10 ms for at most 1000 rounds, about 10 s. The loop ends early when a
        /// progress event clears isCanOta or when canOTA drops. Only if both flags are still set at
        /// the end does the step fail with ERROR_OTA.
        /// </summary>
        private void stopOta()
        {
            isStopOta = true;
            isCanOta = true;
            int i = 1000;
            while (isCanOta && canOTA)
            {
                if ((--i) <= 0) break;
                Thread.Sleep(10);
            }
            if (isCanOta && canOTA)
            {
                canOTA = false;
                setFail(Event.ERROR_OTA);
            }
            isCanOta = false;
            isStopOta = false;
        }

        /// <summary>
        /// After the package is obtained, empties or creates the tmp folder and unpacks into it. On
        /// success it jumps the bar to 100 and moves on through setSuccess. The new files are put
        /// in place only later, by runClose.
        /// </summary>
        private void upgreadApp()
        {
            DM.setOta(true, 0);
            set_Upgrade("升级中，请不要关机");

            OtaData appData = null;
            String filePath = null;
            String fileUrl = null;
            
            if (isDbug)
            {
                filePath = App.dataPath + "\\PackSource.pkres";
            }
            else
            {
                appData = versionInfo.appTo.data[0];
                fileUrl = appData.url;
                filePath = App.dataPath + "\\" + appData.getUrlName();
            }
            Event evt;

            // In debug mode the short-circuit skips DownLoad, so the null appData is never read
            // and the local package is unpacked without an MD5 check.
            if (isDbug || (evt = DownLoad(fileUrl, filePath, appData.fileMD5)) == Event.PASS)
            {
                dealPath = App.appPath + "\\tmp";
                if (!Directory.Exists(dealPath))
                {
                    Directory.CreateDirectory(dealPath);
                }
                else
                {
                    // Clearing the folder first keeps files from an earlier attempt out of what
                    // runClose copies over the install folder.
                    Utils.ClearDir(dealPath);
                }

                evt = UnPack(filePath, dealPath);
                if (evt == Event.PASS)
                {
                    isDealApp = true;
                    setValue(100);
                    setSuccess();
                }
                else
                {
                    setFail(evt);
                }
            }
            else
            {
                setFail(evt);
            }
            if (filePath != null)
            {
                deletePath.Add(filePath);
            }
        }
        /// <summary>
        /// Unlike the app step, success here only hands the file path on through broadcast event
        /// 10. The step finishes later, when OnEvent sees status 0x00 or a failure.
        /// </summary>
        private void upgreadMouse()
        {
            DM.setOta(true, 10);
            set_Upgrade("升级中，请不要操作鼠标");

            OtaData appData = null;
            String filePath = null;
            String fileUrl = null;
            if (isDbug)
            {
                filePath = App.dataPath + "\\mouse.bin";
            }
            else
            {
                appData = versionInfo.mouseTo.data[0];
                fileUrl = appData.url;
                filePath = App.dataPath + "\\" + appData.getUrlName();
            }
            Event evt;
            if (isDbug || ((evt = DownLoad(fileUrl, filePath, appData.fileMD5)) == Event.PASS))
            {
                if (canOTA)
                {
                    if (canOTA && father.DM.Mouse.isMouse())
                    {
                        // A battery value below 15 blocks the update: 14 fails with ERROR_POWER,
                        // while 15 proceeds.
                        if (father.DM.Mouse.mousePower < 15)
                        {
                            setFail(Event.ERROR_POWER);
                        }
                        else
                        {
                            App.radioEvent(10, filePath);
                        }
                    }
                    else
                    {
                        setFail(Event.ERROR_UNMOUSE);
                    }
                }
            }
            else
            {
                setFail(evt);
            }
            if (filePath != null)
            {
                deletePath.Add(filePath);
            }
        }
        /// <summary>
        /// Same flow as the mouse step, but it requires a connected receiver instead of checking
        /// the battery, and it passes the file with event 11.
        /// </summary>
        private void upgreadDongle()
        {
            DM.setOta(true, 11);
            set_Upgrade("升级中，请不要操作鼠标或USB接收器");

            OtaData appData = null;
            String filePath = null;
            String fileUrl = null;
            if (isDbug)
            {
                filePath = App.dataPath + "\\dongle.bin";
            }
            else
            {
                appData = versionInfo.dongleTo.data[0];
                fileUrl = appData.url;
                filePath = App.dataPath + "\\" + appData.getUrlName();
            }
            Event evt;
            if (isDbug || ((evt = DownLoad(fileUrl, filePath, appData.fileMD5)) == Event.PASS))
            {
                if (canOTA)
                {
                    if (canOTA && father.DM.Mouse.isDongle())
                    {
                        App.radioEvent(11, filePath);
                    }
                    else
                    {
                        setFail(Event.ERROR_UNDONGLE);
                    }
                }
            }
            else
            {
                setFail(evt);
            }
            if (filePath != null)
            {
                deletePath.Add(filePath);
            }
        }
        /// <summary>
        /// Streams the URL into filePath in 10 KB chunks, with 10 s request and read timeouts,
        /// updating the bar as it goes. It then compares the file's MD5 with md5 by exact string
        /// equality. Results: ERROR_FILE if the file can't be created, ERROR_SLEEP if canOTA was
        /// cleared mid-download, ERROR_MD5 on a mismatch, and ERROR_DOWNLOAD on any exception
        /// during the transfer.
        /// </summary>
        private Event DownLoad(String url, String filePath, string md5)
        {
            App.Debug("img lode url:" + url);
            FileStream fs = null;
            try
            {
                // FileMode.Create truncates a file left by an earlier attempt, so a retry starts
                // from zero.
                fs = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite);
                if (fs == null) return Event.ERROR_FILE;
            }
            catch
            {
                return Event.ERROR_FILE;
            }

            try
            {           
                WebRequest wr = WebRequest.Create(url);
                wr.Timeout = 10000;
                Stream s = wr.GetResponse().GetResponseStream();
                s.ReadTimeout = 10000;
                long all = wr.GetResponse().ContentLength;
                long current = 0;

                int length = 0;
                byte[] bArr = new byte[10240];
                while (canOTA && (length = s.Read(bArr, 0, bArr.Length)) > 0)
                {
                    fs.Write(bArr, 0, length);
                    current += length;
                    // The app download owns 90% of the bar and a firmware download only 10%, since
                    // OTA progress fills the rest. For example, 5,000 of 10,000 bytes shows 45 for
                    // the app and 5 for firmware.
                    double m = list[index] == "app" ? 90.0 : 10.0;
                    setValue((int)(current * 1.0 / all * m));
                }

                s.Close();
                fs.Dispose();
                // Checked after the loop because a sleep event ends the loop early and leaves a
                // partial file, which is then neither verified nor used.
                if (!canOTA) return Event.ERROR_SLEEP;
                // MD5验证有点费时间，在刷新进度条的时候可能会阻塞窗体进程运行
                if (Utils.GetFileMd5Hash(filePath) != md5)
                {
                    return Event.ERROR_MD5;
                }
                return Event.PASS;
            }
            catch (Exception e)
            {
                App.Error(e.StackTrace);
                fs.Dispose();
                return Event.ERROR_DOWNLOAD;
            }
        }

        /// <summary>
        /// Maps the event to a hint and two flags, then, on the UI thread, marks the current label
        /// "fail" and shows the buttons. A value that is not an Event leaves the hint empty and
        /// both flags true.
        /// </summary>
        public void setFail(Object evt)
        {
            String hint = "";
            bool retry = true;
            bool next = true;
            if (evt is Event)
            {
                switch ((Event)evt)
                {
                    // With neither retry nor skip, only the close control remains.
                    case Event.ERROR_SLEEP:
                        hint = "升级过程中断";
                        next = false;
                        retry = false;
                        break;
                    case Event.ERROR_FILE:
                        hint = "创建下载文件失败，请重试";
                        break;
                    case Event.ERROR_POWER:
                        hint = "鼠标电量过低，请充电后，进行升级";
                        break;
                    case Event.ERROR_DOWNLOAD:
                    case Event.ERROR_MD5:
                        hint = "下载失败";
                        break;
                    case Event.ERROR_PATH:
                        hint = "文件路径有误";
                        break;
                    case Event.ERROR_NAME_LEN:
                    case Event.ERROR_NAME:
                    case Event.ERROR_UNPACK:
                    case Event.ERROR_UNKNOW:
                        hint = "文件解析失败";
                        retry = false;
                        break;
                    case Event.ERROR_UNMOUSE:
                        hint = "请连接鼠标后进行升级";
                        break;
                    case Event.ERROR_UNDONGLE:
                        hint = "请插入USB接收器后，进行升级";
                        break;
                    case Event.ERROR_OTA:
                        hint = "升级断开";
                        retry = false;
                        break;
                    case Event.ERROR_OTAING:
                        hint = "升级失败";
                        retry = false;
                        break;
                    default:
                        break;
                }
                
            }
            App.Error("OTA FAIL:" + evt);
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                showimg.Source = UIHelper.initImgSource("/res/image/update_icon_error.png");
                // Step
                ((Label)Step.Children[index]).Tag = "fail";

                Hint.Content = hint;
                Hint.Tag = "fail";
                Progress.Visibility = Visibility.Hidden;
                father.winClose.Visibility = Visibility.Visible;

                BTN2.Visibility = Visibility.Visible;
                // BtnClick treats tag "8" as restarting the same step and tag "6" as runClose.
                BTN2.Tag = retry ? "8" : "6";
                // Skip is offered only when another step follows the current one.
                if (next && (index < list.Count - 1))
                {
                    BTN1.Visibility = Visibility.Visible;
                    BTN1.Tag = "9";
                }
                else
                {
                    BTN1.Visibility = Visibility.Hidden;
                }
            }));
        }

        /// <summary>
        /// Prepares the UI for a step: it resets the bar, marks the current label "ing", and hides
        /// both buttons and the window's close control while the step runs.
        /// </summary>
        private void set_Upgrade(string hint)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                showimg.Source = UIHelper.initImgSource("/res/image/update_icon.png");
                // Progress
                setValue(0);
                // hint
                setHint(hint);
                // Step
                ((Label)Step.Children[index]).Tag = "ing";
                this.BTN1.Visibility = Visibility.Hidden;
                this.BTN2.Visibility = Visibility.Hidden;

                this.Progress.Visibility = Visibility.Visible;
                father.winClose.Visibility = Visibility.Hidden;
            }));
        }
        private void setHint(string hint)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                Hint.Content = hint;
                Hint.Tag = "ing";
            }));
        }

        // 进度条
        public void setValue(int p)
        {
            // Invoke blocks the calling worker thread until the UI thread has set the value.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                Progress.Value = p;
            }));

        }

        /// <summary>
        /// Final state after the last step. It sets isSuccess so OnEvent goes quiet, and shows BTN1
        /// with tag "5", which calls runClose.
        /// </summary>
        private void allDone()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                isSuccess = true;
                showimg.Source = UIHelper.initImgSource("/res/image/update_icon_success.png");
                Hint.Visibility = Visibility.Hidden;
                Progress.Visibility = Visibility.Hidden;
                BTN1.Visibility = Visibility.Visible;
                BTN1.Tag = "5";

                father.winClose.Visibility = Visibility.Visible;

                NewTitle.Content = "恭喜你，升级成功！";
            }));

        }
        /// <summary>
        /// Passes the finished step's name to AS.clearOta. Then, on the UI thread, it marks the
        /// label "success", advances index, and either starts the next step on a new thread or
        /// calls allDone.
        /// </summary>
        private void setSuccess()
        {
            AS.clearOta(list[index]);
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                showimg.Source = UIHelper.initImgSource("/res/image/update_icon_success.png");
                UIElementCollection uic = Step.Children;
                ((Label)uic[index]).Tag = "success";
                index++;
                if (index < list.Count)
                {
                    ((Label)uic[index]).Tag = "ing";
                    (new Thread(upgread)).Start();
                }
                else
                {
                    allDone();
                }
            }));

        }

        /// <summary>
        /// Unsubscribes from broadcasts and deletes each recorded package, ignoring delete errors.
        /// Without an unpacked app, it only ends OTA mode, hides the window and broadcasts 7010.
        /// </summary>
        public void runClose()
        {
            App.onRadioBroadcast -= OnEvent;
            foreach (String deleteP in deletePath)
            {
                try
                {
                    if (File.Exists(deleteP))
                    {
                        File.Delete(deleteP);
                    }
                }
                catch
                {
                }
            }
            if (isDealApp)
            {
                AddAppReg();
                // The cmd line first waits about 3 s using ping with a 3000 ms timeout, then
                // checks the process list for the app's executable ten times. It branches on the
                // ERRORLEVEL left by the last check. At 1 or more (not found), it kills any
                // leftover instance, copies tmp over App.appPath with xcopy /Y /E, removes tmp and
                // relaunches the app. Otherwise it waits about 1 s and kills the app.
                StringBuilder appBatFile = new StringBuilder();
                appBatFile.Append(" /C ping 1.1.1.1 -n 1 -w 3000 > Nul");
                appBatFile.Append(" & for /l %x in (1, 1, 10) do tasklist /nh|find /i \"Mi Smart Mouse.exe\"");
                appBatFile.Append(" & if ERRORLEVEL 1 (ping 1.1.1.1 -n 1 -w 3000 > Nul");
                appBatFile.Append(" & taskkill /f /im \"Mi Smart Mouse.exe\"");
                // xcopy is looked up in System32, then in SysWOW64, and otherwise left to PATH.
                if (File.Exists(@"c:\windows\system32\xcopy.exe"))
                {
                    appBatFile.Append(" & c:\\windows\\system32\\xcopy.exe /Y /E \"" + dealPath + "\" \"" + App.appPath + "\"");
                }
                else if (File.Exists(@"c:\windows\SysWOW64\xcopy.exe"))
                {
                    appBatFile.Append(" & c:\\windows\\SysWOW64\\xcopy.exe /Y /E \"" + dealPath + "\" \"" + App.appPath + "\"");
                }
                else
                {
                    appBatFile.Append(" & xcopy /Y /E \"" + dealPath + "\" \"" + App.appPath + "\"");
                }

                appBatFile.Append(" & rd /s /q \"" + dealPath + "\"");
                appBatFile.Append(" & explorer.exe \"" + App.appPath + "\\Mi Smart Mouse.exe\"");
                appBatFile.Append(" & exit) else (ping 1.1.1.1 -n 1 -w 1000 > Nul");
                appBatFile.Append(" & taskkill /f /im \"Mi Smart Mouse.exe\")");

                // The script runs with no window and is started before App.release is called.
                System.Diagnostics.ProcessStartInfo PSInfo = new System.Diagnostics.ProcessStartInfo("cmd.exe", appBatFile.ToString());
                PSInfo.WindowStyle = ProcessWindowStyle.Hidden;
                PSInfo.CreateNoWindow = true;
                Process.Start(PSInfo);

                App.release();
            }
            else
            {
                DM.setOta(false, 0);
                father.UIHide();
                App.radioEvent(7010, null);
            }
        }

        /// <summary>
        /// Reads the ProductVersion of the unpacked executable in tmp into App.version, keeping the
        /// old value if that read fails. It then writes that value as DisplayVersion under a subkey
        /// of the current user's Uninstall key. Any registry error is only logged.
        /// </summary>
        public static void AddAppReg()
        {
            try
            {
                try
                {
                    App.version = FileVersionInfo.GetVersionInfo(App.appPath + "\\tmp\\Mi Smart Mouse.exe").ProductVersion;
                }
                catch
                {
                }

                RegistryKey root = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall", true);
                if (root != null)
                {
                    RegistryKey key = root.CreateSubKey("RalteVia");
                    key.SetValue("DisplayVersion", App.version);
                    key.Close();
                    root.Dispose();
                }
            }
            catch (Exception e)
            {
                App.Error("[UPGRADE REGISTER ADD]" + e.Message);
            }
        }

        /// <summary>
        /// Each button acts on its Tag. "4" and "8" restart the current step, "5" and "6" call
        /// runClose, and "9" moves to the next step when one exists and starts it.
        /// </summary>
        private void BtnClick(object sender, RoutedEventArgs e)
        {
            switch ((sender as Button).Tag as String)
            {
                case "4":// 重试
                    (new Thread(upgread)).Start();
                    break;
                case "5":// 完成
                    runClose();
                    break;
                case "6":// 跳过
                    {
                        runClose();
                     }
                    break;
                case "8":
                    (new Thread(upgread)).Start();
                    break;
                case "9":// 跳过
                    {
                        if (index < list.Count - 1)
                        {
                            index++;
                        }
                        (new Thread(upgread)).Start();
                    }
                    break;
            }
        }
        

        /// <summary>
        /// Takes the step's release notes from AS.versionInfo, sets the title, and turns the HTML
        /// paragraphs into bullet lines.
        /// </summary>
        private void setInfo(string type)
        {
            string upInfo = "";
            switch (type)
            {
                case "app":
                    upInfo = AS.versionInfo.appTo.data[0].versionDescribe;
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        NewTitle.Content = "软件发现新版本！";
                    }));
                    break;
                case "mouse":
                    upInfo = AS.versionInfo.mouseTo.data[0].versionDescribe;
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        NewTitle.Content = "鼠标固件发现新版本！";
                    }));
                    break;
                case "dongle":
                    upInfo = AS.versionInfo.dongleTo.data[0].versionDescribe;
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        NewTitle.Content = "接收器固件发现新版本！";
                    }));
                    break;
            }
            upInfo = upInfo.Replace("<p>【新增】</p>", "").Replace("<p>【优化】</p>", "").Replace("<html><body><p>", "").Replace("</p></body></html>", "");
            // Paragraph breaks become '-' before the split, so any '-' inside the text also starts
            // a new bullet. For example, "<html><body><p>A</p><p>B</p></body></html>" becomes
            // "A-B" and then "· A；\n· B；\n".
            string[] _upInfo = upInfo.Replace("</p><p>", "-").Split('-');
            upInfo = "";
            foreach (string s in _upInfo)
            {
                upInfo += "· " + s + "；\n";
            }
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                checkUpdate.Text = upInfo;
            }));
        }


        /// <summary>
        /// Label text for step i. An unknown name gives an empty string.
        /// </summary>
        private string getState(int i)
        {
            switch (list[i])
            {
                case "app":
                    return "升级软件";
                case "mouse":
                    return "升级鼠标固件";
                case "dongle":
                    return "升级接收器固件";
            }
            return "";
        }

        /// <summary>
        /// Entry point for every step, each on its own thread. An index outside list, as after the
        /// last step, returns at once. canOTA is set before dispatching so the download loop and
        /// progress events are live. Release notes are shown only when AS.versionInfo has that
        /// target, which keeps setInfo off a missing entry.
        /// </summary>
        private void upgread()
        {
            if (list == null || index < 0 || index >= list.Count)
            {
                return;
            }
            canOTA = true;
            switch (list[index])
            {
                case "app":
                    {
                        if (AS.versionInfo.appTo != null) 
                            setInfo("app");
                        upgreadApp();
                        break;
                    }
                case "mouse":
                    {
                        if (AS.versionInfo.mouseTo != null) 
                            setInfo("mouse");
                        upgreadMouse();
                        break;
                    }
                case "dongle":
                    {
                        if (AS.versionInfo.dongleTo != null) 
                            setInfo("dongle"); 
                        upgreadDongle();
                        break;
                    }
            }
        }
        /**
         * 将fromFile解压到toFolder中
         */
        private Event UnPack(String fromFile, String toFolder)
        {
            // The package is a run of records. Each record holds a 4-byte big-endian name length,
            // the name in Encoding.Default, a 4-byte big-endian data length, then the data. Both
            // paths must already exist, or the result is ERROR_PATH.
            if (toFolder == null || !Directory.Exists(toFolder)
                || fromFile == null || !File.Exists(fromFile))
            {
                return Event.ERROR_PATH;
            }
            using (FileStream file = new FileStream(fromFile, FileMode.Open, FileAccess.ReadWrite))
            {
                try
                {
                    byte[] bytes4 = new byte[4];
                    // Reading stops cleanly when fewer than 4 bytes remain for a next record, so a
                    // package with zero records returns PASS.
                    while (file.Read(bytes4, 0, bytes4.Length) == bytes4.Length)
                    {
                        // A length word with its top bit set makes getLen negative. The array
                        // allocation then throws, and the catch below returns ERROR_UNKNOW.
                        byte[] nameBytes = new byte[getLen(bytes4)];
                        if (file.Read(nameBytes, 0, nameBytes.Length) != getLen(bytes4))
                        {
                            return Event.ERROR_NAME_LEN;
                        }
                        if (file.Read(bytes4, 0, bytes4.Length) != bytes4.Length)
                        {
                            return Event.ERROR_NAME;
                        }
                        // The name is appended to toFolder with no separator added, so it must
                        // begin with one. Under C:\app\tmp, "\a.dll" gives C:\app\tmp\a.dll, while
                        // "a.dll" gives C:\app\tmpa.dll, which IsUnderFolder rejects with
                        // ERROR_NAME. Names whose ".." climbs out of the folder are rejected the
                        // same way.
                        string target = Path.GetFullPath(toFolder + Encoding.Default.GetString(nameBytes));
                        if (!IsUnderFolder(toFolder, target))
                        {
                            return Event.ERROR_NAME;
                        }
                        // A failed entry stops the unpack at once, and files already written stay
                        // in the folder.
                        if (!ReadFile(file, target, getLen(bytes4)))
                        {
                            return Event.ERROR_UNPACK;
                        }
                    }
                }
                catch (Exception)
                {
                    return Event.ERROR_UNKNOW;
                }
                return Event.PASS;
            }
        }


        /// <summary>
        /// Copies exactly len bytes from the package stream into pathFile, creating parent folders,
        /// in chunks of at most 1024. For example, len 2500 reads 1024, 1024, then 452. Any short
        /// read closes the file and returns false, leaving a partial file.
        /// </summary>
        private bool ReadFile(Stream file, String pathFile, int len)
        {
            try
            {
                FileInfo fileInfo = new FileInfo(pathFile);
                if (!Directory.Exists(fileInfo.Directory.FullName))
                {
                    Directory.CreateDirectory(fileInfo.Directory.FullName);
                }
                FileStream fs = null;
                try
                {
                    fs = new FileStream(pathFile, FileMode.Create, FileAccess.ReadWrite);
                }
                catch
                {
                    return false;
                }
                byte[] buffer = new byte[1024];
                int readLen = 0;
                while (readLen < len)
                {
                    int read = len - readLen > buffer.Length ? buffer.Length : len - readLen;
                    if (file.Read(buffer, 0, read) == read)
                    {
                        if (fs != null)
                        {
                            fs.Write(buffer, 0, read);
                        }
                        readLen += read;
                    }
                    else
                    {

                        try
                        {
                            if (fs != null)
                            {
                                fs.Dispose();
                            }
                        }
                        catch
                        {
                        }
                        return false;
                    }
                }
                if (fs != null)
                {
                    fs.Dispose();
                }
                AddSecurityControllToFile(pathFile);
                return true;

            }
            catch (Exception e)
            {
                App.Debug("1e:" + e.Message);
            }
            return false;

        }
        /// <summary>
        /// Normalizes folder, trims trailing separators, adds exactly one back, then runs a
        /// case-insensitive prefix test. The added separator keeps C:\app\tmpx\a from matching the
        /// root C:\app\tmp\.
        /// </summary>
        private static bool IsUnderFolder(string folder, string fullPath)
        {
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Big-endian decoding: bytes 00 00 01 02 give 258. Bytes are widened to int first, so a
        /// first byte of 0x80 or more gives a negative result.
        /// </summary>
        public int getLen(byte[] lens)
        {
            return lens[0] << 24 | lens[1] << 16 | lens[2] << 8 | lens[3];
        }

        /// <summary>
        /// Adds FullControl allow rules for the "Everyone" and "Users" accounts to the file's ACL.
        /// A failure here is only logged, and ReadFile still reports success.
        /// </summary>
        public void AddSecurityControllToFile(string filePath)
        {

            try
            {
                FileInfo info = new FileInfo(filePath);
                FileSecurity fsec = info.GetAccessControl();
                FileSystemAccessRule writerule = new FileSystemAccessRule("Everyone",
                        FileSystemRights.FullControl,
                        AccessControlType.Allow);

                FileSystemAccessRule rule = new FileSystemAccessRule("Users",
                     FileSystemRights.FullControl,
                     AccessControlType.Allow);
                fsec.AddAccessRule(writerule);
                fsec.AddAccessRule(rule);
                info.SetAccessControl(fsec);
            }
            catch (Exception e)
            {
                App.Debug("AddSecurityControllToFile:" + e.StackTrace);
            }
        }
    }
}
