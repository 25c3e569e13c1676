/*
 * Shows a page that lists the apps carried in a message payload and opens the one the user clicks.
 * The constructor starts a background thread that runs initView. initView passes all UI work to
 * the dispatcher, which adds one numbered, clickable label per app to MainGrid. It then stamps the
 * skill icon with the dialog id and raises it as event 7013. Failures are logged and shown as a
 * maintenance notice.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace taldevo
{
    /// <summary>
    /// ApplicationView.xaml 的交互逻辑
    /// </summary>
    public partial class ApplicationView : Page
    {
        private List<Item> items = new List<Item>();

        public ApplicationView(XaMessage msg)
        {
            InitializeComponent();

            // The constructor returns before any rows exist. Because initView runs on this worker
            // thread, it may touch controls only through the Dispatcher.
            new System.Threading.Thread(() => {
                this.initView(msg);
            }).Start();
        }

        private void initView(XaMessage msg)
        {
            try
            {
                XaPayload payload = msg.payload;
                XaSkillIcon skillIcon = payload.skill_icon;

                List<XaApps> apps = payload.apps;
                // Invoke is synchronous, so the worker thread waits here until the UI delegate
                // finishes. Errors thrown inside the delegate reach the inner catch, not the outer
                // one.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate
                {
                    try
                    {

                        // A null or empty app list adds no rows, but event 7013 is still raised
                        // below.
                        if (apps != null && apps.Count > 0)
                        {
                            for (int i = 0; i < apps.Count; i++)
                            {
                                RowDefinition rd = new RowDefinition();
                                this.MainGrid.RowDefinitions.Add(rd);

                                Label label = new Label();
                                // The package name is kept in Tag so the click handler can read it
                                // back without another lookup.
                                label.Tag = apps[i].app.pkg_name;
                                // Numbering is one-based: the app at index 2 is shown as "3  "
                                // followed by its name, in row 2.
                                label.Content = (i + 1).ToString() + "  " + apps[i].app.name;
                                label.Width = 220;
                                label.Height = 48;
                                label.Margin = new Thickness(0, 0, 0, 10);
                                label.HorizontalAlignment = HorizontalAlignment.Left;
                                label.Style = (Style)this.FindResource("label_radius_1");
                                label.MouseLeftButtonDown += this.L_MouseLeftButtonDown;

                                Grid.SetRow(label, i);
                                this.MainGrid.Children.Add(label);
                            }
                        }

                        if (skillIcon != null)
                        {
                            skillIcon.dialogId = msg.header.dialog_id;
                        }

                        // This event is raised even when skillIcon is null.
                        App.radioEvent(7013, skillIcon);
                    }
                    catch (Exception ex)
                    {
                        App.Debug("[APPLICATION PAGE E EX] [" + ex.Message + "]");
                        UIHelper.UpdateAnswer(false, "抱歉，该功能正在维护中，暂不支持查询～");
                    }
                }));
            }
            catch (Exception e)
            {
                App.Debug("[APPLICATION PAGE EE EX] [" + e.Message + "]");
                UIHelper.UpdateAnswer(false, "抱歉，该功能正在维护中，暂不支持查询～");
            }
        }

        private void L_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The cast assumes the sender is one of the labels built above, whose Tag holds a
            // string package name.
            bool rst = Utils.OpenApp((string)((Label)sender).Tag, null);
            if (rst)
            {
                App.radioEvent(1037, null);
            }
            else
            {
                App.radioEvent(6004, "没有找到该应用");
            }

            // Event 1034 is raised after either outcome.
            App.radioEvent(1034, false);
        }
    }
}
