/*
 * Fills six help slots with randomly chosen sample queries and matching icons, then adjusts the
 * header by the index passed in. The constructor starts a worker thread that draws the random
 * numbers, and all control updates are handed back to the UI thread through the dispatcher. If
 * anything fails, the error is logged and a maintenance notice is shown instead.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace taldevo
{
    /// <summary>
    /// Interaction logic for HelpView.xaml
    /// </summary>
    public partial class HelpView : Page
    {
        public HelpView(int index)
        { 
            InitializeComponent();
            // The constructor returns without waiting for this thread, so the slots appear filled
            // a moment after the page is built.
            new System.Threading.Thread(new System.Threading.ThreadStart(() => { initView(index); })).Start();
        }
        private void initView(int index) {  
            // Each entry serves as both an index into SET.skillQuery and the number in the icon
            // name, so entry 3 pairs a query from SET.skillQuery[3] with /res/image/use_3.png.
            int[] RandomArray = Utils.getRandom(6, SET.skillType.Length); 
            // Invoke runs the block on the UI thread, which owns the named controls; setting them
            // from the worker thread would throw.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate
            {
                try
                {
                    // The loop runs to the returned array's length, but only positions 0 to 5 have
                    // a slot, so any further entries are ignored.
                    for (int i = 0; i < RandomArray.Length; i++) { 
                        switch (i)
                        {
                            case 0:
                                // The inner getRandom(1, length)[0] picks one phrasing from that
                                // skill's list of queries.
                                this.FirstText.Text = SET.skillQuery[RandomArray[0]][Utils.getRandom(1, SET.skillQuery[RandomArray[0]].Length)[0]]; 
                                FirstImg.Source = UIHelper.initImgSource(("/res/image/use_" + RandomArray[0] + ".png"));
                                break;
                            case 1:
                                this.SecondText.Text = SET.skillQuery[RandomArray[1]][Utils.getRandom(1, SET.skillQuery[RandomArray[1]].Length)[0]];
                                SecondImg.Source = UIHelper.initImgSource(("/res/image/use_" + RandomArray[1] + ".png"));
                                break;
                            case 2:
                                this.ThreeText.Text = SET.skillQuery[RandomArray[2]][Utils.getRandom(1, SET.skillQuery[RandomArray[2]].Length)[0]];
                                ThreeImg.Source = UIHelper.initImgSource(("/res/image/use_" + RandomArray[2] + ".png"));
                                break;
                            case 3:
                                this.FourText.Text = SET.skillQuery[RandomArray[3]][Utils.getRandom(1, SET.skillQuery[RandomArray[3]].Length)[0]];
                                FourImg.Source = UIHelper.initImgSource(("/res/image/use_" + RandomArray[3] + ".png"));
                                break;
                            case 4:
                                this.FiveText.Text = SET.skillQuery[RandomArray[4]][Utils.getRandom(1, SET.skillQuery[RandomArray[4]].Length)[0]];
                                FiveImg.Source = UIHelper.initImgSource(("/res/image/use_" + RandomArray[4] + ".png"));
                                break;
                            case 5:
                                this.SixText.Text = SET.skillQuery[RandomArray[5]][Utils.getRandom(1, SET.skillQuery[RandomArray[5]].Length)[0]];
                                SixImg.Source = UIHelper.initImgSource(("/res/image/use_" + RandomArray[5] + ".png"));
                                break;
                        } 
                    } 
                    // Only index 0 shows ShowText, and it raises the content by 15 to make room
                    // for it.
                    if (index == 0)
                    {
                        this.ShowText.Visibility = Visibility.Visible;
                        Main.Margin= new Thickness(0, -15, 0, 0);
                    }
                    else
                    {
                        this.ShowText.Visibility = Visibility.Collapsed;
                        Main.Margin = new Thickness(0, 0, 0, 0);
                    }
                }
                catch (Exception ex)
                {
                    // Slots filled before the exception keep their values.
                    App.Debug("[Help PAGE E EX] [" + ex.Message + "]");
                    UIHelper.UpdateAnswer(false, "抱歉，该功能正在维护中，暂不支持查询～");
                }
            }));
        }
    }
}
