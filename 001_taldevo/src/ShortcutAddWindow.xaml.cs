/*
 * A reusable dialog for adding or editing a shortcut that links a trigger name to a local action:
 * opening an app, a file, a web page or a folder. initView(string) prepares an empty form for
 * adding, and initView(Skill) fills the form from an existing skill for editing. Both place the
 * dialog beside the owner window and show it modally. Submitting runs checkPlan, which checks
 * login, network and input, and then savePlan, which builds the query and action lists and calls
 * addSkill on a background thread before passing the result back through the Dispatcher. Closing
 * the window only hides it; it is really closed only when CloseMain runs on broadcast 7023.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace taldevo
{
    /// <summary>
    /// ShortcutAddWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ShortcutAddWindow : Window
    {
        /// <summary>
        /// Owner window. It supplies CFM, is the anchor for UpdateLoc, and has its Topmost and
        /// isShowChild reset whenever this dialog hides.
        /// </summary>
        private ShortcutWindow father;
        private ConfManager CFM;
        /// <summary>
        /// Shows the progress message while a save is running, and is closed together with this
        /// window in CloseMain.
        /// </summary>
        private PopupWindow popupWindow=null;
        /// <summary>
        /// Null means the submit adds a new skill; otherwise it is the skill being edited, and its
        /// id is sent to addSkill.
        /// </summary>
        private Skill opSkill=null;
        /// <summary>
        /// Set through the exe text box callback; while it is true, DragWindow ignores drag
        /// attempts.
        /// </summary>
        private bool isDialog=false;
        public ShortcutAddWindow(ShortcutWindow father)
        {
            // The window starts hidden and becomes visible only through an initView call.
            Hide();
            InitializeComponent();
            this.father = father;
            this.CFM = father.CFM;
            popupWindow = new PopupWindow(father);
            exeTextBox.onCustomTextisDialog += new ui.CustomTextBox.OnCustomTextisDialog(ExeDialog);
            // Whenever the main window is activated, WindowActivated brings this dialog forward
            // again if it is visible.
            MainWindow.main.Activated += new EventHandler(WindowActivated);
            // This subscription is removed only in CloseMain, so a hidden instance keeps receiving
            // broadcasts.
            App.onRadioBroadcast += new App.OnRadioBroadcast(onEvent);
        }

        public void onEvent(int evt, object obj)
        {
            // Event 7002 hides the dialog and event 7023 closes it for good; all other codes are
            // ignored.
            switch (evt)
            {
                case 7002:
                    this.HideMain();
                    break;
                case 7023:
                    CloseMain();
                    break;
            }
        }

        public void CloseMain()
        {
            // The work runs on the UI thread, so a broadcast raised on any thread can trigger it.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
            {
                App.onRadioBroadcast -= new App.OnRadioBroadcast(onEvent);
                popupWindow?.Close();
                this.Close();
            }));
        }

        /// <summary>
        /// 事件处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainClick(object sender, RoutedEventArgs e)
        {
            // Every button click broadcasts 1045 before acting on the button's Name.
            App.radioEvent(1045, "");
            switch (((Button)sender).Name)
            {
                case "CancelBtn":
                case "Close":
                    HideMain();
                    break;
                case "SubmitBtn":
                    // The button stays disabled while a submit is running; checkPlan or the save
                    // result turns it back on.
                    SubmitBtn.IsEnabled = false;
                    this.checkPlan();
                    break;
            }
        }

        public void initView(string type)
        {
            // Types other than app, file, web or folder leave the title as it was.
            App.radioEvent(9107, type);
            nameTextBox.SetType("names", "");
            exeTextBox.SetType(type, "");
            switch (type)
            {
                case "app":
                    Title.Text = "添加软件";
                    break;
                case "file":
                    Title.Text = "添加文件";
                    break;
                case "web":
                    Title.Text = "添加网页";
                    break;
                case "folder":
                    Title.Text = "添加文件夹";
                    break;
            }
            // Clearing opSkill makes the next submit an add rather than an edit.
            opSkill = null;
            this.Owner = father;
            this.UpdateLoc();
            this.ShowDialog();
        }

        public void initView(Skill opSkill)
        {
            this.opSkill = opSkill;
            // Reads only the first result. A value wrapped in quotes is treated as an escaped JSON
            // string: for "{\"exectype\":\"2\"}" the outer quotes are removed and \" becomes ",
            // which gives {"exectype":"2"}.
            Value_in_result_action value = opSkill.results[0].value.StartsWith("\"")&& opSkill.results[0].value.EndsWith("\"") ? JsonConvert.DeserializeObject<Value_in_result_action>(opSkill.results[0].value.Substring(1, opSkill.results[0].value.Length - 2).Replace("\\\"", "\"")) : JsonConvert.DeserializeObject<Value_in_result_action>(opSkill.results[0].value);
            nameTextBox.SetType("names", opSkill.trigger.items[0].value);
            // The stored exectype code is turned into a label by TypeToString before it goes to
            // the text box.
            exeTextBox.SetType(TypeToString(value.exectype), value.execvalue);
            // Codes 2, 3, 4 and 6 match the codes savePlan writes; any other code keeps the
            // previous title.
            switch (value.exectype)
            {
                case "2":
                    Title.Text = "修改软件";
                    break;
                case "3":
                    Title.Text = "修改文件";
                    break;
                case "4":
                    Title.Text = "修改网页";
                    break;
                case "6":
                    Title.Text = "修改文件夹";
                    break;
                case "":
                    Title.Text = "修改";
                    break;
            }
            this.Owner = father;
            this.UpdateLoc();
            this.ShowDialog();
        }
        /// <summary>
        /// Payload for broadcast 9109, which is sent when a save gets an empty reply.
        /// </summary>
        public class ShortcutTrack
        {
            public string icon;
            public bool isPass;
            public ShortcutTrack(string Icon,bool IsPass)
            {
                icon = Icon;
                isPass = IsPass;
            }
        }
        private void checkPlan()
        {
            // Saving requires a logged-in user and a network connection; otherwise an error popup
            // appears.
            if (AsrManager.Entity().isLogin == true && AppState.IsNet())
            {
                bool namecheck = nameTextBox.checkShortcut(UserManager.Entity().user.shortcuts, opSkill);
                bool exeInvalid = exeTextBox.checkExe();
                // Saving goes ahead only when both checks return false; a true from either check
                // blocks it.
                if (!exeInvalid && !namecheck)
                {
                    savePlan();
                    return;
                }
            }
            else
            {
                Red_Message_TextBlock.Text = "网络异常,请检查网络连接！";
                Red_Message_Popup.IsOpen = true;
            }
            // Every path that does not reach savePlan ends here and turns submit back on.
            SubmitBtn.IsEnabled = true;
        }

        private void savePlan()
        {
            string icon;
            string title;
            string id;
            List<Query_Items> Query_items = new List<Query_Items>() { new Query_Items("text", nameTextBox.Text) };
            List<result_action> Execute_items = new List<result_action>();
            result_action execute = new result_action();
            execute.type = "localexec";
            string exectype = "";
            icon = "";
            // The input box Tag chooses the exectype code and icon, and an app ("setimg") uses its
            // own path as the icon. A Tag that matches no case leaves both empty.
            switch (exeTextBox.InputTextBox.Tag as string)
            {
                case "setimg":
                    exectype = "2";
                    icon = exeTextBox.GetAppPath();
                    break;
                case "file":
                    exectype = "3";
                    icon = "file";
                    break;
                case "web":
                    exectype = "4";
                    icon = "web";
                    break;
                case "folder":
                    exectype = "6";
                    icon = "folder";
                    break;
            }
            // This is the encoded value that initView(Skill) later parses back into exectype and
            // execvalue.
            execute.value = Utils.Value_in_result_action(exectype, exeTextBox.GetAppPath());
            Execute_items.Add(execute);
            // The title is trimmed, but the query item above uses the untrimmed text.
            title = nameTextBox.Text.Trim();
            bool isAdd = opSkill == null;
            string progressMsg = isAdd ? "正在新增小爱捷径" : "正在编辑小爱捷径";
            // An empty id tells addSkill to add a new skill; an edit passes the existing id.
            id = isAdd ? "" : opSkill.id;
            popupWindow.InitView("progress", new string[] { progressMsg });
            // The network call runs off the UI thread, and every UI change is sent back through
            // Dispatcher.Invoke.
            new Thread(new ThreadStart(delegate
            {
                string result = UserManager.Entity().addSkill(true, "Shortcut", icon, title, id, Query_items, Execute_items, false);
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    popupWindow.HideMain();
                    // "success" hides the dialog, and an empty reply is treated as a timeout. Any
                    // other reply is parsed as Err JSON, and its error.msg is itself JSON that
                    // holds the message shown.
                    if (result == "success")
                    {
                        this.HideMain();
                        SubmitBtn.IsEnabled = true;
                    }
                    else
                    {
                        if (result == "")
                        {
                            App.radioEvent(9109, new ShortcutTrack(icon, false));
                            this.Red_Message_TextBlock.Text = "连线逾时，请重新提交";
                        }
                        else
                        {
                            this.Red_Message_TextBlock.Text = JsonConvert.DeserializeObject<msg>(JsonConvert.DeserializeObject<Err>(result).error.msg).message;
                        }
                        this.Red_Message_Popup.IsOpen = true;
                        // The error popup closes itself after 2500 ms and only then turns submit
                        // back on, so the user cannot resubmit while the message is showing.
                        new Thread(new ThreadStart(delegate{
                            Thread.Sleep(2500);
                            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
                            {
                                this.Red_Message_Popup.IsOpen = false;
                                SubmitBtn.IsEnabled = true;
                            }));
                        })).Start();
                    }
                }));
            })).Start();
        }
        /// <summary>
        /// Resets the window instead of closing it, so later initView calls reuse the same
        /// instance.
        /// </summary>
        private void HideMain()
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
            {
                // Moves the window far off-screen, then switches it to Minimized and back to
                // Normal around clearing both inputs before hiding it.
                this.Left = 10000000;
                father.Topmost = true;
                father.isShowChild = false;
                exeTextBox.AppChose.Visibility = Visibility.Hidden;
                this.WindowState = WindowState.Minimized;
                exeTextBox.Clear();
                nameTextBox.Clear();
                this.WindowState = WindowState.Normal;
                this.Hide();
                // After hiding, 1045 is broadcast again, this time with null.
                App.radioEvent(1045, null);
            }));
        }
        private void ExeDialog(bool isDialog)
        {
            this.isDialog = isDialog;
        }
        /// <summary>
        /// 拖动窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DragWindow(object sender, MouseButtonEventArgs e)
        {
            if (isDialog)
            {
                return;
            }
            DragMove();
        }

        private void WindowClosing(object sender, CancelEventArgs e)
        {
            // Cancelling keeps the instance alive, so a user close becomes a hide.
            e.Cancel = true;
            HideMain();
        }

        private void WindowActivated(object sender, EventArgs e)
        {
            if (this.IsVisible)
            {
                this.Activate();
            }
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            this.SubmitBtn.IsEnabled = true;
        }

        /// <summary>
        /// 调整位置
        /// </summary>
        public void UpdateLoc()
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
            {
                // Places the 580-wide dialog on whichever side fits. Example: owner Left 1000,
                // Width 400 on a 1920 screen gives 1980 > 1920, so Left = 1000 - 580 + 30 = 450.
                // Otherwise the dialog overlaps the owner's right edge by 30.
                if (father.Left + father.Width + 580 > SystemParameters.PrimaryScreenWidth)
                {
                    this.Left = father.Left - 580 + 30;
                }
                else
                {
                    this.Left = father.Left + father.Width - 30;
                }
                this.Top = father.Top;
            }));
        }
        /// <summary>
        /// Maps exectype codes "0" to "6" to their labels; "" returns "", and any other code falls
        /// through to "NewExecute".
        /// </summary>
        private string TypeToString(string intType)
        {
            switch (intType)
            {
                case "0":
                    return "一句话回复";
                case "1":
                    return "输入文本";
                case "2":
                    return "打开软件";
                case "3":
                    return "打开文件";
                case "4":
                    return "打开网页";
                case "5":
                    return "智能家居";
                case "6":
                    return "打开文件夹";
                case "":
                    return "";
            }
            return "NewExecute";
        }
    }
}
