/*
 * Shows a user's training plans as a two-column grid of cards and switches the same page into an
 * editor for creating or changing one. Page load, the retry panel and broadcast events reach
 * ShowPage, which checks the network, may start a background skill refetch, and calls rePrint to
 * rebuild the card grid on the dispatcher. Card clicks route to OnTrinViewClick, which either
 * opens the editor through creatPlan or asks for deletion through popupWindow, whose answer
 * returns in OnPopupWindowClick. PlanBtn.Tag holds the mode ("0" list, "1" editing), and in edit
 * mode checkPlan validates before savePlan submits through UserManager.addSkill on a worker
 * thread. opSkill, isLoad and isRun are shared between these paths and the worker threads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using taldevo.ui.setting.rebuild;
using System.Text.RegularExpressions;
using Microsoft.Win32;


namespace taldevo.ui.setting
{
    /// <summary>
    /// PageTrainingPlan.xaml 的交互逻辑
    /// </summary>
    public partial class PageTrainingPlan : Page
    {
        /// <summary>
        /// Configuration source from ConfManager.Entity(); rePrint reads conf.accountConf.IsCode
        /// from it to decide whether cards can be drawn at all.
        /// </summary>
        public ConfManager CFM;
        /// <summary>
        /// Single instance handed out by Entity(); created on the first call.
        /// </summary>
        private static PageTrainingPlan self = null;
        /// <summary>
        /// One popup reused for the progress, "delete_training" and "failed_training" views; its
        /// button clicks come back through OnPopupWindowClick.
        /// </summary>
        private PopupWindow popupWindow;
        /// <summary>
        /// Skill being edited, or null when creating a new plan or showing the list. savePlan
        /// treats null as "add" with an empty id, and checkQuery and checkShortcut receive it so
        /// the edited plan is not compared against itself.
        /// </summary>
        private Skill opSkill;
        /// <summary>
        /// Keeps the spinner thread in AngleRunderSwitch looping; rePrint clears it once cards are
        /// drawn and CloseMain clears it on teardown, which ends the loop.
        /// </summary>
        private bool isRun = false;
        /// <summary>
        /// When false, the next ShowPage that passes the network check only sets it back to true
        /// instead of redrawing, so the editor opened by event 8002 stays on screen.
        /// </summary>
        private bool isLoad = true;
        /// <summary>
        /// Spinner rotation in degrees, stepped by 4 and wrapped to 0 at 360 by UIAngleSwitch.
        /// </summary>
        private int angle = 0;
        /// <summary>
        /// Builds the controls, hooks the popup's click event and subscribes to
        /// App.onRadioBroadcast; CloseMain is the place that removes that subscription.
        /// </summary>
        public PageTrainingPlan()
        {
            InitializeComponent();
            CFM = ConfManager.Entity();
            popupWindow = new PopupWindow(MainWindow.main);
            popupWindow.onPopupWindowClick += OnPopupWindowClick;
            App.onRadioBroadcast += onEvent;
        }
        /// <summary>
        /// Lazily creates the page on the first call and returns that same instance on every later
        /// call.
        /// </summary>
        public static PageTrainingPlan Entity()
        {
            if (self == null)
            {
                self = new PageTrainingPlan();
            }
            return self;
        }
        /// <summary>
        /// Dispatches broadcast events by number: 4028 and 4029 carry a UserInfo, 7023 tears the
        /// page down, and 8002 carries a skill id string to open in the editor; other numbers are
        /// ignored.
        /// </summary>
        public void onEvent(int evt, object obj)
        {
            switch (evt)
            {

                case 4028:
                case 4029:
                    // Passing the user through means rePrint draws from this object, and since it
                    // is not null ShowPage starts no refetch thread.
                    ShowPage((UserInfo)obj);
                    break;
                case 7023:
                    CloseMain();
                    break;
                case 8002:

                    // Runs synchronously on the dispatcher because it touches controls. isLoad is
                    // cleared before creatPlan so the following ShowPage keeps the editor; if
                    // GetSkill returns null no editor opens but isLoad still stays false until the
                    // next ShowPage.
                    this.Dispatcher.Invoke(
                        DispatcherPriority.Normal,
                        new ThreadStart(() =>
                        {
                            isLoad = false;
                            Skill skill = UserManager.Entity().GetSkill((string)obj);
                            if (skill != null)
                            {
                                creatPlan(skill);
                            }
                        }));
                    break;
            }
        }
        /// <summary>
        /// Unsubscribes from broadcasts, stops the spinner loop by clearing isRun and closes the
        /// popup, all on the UI thread.
        /// </summary>
        private void CloseMain()
        {
            this.Dispatcher.Invoke(
                DispatcherPriority.Normal,
                new ThreadStart(() =>
                {
                    App.onRadioBroadcast -= onEvent;
                    isRun = false;
                    if (popupWindow != null)
                    {
                        popupWindow.Close();
                    }
                }));
        }
        /// <summary>
        /// The button's Tag string decides whether a click opens an empty editor, saves the open
        /// one, or refetches skills.
        /// </summary>
        private void OnPlanBtnClick(object sender, RoutedEventArgs e)
        {
            if (PlanBtn.Tag.Equals("0"))
            {
                creatPlan(null);
            }
            else if (PlanBtn.Tag.Equals("1"))
            {
                // checkPlan marks each invalid field itself, so nothing is saved and no further
                // message is needed here when it returns false.
                if (checkPlan())
                {
                    savePlan();
                }
            }
            else if (PlanBtn.Tag.Equals("2"))
            {
                // Unlike ReGetSkill, this refetch runs on the calling UI thread.
                UserManager.Entity().reGetSkill(true, null, UserManager.Entity().user);
            }
        }
        /// <summary>
        /// Switches the page into the editor: clears both row grids, then fills them from the given
        /// skill or with one blank query row and one blank execute row. Event 9104 is broadcast
        /// with true for a new plan, and PlanBtn.Tag becomes "1" so the next button click saves.
        /// </summary>
        private void creatPlan(Skill skill )
        {
            App.radioEvent(9104, skill == null);
            EmptyPlan.Visibility = Visibility.Collapsed;
            QueryArea.Children.Clear();
            QueryArea.RowDefinitions.Clear();
            ExecuteArea.Children.Clear();
            ExecuteArea.RowDefinitions.Clear();
            pageTitle.Content = (skill == null ? "新建" : "修改") + "训练计划";
            PlanBtn.Tag = "1";
            ShowPlanMain.Visibility = Visibility.Collapsed;
            editPlanMain.Visibility = Visibility.Visible;
            bool isShortcut = false;
            string shortcutName = "";
            // Existing plan: each trigger item becomes a query row and each result becomes an
            // execute row whose dropdown label depends on the result type.
            if (skill != null)
            {
                opSkill = skill;
                foreach (Query_Items Items in skill.trigger.items)
                {
                    addQuery(Items.value);
                }
                foreach (result_action action in skill.results)
                {
                    // "text" and "miotV2" results are shown as stored; continue skips the JSON
                    // decoding below that every other result type needs.
                    switch (action.type)
                    {
                        case "text":
                            addExecute("一句话回复", action.value);
                            continue;
                        case "miotV2":
                            addExecute("智能家居", action.value);
                            continue;
                    }

                    // Other results hold JSON in their value. If the whole value is wrapped in
                    // quotes it is a JSON string holding escaped JSON, so the outer quotes are cut
                    // and \" becomes "; for example "{\"exectype\":\"2\"}" with surrounding quotes
                    // becomes {"exectype":"2"} before deserializing.
                    Value_in_result_action value_in_action;
                    if (action.value.StartsWith("\"") && action.value.EndsWith("\""))
                    {
                        value_in_action = JsonConvert.DeserializeObject<Value_in_result_action>(action.value.Substring(1, action.value.Length - 2).Replace("\\\"", "\""));
                    }
                    else
                    {
                        value_in_action = JsonConvert.DeserializeObject<Value_in_result_action>(action.value);
                    }
                    // Only exectype "1" gets Regex.Unescape on its value, turning escape sequences
                    // such as \n back into the real characters before they go into the input box.
                    if (value_in_action.exectype == "1")
                    {
                        value_in_action.execvalue = Regex.Unescape(value_in_action.execvalue);
                    }
                    // TypeToString turns the numeric exectype into the dropdown label; an unknown
                    // code yields "NewExecute".
                    addExecute(TypeToString(value_in_action.exectype), value_in_action.execvalue);
                }
                // The first user shortcut whose type equals this skill's id fills the shortcut
                // checkbox and name; the loop stops at that match.
                UserInfo user = UserManager.Entity().user;
                for (int n = 0; n < user.shortcuts.Count; n++)
                {
                    if (user.shortcuts[n].type == skill.id)
                    {
                        isShortcut = true;
                        shortcutName = user.shortcuts[n].title;
                        break;
                    }
                }
                // Random reply is ticked only when the stored strategy is exactly "randomPick".
                RandomReply.IsChecked = skill.strategy == "randomPick";
            }else
            {
                RandomReply.IsChecked = false;
                // Clearing opSkill makes savePlan send this as a new plan with an empty id.
                opSkill = null;
                addQuery(null);

                addExecute("NewExecute", null);
            }
            IsXAShortcut.IsChecked = isShortcut;
            ShortcutName.Text = shortcutName;
            ShortcutName.Tag = "names";
        }
        /// <summary>
        /// Appends a query row whose index and grid row equal the current child count. Once there
        /// is more than one row, the first row and the new row get the DelBTN tag "hold"; middle
        /// rows already got it when they were added, and a lone row keeps its default tag.
        /// </summary>
        private void addQuery(string input)
        {
            CustomTextBox textBox = new CustomTextBox("query", QueryArea.Children.Count, 454);
            textBox.onCustomTextBoxClick += OnQueryClick;
            textBox.Scroll.Margin = new Thickness(2, 2, 50, 2);
            Grid.SetRow(textBox, QueryArea.Children.Count);
            if (QueryArea.Children.Count > 0)
            {
                ((CustomTextBox)QueryArea.Children[0]).DelBTN.Tag = "hold";
                textBox.DelBTN.Tag = "hold";
            }
            QueryArea.Children.Add(textBox);
            QueryArea.RowDefinitions.Add(new RowDefinition());
            // Text is set after the row is in the grid; a null input leaves the row blank.
            if (input != null)
                textBox.Text = input;

        }
        /// <summary>
        /// Before appending an execute row, tags the first existing row's delete button "hold" and
        /// closes every open AppChose dropdown; the new row takes index and grid row equal to the
        /// child count before adding.
        /// </summary>
        private void addExecute(string type, string input)
        {
            if (ExecuteArea.Children.Count > 0)
            {
                for (int n = 0; n < ExecuteArea.Children.Count; n++)
                {
                    execute textBox = (execute)ExecuteArea.Children[n];
                    if (n == 0)
                    {
                        textBox.CustomInputBox.DelBTN.Tag = "hold";
                    }
                    textBox.CustomInputBox.AppChose.IsDropDownOpen = false;
                }

            }
            execute e = new execute(type, input, ExecuteArea.Children.Count);
            e.CustomInputBox.onCustomTextBoxClick += OnExecuteClick;
            Grid.SetRow(e, ExecuteArea.Children.Count);
            ExecuteArea.Children.Add(e);
            ExecuteArea.RowDefinitions.Add(new RowDefinition());
        }
        /// <summary>
        /// Removes the query row at the received index, but only while more than one row exists, so
        /// the editor always keeps at least one. Remaining rows are renumbered so index and grid
        /// row match position again, e.g. removing row 1 of 0,1,2 makes the old row 2 index 1. A
        /// single survivor gets DelBTN tag "", several get "hold". evt is not read.
        /// </summary>
        private void OnQueryClick(string evt, object obj)
        {
            int i = (int)obj;
            if (QueryArea.Children.Count > 1)
            {
                QueryArea.Children.RemoveAt(i);
                QueryArea.RowDefinitions.RemoveAt(i);
                if (QueryArea.Children.Count == 1)
                {
                    CustomTextBox selectTextBox = (CustomTextBox)QueryArea.Children[0];
                    selectTextBox.DelBTN.Tag = "";
                    selectTextBox.index = 0;
                    Grid.SetRow(selectTextBox, 0);
                }
                else
                {
                    for (int n = 0; n < QueryArea.Children.Count; n++)
                    {
                        CustomTextBox selectTextBox = (CustomTextBox)(QueryArea.Children[n]);
                        selectTextBox.DelBTN.Tag = "hold";
                        selectTextBox.index = n;
                        Grid.SetRow(selectTextBox, n);
                    }
                }
            }
        }
        /// <summary>
        /// Same removal and renumbering as OnQueryClick, applied to execute rows through their
        /// CustomInputBox; at least one execute row always remains.
        /// </summary>
        private void OnExecuteClick(string evt, object obj)
        {
            int i = (int)obj;
            if (ExecuteArea.Children.Count > 1)
            {
                ExecuteArea.Children.RemoveAt(i);
                ExecuteArea.RowDefinitions.RemoveAt(i);

                if (ExecuteArea.Children.Count == 1)
                {
                    execute selectTextBox = (execute)ExecuteArea.Children[0];
                    selectTextBox.CustomInputBox.DelBTN.Tag = "";
                    selectTextBox.CustomInputBox.index = 0;
                    Grid.SetRow(selectTextBox, 0);
                }
                else
                {
                    for (int n = 0; n < ExecuteArea.Children.Count; n++)
                    {
                        execute selectTextBox = (execute)ExecuteArea.Children[n];
                        selectTextBox.CustomInputBox.DelBTN.Tag = "hold";
                        selectTextBox.CustomInputBox.index = n;
                        Grid.SetRow(selectTextBox, n);
                    }
                }
            }
        }
        /// <summary>
        /// Starts a background refetch and redraws at once from the currently cached user, without
        /// waiting for that refetch to finish.
        /// </summary>
        private void OnCloseBtnUp(object sender, MouseButtonEventArgs e)
        {
            ReGetSkill();
            rePrint(UserManager.Entity().user);
        }
        /// <summary>
        /// A null user makes ShowPage both refetch skills and redraw from UserManager's current
        /// user.
        /// </summary>
        private void OnPageLoaded(object sender, RoutedEventArgs e)
        {
            ShowPage(null);
        }
        private void OnRetryPageDown(object sender, MouseButtonEventArgs e)
        {
            ShowPage(null);
        }
        /// <summary>
        /// The refetch runs on a background thread so the network call does not block the UI, and
        /// IsBackground keeps it from holding the process open.
        /// </summary>
        public void  ReGetSkill()
        {
            new Thread(
                new ThreadStart(() =>
                {
                    UserManager.Entity().reGetSkill(true, null, UserManager.Entity().user);
                }))
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// Offline, JudgeNet shows the error panel and nothing else happens. Online, the page
        /// redraws and scrolls to the top unless isLoad was cleared by event 8002, in which case
        /// this call only resets the flag.
        /// </summary>
        private void ShowPage(UserInfo user)
        {
            if (JudgeNet())
            {
                if (isLoad)
                {
                    if (user == null)
                    {
                        ReGetSkill();
                    }
                    rePrint(user == null ? UserManager.Entity().user : user);
                    ScrollToTop();
                }
                else
                {
                    isLoad = true;
                }
            }
        }
        /// <summary>
        /// Returns the current network state and, as a side effect, shows or hides the network
        /// error panel to match.
        /// </summary>
        public bool JudgeNet()
        {
            bool isnet = AppState.IsNet();
            ShowNet(!isnet);
            return isnet;
        }
        /// <summary>
        /// Offline disables PlanBtn, shows the error panel and hides the loading and empty panels;
        /// online only hides the error panel and re-enables the button, leaving the other panels as
        /// they were.
        /// </summary>
        private void ShowNet(bool isShow)
        {
            this.Dispatcher.Invoke(
                DispatcherPriority.Normal,
                new ThreadStart(() =>
                {
                    if (isShow)
                    {
                        PlanBtn.IsEnabled = false;
                        NetErrer.Visibility = Visibility.Visible;
                        LoadingPlan.Visibility = Visibility.Collapsed;
                        EmptyPlan.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        NetErrer.Visibility = Visibility.Collapsed;
                        PlanBtn.IsEnabled = true;
                    }
                }));
        }
        private void ScrollToTop()
        {
            this.Dispatcher.Invoke(
                DispatcherPriority.Normal,
                new ThreadStart(() =>
                {
                    MainScroll.ScrollToTop();
                }));
        }
        /// <summary>
        /// Handles card events on the UI thread and silently ignores them while offline. "delGrid"
        /// on a Skill card opens the delete confirmation with the skill as argument; any other card
        /// carries an int example index and is removed at once without confirmation. "editGrid"
        /// opens the editor only if reGetSkill(false, skill, user) returns true, otherwise it shows
        /// "failed_training".
        /// </summary>
        private void OnTrinViewClick(string evt, object obj)
        {
            if (evt == "delGrid")
            {
                if (!AppState.IsNet())
                    return;
                if (obj.GetType().Name == "Skill")
                {
                    popupWindow.InitView("delete_training", new object[] { obj });
                }
                else
                {
                    UserManager.Entity().removeExamples((int)obj);
                }
            }
            else if (evt == "editGrid")
            {
                if (!AppState.IsNet())
                    return;
                if (UserManager.Entity().reGetSkill(false, (Skill)obj, UserManager.Entity().user))
                {
                    creatPlan((Skill)obj);
                }
                else
                {
                    popupWindow.InitView("failed_training", new object[] { obj });
                }
            }
        }
        /// <summary>
        /// Cards forward a scroll distance that is added to the current vertical offset of the page
        /// scroller.
        /// </summary>
        private void OnTrinViewRoll(int rollDistance)
        {
            MainScroll.ScrollToVerticalOffset((MainScroll.VerticalOffset) + rollDistance);
        }
        /// <summary>
        /// Places cards in two columns using the child count before adding: a card at even count
        /// starts a new row. For example the fifth card (size 4) goes to column 0, row 2 and adds a
        /// row definition, and the sixth (size 5) goes to column 1, row 2.
        /// </summary>
        private void setGrid(TrainView_MainGrid grid)
        {
            int size = ShowPlanMain.Children.Count;
            ShowPlanMain.Children.Add(grid);
            if (size % 2 == 0)
                ShowPlanMain.RowDefinitions.Add(new RowDefinition());
            Grid.SetColumn(grid, size % 2);
            Grid.SetRow(grid, size/2);
        }
        /// <summary>
        /// Returns without drawing for the "default" user unless IsCode is set. The redraw is
        /// queued with BeginInvoke at Background priority, so callers do not wait, and it resets
        /// the page to list mode: opSkill cleared, Tag "0", editor rows and all cards removed.
        /// </summary>
        private void rePrint(UserInfo user)
        {
            if (user.id == "default" && !CFM.conf.accountConf.IsCode)
                return;
            this.Dispatcher.BeginInvoke(
                DispatcherPriority.Background,
                new ThreadStart(() =>
                {
                    opSkill = null;
                    pageTitle.Content ="训练计划";
                    PlanBtn.Tag = "0";
                    EmptyPlan.Visibility = Visibility.Collapsed;
                    ShowPlanMain.Visibility = Visibility.Visible;
                    editPlanMain.Visibility = Visibility.Collapsed;
                    QueryArea.Children.Clear();
                    QueryArea.RowDefinitions.Clear();
                    ExecuteArea.Children.Clear();
                    ExecuteArea.RowDefinitions.Clear();
                    PlanBtn.Margin = new Thickness(0, 0, 30, 0);

                    ShowPlanMain.Children.Clear();
                    ShowPlanMain.RowDefinitions.Clear();
                    // Cards are drawn only when IsCode is set and AsrManager reports a login; both
                    // other branches show the spinner with the reload text and disable PlanBtn.
                    if (CFM.conf.accountConf.IsCode)
                    {
                        if (AsrManager.Entity().isLogin)
                        {
                            isRun = false;
                            PlanBtn.IsEnabled = true;
                            LoadingPlan.Visibility = Visibility.Collapsed;

                            List<Skill> skills = UserManager.Entity().skills;
                            List<bool> xayuExamples = user.examples;
                            // One card per skill, then one card per true entry in user.examples
                            // with its list index, all placed in order by setGrid.
                            for (int i = 0; skills!=null && i < skills.Count; i++)
                            {
                                // A skill whose card cannot be built is logged as JSON and
                                // skipped, so one bad skill does not stop the rest from drawing.
                                try { 
                                    TrainView_MainGrid card = new TrainView_MainGrid(skills[i]);
                                    card.onTrinViewClick += OnTrinViewClick;
                                    card.onTrinViewRoll += OnTrinViewRoll;
                                    setGrid(card);
                                }
                                catch (Exception)
                                {
                                    App.Debug("[TRAIN]"+JsonConvert.SerializeObject(skills[i]));
                                }
                            }
                            for (int i = 0; i < xayuExamples.Count; i++)
                            {
                                if (xayuExamples[i])
                                {
                                    TrainView_MainGrid card = new TrainView_MainGrid(i);
                                    card.onTrinViewClick += OnTrinViewClick;
                                    card.onTrinViewRoll += OnTrinViewRoll;
                                    setGrid(card);
                                }
                            }
                            // The empty panel appears only when no cards were added and the editor
                            // is not visible.
                            if (!editPlanMain.IsVisible)
                            {
                                Empty_Label.Content = "还没有训练计划，快去新建吧~";
                                EmptyPlan.Visibility = ShowPlanMain.Children.Count==0?Visibility.Visible:Visibility.Collapsed;
                            }
                        }
                        else
                        {
                            // AngleRunderSwitch ignores the call while a spinner thread is already
                            // running.
                            AngleRunderSwitch();
                            LoadingPlan.Visibility = Visibility.Visible;
                            Empty_Label.Content = "未获取到训练计划，请重新加载";
                            PlanBtn.IsEnabled = false;
                        }
                    }
                    else
                    {
                        AngleRunderSwitch();
                        LoadingPlan.Visibility = Visibility.Visible;
                        Empty_Label.Content = "未获取到训练计划，请重新加载";
                        PlanBtn.IsEnabled = false;
                    }
                    // Hides whatever popup is open; a successful save or delete does not hide its
                    // progress popup in its own code, so this redraw is what closes it.
                    popupWindow.HideMain();
                }));
        }
        /// <summary>
        /// Needs a login and a network connection; otherwise it shows the network message and
        /// returns false. Every row is checked without stopping at the first error, so all bad
        /// fields get marked. Returns true only when no query, execute or shortcut error was found.
        /// </summary>
        private bool checkPlan()
        {
            if (AsrManager.Entity().isLogin && AppState.IsNet())
            {
                bool isQueryError = false;
                bool isExecuteError = false;
                bool isShortcutError = false;
                Dictionary<string, int> hashQuery = new Dictionary<string, int>();
                for (int i = 0; i < QueryArea.Children.Count; i++)
                {
                    CustomTextBox textBox = (CustomTextBox)(QueryArea.Children[i]);
                    // Trimmed text maps to its first row; a later non-empty row with the same
                    // trimmed text is marked, so "play" and " play " in two rows flag the second.
                    // Empty duplicates are left to checkQuery.
                    if (!hashQuery.ContainsKey(textBox.InputTextBox.Text.Trim()))
                    {
                        hashQuery.Add(textBox.InputTextBox.Text.Trim(), i);
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(textBox.InputTextBox.Text.Trim()))
                        {
                            textBox.InputTextBox.Tag = "error";
                            textBox.errHint.Content = "已存在相同的问法";
                            isQueryError = true;
                        }
                    }
                    // checkQuery returns true on error; only when it passes is the untrimmed text
                    // compared with the built-in shortcut lists in SET.
                    if (textBox.checkQuery(UserManager.Entity().skills,opSkill))
                        isQueryError = true;
                    else
                    { 
                        if (SET.ShortcutXa.Contains(textBox.Text)|| SET.ShortcutSystem.Contains(textBox.Text))
                        {
                            textBox.InputTextBox.Tag = "error";
                            textBox.errHint.Content = "捷径功能已存在";
                            isQueryError = true;
                        }
                    }
                }
                for (int i = 0; i < ExecuteArea.Children.Count; i++)
                {
                    // checkExe returns true when the row is invalid.
                    if (((execute)ExecuteArea.Children[i]).CustomInputBox.checkExe())
                        isExecuteError = true;
                }

                // The shortcut name is validated only while the shortcut box is ticked.
                if (IsXAShortcut.IsChecked.Value)
                {
                    isShortcutError = ShortcutName.checkShortcut(UserManager.Entity().user.shortcuts, opSkill);
                }
                if (!isQueryError && !isExecuteError && !isShortcutError)
                    return true;
                
            }
            else
            {
                Red_Message_TextBlock.Text = "网络异常,请检查网络连接！";
                Red_Message_Popup.IsOpen = true;
            }
            return false;
        }
        /// <summary>
        /// Disables PlanBtn for the whole submit; only the failure paths below re-enable it after
        /// their 2.5 second message. Each query row becomes a "text" item and each execute row
        /// becomes a result_action chosen by its dropdown label.
        /// </summary>
        private void savePlan()
        {
            //save
            PlanBtn.IsEnabled = false;
            List<Query_Items> Query_items = new List<Query_Items>();
            List<result_action> Execute_items = new List<result_action>();
            for (int i = 0; i < QueryArea.Children.Count; i++)
            {
                CustomTextBox textBox = (CustomTextBox)(QueryArea.Children[i]);
                Query_items.Add(new Query_Items("text", textBox.Text));
            }
            for (int i = 0; i < ExecuteArea.Children.Count; i++)
            {
                execute selectTextBox = (execute)(ExecuteArea.Children[i]);
                result_action action = new result_action();
                switch ((string)selectTextBox.TypeChose.SelectedValue)
                {
                    case "一句话回复":
                        action.type = "text";
                        action.value = selectTextBox.CustomInputBox.GetAppPath();
                        break;
                    // When the intent string lacks device_alias_name, its last character is
                    // dropped and the extra fields appended inside an array; for example {"a":1}
                    // becomes
                    // [{"a":1,"description":"{\"label\":[\"test\"]}","device_alias_name":"","entity":""}].
                    case "智能家居":
                        action.type = "miotV2";
                        if (!selectTextBox.CustomInputBox.Intention_str.Contains(",\"device_alias_name\""))
                        {
                            string data = selectTextBox.CustomInputBox.Intention_str;
                            data = data.Substring(0, data.Length - 1);
                            data = "[" + data + ",\"description\":\"{\\\"label\\\":[\\\"test\\\"]}\",\"device_alias_name\":\"\",\"entity\":\"\"}]";
                            action.value = data;
                        }
                        else
                        {
                            action.value = selectTextBox.CustomInputBox.Intention_str;
                        }
                        break;
                    // All other labels become "localexec" with the numeric type from StringToType
                    // as a string, e.g. "打开网页" gives "4" and an unknown label such as "NewExecute"
                    // gives "-1".
                    default:
                        action.type = "localexec";
                        action.value = Utils.Value_in_result_action(StringToType((string)selectTextBox.TypeChose.SelectedValue).ToString(), selectTextBox.CustomInputBox.GetAppPath());
                        break;
                }
                Execute_items.Add(action);
            }
            // With exactly one execute row, its input Tag picks the icon: "app" and "setimg" use
            // the path, "file", "web" and "folder" use the tag word itself, anything else uses
            // "trainingPlan". Several rows always use "trainingPlan".
            string icon = "";
            if (ExecuteArea.Children.Count == 1)
            {
                execute selectTextBox = (execute)ExecuteArea.Children[0];

                switch (selectTextBox.CustomInputBox.Tag as string)
                {
                    case "app":
                    case "setimg":
                        icon = selectTextBox.CustomInputBox.GetAppPath();
                        break;
                    case "file":
                    case "web":
                    case "folder":
                        icon = (string)selectTextBox.CustomInputBox.Tag;
                        break;
                    default:
                        icon = "trainingPlan";
                        break;
                }
            }
            else
                icon = "trainingPlan";

            // Control values are read here on the UI thread because WPF controls cannot be read
            // from the worker thread started below.
            bool isRandomReply = RandomReply.IsChecked.Value;
            bool isShortcut = IsXAShortcut.IsChecked.Value;

            bool isAdd = opSkill == null;
            string op = isAdd ? "正在创建训练计划" : "正在修改训练计划";
            string name_id = isAdd ? "" : opSkill.id;
            
            string title = ShortcutName.Text;

            popupWindow.InitView("progress", new object[] { op });
            // On "success" nothing more happens here and PlanBtn stays disabled; any other result
            // is reported on the UI thread after hiding the progress popup.
            new Thread(new ThreadStart(() => {
                string result = UserManager.Entity().addSkill(isShortcut, "TrainingPlan", icon, title, name_id, Query_items, Execute_items, isRandomReply);
                if (result == "success")
                {
                    return;
                }else
                {
                    this.Dispatcher.Invoke(
                       DispatcherPriority.Normal,
                       new ThreadStart(() =>
                       {
                           popupWindow.HideMain();
                           // A null or empty result shows the generic failure text and broadcasts
                           // 9105 with a TrainPlanTrack whose isPass is false, then closes the
                           // message and re-enables PlanBtn after 2.5 seconds.
                           if (string.IsNullOrEmpty(result))
                           {
                               Red_Message_TextBlock.Text = (isAdd?"创建":"修改") + "失败，请重新提交";
                               Red_Message_Popup.IsOpen = true;
                               App.radioEvent(9105, new TrainPlanTrack(false, IsXAShortcut.IsChecked.Value));
                               new Thread(new ThreadStart(() =>{
                                   Thread.Sleep(2500);
                                   this.Dispatcher.Invoke(
                                       DispatcherPriority.Normal,
                                       new ThreadStart(() =>
                                       {
                                           Red_Message_Popup.IsOpen = false;
                                           PlanBtn.IsEnabled = true;
                                       }));
                               })).Start();
                               return;
                           }
                           // A non-empty result is parsed as Err, and its error.msg is itself JSON
                           // holding the text to show; if any part is null the default service
                           // message is used.
                           Err query_error = JsonConvert.DeserializeObject<Err>(result);
                           string errMessage = "服务异常，请稍后再试！";
                           if (query_error != null&& query_error.error!=null && query_error.error.msg != null)
                           {
                               errMessage = JsonConvert.DeserializeObject<msg>(query_error.error.msg).message;
                           }
                           Red_Message_TextBlock.Text = errMessage;
                           Red_Message_Popup.IsOpen = true;
                           new Thread(new ThreadStart(() => {
                               Thread.Sleep(2500);
                               this.Dispatcher.Invoke(
                                   DispatcherPriority.Normal,
                                   new ThreadStart(() =>
                                   {
                                       Red_Message_Popup.IsOpen = false;
                                       PlanBtn.IsEnabled = true;
                                   }));
                           })).Start();
                       }));
                }
            })).Start();
        }
        /// <summary>
        /// Only button "20" is handled; obj is the Skill passed to the "delete_training" view.
        /// Deletion runs on a worker thread behind a progress popup, and only the failure and
        /// offline paths hide the popup and show a message here.
        /// </summary>
        private void OnPopupWindowClick(object btn, object obj)
        {
            switch (btn as string)
            {
                case "20":
                    popupWindow.InitView("progress", new object[] { "正在刪除训练计划" });
                    new Thread(new ThreadStart(() => {
                        Skill skill = (Skill)obj;
                        if (AppState.IsNet())
                        {
                            if (!UserManager.Entity().removeSkill(((Skill)obj).id))
                            {
                                this.Dispatcher.Invoke(
                                    DispatcherPriority.Normal,
                                    new ThreadStart(() =>
                                    {
                                        popupWindow.HideMain();
                                        Red_Message_TextBlock.Text = "删除失败，请重新提交！";
                                        Red_Message_Popup.IsOpen = true;
                                        CloseRedMessageLater();
                                    }));
                            }
                        }
                        else
                        {
                            this.Dispatcher.Invoke(
                                      DispatcherPriority.Normal,
                                      new ThreadStart(() =>
                                      {
                                        popupWindow.HideMain();
                                        Red_Message_TextBlock.Text = "网络异常，请检查网络！";
                                        Red_Message_Popup.IsOpen = true;
                                        CloseRedMessageLater();
                                      }));
                        }

                    })).Start();
                    break;
            }
        }
        /// <summary>
        /// Payload of broadcast 9105: whether the save passed and whether the shortcut box was
        /// ticked.
        /// </summary>
        public class TrainPlanTrack
        {
            public Boolean isPass = false;
            public Boolean isShortcut = false;
            public TrainPlanTrack(Boolean IsPass, Boolean IsShortcut)
            {
                isPass = IsPass;
                isShortcut = IsShortcut;
            }
        }
        /// <summary>
        /// Dispatches by the clicked button's Name to add one blank query row or one blank execute
        /// row.
        /// </summary>
        private void OnBtnClick(object sender, RoutedEventArgs e)
        {
            switch (((Button)sender).Name)
            {
                case "AddNewStatement":
                    addQuery(null);
                    break;
                case "addNewExecute":
                    addExecute("NewExecute", null);
                    break;
            }
        }
        /// <summary>
        /// Only ticking the box sets the "names" tag on the shortcut input; unticking leaves the
        /// tag unchanged.
        /// </summary>
        private void OnIsXAShortcutClick(object sender, RoutedEventArgs e)
        {
            if (IsXAShortcut.IsChecked == true)
            {
                ShortcutName.InputTextBox.Tag = "names";
            }
        }
        /// <summary>
        /// Hides the red message after 2.5 seconds on a background thread; unlike savePlan's timers
        /// it does not re-enable PlanBtn.
        /// </summary>
        private void CloseRedMessageLater()
        {
            new Thread(new ThreadStart(() => {
                Thread.Sleep(2500);
                this.Dispatcher.Invoke(
                    DispatcherPriority.Normal,
                    new ThreadStart(() =>
                    {
                        Red_Message_Popup.IsOpen = false;
                    }));
            })) { IsBackground = true }.Start();
        }
        /// <summary>
        /// Starts at most one spinner thread, guarded by isRun. It calls UIAngleSwitch about every
        /// 10 ms until isRun is cleared; each step waits for the synchronous dispatcher call, so a
        /// full turn of 90 steps takes at least about 0.9 seconds.
        /// </summary>
        private void AngleRunderSwitch()
        {
            if (isRun)
                return;
            isRun = true;
            new Thread(new ThreadStart(() => {
                while (isRun)
                {
                    UIAngleSwitch();
                    System.Threading.Thread.Sleep(10);
                }

            })).Start();
        }
        /// <summary>
        /// Advances the angle by 4 degrees on the UI thread and applies it to CircleBar through a
        /// fresh RotateTransform each step.
        /// </summary>
        private void UIAngleSwitch()
        {
            this.Dispatcher.Invoke(
                DispatcherPriority.Normal,
                new ThreadStart(() =>
                {
                    angle += 4;
                    if (angle >= 360)
                        angle = 0;
                    RotateTransform rotate1 = new RotateTransform();
                    rotate1.CenterX = 20;//设置图形的中心点   
                    rotate1.CenterY = 20;
                    rotate1.Angle = angle;//设置图形旋转的角度  
                    CircleBar.RenderTransform = rotate1;//将图形旋转应用到控件上
                }));

        }
        /// <summary>
        /// Maps a stored exectype code "0" to "6" to its dropdown label; any other code gives
        /// "NewExecute", which creatPlan passes on as the row type.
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
                default:
                    return "NewExecute";
            }
        }
        /// <summary>
        /// Inverse of TypeToString for the seven labels; any other label, including "NewExecute",
        /// returns -1.
        /// </summary>
        private int StringToType(string Type)
        {
            switch (Type)
            {
                case "一句话回复":
                    return 0;
                case "输入文本":
                    return 1;
                case "打开软件":
                    return 2;
                case "打开文件":
                    return 3;
                case "打开网页":
                    return 4;
                case "智能家居":
                    return 5;
                case "打开文件夹":
                    return 6;
                default:
                    return -1;
            }

        }

    }
}
