/*
 * Shows a weather result on a WPF page, either as one day's panel or as a multi-day grid. The
 * constructor starts a background thread that reads the message payload, and every change to
 * controls goes back to the UI thread through Dispatcher.Invoke. With exactly one weather entry it
 * fills the labels and icon directly; with any other count it builds Item rows off the UI thread
 * and binds them to the grid. Both paths tag the skill icon with the message's dialog id before
 * raising App.radioEvent, and any exception is logged and answered with a fixed apology.
 */
using taldevo.ui;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace taldevo
{
    /// <summary>
    /// WeatherView.xaml 的交互逻辑
    /// </summary>
    public partial class WeatherView : Page
    {

        public WeatherView(XaMessage msg)
        {
            InitializeComponent();
            // initView runs on this new thread, so it must reach controls only through Dispatcher.
            new System.Threading.Thread(() => { initView(msg); }).Start();
        }

        private void initView(XaMessage msg)
        {
            try
            {
                XaPayload payload = msg.payload;
                List<XaWeather> weathers = payload.weather;
                // A null weather list throws here and lands in the outer catch; zero entries fall
                // to the grid branch, which binds an empty list and still raises the event.
                int size = weathers.ToArray().Length;
                XaSkillIcon icon = payload.skill_icon;

                if (size == 1)
                {
                    XaWeather weather = weathers.Count > 0 ? weathers[0] : null;
                    Dispatcher.Invoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate
                    {
                        try
                        {
                            // The current temperature wins when present; otherwise high comes
                            // first, as in "30 / 22", while the grid rows show low first.
                            if(weather.current_temperature != null && !"".Equals(weather.current_temperature))
                            {
                                Temperature.Content = weather.current_temperature;
                            } else
                            {
                                Temperature.Content = weather.high_temperature + " / " + weather.low_temperature;
                            }
                            if (weather.aqi == null || "".Equals(weather.aqi))
                            {
                                Title.Content = getDate(weather.date) + weather.location;
                            } else
                            {
                                // aqi must be an integer string; anything else makes Int32.Parse
                                // throw, and the catch below shows the apology instead of the
                                // page.
                                Title.Content = Utils.getAqi(1, Int32.Parse(weather.aqi)) + " | " + getDate(weather.date) + weather.location;
                            }
                            // Takes the first source url, or an empty string when there are none.
                            Icon.Url = (weather.icon.sources != null && weather.icon.sources.Count > 0) ? weather.icon.sources[0].url : "";
                            Single.Visibility = Visibility.Visible;
                            Multi.Visibility = Visibility.Collapsed;
                            if (icon != null)
                            {
                                // When the payload has no skill icon, radioEvent is still raised,
                                // with null.
                                icon.dialogId = msg.header.dialog_id;
                            }
                            App.radioEvent(7013, icon);
                        }
                        catch (Exception e)
                        {
                            App.Debug("[WEATHER PAGE E EX] [" + e.Message + "]");
                            UIHelper.UpdateAnswer(false, "抱歉，该功能正在维护中，暂不支持查询～");
                        }
                    }));
                }
                else
                {
                    List<Item> items = new List<Item>();
                    // One row without aqi is enough to clear this flag for the whole grid.
                    bool hasAqi = true;
                    for (int i = 0; i < size; i++)
                    {
                        XaWeather weather = weathers[i];
                        XaIcon icon1 = weather.icon;

                        Item item = new Item();
                        if (weather.aqi != null && !"".Equals(weather.aqi))
                        {
                            item.Aqi = Utils.getAqi(2, Int32.Parse(weather.aqi));
                            item.Visibility = Visibility.Visible;
                        } else
                        {
                            item.Visibility = Visibility.Collapsed;
                            hasAqi = false;
                        }
                        // Unlike the single-day path, this row data is built on the background
                        // thread, so a bad date or aqi here is caught by the outer handler.
                        item.Icons = (icon1.sources != null && icon1.sources.Count > 0) ? icon1.sources[0].url : "";
                        item.Week = formatWeek(weather.date);
                        item.Temperatures = weather.low_temperature + " / " + weather.high_temperature;
                        items.Add(item);
                    }

                    Dispatcher.Invoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate
                    {
                        try
                        {
                            if(!hasAqi)
                            {
                                // Column 1 is narrowed to 75 once any row has hidden its AQI.
                                DataWeather.Columns[1].Width = 75;
                            }
                            Single.Visibility = Visibility.Collapsed;
                            Multi.Visibility = Visibility.Visible;
                            DataWeather.ItemsSource = items;
                            if (icon != null)
                            {
                                icon.dialogId = msg.header.dialog_id;
                            }
                            App.radioEvent(7013, icon);
                        }
                        catch (Exception e)
                        {
                            App.Debug("[WEATHER PAGE MORE E EX] [" + e.Message + "]");
                            UIHelper.UpdateAnswer(false, "抱歉，该功能正在维护中，暂不支持查询～");
                        }
                    }));

                }
            }
            catch (Exception e)
            {
                App.Debug("[WEATHER PAGE MORE EE EX] [" + e.Message + "]");
                UIHelper.UpdateAnswer(false, "抱歉，该功能正在维护中，暂不支持查询～");
            }
        }

        private string getDate(string date)
        {
            if (date == null) return "";
            // Expects a yyyyMMdd string and returns its month and day as "MM月dd日 | ", with the
            // separator already appended for the title. A string shorter than eight characters
            // throws.
            return date.Substring(4, 2) + "月" + date.Substring(6, 2) + "日 | ";
        }

        public string formatWeek(string date)
        {
            string[] weekOfDaysCh = { "周日", "周一", "周二", "周三", "周四", "周五", "周六" };
            // DayOfWeek counts Sunday as 0, matching the array that starts with 周日. A null date or
            // one not in yyyyMMdd form throws instead of returning.
            return weekOfDaysCh[Convert.ToInt16(DateTime.ParseExact(date, "yyyyMMdd", CultureInfo.InvariantCulture).DayOfWeek)];
        }
    }
}
