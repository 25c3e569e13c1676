/*
 * Records a keyboard shortcut from a global keyboard hook and saves it. For type "基础设置" it goes to
 * DeviceManager as a device custom key; for type "截图" it is stored as the screenshot key in the
 * configuration. Keyboard focus on the ShortCut box starts the hook and sets canpress, and losing
 * focus stops it. Each hook event updates the keys dictionary, and each accepted press redraws the
 * box text on the UI thread. The submit button saves the result and broadcasts an App event, then
 * CloseWin stops the hook and closes the window.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;

namespace taldevo.ui
{
    /// <summary>
    /// CustomKey.xaml 的交互逻辑
    /// </summary>
    public partial class CustomKey : Window
    {
        private string type;
        private ConfManager CFM = null;
        private DeviceManager DM = null;
        private string tag;

        /// <summary>
        /// Maps each recorded virtual-key code, as a string, to 1 while the key is held and 0 once
        /// it is released; the displayed combination is built from its keys.
        /// </summary>
        private Dictionary<string, int> keys = null;
        /// <summary>
        /// Set when every recorded key has been released, so the next press clears keys and starts
        /// a new combination.
        /// </summary>
        private bool isReset;

        /// <summary>
        /// True while the ShortCut box has keyboard focus; Window_Closing reads it to decide
        /// whether a close may proceed.
        /// </summary>
        private bool canpress;

        private GlobalHook GH;
        public Boolean isShow;


        public CustomKey(ConfManager CFM, String type ,String tag)
        {
            this.CFM = CFM;
            this.DM = DeviceManager.Entity();
            this.tag = tag;
            this.type = type;
            // The handler is added here and removed in Window_Closing once a close is allowed.
            GH = GlobalHook.Entity();
            GH.onHookEvent += GH_KeyEvent;
            Closing += Window_Closing;

            keys = new Dictionary<string, int>();

            InitializeComponent();
            isShow = true;
            ShortCut.Focus();
            // For a screenshot shortcut the passed tag is already the text to show; for "基础设置" it
            // is looked up on the device mouse.
            if (type != "基础设置")
            {
                ShortCut.Text = tag;
            }
            else
            {
                ShortCut.Text = DM.Mouse.getCustomKey(tag);
            }

            ShortCut.LostKeyboardFocus += ShortCut_LostKeyboardFocus;
            ShortCut.GotKeyboardFocus += ShortCut_GotKeyboardFocus;
        }


        /// <summary>
        /// A close request while canpress and isShow are both true is cancelled, so the window
        /// stays open while the box is capturing keys. CloseWin clears isShow first, so a close
        /// from there always goes through this handler.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!canpress)
            {
                isShow = false ;
            }
            if (!isShow)
            {
                GH.onHookEvent -= GH_KeyEvent;
                e.Cancel = false;
            }
            else
                e.Cancel = true;
        }

        #region 键盘事件
        private void GH_KeyEvent(int evt, object obj)
        {
            //实时记录快捷键
            if (evt == 4017)   //键盘事件
            {
                HookEvent hookEvent = obj as HookEvent;
                int vkCode = hookEvent.keyboard.vkCode;
                // wParam 260 or 256 is handled as a press; 257 or 261, in the branch below, is
                // handled as a release.
                if (hookEvent.wParam == 260 || hookEvent.wParam == 256)
                {
                    // A press after a full release first clears keys. Keys already recorded are
                    // then ignored, so a held key's repeats, or pressing a released key again
                    // before the whole combination is released, add nothing.
                    if (this.isReset == true)
                    {
                        this.isReset = false;
                        keys.Clear();
                    }

                    //未按键过
                    if (!this.keys.ContainsKey(vkCode.ToString()))
                    {
                        //可以直接添加的键位
                        Boolean isCanAdd = false;

                        // A key outside the modifier ranges is dropped when element 7 of the
                        // current combination's parameters is nonzero.
                        if (vkCode >= 0x5B && vkCode <= 0x5C)   //左右Win键
                            isCanAdd = true;
                        else if (vkCode >= 0xA0 && vkCode <= 0xA5)   //左右Shift、Ctrl、Alt键
                            isCanAdd = true;
                        else if (KeyUtils.CombKeyParas(this.keys.Keys)[7] != 0)
                               return;
                        
                        var keyTable = KeyUtils.KeyTable(vkCode.ToString(), 0, 7);

                        if (keyTable != null)
                        {
                            // A modifier is accepted whenever the table knows it; any other key
                            // needs a non-empty third table entry. Any key refused here falls
                            // through to the debug log.
                            if (isCanAdd || (((string[])keyTable)[2] != ""))
                            {
                                this.keys.Add(vkCode.ToString(), 1);

                                this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                {
                                    String KeyStr = ShortCut.Text = KeyUtils.CombStrParas(KeyUtils.CombKeyParas(this.keys.Keys));
                                    SubmitBtn.IsEnabled = true;
                                    // The screenshot text is rebuilt from the combined string.
                                    // Win, Esc, Apps and Backspace are removed, and Shift, Ctrl
                                    // and Alt are each kept once in first-seen order. Only one
                                    // other key is kept, the latest, at the position of the first.
                                    // Example: "Ctrl+A+Shift+B" gives "Ctrl + B + Shift".
                                    if (type == "截图")
                                    {
                                        String[] Keys = KeyStr.Split('+');
                                        List<String> keyMenu = new List<string>();
                                        int tag = -1; Boolean ShiftKey = false, CtrlKey = false, AltKey = false;
                                        for (int i = 0; i < Keys.Length; i++)
                                        {
                                            if (Keys[i] == "Win" || Keys[i] == "Esc" || Keys[i] == "Apps" || Keys[i] == "Backspace") continue;
                                            switch (Keys[i])
                                            {
                                                case "Shift":
                                                    if (ShiftKey == true) continue;
                                                    keyMenu.Add(Keys[i]); ShiftKey = true; break;
                                                case "Ctrl":
                                                    if (CtrlKey == true) continue;
                                                    keyMenu.Add(Keys[i]); CtrlKey = true; break;
                                                case "Alt":
                                                    if (AltKey == true) continue;
                                                    keyMenu.Add(Keys[i]); AltKey = true; break;
                                                default:
                                                    // Because the text is split on '+', a token "NumPad"
                                                    // is rewritten as "NumPad+" and empty tokens are
                                                    // skipped.
                                                    string thisKey = (Keys[i]=="NumPad")?"NumPad+":Keys[i] ;
                                                    if (thisKey == "") continue;
                                                    if (tag == -1)
                                                    {
                                                        tag = keyMenu.Count;
                                                        keyMenu.Add(thisKey);
                                                    }
                                                    else
                                                    {
                                                        keyMenu[tag] = thisKey;
                                                    }
                                                    break;
                                            }
                                        }
                                        this.SubmitBtn.IsEnabled = keyMenu.Count > 0 ? true : false;
                                        // If every token was filtered out, the box shows "无" and
                                        // submit stays disabled.
                                        if(keyMenu.Count == 0)
                                        {
                                            this.ShortCut.Text= "无";
                                        }
                                        else
                                        {
                                            String str = keyMenu[0];
                                            for (int i = 1; i < keyMenu.Count; i++)
                                                str += (" + " + keyMenu[i]);
                                            this.ShortCut.Text = str; 
                                        }
                                    }
                                }));
                                return;
                            }
                        }
                        App.Debug("add unsupport code:" + vkCode);
                    }

                }
                else if (hookEvent.wParam == 257 || hookEvent.wParam == 261)
                {
                    // A released key stays in keys with value 0 instead of being removed, so the
                    // shortcut still includes it; summing the values tells whether any key is
                    // still held.
                    if (this.keys.ContainsKey(vkCode.ToString()))
                    {
                        int val = 0;
                        this.keys.Remove(vkCode.ToString());
                        this.keys.Add(vkCode.ToString(), 0);

                        foreach(string key in this.keys.Keys)
                        {
                            int num = 0;
                            this.keys.TryGetValue(key, out num);
                            val += num;
                        }

                        // Example: Ctrl still held (1) and A released (0) sum to 1, so recording
                        // continues; once Ctrl is released too, the sum is 0 and isReset is set.
                        this.isReset = (val == 0) ? true : false;
                    }
                }
            }
        }
        #endregion

        #region 窗口事件
        /// <summary>
        /// The hook is stopped and isShow cleared before Close, so Window_Closing allows the close.
        /// The 1046 broadcast with false is sent only for "基础设置".
        /// </summary>
        private void CloseWin()
        {
            GH.StopKeyboard();
            isShow = false;
            if (this.type == "基础设置")
                App.radioEvent(1046, false); //放开滚轮
            this.Close();
        }
        /// <summary>
        /// Tag "9" saves and any other tag just closes. An empty box shows Tips and returns without
        /// closing.
        /// </summary>
        private void BtnClick_ShortCut(object sender, RoutedEventArgs e)
        {
            string tag = (sender as Button).Tag as string;
            switch (tag)
            {
                case "9":
                    if ("" == ShortCut.Text)
                    {
                        Tips.Visibility = Visibility.Visible;
                        return;
                    }
                    else
                    {
                        //保存
                        //基础设置
                        switch(type)
                        {
                            case "基础设置":
                                // The device receives the combination parameters built from keys,
                                // not the displayed text; event 7009 is broadcast afterwards.
                                DM.sendKey(this.tag, KeyUtils.CombKeyParas(this.keys.Keys));
                                App.radioEvent(7009, null);
                                break;
                            case "截图":
                                // For screenshots the displayed text itself is stored, the
                                // configuration is written, and the text is broadcast with event
                                // 4025.
                                CFM.conf.xiaoAiInfo.PrtscrKey=this.ShortCut.Text;
                                CFM.WriteConf();
                                App.radioEvent(4025, ShortCut.Text);
                                break;
                        }
                    }
                    break;
                default:
                    break;
            }
            CloseWin();

        }
 
        /// <summary>
        /// Capture is tied to focus: gaining it sends 1046 with true, starts the hook and sets
        /// canpress; losing it reverses all three.
        /// </summary>
        private void ShortCut_GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            App.radioEvent(1046, true);
            GH.StartKeyboard(false);
            this.canpress = true;
        }
        private void ShortCut_LostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            App.radioEvent(1046, false);
            GH.StopKeyboard();
            this.canpress = false;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        #endregion
    }
}
