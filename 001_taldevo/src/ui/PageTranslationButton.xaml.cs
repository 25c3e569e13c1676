/*
 * Settings page for the translation button: it fills combo boxes and check boxes from the shared
 * configuration section, then writes each user change back to that section and persists it through
 * the config manager. Display lists in SET are paired by index with short-code lists, so saved
 * codes become list positions on load and positions become codes on save. The word-translation
 * target box is rebuilt whenever its source changes, and tTransTobak carries the chosen target
 * across that rebuild.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace taldevo.ui
{
    public partial class PageTranslationButton : Page
    {
        #region 实例
        private ConfManager CFM;
        private TransConf conf;
        /// <summary>
        /// Short code of the last real word-translation target, kept so it can be restored after
        /// the source passes through English or Japanese, where the target list shrinks to one
        /// entry.
        /// </summary>
        private string tTransTobak;

        private static PageTranslationButton self;
        public PageTranslationButton()
        {
            CFM = ConfManager.Entity();
            InitializeComponent();
            InitView();
        }

        public static PageTranslationButton Entity()
        {
            if (self == null)
            {
                self = new PageTranslationButton();
            }
            return self;
        }
        #endregion


        // 初始化
        private void InitView()
        {
            conf = CFM.conf.transConf;

            // 初始化语言下拉框
            lan_in.ItemsSource = SET.formLan;
            lan_in.SelectedIndex = SET.GetIndex(SET.formShort, conf.tForm);
            lan_out.ItemsSource = SET.toLan;
            lan_out.SelectedIndex = SET.GetIndex(SET.toShort, conf.tTo);

            // 初始化单词翻译下拉框
            trans_in.ItemsSource = SET.transFromLan;
            trans_in.SelectedIndex = SET.GetIndex(SET.transShort, conf.tTransFrom);
            tTransTobak = conf.tTransTo;
            // The target list is built before any handler exists, and tTransTobak is seeded first
            // because the non-English branch selects from it.
            initSelectedIndex(trans_in.SelectedIndex);

            // 绑定事件
            lan_in.SelectionChanged += OnComboBoxClick;
            lan_out.SelectionChanged += OnComboBoxClick;
            // Handlers are attached only after every box has its initial selection, so loading
            // does not trigger writes.
            trans_in.SelectionChanged += OnComboBoxClick;
            trans_out.SelectionChanged += OnComboBoxClick;

            // 初始化单选按钮
            lan_doup.IsChecked = conf.IsSelectTranslate;
            ShortWait.IsChecked = conf.IsShortWait;
            lan_doup.IsChecked = !conf.IsCustom;
            custom.IsChecked = conf.IsCustom;

            // 初始化单词翻译部分
            trans_in.IsEnabled = conf.IsCustom;
            trans_out.IsEnabled = conf.IsCustom;
        }
        /// <summary>
        /// Rebuilds the target box for source position i: for English or Japanese it holds only
        /// source entry 0, otherwise every transLan entry except position i. Example: with i = 2, a
        /// target at transLan position 3 lands at list position 2.
        /// </summary>
        private void initSelectedIndex(int i)
        { 
            // 初始化专业名词下拉框
            List<string> notAuto = new List<string>();
            if (SET.transFromLan[i] == "英语" || SET.transFromLan[i] == "日语")
            {
                notAuto.Add(SET.transFromLan[0]);
                // Save the current target before the list collapses, so it can be reselected on a
                // later switch away.
                tTransTobak = conf.tTransTo;
                trans_out.ItemsSource = notAuto;
                trans_out.SelectedIndex = 0;
            }
            else
            {
                foreach (string item in SET.transLan)
                {
                    if (SET.transLan[i] != item)
                    {
                        notAuto.Add(item);
                    }
                }

                
                trans_out.ItemsSource = notAuto;
                trans_out.SelectedIndex = SET.GetIndex(notAuto, SET.transLan[SET.GetIndex(SET.transShort, tTransTobak)]);
            }
        }



        #region ==================================== 事件处理 ========================================== 
        
        // 下拉框 响应
        private void OnComboBoxClick(object sender, EventArgs e)
        {
            // Nothing to update until InitView has loaded the settings section.
            if (conf == null) { return; }
            ComboBox comboBox = (ComboBox)sender;
                 
            switch (comboBox.Tag as string)
            {
                // 0 - 两个常规的语言
                case "in":
                    conf.tForm = SET.formShort[comboBox.SelectedIndex];
                    break;
                case "out":
                    conf.tTo = SET.toShort[comboBox.SelectedIndex];
                    break;

                // 1 - 自选的两个语言
                case "trans_in":
                    conf.tTransFrom = SET.transShort[comboBox.SelectedIndex];
                    // The source code is stored first, because replacing the target list can raise
                    // the target box's own selection event, and that handler reads trans_in's new
                    // position.
                    initSelectedIndex(comboBox.SelectedIndex);
                    break;
                case "trans_out":
                    // A replaced ItemsSource can leave no selection (-1), which must not be
                    // stored.
                    if (comboBox.SelectedIndex >= 0)
                    {
                        // List positions are shifted by the omitted entry, so the code is found
                        // through the item's text rather than its index.
                        conf.tTransTo = SET.transShort[SET.GetIndex(SET.transLan, (String)comboBox.SelectedItem)];
                        // Keep the backup in step with the chosen target, except for the single-entry list.
                        if (SET.transFromLan[trans_in.SelectedIndex] != "英语" && SET.transFromLan[trans_in.SelectedIndex] != "日语") { tTransTobak = conf.tTransTo; }
                    }
                    break;
            }
            CFM.WriteConf();
        }

        // 勾选框 响应
        private void OnCheckBoxClick(object sender, EventArgs e)
        {
            CheckBox checkBox = (CheckBox)sender;
            switch (checkBox.Name)
            {
                case "ShortWait":
                    conf.IsShortWait = (bool)checkBox.IsChecked;
                    break;
                case "lan_doup":
                    conf.IsSelectTranslate = (bool)checkBox.IsChecked;
                    break;
            }
            CFM.WriteConf();
        }

        // 单选框 响应 
        private void OnRadioButtonClick(object sender, RoutedEventArgs e)
        {
            // Both radio buttons share this handler, and it toggles only when the checked button
            // differs from the current mode; clicking custom while IsCustom is already true does
            // nothing.
            if (((bool)lan_doup.IsChecked && !conf.IsCustom) || ((bool)custom.IsChecked && conf.IsCustom)) { return; }

            conf.IsCustom = !conf.IsCustom;
            trans_in.IsEnabled = conf.IsCustom;
            trans_out.IsEnabled = conf.IsCustom;
            CFM.WriteConf();
        }

        // 键盘事件：屏蔽方向键、Tab 和回车 
        private void Page_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Swallowing these keys keeps arrows and Enter from changing the focused box or
            // button.
            if (e.Key == Key.Left || e.Key == Key.Up || e.Key == Key.Right || e.Key == Key.Down || e.Key == Key.Tab || e.Key == Key.Return)
            {
                e.Handled = true;
            }
        }
        // 鼠标滚动条事件 
        private void Main_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
        }
        #endregion

    }
}
