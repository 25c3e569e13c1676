/*
 * Settings page for the voice button: it loads the input-language box, the symbol-mode box and the
 * short-wait check box from the shared configuration section, then writes each user change back to
 * that section and persists it through the config manager. Language is stored as a short code
 * mapped by index from SET, while symbol mode is stored as the list text itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace taldevo.ui
{
    public partial class PageVoiceButton : Page
    {
        #region 实例
        private ConfManager CFM;
        private VoiceBtConf conf;

        private static PageVoiceButton self;
        public PageVoiceButton()
        {
            CFM = ConfManager.Entity();
            InitializeComponent();
            InitView();
        }

        /// <summary>
        /// Lazily creates one cached page, so later lookups get the same controls.
        /// </summary>
        public static PageVoiceButton Entity()
        {
            if (self == null)
            {
                self = new PageVoiceButton();
            }
            return self;
        }
        #endregion


        // 初始化
        private void InitView()
        {
            conf = CFM.conf.voiceBtConf;

            // 初始化语言下拉框
            LanInput.ItemsSource = SET.formLan;
            LanInput.SelectedIndex = SET.GetIndex(SET.formShort, conf.LanInput);
            // The handler is attached after the initial selection, so loading does not write
            // settings.
            LanInput.SelectionChanged += OnComboBoxClick;

            // 初始化符号下拉框
            SymbolMode.ItemsSource = SET.smartCh;
            // The same list serves for display and for the stored value, so the saved text is its
            // own lookup key.
            SymbolMode.SelectedIndex = SET.GetIndex(SET.smartCh, conf.SymbolMode);
            SymbolMode.SelectionChanged += OnComboBoxClick;

            // 初始化勾选框
            ShortWait.IsChecked = conf.IsShortWait;
        }



        #region ==================================== 事件处理 ========================================== 

        // 下拉框 响应
        private void OnComboBoxClick(object sender, EventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;

            // Boxes are told apart by their XAML Tag, so a new box needs a matching Tag and case.
            switch (comboBox.Tag as string)
            {
                // 0 - 输入法模式选择
                case "input":
                    conf.LanInput = SET.formShort[comboBox.SelectedIndex];
                    break;

                // 1 - 智能模式选择
                case "choice":
                    conf.SymbolMode = SET.smartCh[comboBox.SelectedIndex];
                    break;

                // 2 - 搜索模式选择
                case "search":
                    conf.SearchEngine = SET.searchEngine[comboBox.SelectedIndex];
                    break;
            }
            CFM.WriteConf();
        }

        // 勾选框 响应
        private void OnCheckBoxClick(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = (CheckBox)sender;
            // Check boxes are matched by control Name, unlike the combo boxes.
            switch (checkBox.Name)
            {
                case "ShortWait":
                    conf.IsShortWait = (bool)checkBox.IsChecked;
                    break;
                case "PlayTTS":
                    conf.IsPlayTTS = (bool)checkBox.IsChecked;
                    break;
            }
            CFM.WriteConf();
        }





        // 键盘事件：屏蔽方向键、Tab 和回车 
        private void Page_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Left || e.Key == Key.Up || e.Key == Key.Right || e.Key == Key.Down || e.Key == Key.Tab || e.Key == Key.Return)
            {
                e.Handled = true;
            }
        }
        // 鼠标滚动条事件 
        private void Main_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Marking the wheel event handled keeps wheel input from reaching controls on the
            // page, so boxes neither change value nor scroll.
            e.Handled = true;
        }
        #endregion




    }
}
