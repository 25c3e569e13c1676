/*
 * Builds one collapsible card for a skill. index selects its icon, title, first example query and
 * example list from SET. The check box, or fold called from outside, shows or hides the list.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace taldevo.ui
{
    public partial class LoadXiaoAi : Page
    {
        #region 初始化加载页面
        public LoadXiaoAi(int index)
        {
            InitializeComponent();
            // An index past the end of SET.skillQuery leaves the card with its XAML defaults.
            if (index >= SET.skillQuery.Length)
                return ;

            Icons.Source = UIHelper.initImgSource("/res/image/use_" + index + ".png");
            Query.Content = SET.skillQuery[index][0];
            Title.Content = SET.skillType[index];

            // Entries alternate between two columns, even indices to T1 and odd to T2, separated
            // by newlines. With four entries, T1 gets entries 0 and 2 and T2 gets 1 and 3, with no
            // trailing newline in either.
            for (int i=0 ; i < SET.skillQuery[index].Length ; i++)
            {
                if (i % 2 == 0)
                {
                    T1.Text += SET.skillQuery[index][i];
                    if (i < SET.skillQuery[index].Length - 2)
                        T1.Text += "\n";
                }
                else
                {
                    T2.Text += SET.skillQuery[index][i];
                    if (i < SET.skillQuery[index].Length - 1)
                        T2.Text += "\n";
                }
            }

        }
        #endregion

        #region 点击收起或者折叠
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (Check.IsChecked.Value)
            {
                this.LoadGrid.Visibility = Visibility.Visible;
                this.Line.Visibility = Visibility.Visible;
                this.Menu.Source = UIHelper.initImgSource("/res/image/menu_up.png");
            }
            else
            {
                this.LoadGrid.Visibility = Visibility.Collapsed;
                this.Line.Visibility = Visibility.Collapsed;
                this.Menu.Source = UIHelper.initImgSource("/res/image/menu_down.png");
            }
        }

        //供外部调用
        public void fold()
        {
            // Collapses the card the same way unchecking does, without changing the check box's
            // state.
            this.LoadGrid.Visibility = Visibility.Collapsed;
            this.Line.Visibility = Visibility.Collapsed;
            this.Menu.Source = UIHelper.initImgSource("/res/image/menu_down.png");
        }

        #endregion

    }

}
