/*
 * Builds a weather page from one message payload. Parsing runs on a worker thread, and each
 * control update is sent to the UI thread with a blocking Dispatcher.Invoke. A non-empty
 * payload.weather list fills a compact layout: alert, current card, daily table and hourly table.
 * Otherwise the launcher's big-card list fills a detail layout: current card, a daily strip with a
 * temperature curve, an hourly strip and indices. After either path, a last update sets the
 * location header and raises the skill-icon event. The mouse-wheel and button handlers share two
 * scroll offsets, each clamped to a fixed range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using Newtonsoft.Json;
using System.Threading;

namespace taldevo
{
    public partial class WeatherV2View : Page
    {
        /// <summary>
        /// Clock strings that InitTime turns into timeAM and timePM. InitTime runs in the
        /// constructor, so a string DateTime.Parse rejects makes the constructor throw.
        /// </summary>
        string AM = "05:00";
        string PM = "18:00";
        TimeSpan timeAM;
        TimeSpan timePM;
        /// <summary>
        /// Horizontal scroll offset of D_SV_Weather. Main_MouseWheel and Main_Click both read and
        /// write it, so wheel and buttons continue from the same position.
        /// </summary>
        int offsetWeather = 0;
        /// <summary>
        /// Horizontal scroll offset of D_SV_Hourly. The wheel and button handlers share it in the
        /// same way as offsetWeather.
        /// </summary>
        int offsetHourly = 0;

        /// <summary>
        /// Builds the controls first, then parses the clock fields, then starts a thread for
        /// initView. The named controls therefore exist before any dispatched delegate reads them.
        /// Payload handling stays off the UI thread.
        /// </summary>
        public WeatherV2View(XaMessage msg)
        {
            InitializeComponent();
            InitTime();
            // The thread is started without being joined, so the constructor returns before the
            // page content is filled in.
            new Thread(() => { initView(msg); }).Start();
        }

        /// <summary>
        /// Chooses the compact or the detail path by whether payload.weather has entries. It then
        /// runs the header update. Exceptions thrown outside the dispatched delegates, such as a
        /// null payload section, reach the outer catch, which logs and shows the fallback answer.
        /// </summary>
        private void initView(XaMessage msg)
        {
            try
            {
                // These locals are captured by the dispatched delegates. Each one stays null when
                // its block is absent, and a null block collapses its section of the page.
                XaSingleDayWeather weather = null;
                List<XaMultiWeatherItems> weathers = null;
                List<XaAlerts> alerts = null;
                List<XaMultiWeatherItems> hourlys = null;
                List<XaIndices> indices = null;
                XaPayload payload = msg.payload;
                if (payload.weather != null && payload.weather.Count > 0)
                {
                    //正常响应数据
                    for (int i = 0; i < payload.weather.Count; i++)
                    {
                        // The last block of each type wins, because a later block overwrites the
                        // local. DAY and CURRENT_HORIZONTAL share the single-day slot, and WEEKEND
                        // and FORECAST_DAILY share the multi-day slot. Other types are ignored,
                        // and indices is never set on this path.
                        switch (payload.weather[i].type)
                        {
                            case "DAY":
                            case "CURRENT_HORIZONTAL":
                                weather = payload.weather[i].single_day_weather;
                                break;
                            case "WEEKEND":
                            case "FORECAST_DAILY":
                                weathers = payload.weather[i].multi_weather_items;
                                break;
                            case "ALERTS":
                                alerts = payload.weather[i].alerts;
                                break;
                            case "FORECAST_HOURLY":
                                hourlys = payload.weather[i].multi_weather_items;
                                break;
                        }
                    }

                    // Invoke blocks the worker until the delegate has run on the UI thread. This
                    // keeps the header update at the end strictly after the body update.
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        try
                        {
                            // Without current or daily data the compact layout is left untouched.
                            // The return exits only this delegate, so the header update still
                            // runs.
                            if (weather == null && weathers == null)
                            {
                                return;
                            }

                            //预警信息
                            if (alerts != null)
                            {
                                List<Item> source = new List<Item>();
                                // The i < 1 bound shows at most the first alert. Its icon is the
                                // url of the first entry in icon.sources.
                                for (int i = 0; i < alerts.Count && i < 1; i++)
                                {
                                    Item item = new Item();
                                    item.V = alerts[i].detail;
                                    item.Icons = alerts[i].icon.sources[0].url;
                                    source.Add(item);
                                }
                                DataAlert.ItemsSource = source;
                                Alert.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                Alert.Visibility = Visibility.Collapsed;
                            }

                            //当前
                            if (weather != null)
                            {
                                // When only a non-empty current temperature is present, it is
                                // shown as given, with no degree sign. Otherwise the layout
                                // depends on hourly data. For example, with low 3, high 10 and
                                // current 7 and hourly data present, Temperature shows 7° and
                                // Current shows the today label with 3°/10°. Without hourly data
                                // the two lines swap roles.
                                if (weather.high_temperature == null && weather.low_temperature == null && weather.current_temperature != null && !"".Equals(weather.current_temperature))
                                {
                                    Temperature.Text = weather.current_temperature;
                                }
                                else
                                {
                                    if (hourlys != null)
                                    {
                                        Temperature.Text = weather.current_temperature + "" + (char)0x00b0;
                                    }
                                    else
                                    {
                                        Temperature.Text = weather.low_temperature + "" + (char)0x00b0 + "/" + weather.high_temperature + "" + (char)0x00b0;
                                    }
                                    if (hourlys != null)
                                    {
                                        Current.Text = "今天：" + weather.low_temperature + "" + (char)0x00b0 + "/" + weather.high_temperature + "" + (char)0x00b0;
                                    }
                                    else
                                    {
                                        Current.Text = "当前温度：" + weather.current_temperature + "" + (char)0x00b0;
                                    }
                                }

                                // Without AQI, the title is the formatted date followed by the
                                // location. With AQI, it is the phenomenon name for
                                // weather_code.to plus getAqi mode 1 text. A non-numeric AQI makes
                                // Int32.Parse throw into this delegate's catch.
                                if (weather.aqi == null || "".Equals(weather.aqi))
                                {
                                    Title.Text = getDate(weather.date) + weather.location;
                                }
                                else
                                {
                                    Title.Text = SET.WeatherPhenomena[SET.GetIndex(SET.WeatherPhenomenaCode, weather.weather_code.to)] + " " + Utils.getAqi(1, Int32.Parse(weather.aqi));
                                }

                                // The icon prefers the current code and falls back to the from
                                // code. When both are null or empty, Icon keeps whatever source it
                                // already had.
                                if (weather.weather_code.current != null && weather.weather_code.current != "")
                                {
                                    Icon.Source = UIHelper.getSource("weather_" + GetCode(payload.daylight, weather.weather_code.current));
                                }
                                else if (weather.weather_code.from != null && weather.weather_code.from != "")
                                {
                                    Icon.Source = UIHelper.getSource("weather_" + GetCode(payload.daylight, weather.weather_code.from));
                                }

                                Single.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                Single.Visibility = Visibility.Collapsed;
                            }

                            //table
                            if (weathers != null)
                            {
                                List<Item> source = new List<Item>();
                                // One row without AQI is enough to clear hasAqi, and that narrows
                                // the whole AQI column after the loop.
                                Boolean hasAqi = true;
                                for (int i = 0; i < weathers.Count; i++)
                                {
                                    Item item = new Item();

                                    if (weathers[i].aqi != null && !"".Equals(weathers[i].aqi))
                                    {
                                        item.Aqi = Utils.getAqi(2, Int32.Parse(weathers[i].aqi));
                                        item.Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        item.Visibility = Visibility.Collapsed;
                                        hasAqi = false;
                                    }

                                    string weatherStatus = SET.WeatherPhenomena[SET.GetIndex(SET.WeatherPhenomenaCode, weathers[i].weather_code.to)];
                                    // Names longer than five characters are cut to their first
                                    // four plus "..". For example, a six-character name becomes
                                    // four characters and "..", while a five-character name is
                                    // kept whole.
                                    weatherStatus = weatherStatus.Length > 5 ? (weatherStatus.Substring(0, 4) + "..") : weatherStatus;
                                    item.Week = formatWeek(1, weathers[i].date) + " " + weatherStatus;
                                    // The row icon uses the from code, while the status text above
                                    // uses the to code.
                                    item.Icon = UIHelper.getSource("weather_" + GetCode(payload.daylight, weathers[i].weather_code.from));
                                    item.Temperatures = weathers[i].low_temperature + "°/" + weathers[i].high_temperature + "°";
                                    source.Add(item);
                                }
                                Multi.Visibility = Visibility.Visible;
                                if (!hasAqi)
                                {
                                    // Column index 1 is narrowed to 75 when any row lacked AQI.
                                    // Otherwise its XAML width stays.
                                    DataWeather.Columns[1].Width = 75;
                                }
                                DataWeather.ItemsSource = source;
                            }
                            else
                            {
                                Multi.Visibility = Visibility.Collapsed;
                            }

                            if (hourlys != null)
                            {
                                List<Item> source = new List<Item>();
                                Boolean hasAqi = true;
                                for (int i = 0; i < hourlys.Count; i++)
                                {
                                    Item item = new Item();
                                    if (hourlys[i].aqi != null && !"".Equals(hourlys[i].aqi))
                                    {
                                        item.Aqi = Utils.getAqi(2, Int32.Parse(hourlys[i].aqi));
                                        item.Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        item.Visibility = Visibility.Collapsed;
                                        hasAqi = false;
                                    }
                                    // The hourly label is the item's date string, shown unchanged.
                                    item.V = hourlys[i].date;
                                    item.V2 = Utils.getSpeed(hourlys[i].wind.speed.current);
                                    // getDirection mode 0 returns "-1" when it has no direction
                                    // name. In that case Icon2 stays unset and no arrow is drawn.
                                    if (Utils.getDirection(0, hourlys[i].wind.direction.current) != "-1")
                                    {
                                        item.Icon2 = UIHelper.getSource("wind_direction_" + Utils.getDirection(0, hourlys[i].wind.direction.current));
                                    }
                                    // Hourly icons use the current code, unlike the daily rows,
                                    // which use from.
                                    item.Icon = UIHelper.getSource("weather_" + GetCode(payload.daylight, hourlys[i].weather_code.current));

                                    item.Temperatures = hourlys[i].current_temperature + "°";
                                    source.Add(item);
                                }
                                if (!hasAqi)
                                {
                                    // Same narrowing as the daily table, to 60 for the hourly
                                    // table.
                                    DataHourly.Columns[1].Width = 60;
                                }
                                DataHourly.ItemsSource = source;
                                Hourly.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                Hourly.Visibility = Visibility.Collapsed;
                            }


                        }
                        catch (Exception ex)
                        {
                            // Any failure in this update logs the message and replaces the answer
                            // with the maintenance text. Controls set before the exception keep
                            // their new values.
                            App.Debug("[WEATHER2 PAGE E EX] [" + ex.Message + "]");
                            UIHelper.UpdateAnswer(false, "抱歉，该功能正在维护中，暂不支持查询～");
                        }
                    }));
                }
                else
                {
                    //瀑布流数据
                    List<XaBigCardData> weathersAll = payload.launcher.intent.paramss.big_card_data;
                    // Maps each card type to its main title. Later sections read this map only
                    // when their local is non-null, which happens only if a card of that type was
                    // seen, so those lookups find their key. A repeated type makes Add throw, and
                    // the outer catch handles it before any UI update.
                    Dictionary<string, string> titleMap = new Dictionary<string, string>();
                    if (weathersAll == null || weathersAll.Count <= 0)
                    {
                        // This return leaves initView entirely, so for an empty card list the
                        // header update does not run either.
                        return;
                    }
                    for (int i = 0; i < weathersAll.Count; i++)
                    {
                        titleMap.Add(weathersAll[i].type, weathersAll[i].title.main_title);
                        switch (weathersAll[i].type)
                        {
                            case "CURRENT_HORIZONTAL":
                                weather = weathersAll[i].single_day_weather;
                                break;
                            case "FORECAST_DAILY":
                                weathers = weathersAll[i].multi_weather_items;
                                break;
                            case "FORECAST_HOURLY":
                                hourlys = weathersAll[i].multi_weather_items;
                                break;
                            case "INDICES":
                                indices = weathersAll[i].indices;
                                break;
                        }
                    }

                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        try
                        {
                            // On this path the detail container is shown unconditionally, even if
                            // every inner section then collapses.
                            Detail.Visibility = Visibility.Visible;
                            //当前
                            if (weather != null)
                            {
                                D_NowMainTitle.Text = titleMap["CURRENT_HORIZONTAL"];
                                D_Current.Text = weather.current_temperature + "°";
                                string temp = "";
                                // AQI is optional here. When present it is appended after a space.
                                // Unlike the compact path, the phenomenon name comes from the
                                // current code.
                                if (!string.IsNullOrEmpty(weather.aqi))
                                {
                                    temp = " " + Utils.getAqi(1, Int32.Parse(weather.aqi));
                                }
                                D_AQI.Text = SET.WeatherPhenomena[SET.GetIndex(SET.WeatherPhenomenaCode, weather.weather_code.current)] + temp;
                                D_Temperature.Text = "今天：" + weather.low_temperature + "°/" + weather.high_temperature + "°";
                                D_CurrentIcon.Source = UIHelper.getSource("weather_" + GetCode(payload.daylight, weather.weather_code.current));
                                D_Now.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                D_Now.Visibility = Visibility.Collapsed;
                            }
                            //一周天气
                            if (weathers != null)
                            {
                                // Collects a {high, low} pair per day for setWeatherLine. It holds
                                // only days where both temperatures are present.
                                List<int[]> point = new List<int[]>();
                                // At most 15 days are shown. Index i addresses the i-th child Grid
                                // of D_WeatherTop and D_WeatherBottom, so those panels need a
                                // child per shown day. A missing child or a child of another type
                                // throws into the catch.
                                for (int i = 0; i < weathers.Count && i < 15; i++)
                                {
                                    XaMultiWeatherItems item = weathers[i];
                                    // Top cell children by position: weekday text, month/day text,
                                    // status text, then the icon image.
                                    Grid grid1 = (Grid)D_WeatherTop.Children[i];
                                    ((TextBlock)grid1.Children[0]).Text = formatWeek(1, item.date);
                                    ((TextBlock)grid1.Children[1]).Text = formatDate(item.date);
                                    // The top row describes the to code and the bottom row the
                                    // from code. Names longer than three characters are cut to
                                    // three plus "..".
                                    string weatherStatus = SET.WeatherPhenomena[SET.GetIndex(SET.WeatherPhenomenaCode, item.weather_code.to)];
                                    ((TextBlock)grid1.Children[2]).Text = weatherStatus.Length > 3 ? (weatherStatus.Substring(0, 3) + "..") : weatherStatus;
                                    ((Image)grid1.Children[3]).Source = UIHelper.getSource("weather_" + GetCode(payload.daylight, item.weather_code.to));

                                    Grid grid2 = (Grid)D_WeatherBottom.Children[i];
                                    ((Image)grid2.Children[0]).Source = UIHelper.getSource("weather_" + GetCode(payload.daylight, item.weather_code.from));
                                    weatherStatus = SET.WeatherPhenomena[SET.GetIndex(SET.WeatherPhenomenaCode, item.weather_code.from)];
                                    ((TextBlock)grid2.Children[1]).Text = weatherStatus.Length > 3 ? (weatherStatus.Substring(0, 3) + "..") : weatherStatus;
                                    ((TextBlock)grid2.Children[2]).Text = Utils.getDirection(1, item.wind.direction.from);
                                    ((TextBlock)grid2.Children[3]).Text = Utils.getSpeed(item.wind.speed.from);
                                    // Child 4 of the bottom cell is a Grid badge, and its child 1
                                    // holds the AQI text.
                                    Grid aqi = (Grid)grid2.Children[4];
                                    TextBlock textBlock = (TextBlock)aqi.Children[1];
                                    // A null or empty AQI leaves the text empty, and the check below
                                    // collapses that day's badge.
                                    textBlock.Text = string.IsNullOrEmpty(item.aqi) ? "" : Utils.getAqi(2, Int32.Parse(item.aqi));
                                    if ("" == textBlock.Text)
                                    {
                                        aqi.Visibility = Visibility.Collapsed;
                                    }
                                    // A day missing either temperature is left out of the curve
                                    // but still gets its column.
                                    if (item.high_temperature != null && item.low_temperature != null)
                                    {
                                        point.Add(new int[] { Int32.Parse(item.high_temperature), Int32.Parse(item.low_temperature) });
                                    }
                                }
                                // The curve is drawn into a 50-high, 720-wide area using the
                                // collected pairs.
                                setWeatherLine(50, 720, point);
                                D_WeatherMainTitle.Text = titleMap["FORECAST_DAILY"];
                                D_Weather.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                D_Weather.Visibility = Visibility.Collapsed;
                            }

                            //逐小时
                            if (hourlys != null)
                            {
                                // At most 24 hours are shown. Each D_HourlyTop child holds: time
                                // text, icon, temperature, a wind Grid (direction image, speed
                                // text) and an AQI badge Grid.
                                for (int i = 0; i < hourlys.Count && i < 24; i++)
                                {
                                    XaMultiWeatherItems item = hourlys[i];

                                    Grid grid = (Grid)D_HourlyTop.Children[i];
                                    ((TextBlock)grid.Children[0]).Text = item.date;
                                    ((Image)grid.Children[1]).Source = UIHelper.getSource("weather_" + GetCode(payload.daylight, item.weather_code.current));
                                    ((TextBlock)grid.Children[2]).Text = item.current_temperature + "°";
                                    Grid gridSpeed = (Grid)grid.Children[3];
                                    Image imageDir = (Image)gridSpeed.Children[0];
                                    // The direction image is set only when getDirection returns a
                                    // name other than "-1". Otherwise it keeps its prior source.
                                    if (Utils.getDirection(0, item.wind.direction.current) != "-1")
                                    {
                                        imageDir.Source = UIHelper.getSource("wind_direction_" + Utils.getDirection(0, item.wind.direction.current));
                                    }
                                    ((TextBlock)gridSpeed.Children[1]).Text = Utils.getSpeed(item.wind.speed.current);
                                    Grid aqi = (Grid)grid.Children[4];
                                    TextBlock textBlock = (TextBlock)aqi.Children[1];
                                    textBlock.Text = string.IsNullOrEmpty(item.aqi) ? "" : Utils.getAqi(2, Int32.Parse(item.aqi));
                                    if (textBlock.Text == "")
                                    {
                                        aqi.Visibility = Visibility.Collapsed;
                                    }
                                }
                                D_HourlyMainTitle.Text = titleMap["FORECAST_HOURLY"];
                                D_Hourly.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                D_Hourly.Visibility = Visibility.Collapsed;
                            }

                            if (indices != null)
                            {
                                List<Item> source = new List<Item>();
                                // At most 4 indices are shown, two to a row. Even positions
                                // start a row's Item with the K, V and Icons fields, and odd
                                // positions fill K2, V2 and Icons2 of that same Item.
                                for (int i = 0; i < indices.Count && i < 4; i++)
                                {
                                    Item item;
                                    if (i % 2 == 0)
                                    {
                                        item = new Item();
                                        item.K = indices[i].title.main_title;
                                        item.V = indices[i].detail;
                                        // Only the first icon source is used for each index.
                                        item.Icons = indices[i].icon.sources[0].url;
                                        source.Add(item);
                                    }
                                    else
                                    {
                                        // An odd position always follows an even one, which
                                        // already added a row. So source is never empty here.
                                        item = source[source.Count - 1];
                                        item.K2 = indices[i].title.main_title;
                                        item.V2 = indices[i].detail;
                                        item.Icons2 = indices[i].icon.sources[0].url;
                                    }
                                }
                                DataIndices.ItemsSource = source;
                                D_IndicesMainTitle.Text = titleMap["INDICES"];
                                D_Indices.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                D_Indices.Visibility = Visibility.Collapsed;
                            }
                        }
                        catch (Exception ex)
                        {
                            App.Debug("[WEATHER2 PAGE DETAIL E EX] [" + ex.Message + "]");
                            UIHelper.UpdateAnswer(false, "抱歉，该功能正在维护中，暂不支持查询～");
                        }
                    }));
                }


                // Runs after whichever path's body update has finished, and sets the header shared
                // by both layouts. Its failures are caught separately, so the body stays filled.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    try
                    {
                        // Titles longer than eight characters are cut to six plus "...". For
                        // example, a ten-character title becomes nine characters.
                        D_MainTitle.Text = payload.location.main_title.Length > 8 ? payload.location.main_title.Substring(0, 6) + "..." : payload.location.main_title;
                        // indices is only set on the detail path. The sub title therefore shows
                        // when there is no current weather, or on the detail path when both
                        // current and indices exist.
                        if (weather == null || (weather != null && indices != null))
                        {
                            D_SubTitle.Content = payload.location.sub_title; //当在大集合状态的话，不要展示较长的当前时间
                        }
                        if (payload.location.main_title != null && payload.location.main_title != "")
                        {
                            D_MainIcon.Source = UIHelper.getSource("weather_location");
                            D_Main.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            D_Main.Visibility = Visibility.Collapsed;
                        }

                        if (payload.skill_icon != null)
                        {
                            // The dialog id from the message header is copied onto the icon before
                            // the event is raised. Event 7013 is raised even when skill_icon is
                            // null.
                            payload.skill_icon.dialogId = msg.header.dialog_id;
                        }
                        App.radioEvent(7013, payload.skill_icon);
                    }
                    catch (Exception ex)
                    {
                        App.Debug("[WEATHER2 PAGE MAIN E EX] [" + ex.Message + "]");
                        UIHelper.UpdateAnswer(false, "抱歉，该功能正在维护中，暂不支持查询～");
                    }
                }));
            }
            catch (Exception ex)
            {
                App.Debug("[WEATHER2 PAGE OUT E EX] [" + ex.Message + "]");
                UIHelper.UpdateAnswer(false, "抱歉，该功能正在维护中，暂不支持查询～");
            }
        }

        void InitTime()
        {
            // Only the time-of-day part of each parsed string is kept.
            timeAM = DateTime.Parse(AM).TimeOfDay;
            timePM = DateTime.Parse(PM).TimeOfDay;
        }

        /// <summary>
        /// 格式化日期
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        private string getDate(string date)
        {
            if (date == null)
            {
                return "";
            }
            // Expects a yyyyMMdd-style string. Characters 4–5 give the month and 6–7 the day, each
            // followed by its CJK unit character, then a " | " separator. A string shorter than
            // eight characters makes Substring throw.
            return date.Substring(4, 2) + "" + (char)0x6708 + "" + date.Substring(6, 2) + "" + (char)0x65e5 + " | ";
        }

        /// <summary>
        /// 格式化week
        /// </summary>
        /// <param name="type"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public String formatWeek(int type, String date)
        {
            // Indexed by the numeric DayOfWeek value, where Sunday is 0, so the table must start
            // with Sunday.
            String[] WEEK_DAYS = { "周日", "周一", "周二", "周三", "周四", "周五", "周六" };
            // ParseExact accepts only exactly yyyyMMdd and throws for anything else.
            DateTime converterdate = DateTime.ParseExact(date, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
            if (type == 1)
            {
                // Type 1 compares short date strings against today and tomorrow, so the time of
                // day is ignored. It returns the today or tomorrow label, or else the weekday
                // name. Every other type returns the weekday name only.
                if (DateTime.Now.Date.ToShortDateString() == converterdate.ToShortDateString())
                {
                    return "今天";
                }
                else if (DateTime.Now.AddDays(1).ToShortDateString() == converterdate.ToShortDateString())
                {
                    return "明天";
                }
                else
                {
                    return WEEK_DAYS[Convert.ToInt16(converterdate.DayOfWeek)];
                }
            }
            else
            {
                return WEEK_DAYS[Convert.ToInt16(converterdate.DayOfWeek)];
            }
        }

        public String formatDate(String date)
        {
            // Substring(4) leaves the part after the year. Its first two characters become the
            // month and the rest follows the slash, so an eight-character date yields MM/dd.
            return date.Substring(4).Substring(0, 2) + "/" + date.Substring(4).Substring(2);
        }

        private void Main_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The grid named D_SVG_Weather drives the daily viewer. Any other grid that sends this
            // event drives the hourly viewer.
            if (((Grid)sender).Name == "D_SVG_Weather")
            {
                // A negative Delta (wheel toward the user) moves right by 10. The offset is
                // clamped to 0–550 for the daily viewer and 0–1240 for the hourly viewer. The
                // button enabled states are not touched here.
                if (e.Delta < 0)
                {
                    offsetWeather += 10;
                    if (offsetWeather > 550)
                    {
                        offsetWeather = 550;
                    }
                }
                else
                {
                    offsetWeather -= 10;
                    if (offsetWeather < 0)
                    {
                        offsetWeather = 0;
                    }
                }
                D_SV_Weather.ScrollToHorizontalOffset(offsetWeather);
            }
            else
            {
                if (e.Delta < 0)
                {
                    offsetHourly += 10;
                    if (offsetHourly > 1240)
                    {
                        offsetHourly = 1240;
                    }
                }
                else
                {
                    offsetHourly -= 10;
                    if (offsetHourly < 0)
                    {
                        offsetHourly = 0;
                    }
                }
                D_SV_Hourly.ScrollToHorizontalOffset(offsetHourly);
            }
        }

        /// <summary>
        /// Draws the daily high and low curves and their labels onto WeatherCanvas. Each entry of
        /// highLows is {high, low}.
        /// </summary>
        private void setWeatherLine(double H, double W, List<int[]> highLows)
        {
            // All label and margin sizes below derive from fontSize. With 8, both the bottom and
            // top bands are 24.
            double fontSize = 8;
            double LBottomHeight = fontSize * 3; //底部刻度（周几）Top
            double TTitleHeight = fontSize * 3; //顶部标题Bottom
            double negativeSpacing = 5; //负间距（最高温度和最低气温的上下位置）
            double maxTemp = -1000; //取最高气温的最大值
            double minTemp = 1000; //取最低气温的最小值
                                   //取得x轴种类数（间隔了多少天）
            double xType = (W - LBottomHeight) / (highLows.Count - 1);
            // 找出真实最大的气温，减去最小气温，得出气温差
            foreach (var item in highLows)
            {
                // Scans for the highest high and the lowest low, which give the shared vertical
                // scale for both curves.
                if (item[0] > maxTemp)
                {
                    maxTemp = item[0];
                }
                if (item[1] < minTemp)
                {
                    minTemp = item[1];
                }
            }
            // From here maxTemp holds the spread between the highest high and the lowest low, not
            // a temperature.
            maxTemp -= minTemp;
            PointCollection upperPoints = new PointCollection(); //定义点的序列，在Points系列赋值才可以在下面的引用。
            PointCollection lowerPoints = new PointCollection(); //定义点的序列，在Points系列赋值才可以在下面的引用。
            // One white polyline per series. They are added after all labels, so they are drawn
            // over the labels.
            Polyline upper = new Polyline();
            Polyline lower = new Polyline();
            upper.Stroke = Brushes.White;
            upper.StrokeThickness = 1;
            lower.Stroke = Brushes.White;
            lower.StrokeThickness = 1;

            // X spacing is (W − 24) / (count − 1). With W 720 and 15 points that is 696 / 14 ≈
            // 49.7. The first point sits at x = 4, half a font size in.
            for (int i = 0; i < highLows.Count; i++)
            {
                //根据每天的气温波动高低，求出从属于坐标轴的位置
                double xPlace = i * xType + fontSize / 2;
                // Y maps the spread onto H − 24 pixels, with higher temperatures nearer the top.
                // With H 50, low 2 and high 12, a 12° point gives 50 − 26 − 12 = 12, and a 2°
                // point gives 50 − 0 − 12 = 38.
                double upperYplace = H - ((highLows[i][0] - minTemp) / maxTemp) * (H - TTitleHeight) - TTitleHeight / 2;
                double lowerYplace = H - ((highLows[i][1] - minTemp) / maxTemp) * (H - TTitleHeight) - TTitleHeight / 2;

                TextBlock upperTemp = new TextBlock();
                upperTemp.Foreground = Brushes.White;
                upperTemp.FontSize = fontSize;
                upperTemp.Text = highLows[i][0].ToString() + "°";
                Canvas.SetLeft(upperTemp, xPlace - fontSize / 2);
                // High labels sit one font height plus 5 above their point, and low labels 5 below
                // theirs, so the two series' labels keep apart.
                Canvas.SetTop(upperTemp, upperYplace - fontSize - negativeSpacing);
                WeatherCanvas.Children.Add(upperTemp);
                upperPoints.Add(new Point(xPlace, upperYplace)); //把坐标轴的位置点进行描点连接

                TextBlock lowerTemp = new TextBlock();
                lowerTemp.Foreground = Brushes.White;
                lowerTemp.FontSize = fontSize;
                lowerTemp.Text = highLows[i][1].ToString() + "°";
                Canvas.SetLeft(lowerTemp, xPlace - fontSize / 2);
                Canvas.SetTop(lowerTemp, lowerYplace + negativeSpacing);
                WeatherCanvas.Children.Add(lowerTemp);
                lowerPoints.Add(new Point(xPlace, lowerYplace)); //把坐标轴的位置点进行描点连接
            }
            upper.Points = upperPoints;
            lower.Points = lowerPoints;
            WeatherCanvas.Children.Add(upper);
            WeatherCanvas.Children.Add(lower);
        }

        /// <summary>
        /// Turns a condition code into the suffix of a weather_ image name. Only codes 0 and 1 have
        /// a night form, ending in _0, chosen when daylight is false. Several codes share one
        /// image. A null or unlisted code returns an empty string, so the caller asks for the bare
        /// weather_ name.
        /// </summary>
        public string GetCode(Boolean daylight, String code)
        {
            if (code != null)
            {
                switch (code)
                {
                    case "0":
                        return daylight ? "0" : "0_0";
                    case "1":
                        return daylight ? "1" : "1_0";
                    case "2":
                        return "2";
                    case "4":
                        return "4";
                    case "5":
                        return "5";
                    case "6":
                        return "6";
                    case "3":
                    case "7":
                    case "301":
                    case "21":
                        return "7";
                    case "8":
                    case "22":
                        return "8";
                    case "9":
                    case "10":
                    case "11":
                    case "12":
                    case "19":
                    case "23":
                    case "24":
                    case "25":
                        return "9";
                    case "13":
                    case "14":
                    case "26":
                    case "33":
                        return "14";
                    case "15":
                    case "27":
                        return "15";
                    case "16":
                    case "17":
                    case "28":
                        return "16";
                    case "18":
                    case "32":
                    case "49":
                    case "57":
                    case "58":
                        return "18";
                    case "20":
                    case "29":
                    case "30":
                    case "31":
                        return "20";
                    case "53":
                    case "54":
                    case "55":
                    case "56":
                        return "53";
                }
            }
            return "";
        }

        //创建TextBlock
        private TextBlock SetTextBlockStyle(string foreground, int fontSize, HorizontalAlignment ha, Thickness margin, string text)
        {
            // ConvertFromString parses the colour text and throws for a string it cannot read. The
            // other values are copied onto the new TextBlock unchanged.
            return new TextBlock()
            {
                Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(foreground)),
                FontSize = fontSize,
                Text = text,
                HorizontalAlignment = ha,
                Margin = margin,
            };
        }

        //创建Image
        private Image SetImgStyle(int width, int height, HorizontalAlignment ha, Thickness margin, BitmapImage source)
        {
            // Builds an Image with a fixed size, alignment, margin and bitmap source taken
            // straight from the arguments.
            return new Image()
            {
                Width = width,
                Height = height,
                HorizontalAlignment = ha,
                Margin = margin,
                Source = source,
            };
        }

        //点击按钮
        private void Main_Click(object sender, RoutedEventArgs e)
        {
            // Each click moves 20, clamped to 0–530 for the daily viewer and 0–780 for the hourly
            // viewer. Every step re-enables the opposite button. A button is disabled only when a
            // step overshoots its limit. For example, from offset 20 a left click reaches 0 and
            // stays enabled, and the next click clamps to 0 and disables it.
            if (((Button)sender).Name == "LeftWeather" || ((Button)sender).Name == "RightWeather")
            {
                if (((Button)sender).Name == "LeftWeather")
                {
                    offsetWeather -= 20;
                    RightWeather.IsEnabled = true;
                    if (offsetWeather < 0)
                    {
                        LeftWeather.IsEnabled = false;
                        offsetWeather = 0;
                    }
                    else
                    {
                        LeftWeather.IsEnabled = true;
                    }
                }
                else
                {
                    offsetWeather += 20;
                    LeftWeather.IsEnabled = true;
                    // From 520 a right click gives 540, which clamps to 530 and disables
                    // RightWeather.
                    if (offsetWeather > 530)
                    {
                        offsetWeather = 530;
                        RightWeather.IsEnabled = false;
                    }
                    else
                    {
                        RightWeather.IsEnabled = true;
                    }
                }
                D_SV_Weather.ScrollToHorizontalOffset(offsetWeather);
            }
            else
            {
                if (((Button)sender).Name == "LeftHourly")
                {
                    offsetHourly -= 20;
                    RightHourly.IsEnabled = true;
                    if (offsetHourly < 0)
                    {
                        offsetHourly = 0;
                        LeftHourly.IsEnabled = false;
                    }
                    else
                    {
                        LeftHourly.IsEnabled = true;
                    }
                }
                else
                {
                    offsetHourly += 20;
                    LeftHourly.IsEnabled = true;
                    // The hourly right limit is 780, and it is handled the same way as the daily
                    // limit above.
                    if (offsetHourly > 780)
                    {
                        offsetHourly = 780;
                        RightHourly.IsEnabled = false;
                    }
                    else
                    {
                        RightHourly.IsEnabled = true;
                    }
                }
                D_SV_Hourly.ScrollToHorizontalOffset(offsetHourly);
            }
        }

        //鼠标移入/移除区域
        private void Main_MouseEvent(object sender, MouseEventArgs e)
        {
            // The Grid named D_Weather_Grid controls the daily viewer, and any other sender
            // controls the hourly viewer. Any event other than MouseEnter is treated as leaving.
            if (((Grid)sender).Name == "D_Weather_Grid")
            {
                if (e.RoutedEvent == Mouse.MouseEnterEvent)
                {
                    // While the pointer is inside, the viewer takes mouse input and shows its
                    // scrollbar. On leaving, both are switched off, so the viewer takes no mouse
                    // input of its own.
                    D_SV_Weather.IsHitTestVisible = true;
                    D_SV_Weather.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
                }
                else
                {
                    D_SV_Weather.IsHitTestVisible = false;
                    D_SV_Weather.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
                }
            }
            else
            {
                if (e.RoutedEvent == Mouse.MouseEnterEvent)
                {
                    D_SV_Hourly.IsHitTestVisible = true;
                    D_SV_Hourly.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
                }
                else
                {
                    D_SV_Hourly.IsHitTestVisible = false;
                    D_SV_Hourly.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
                }
            }
        }
    }

}
