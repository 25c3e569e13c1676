/*
 * Hosts the shortcut panel as a single lazily created window that is shown near the mouse cursor
 * and hidden again. It is driven mostly by integer events arriving through App.onRadioBroadcast
 * into onEvent. ShowMain and HideMain are guarded by isShow and marshal onto the dispatcher;
 * ShowMain positions and clamps the window on the screen under the cursor, then rePrint rebuilds
 * the four-column tile grid from the user's shortcut list. Tile clicks come back through
 * OnShortcutViewClick, which either runs a built-in action chosen by title or rebroadcasts a user
 * skill, while MainPopup, SubPopup and ShortcutAddWindow add new entries. Shared flags such as
 * isShowChild, isLeftRight_together and isPrtscing suppress automatic hiding or showing across
 * these paths.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using taldevo.ui.shortcut;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using Newtonsoft.Json.Linq;
using static System.Windows.Forms.AxHost;
using Application = System.Windows.Application;
using Timer = System.Timers.Timer;
using Button = System.Windows.Controls.Button;
using RadioButton = System.Windows.Controls.RadioButton;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Microsoft.Win32;

namespace taldevo
{
    /// <summary>
    /// Interaction logic for ShortcutWindow.xaml
    /// </summary>
    public partial class ShortcutWindow : Window
    {
        /// <summary>
        /// Created only when event 4031 arrives; each such event replaces the previous instance
        /// with a new one bound to this window.
        /// </summary>
        private ShortcutGlobalHookListener listener;
        public delegate void OnWindowEvent(string evt, Object obj);
        /// <summary>
        /// Raised with "onDrag" and a null object whenever the menu popups are cleared, before they
        /// close.
        /// </summary>
        public event OnWindowEvent onWindowEvent;
        public ConfManager CFM;
        DeviceManager DM;
        public ShortcutAddWindow SAW;
        public Clipboard_MKII SC_MKII;
        /// <summary>
        /// Height used while visible; the constructor sets height 0, and ShowMain restores this
        /// value before computing Top, so the centring uses the full height.
        /// </summary>
        private int SHOW_HEIGHT = 540;
        public ShortcutView moveView;
        private PopupWindow popupWindow;

        /// <summary>
        /// Set by event 208 and cleared by events 900 to 903; while true, ShowMain refuses to open
        /// the panel.
        /// </summary>
        public bool isLeftRight_together = false;
        /// <summary>
        /// While true, automatic hiding by event 8012 or ButtonCheck is suppressed; it is set when
        /// the popup window or the add window is opened and cleared by onPopupWindowClick.
        /// </summary>
        public bool isShowChild = false;
        public bool isChildPopup = false;
        /// <summary>
        /// Recomputed by each rePrint: true when one of the user's shortcuts has the clipboard
        /// title.
        /// </summary>
        public bool isClipBoardExist = false;
        /// <summary>
        /// Per built-in title, whether it can still be added. rePrint resets entries to true and
        /// clears those already among the user's shortcuts, and showSubPopup uses the value as each
        /// button's IsEnabled. Every title in typeXa and typeSystem is a key here, so those lookups
        /// find an entry.
        /// </summary>
        private Dictionary<String, bool> state = new Dictionary<string, bool>() {
            { "截图",true},{"划词翻译",true},{"划词搜索",true},{"剪贴板",true},{"天气",true}, { "限行", true},
            { "睡眠", true }, { "关机", true},{"便笺",true},{"记事本",true}, { "计算器", true},
            { "我的电脑", true }, {"控制面板",true},{"回收站",true},{"蓝牙",true},{"卸载软件",true},
            {"新闻",true},{"电台",true},{"笑话",true},{"OCR",true}
        };
        /// <summary>
        /// Titles listed in SubPopup for menu tags "1" and "0" respectively, in this order, one row
        /// per title.
        /// </summary>
        public string[] typeXa = new string[] { "截图", "划词翻译", "OCR", "划词搜索", "剪贴板", "天气", "限行", "新闻", "电台", "笑话"};
        public string[] typeSystem = new string[] { "睡眠", "关机", "便笺", "记事本", "计算器", "我的电脑", "控制面板", "回收站", "蓝牙", "卸载软件" };
        public bool isShow = false;
        /// <summary>
        /// Set by event 8022; while true, ShowMain does nothing.
        /// </summary>
        public bool isPrtscing = false;


        /// <summary>
        /// Screen bounds are divided by this factor before being compared with Left, Top, Width and
        /// Height.
        /// </summary>
        private double Scale = 1;

        private static ShortcutWindow self;


        /// <summary>
        /// Creates the single instance on the first call and returns that same instance afterwards.
        /// </summary>
        public static ShortcutWindow Entity()
        {
            if (self == null)
            {
                self = new ShortcutWindow();
            }

            return self;
        }
        public ShortcutWindow()
        {
            CFM = ConfManager.Entity();
            DM = DeviceManager.Entity();
            // The handler is attached before InitializeComponent, so broadcast events reach
            // onEvent from construction on; CloseMain detaches it.
            App.onRadioBroadcast += onEvent;
            InitializeComponent();
            // Zero height and a far-off Left let Show and Activate create the native window
            // without it appearing on screen; the Hide at the end leaves it hidden until ShowMain.
            Height = 0;
            Left = -99999;

            Show();
            Activate();
            popupWindow = new PopupWindow(this);
            // Clicks in the popup window are routed back into onPopupWindowClick.
            popupWindow.onPopupWindowClick += onPopupWindowClick;
            SC_MKII = new Clipboard_MKII(this);
            SAW = new ShortcutAddWindow(this);

            Scale = Utils.GetScreenScale();
            // Divider lines are 0.8 units thick at scale 1 or below and thinner, 0.5, on scaled
            // displays such as 1.5.
            if (Scale <= 1)
            {
                TopLine.Height = 0.8;
                BottomLine.Height = 0.8;

            }
            else
            {
                TopLine.Height = 0.5;
                BottomLine.Height = 0.5;
            }
            Hide();
        }
        /// <summary>
        /// True while a TimeCounter thread is counting. The same flag cancels it: clearing it makes
        /// the loop stop early, and the panel then does not open.
        /// </summary>
        bool isRun = false;
        /// <summary>
        /// Dispatches broadcast event codes; each case either updates a flag or calls the show,
        /// hide, repaint, close or listener-creation paths, and unknown codes are ignored.
        /// </summary>
        public void onEvent(int evt, object obj)
        {
            switch (evt)
            {
                case 207:
                    {

                        App.Debug("SHORTCUT:" + CFM.conf.xiaoAiInfo.IsLongCenterKeys.ToString() + "-" + isRun + "-" + obj?.ToString());
                        // Long-press handling is skipped entirely unless the IsLongCenterKeys
                        // setting is on.
                        if (!CFM.conf.xiaoAiInfo.IsLongCenterKeys)
                        {
                            return;
                        }

                        // A value of 1 starts the hold timer on a new thread unless one is already
                        // running. Any other value, or a repeated 1 while running, clears isRun,
                        // which cancels a pending show.
                        if ((int)obj == 1 && !isRun)
                            new Thread(new ThreadStart(TimeCounter)).Start();
                        else
                            isRun = false;
                        break;
                    }
                case 900:
                case 901:
                case 902:
                case 903:
                    {
                        isLeftRight_together = false;
                        break;
                    }
                case 208:
                    {
                        isLeftRight_together = (int)obj == 1;
                        break;
                    }
                case 8009:
                case 8013:
                    {
                        // Both codes open the panel at once, without the hold timer.
                        ShowMain();
                        break;
                    }
                case 8012:
                    {

                        // Hides only when nothing is in use: the window is visible, the cursor is
                        // over neither the window nor either popup, and no child popup or add
                        // window is flagged.
                        if (Visibility == Visibility.Visible && !IsMouseOver && !MainPopup.IsMouseOver &&
                            !SubPopup.IsMouseOver && !isShowChild && !isChildPopup)
                        {

                            HideMain();
                        }
                        break;
                    }
                case 4028:
                case 4030:
                    {
                        // obj must be a UserInfo; the cast throws for any other type.
                        rePrint((UserInfo)obj);
                        break;
                    }



                case 4031:
                    {

                        listener = new ShortcutGlobalHookListener(this);

                        break;
                    }
                case 8022:
                    {
                        isPrtscing = (bool)obj;
                        break;
                    }
                case 7023:
                    {
                        CloseMain();
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// On the UI thread it detaches from the broadcast so no further events arrive, closes the
        /// popup window, then calls Close on the window itself.
        /// </summary>
        public void CloseMain()
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {

                App.onRadioBroadcast -= onEvent;
                popupWindow?.Close();
                base.Close();

            }));
        }

        /// <summary>
        /// Applies the same hide rule as event 8012, then runs the clipboard window's own check.
        /// </summary>
        public void ButtonCheck()
        {
            if (Visibility == Visibility.Visible && !IsMouseOver && !MainPopup.IsMouseOver &&
                            !SubPopup.IsMouseOver && !isShowChild && !isChildPopup)
            {

                HideMain();
            }
            SC_MKII.ButtonCheck();
        }

        /// <summary>
        /// Any popup click ends the child state so automatic hiding works again; button id "21"
        /// also removes the shortcut passed in obj.
        /// </summary>
        public void onPopupWindowClick(Object btn, Object obj)
        {
            isShowChild = false;
            if (btn.Equals("21"))
            {
                UserManager.Entity().removeShortcut((ShortcutViewBuild)obj);

            }


        }

        /// <summary>
        /// Marks a child as shown before opening it, so the 8012 and ButtonCheck hide rule leaves
        /// the panel up, and closes both menus first.
        /// </summary>
        public void ShowPopupWindow(String type, object obj)
        {
            isShowChild = true;

            HidePopop();
            popupWindow.InitView(type, new object[] { obj});


        }

        /// <summary>
        /// Handles tile actions by type string; unknown types, including the empty string sent by a
        /// plain tile click, do nothing.
        /// </summary>
        public void OnShortcutViewClick(String type, ShortcutViewBuild value)
        {

            switch (type)
            {
                case "clearPopup":
                    {
                        // Only raises the onDrag notification; the popups themselves are left as
                        // they are.
                        onWindowEvent?.Invoke("onDrag", null);
                        break;
                    }
                case "del":
                    {
                        // Opens a confirmation popup; the removal itself is done by
                        // onPopupWindowClick when it reports button "21".
                        ShowPopupWindow("delete_chortcut", value);
                        break;
                    }
                case "edit":
                    {
                        // Editing needs a network connection; without one the click is ignored.
                        if (!AppState.IsNet())
                        {
                            break;
                        }

                        Skill skill = UserManager.Entity().GetSkill(value.type);
                        // reGetSkill receives whether the cached skill is missing. A false result
                        // hides the panel and shows a failure popup for this shortcut.
                        if (UserManager.Entity().reGetSkill(null == skill, skill, UserManager.Entity().user))
                        {
                            if (value.form == "Shortcut")
                            {

                                if (skill != null)
                                {
                                    isShowChild = true;
                                    Topmost = false;
                                    // Skills with several results, or whose first result is text,
                                    // are handed off through event 8002 instead of being edited
                                    // here.
                                    if (skill.results.Count > 1 || skill.results[0].type == "text")
                                    {
                                        App.radioEvent(8002, value.type);
                                        break;


                                    }
                                    // The stored value may be JSON wrapped as a string literal.
                                    // For example, "{\"exectype\":\"1\"}" with its outer quotes is
                                    // trimmed and unescaped to {"exectype":"1"} before parsing; an
                                    // unwrapped value is parsed as it is.
                                    Value_in_result_action vira = skill.results[0].value.StartsWith("\"") && skill.results[0].value.EndsWith("\"") ? JsonConvert.DeserializeObject<Value_in_result_action>(skill.results[0].value.Substring(1, skill.results[0].value.Length - 2).Replace("\\\"", "\"")) : JsonConvert.DeserializeObject<Value_in_result_action>(skill.results[0].value);
                                    // exectype "1" also goes to event 8002; any other exectype
                                    // opens the add window preloaded with this skill.
                                    if (vira.exectype == "1")
                                    {
                                        App.radioEvent(8002, value.type);
                                        break;
                                    }
                                    SAW.initView(skill);
                                }
                            }
                            else
                            {

                                // Tiles whose form is not "Shortcut" are handed off through event
                                // 8002 and the panel hides.
                                App.radioEvent(8002, value.type);
                                HideMain();
                            }
                        }
                        else
                        {
                            HideMain();
                            popupWindow.InitView("failed_shortcut", new object[] { value});
                        }
                        break;
                    }
                case "cmd":
                    {
                        // While the add window is open, command clicks only bring it forward.
                        if (SAW.IsVisible)
                        {
                            SAW.Activate();
                            break;
                        }
                        // Every command that gets past the add-window check is broadcast with
                        // event 9108 before it runs.
                        App.radioEvent(9108, value);
                        // On OS major versions below 9, only the notes title is blocked with a
                        // warning popup; other shortcuts still run.
                        if (Environment.OSVersion.Version.Major < 9)
                        {
                            if (value.title == "便笺")
                            {
                                ShowPopupWindow("warning", "Windows 8 及以下暂不支持" + value.title);
                                break;
                            }
                        }
                        HideMain();

                        // Stays true unless a Utils.OpenApp call reports failure, in which case
                        // event 6003 carries an error message after the switch.
                        bool flag = true;
                        switch (value.type)
                        {
                            // Built-in shortcuts are dispatched by title; titles not listed fall
                            // through without any action.
                            case "Xa":
                                {
                                    switch (value.title)
                                    {
                                        case "剪贴板":
                                            {
                                                SC_MKII.ShowMain(false);
                                                break;
                                            }
                                        case "截图":
                                            {
                                                App.radioEvent(8004, "SHORTCUT");
                                                break;
                                            }
                                        case "睡眠":
                                            {
                                                System.Windows.Forms.Application.SetSuspendState(PowerState.Suspend, false, false);
                                                break;
                                            }
                                        case "关机":
                                            {
                                                Process.Start("shutdown.exe", "-s -t 0");
                                                break;
                                            }
                                        case "便笺":
                                            {
                                                flag = Utils.OpenApp("stickies");
                                                break;
                                            }
                                        case "记事本":
                                            {

                                                flag = Utils.OpenApp("notepad");
                                                break;
                                            }
                                        case "我的电脑":
                                            {
                                                flag = Utils.OpenApp("explorer");
                                                break;
                                            }
                                        case "计算器":
                                            {
                                                flag = Utils.OpenApp("calc");
                                                break;
                                            }
                                        case "控制面板":
                                            {
                                                flag = Utils.OpenApp("control");
                                                break;
                                            }
                                        case "回收站":
                                            {
                                                flag = Utils.OpenApp("Recyclebin");
                                                break;
                                            }
                                        case "蓝牙":
                                            {
                                                flag = Utils.OpenApp("Bluetooth");
                                                break;
                                            }
                                        case "卸载软件":
                                            {
                                                flag = Utils.OpenApp("SystemSettings");
                                                break;
                                            }
                                        case "划词搜索":
                                            {
                                                App.radioEvent(8016, null);
                                                break;
                                            }
                                        // These content titles are all sent through event 1049
                                        // with the title itself as the payload.
                                        case "限行":
                                        case "天气":
                                        case "新闻":
                                        case "电台":
                                        case "笑话":
                                            {
                                                App.radioEvent(1049, value.title);
                                                break;
                                            }
                                        case "划词翻译":
                                            {
                                                App.radioEvent(8005, null);
                                                break;
                                            }
                                        case "OCR":
                                            {
                                                App.radioEvent(8023, null);
                                                break;
                                            }
                                        default:
                                            {

                                                break;
                                            }
                                    }

                                    break;
                                }
                            // For user skills, the skill is looked up and passed through
                            // reGetSkill, and its first trigger item's value is broadcast with
                            // event 1049, the same event the built-in content titles use.
                            // Exceptions are logged instead of leaving the click handler.
                            default:
                                {
                                    try
                                    {
                                        Skill skill = UserManager.Entity().GetSkill(value.type); ;
                                        if (UserManager.Entity().reGetSkill(null == skill, skill, UserManager.Entity().user))
                                        {
                                            if (skill != null)
                                            {
                                                bool b = false;
                                                foreach (result_action result in skill.results)
                                                {

                                                    if (!b)
                                                        b = result.type == "text" || result.type == "miotV2";
                                                }

                                                App.radioEvent(1049, skill.trigger.items[0].value);
                                            }
                                        }
                                        else
                                        {
                                            popupWindow.InitView("failed_shortcut_click", new object[] { value});
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        App.Error("OnShortcutViewClick执行报错：" + e);

                                    }


                                    break;
                                }
                        }
                        if (!flag)
                        {
                            App.radioEvent(6003, "执行操作失败");

                        }


                        break;
                    }
                default:
                    {
                        break;
                    }

            }

        }

        /// <summary>
        /// Rebuilds the tile grid on the UI thread from user.shortcuts, placing each tile at its
        /// stored x and y, and refreshes the add-menu availability and the clipboard flag.
        /// </summary>
        public void rePrint(UserInfo user)
        {

            bool code = user.id == "default" ? false : CFM.conf.accountConf.IsCode;

            bool xiao = code && AsrManager.Entity().isLogin;

            Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {

                // Rows and children are both cleared so the grid holds only the fresh tiles.
                Shortcut.RowDefinitions.Clear();
                Shortcut.Children.Clear();
                int leg = user.shortcuts.Count;
                // The add tile is always created first, is built with the current shortcut count,
                // and anchors both menu popups.
                ShortcutViewBuild add_shortcut = new ShortcutViewBuild("添加", leg);
                ShortcutView add_view = new ShortcutView(add_shortcut, this);
                add_view.Img.Width = 20;
                add_view.Img.Height = 20;
                Shortcut.Children.Add(add_view);

                Grid.SetColumn(add_view, add_shortcut.x);
                Grid.SetRow(add_view, add_shortcut.y);
                MainPopup.PlacementTarget = add_view;
                SubPopup.PlacementTarget = add_view;
                // The row count is the number of full rows of four plus one. For example, 6
                // shortcuts give (6 − 2) / 4 + 1 = 2 rows, and 8 give 3.
                for (int i = (leg - leg % 4) / 4 + 1, j = 0; j < i; j++)
                {
                    RowDefinition rd = new RowDefinition()
                    {
                        Height = GridLength.Auto
                    };
                    Shortcut.RowDefinitions.Add(rd);
                }


                // Titles named in the SET lists are reset to addable, and the indexer adds any
                // missing key; the loop below then marks the user's current titles unavailable
                // again.
                foreach (string s in SET.ShortcutXa)
                {

                    state[s] = true;
                }
                foreach (string s in SET.ShortcutSystem)
                {

                    state[s] = true;
                }

                isClipBoardExist = false;
                for (int i = 0; i < user.shortcuts.Count; i++)
                {

                    // A failing entry is logged and skipped so the remaining tiles still appear.
                    try
                    {
                        ShortcutViewBuild shortcutView = user.shortcuts[i];

                        ShortcutView view = new ShortcutView(user.shortcuts[i], this);
                        Shortcut.Children.Add(view);

                        Grid.SetColumn(view, shortcutView.x);
                        Grid.SetRow(view, shortcutView.y);
                        // Titles that are not keys of state do not affect the add menu.
                        if (state.ContainsKey(user.shortcuts[i].title))
                        {

                            state[user.shortcuts[i].title] = false;
                        }

                        if (user.shortcuts[i].title == "剪贴板")
                        {
                            isClipBoardExist = true;
                        }
                    }
                    catch (Exception e)
                    {
                        App.Debug("[ADD SHORTCUT EXCEPTION " + i + "]" + e.Message);
                        continue;
                    }

                }
                // The separate popup window is hidden after every rebuild.
                popupWindow.HideMain();
            }));



        }

        /// <summary>
        /// Swaps grid positions between view and the previously set moveView, mirrors the swap into
        /// user.shortcuts, and saves configuration. Indices assume four columns, so x=1, y=2 is
        /// index 9. A list slot is written only when its index lies within the list, and entries
        /// are matched by title, so the first shortcut with each title is the one updated. Any
        /// exception is only logged.
        /// </summary>
        public void ChangeLocation(ShortcutView view)
        {
            try
            {
                int viewCol = view.viewBuild.x;
                int viewRow = view.viewBuild.y;

                int viewIndex = viewCol + viewRow * 4;
                int moveIndex = moveView.viewBuild.x + moveView.viewBuild.y * 4;
                App.Debug("Change:" + viewIndex + "-" + moveIndex);
                view.viewBuild.x = moveView.viewBuild.x;
                view.viewBuild.y = moveView.viewBuild.y;
                moveView.viewBuild.x = viewCol;
                moveView.viewBuild.y = viewRow;
                Grid.SetColumn(view, view.viewBuild.x);
                Grid.SetRow(view, view.viewBuild.y);

                Grid.SetColumn(moveView, moveView.viewBuild.x);
                Grid.SetRow(moveView, moveView.viewBuild.y);
                // The entry is captured before the list is modified, because slot viewIndex is
                // overwritten next and this entry must end up in slot moveIndex.
                ShortcutViewBuild viewEntry = UserManager.Entity().user.shortcuts.Find(item => item.title == view.viewBuild.title);

                if (viewIndex >= 0 && viewIndex < UserManager.Entity().user.shortcuts.Count)
                {
                    UserManager.Entity().user.shortcuts[viewIndex] = UserManager.Entity().user.shortcuts.Find(item => item.title == moveView.viewBuild.title);
                }
                if (moveIndex >= 0 && moveIndex < UserManager.Entity().user.shortcuts.Count)
                {
                    UserManager.Entity().user.shortcuts[moveIndex] = viewEntry;
                }



                // Coordinates are copied onto the list entries found by title, so the saved
                // configuration matches the new grid.
                ShortcutViewBuild change_one = UserManager.Entity().user.shortcuts.Find(item => item.title == view.viewBuild.title);
                ShortcutViewBuild change_two = UserManager.Entity().user.shortcuts.Find(item => item.title == moveView.viewBuild.title);
                if (change_one != null)
                {
                    change_one.x = view.viewBuild.x;
                    change_one.y = view.viewBuild.y;
                }
                if (change_two != null)
                {
                    change_two.x = moveView.viewBuild.x;
                    change_two.y = moveView.viewBuild.y;
                }
                CFM.WriteConf();
            }
            catch (Exception e)
            {
                App.Debug("[SHORTCUT CHANGE EXCEPTION]" + e.Message);
            }


        }


        /// <summary>
        /// Only tags "2", "3", "4" and "7" open the add window, as app, file, web or folder. The
        /// button is unchecked at once, and any other tag leaves type null so the click ends there.
        /// </summary>
        private void RadioButtonClick(object sender, RoutedEventArgs e)
        {
            RadioButton rb = (RadioButton)sender;
            rb.IsChecked = false;
            string type = null;
            switch ((string)rb.Tag)
            { 
                case "2":
                    type = "app";
                    break;
                case "3":
                    type = "file";
                    break;
                case "4":
                    type = "web";
                    break;
                case "7":
                    type = "folder";
                    break;
            }

            if (type != null)
            {
                // Adding needs a logged-in account; IsLogin is given a prompt text, and on failure
                // the panel hides.
                if (!AppState.IsLogin(true, "请先登录帐号再使用"))
                {
                    HideMain();
                    return;
                }
            }
            


            if (type != null)
            {
                HidePopop();
                Topmost = false;
                isShowChild = true;
                SAW.initView(type);

            }

        }

        /// <summary>
        /// Popups are closed before DragMove, which returns once the mouse button is released. The
        /// window is then pulled back inside the screen under the cursor.
        /// </summary>
        private void DragWindow(object sender, MouseButtonEventArgs e)
        {

            MainPopup.IsOpen = false;
            SubPopup.IsOpen = false;
            this.DragMove();
            Utils.POINT point = Utils.GetMouseLoc();
            if (Screen.AllScreens.Count() != 0)
            {
                foreach (Screen screen in Screen.AllScreens)
                {
                    if (point.X >= screen.Bounds.X && point.X < screen.Bounds.Right && point.Y >= screen.Bounds.Y && point.Y < screen.Bounds.Bottom)
                    {
                        // Keeps an 80-unit margin on the right and 40 at the bottom. For example,
                        // on a 1920-unit-wide screen, a 300-wide window is held at Left ≤ 1540.
                        if (Left + this.Width + 80 > screen.Bounds.Right / Scale)
                        {
                            Left = screen.Bounds.Right / Scale - this.Width - 80;
                        }
                        if (Top + this.Height + 40 > screen.Bounds.Bottom / Scale)
                        {
                            Top = screen.Bounds.Bottom / Scale - this.Height - 40;
                        }

                        // The left and top edges are clamped last, so on a screen too small for
                        // the margins, the window sticks to its top-left corner.
                        if (Left < screen.Bounds.X / Scale)
                        {
                            Left = screen.Bounds.X / Scale;
                        }
                        if (Top < screen.Bounds.Y / Scale)
                        {
                            Top = screen.Bounds.Y / Scale;
                        }
                        break;
                    }
                }



            }
            HidePopop();
        }

        /// <summary>
        /// Ignored while the add window is visible; otherwise the panel hides before the button
        /// named by sender acts.
        /// </summary>
        private void MainClick(object sender, RoutedEventArgs e)
        {
            if (SAW.IsVisible)
            {
                return;
            }
            HideMain();
            switch (((Button)sender).Name)
            {
                case "Setting":
                    {
                        // PageXiaoAi must exist before 7024 is raised to take its scroll offset.
                        ui.PageXiaoAi.Entity();
                        App.radioEvent(7024, 420);
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        // 多线程计时：长按约 360 ms（36 × 10 ms）后显示
        public void TimeCounter()
        {

            // count ends at -1 only when all waits elapse. If isRun is cleared first, the loop
            // stops with count above 0 and the panel is not shown.
            isRun = true;
            int count = 36;
            while (isRun && count-- > 0)
            {
                Thread.Sleep(10);
            }
            if (count <= 0)
                ShowMain();
            isRun = false;


        }

        /// <summary>
        /// Does nothing while already shown, while DeviceManager's isOTA is set, during a drag in
        /// the main window, during a screen capture, or during a two-button press. Otherwise, on
        /// the UI thread, it centres the window on the cursor, clamps it as DragWindow does, sets
        /// isShow and Topmost, and rebuilds the grid.
        /// </summary>
        public void ShowMain()
        {
            App.Debug("SHOW SHORTCUT:"+isShow.ToString()+"-"+isPrtscing.ToString()+"-"+isLeftRight_together.ToString()+"-"+DeviceManager.Entity().isOTA.ToString()+"-"+ MainWindow.main.TVMW.isDrag.ToString());
            if (isLeftRight_together || isShow || DeviceManager.Entity().isOTA|| MainWindow.main.TVMW.isDrag||isPrtscing)
            {
                return;
            }
            Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                App.radioEvent(9106, UserManager.Entity().user);
              
                HidePopop();
                Utils.POINT point = Utils.GetMouseLoc();
                Height = SHOW_HEIGHT;
                if (Screen.AllScreens.Count() != 0)
                {
                    foreach (Screen screen in Screen.AllScreens)
                    {
                        if (point.X >= screen.Bounds.X && point.X < screen.Bounds.Right && point.Y >= screen.Bounds.Y && point.Y < screen.Bounds.Bottom)
                        {
                            // Example: a cursor at (1000, 600) with Scale 1, Width 300 and Height
                            // 540 gives Left 850 and Top 330 before clamping.
                            Left = point.X / Scale - 0.5 * Width;
                            Top = point.Y / Scale - 0.5 * Height;

                            if (Left + this.Width + 80 > screen.Bounds.Right / Scale)
                            {
                                Left = screen.Bounds.Right / Scale - this.Width - 80;
                            }
                            if (Top + this.Height + 40 > screen.Bounds.Bottom / Scale)
                            {
                                Top = screen.Bounds.Bottom / Scale - this.Height - 40;
                            }

                            if (Left < screen.Bounds.X / Scale)
                            {
                                Left = screen.Bounds.X / Scale;
                            }
                            if (Top < screen.Bounds.Y / Scale)
                            {
                                Top = screen.Bounds.Y / Scale;
                            }
                            break;
                        }
                    }



                }




                if (SAW.IsVisible)
                {
                    SAW.UpdateLoc();
                }
                isShow = true;
                Topmost = true;
                Show();
                Activate();
                rePrint(UserManager.Entity().user);
            }));
        }
        /// <summary>
        /// No-op when isShow is false, so repeated hide requests do nothing; failures while hiding
        /// are logged rather than thrown.
        /// </summary>
        public void HideMain()
        {
            if (!isShow)
            {
                return;
            }
            Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                try
                {
                    System_radioButton.IsChecked = false;
                    Xa_radioButton.IsChecked = false;
                    Topmost = false;

                    HidePopop();
                    Hide();
                    isShow = false;
                }
                catch (Exception ex)
                {
                    App.Debug("SHORTCUT_WINDOW HIDEMAIN FAIL:" + ex.Message);
                }

            }));
        }
        private void Window_Deactivated(object sender, EventArgs e)
        {
        }
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HidePopop();
        }

        /// <summary>
        /// Notifies onWindowEvent subscribers with "onDrag" before closing both menu popups; called
        /// from the show, hide, drag and popup paths.
        /// </summary>
        private void HidePopop()
        {
            onWindowEvent?.Invoke("onDrag", null);
            MainPopup.IsOpen = false;
            SubPopup.IsOpen = false;
        }
        /// <summary>
        /// Tags "2", "3", "4", "6" and "7" have no submenu, so hovering them closes SubPopup; any
        /// other tag rebuilds it.
        /// </summary>
        private void MainPopup_MouseEnter(object sender, MouseEventArgs e)
        {
            switch ((string)((RadioButton)sender).Tag)
            {
                case "2":
                case "3":
                case "4":
                case "6":
                case "7":
                    {
                        SubPopup.IsOpen = false;
                        return;

                    }
                default:
                    {
                        break;
                    }
            }

            showSubPopup((string)((RadioButton)sender).Tag);
        }
        /// <summary>
        /// Rebuilds SubGrid with one row per title from the chosen list. Each button is disabled
        /// when state marks its title as already added; only tags "0" and "1" select a list.
        /// </summary>
        private void showSubPopup(String type)
        {
            string[] typw = null;
            switch (type)
            {
                case "0":
                    {
                        typw = typeSystem;
                        break;
                    }
                case "1":
                    {
                        typw = typeXa;
                        break;
                    }
            }
            SubGrid.Children.Clear();
            SubGrid.RowDefinitions.Clear();
            for (int i = 0; i < typw.Length; i++)
            {
                RadioButton radioButton = new RadioButton();
                radioButton.Content = typw[i];
                radioButton.IsEnabled = state[typw[i]];
                // FindResource throws if this style key cannot be found in the resources.
                radioButton.Style = (Style)FindResource("shortcut_sub_Xa_btn");
                Grid.SetRow(radioButton, i);
                SubGrid.Children.Add(radioButton);
                SubGrid.RowDefinitions.Add(new RowDefinition());
                radioButton.Checked += Rb_Click;
            }
            SubPopup.IsOpen = true;
        }
        private void Rb_Click(object sender, RoutedEventArgs e)
        {
            MainPopup.IsOpen = false;
            SubPopup.IsOpen = false;
            // The button's text is the title passed to addShortcut.
            UserManager.Entity().addShortcut((string)((RadioButton)sender).Content);


        }

        /// <summary>
        /// Toggles the add menu and places both popups to the right of the add tile, moving them to
        /// the left when the window sits too close to its screen's right edge.
        /// </summary>
        public void showAddPopup()
        {
            if (SAW.IsVisible)
            {
               
                return;
            }
            Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                MainPopup.IsOpen = !MainPopup.IsOpen;
                SubPopup.IsOpen = false;
                double width = 0;
                MainPopup.HorizontalOffset = -40;
                SubPopup.HorizontalOffset = 105;
                if (Screen.AllScreens.Count() != 0)
                {
                    foreach (Screen screen in Screen.AllScreens)
                    {
                        if (Left / Scale >= screen.Bounds.X && Left / Scale < screen.Bounds.Right && Top / Scale >= screen.Bounds.Y && Top < screen.Bounds.Bottom)
                        {

                            width = screen.Bounds.Right / Scale;
                            break;
                        }
                    }



                }
                // Example at Scale 1 on a 1920-wide screen: Left 1200 gives 1200 + 310 + 460 =
                // 1970 > 1920, so the offsets become -180 and -302. If no screen matched, width
                // stays 0 and the left-side offsets are used.
                if (Left + 310 / Scale + 460 / Scale > width)
                {
                    MainPopup.HorizontalOffset = -180;
                    SubPopup.HorizontalOffset = -302;
                }
            }));

        }

        /// <summary>
        /// Closing is always cancelled and turned into HideMain, so the singleton window stays
        /// available for later ShowMain calls.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true; 
            HideMain();
        }
    }
}
