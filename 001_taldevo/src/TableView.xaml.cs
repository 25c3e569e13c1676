/*
 * Fills a WPF page with a three-column table taken from one message payload. The constructor
 * starts a background thread that reads the rows of the first value block into Item objects, then
 * hands the finished list to the UI thread through the dispatcher, which also sets the icon, title
 * and headers. Any failure is logged and the answer area shows a fixed maintenance message instead
 * of the table.
 */
using taldevo.ui;
using RestSharp.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace taldevo
{
    /// <summary>
    /// TableView.xaml 的交互逻辑
    /// </summary>
    public partial class TableView : Page
    {
        public TableView(XaMessage msg)
        {
            InitializeComponent();
     
            // Row parsing runs off the UI thread; every control update must go through the
            // Dispatcher.Invoke below.
            new System.Threading.Thread(() => {
                initView(msg);
            }).Start();
        }

        private void initView(XaMessage msg)
        {
            try
            {
                XaPayload payload = msg.payload;

                if (payload.values == null||payload.values.Count<0)
                {
                    return;
                }

                List<Item> items = new List<Item>();
                // Only the first value block is read; each row's cells are index, icon with text,
                // and key.
                for (int i = 0; i < payload.values[0].data.Length; i++)
                {
                    XaData[][] xaData = payload.values[0].data;
                    Item it = new Item();
                    // A non-numeric index throws here, and the outer catch then shows the
                    // maintenance message.
                    it.Index = int.Parse(xaData[i][0].text);
                    it.Icons = xaData[i][1].image.sources != null && xaData[i][1].image.sources.Count> 0 ? xaData[i][1].image.sources[0].url : "";
                    it.M =new Thickness(0,6,0,6);
                    // Text longer than nine characters becomes its first eight plus "...", so a
                    // 10-character text shows as 11; a 9-character text is kept whole.
                    if (xaData[i][1].text.Length>9)
                    {
                        it.V = xaData[i][1].text.Substring(0, 8) + "...";
                    }
                    else
                    {
                        it.V = xaData[i][1].text;
                    }

                    if (xaData[i][2].text.Length>=5)
                    {
                        // A key of five or more characters is split after its first character, so
                        // "ABCDE" becomes "A", a newline, then "BCDE", and the larger top margin
                        // makes room for the second line.
                        it.K = xaData[i][2].text.Substring(0, 1)+Environment.NewLine+ xaData[i][2].text.Substring(1);
                        it.M = new Thickness(0, 21, 0, 6);
                    }
                    else
                    {
                        it.K =xaData[i][2].text;
                    }
                    items.Add(it);
                }

                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate
                {
                    try
                    {
                        this.TableIcon.Url = payload.title.image.sources != null && payload.title.image.sources.Count > 0 ? payload.title.image.sources[0].url : "";
                        this.MainTitle.Text = payload.title.text.main_title;
                        this.DataTable.ItemsSource = items;
                        // Each header is filled only if the list has that many entries; otherwise
                        // it stays empty.
                        this.FirstHeader.Text = payload.values[0].headers != null && payload.values[0].headers.Count > 0 ? payload.values[0].headers[0].text : "";
                        this.SecondHeader.Text = payload.values[0].headers != null && payload.values[0].headers.Count > 1 ? payload.values[0].headers[1].text : "";
                        this.ThreeHeader.Text = payload.values[0].headers != null && payload.values[0].headers.Count > 2 ? payload.values[0].headers[2].text : "";

                        if (payload.skill_icon != null)
                        {
                            // The skill icon gets the dialog id from the message header before
                            // event 7013 is raised, and the event is raised even when the icon is
                            // null.
                            payload.skill_icon.dialogId = msg.header.dialog_id;
                        }
                        App.radioEvent(7013, payload.skill_icon);
                    }
                    catch (Exception e)
                    {
                        // This catch handles failures while binding on the UI thread.
                        App.Debug("[TABLE PAGE E EX] [" + e.Message + "]");
                        UIHelper.UpdateAnswer(false, "抱歉，该功能正在维护中，暂不支持查询～"); 
                        
                    }
                }));
            }
            catch (Exception ex)
            {
                // This catch handles failures during row parsing, before anything is bound.
                App.Debug("[TABLE PAGE EE EX] [" + ex.Message + "]");
                UIHelper.UpdateAnswer(false, "抱歉，该功能正在维护中，暂不支持查询～");
            }
        }
    }
}
