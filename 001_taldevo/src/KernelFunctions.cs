/*
 * Declares the data shapes the program reads from and writes to JSON for a voice assistant
 * service, plus a few small helpers for the UI and for update and translation requests. A service
 * reply arrives as XaMessage objects, each a header naming the event plus an XaPayload, which
 * nests the typed detail classes for media, weather, alarms, apps, device control and display
 * cards. The XaMiot family describes a device list, and only the members marked for
 * Newtonsoft.Json pass through the serializer. OtaQuery packs a dotted version string into an
 * integer for an update request, and TranslateQuery and AnnoSentenceReq build form-style parameter
 * strings.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace taldevo
{
   
    /// <summary>
    /// Holds a batch of assistant events; the constructor copies the event list into an array and
    /// keeps nothing from the byte list it is given.
    /// </summary>
    public class NlpMessage
    {
        /// <summary>
        /// Array copy of the events, so later changes to the caller's list do not show up here.
        /// </summary>
        public XaMessage[] evts;
        public NlpMessage(List<byte> tts, List<XaMessage> evts)
        {
            // Throws if evts is null, because ToArray is called on it directly.
            this.evts  =  evts.ToArray();
        }

     
    }
    /// <summary>
    /// Holds a list of toast texts plus a cursor into it; callers move index themselves and read
    /// the current entry through Text.
    /// </summary>
    public class ToastData
    {
        /// <summary>
        /// Not range-checked on assignment; it must stay between 0 and Count minus 1 whenever Text
        /// is read.
        /// </summary>
        public int index;
        /// <summary>
        /// Private, so entries can only be appended through Add or all removed through Clear.
        /// </summary>
        List<string> texts;
        public ToastData()
        {
            texts = new List<string>();
        }

        public void Add(string str)
        {
            texts.Add(str);
        }
        /// <summary>
        /// Empties the list and resets the cursor to 0, so the next Add puts the first entry at the
        /// index Text will read.
        /// </summary>
        public void Clear()
        {
            texts.Clear();
            index = 0;
        }
        public int Count
        {
            get
            {
                return texts.Count;
            }
        }

        /// <summary>
        /// Returns the entry at the cursor; on an empty list, or with index at or past Count, the
        /// List indexer throws ArgumentOutOfRangeException.
        /// </summary>
        public string Text
        {
            get
            {
                return texts[index];
            }
        }
    }
    /// <summary>
    /// Pairs a checked flag with one media entry, which is either a display item or an audio item.
    /// </summary>
    public class OperatData
    {
        public bool isChecked;
        public XaItems items;
        public XaAudioItmes audioItems;
        /// <summary>
        /// Sets items and leaves audioItems null, so readers must test which of the two is present.
        /// </summary>
        public OperatData(bool isChecked, XaItems items)
        {
            this.isChecked = isChecked;
            this.items = items;
        }
        /// <summary>
        /// Sets audioItems and leaves items null; mirror of the other constructor.
        /// </summary>
        public OperatData(bool isChecked, XaAudioItmes audioItems)
        {
            this.isChecked = isChecked;
            this.audioItems = audioItems;
        }
    }

    /// <summary>
    /// Holds one display's full bounds, its working area and whether it is the main display.
    /// </summary>
    public class ScreenData
    {
        public Rectangle workingArea;
        public Rectangle bounds;
        public bool isMain;
        /// <summary>
        /// isMain keeps its default false with this constructor; use the three-argument form to
        /// mark the main display.
        /// </summary>
        public ScreenData(Rectangle bounds, Rectangle workingArea)
        {
            this.bounds = bounds;
            this.workingArea = workingArea;
        }
        public ScreenData(bool isMain, Rectangle bounds, Rectangle workingArea)
        {
            this.isMain = isMain;
            this.bounds = bounds;
            this.workingArea = workingArea;
        }

    }

    #region http

    /// <summary>
    /// The status code is kept as text, not as a number, so comparisons against numeric codes need
    /// parsing first.
    /// </summary>
    public class HttpResult
    {
        public string m_Uri;
        public string m_StatusCode;
        public string m_StatusDescription;
    }
    #endregion

    #region 小爱
    /// <summary>
    /// One piece of recognized speech text, with isEnd marking the final piece of an utterance.
    /// </summary>
    public class XaInput
    {
        public bool isEnd;
        public string text;
        public int type; // 1001 语音输入，1002 语音翻译
        /// <summary>
        /// Leaves type at 0, which matches neither code listed on the field, so callers that need
        /// the mode set it afterwards.
        /// </summary>
        public XaInput(bool isEnd, string text)
        {
            this.isEnd = isEnd;
            this.text = text;
        }
    }

    #region net
    /// <summary>
    /// Error object with a type string and a message; both stay null when the JSON lacks them.
    /// </summary>
    public class XaError
    {
        public string type;
        public string msg;
    }

    /// <summary>
    /// 获取秘钥返回值
    /// </summary>
    public class XaSing
    {
        public string token;
        public string sign;
        public string appid;
        public string secret;

        public string callback;
    }
    /// <summary>
    /// 获取Token返回值
    /// </summary>
    public class XaToken
    {
        public string app_id;

        public string scope_data;

        public string access_token;
    }

    /// <summary>
    /// 获取用户信息的参数
    /// </summary>
    public class XaUserInfo
    {
        public string result;
        public string description;
        public string code;
        public XaData data;
    }

    #endregion
    /// <summary>
    /// NLP 返回值对象
    /// </summary>
    public class XaData
    {
        public string miliaoNick;
        public string unionId;
        public string miliaoIcon;
        public XaMoreLink more_link;
        public XaSchedule schedule;
        public XaTitle title;
        public XaImage image;
        public string text;
        public float prob;
        public string language;

        public string result;
    }

    /// <summary>
    /// One event in a service reply: the header says which event it is and the payload carries its
    /// data.
    /// </summary>
    public class XaMessage
    {
        public XaHeader header;
        public XaPayload payload;
    }

    /// <summary>
    /// Fields are matched to JSON keys by name, and Newtonsoft.Json matches names
    /// case-insensitively by default, so renaming a field breaks the mapping unless a JsonProperty
    /// attribute keeps the key.
    /// </summary>
    public class XaHeader
    {
        public XaDependence dependence;
        public string dialog_id;
        public string id;
        /// <summary>
        /// The only property in this class; Newtonsoft.Json reads public properties and public
        /// fields alike, so it maps the same way as its neighbours.
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// Stored under this short name; the JSON key must be "ns" unless an attribute says
        /// otherwise.
        /// </summary>
        public string ns;
    }
    /// <summary>
    /// Links an event to another event by id, with predicate as a flag carried alongside.
    /// </summary>
    public class XaDependence
    {
        public string id;
        public bool predicate;
    }

    /// <summary>
    /// 得到返回值的具体内容
    /// </summary>
    public class XaPayload
    {
        /// <summary>
        /// One flat shape for every event kind: each reply fills only the fields its event uses and
        /// leaves the rest at null, false or 0, so readers must branch on the header before
        /// trusting any field.
        /// </summary>
        public string audio_type;
        public string loadmore_token;
        public string play_behavior;

        /// <summary>
        /// List of audio entries to play; each holds an id, a stream and a play index.
        /// </summary>
        public List<XaAudioItmes> audio_items;

        public XaDisplay display;

        public string display_type;

        /// <summary>
        /// Display items for the same reply; OperatData pairs one of these, or one audio entry,
        /// with a checked flag.
        /// </summary>
        public List<XaItems> items;


        public XaSkillIcon skill_icon;

        public string type;
        /// <summary>
        /// Command list typed as Xacmd_Personal_Training, each a cmd and a type string.
        /// </summary>
        public List<Xacmd_Personal_Training> cmds;
        public int sample_rate;
        public string text;
        public bool is_final;

        public List<XaResults> results;

        public XaTitle title;

        public XaLauncher launcher;

        public List<XaWeather> weather;

        public XaCloudControl cloud_control;

        public List<XaSuggestions> suggestions;

        public int received_bytes;

        public bool received_stream_finished;

        public string token;

        public int advance_reminder;

        public string reminder;


        public int repeat_ringing;

        public XaInvokeNlpRequest invoke_nlp_request;


        public string datetime;

        public string circle;

        public string circle_extra;

        public string cmd;

        public string events;

        public string offset;

        public string operation;

        public string disable_datetime;

        public string filter_type;

        public bool operate_all;

        /// <summary>
        /// Declared as object, so Newtonsoft.Json stores whatever token arrives here, such as a
        /// string, number or JObject, and readers must check the runtime type before casting; the
        /// same holds for start_datetime, end_datetime and target.
        /// </summary>
        public object time;

        public object start_datetime;

        public object end_datetime;

        public string value;

        public long timestamp;

        public string query;

        public string todo;

        public List<XaAlertItem> alert_items;

        public long timeout;

        public int volume;

        public string unit;

        public int volume_delta;

        public int brightness;

        public int brightness_delta;

        public string item;

        public string eid;

        public string action;

        public string mode;

        public int delay;

        public bool confirmation;

        public string name;

        /// <summary>
        /// long, so codes beyond the int range still parse.
        /// </summary>
        public long code;

        public int http_status_code;

        public string message;

        public int duration_in_ms;

        public object target;

        public long delta_in_ms;

        public string reference;

        public int index;

        public XaMainTitle main_title;

        public List<XaSubTitles> sub_titles;

        public List<XaTexts> texts;

        public List<XaAbstracts> abstracts;

        public string item_display_type;

        public XaMore more;

        public List<XaImages> images;

        public string identifier;

        public XaIntent intent;

        public string origin_id;

        public XaFullScreen full_screen;

        public string keyword;

        public bool use_local_app;

        public List<XaApps> apps;

        public List<XaHints> hints;

        /// <summary>
        /// Nested XaData entries, the same type that describes a user profile or NLP result
        /// elsewhere in this file.
        /// </summary>
        public List<XaData> data;

        /// <summary>
        /// Table-like values; each XaValues holds a jagged array of cells and a header list.
        /// </summary>
        public List<XaValues> values;

        public bool show_index;

        public XaDirective directive;

        public XaLocation location;

        public bool daylight;

        public bool mute;

        public List<string> names;

        public XaEmotion emotion;

        public string url;

        public XaParam param;

        public string tone_id;
        public XaUser user;

    }

    public class XaUser
    {
        public string gender;
        public string user_id;
    }
    public class XaParam
    {
        public string dest_language;
        public string dest_text;
        public string dest_text_audio_url;
        public bool open_mic;
        public string src_language;
        public string src_text;
    }

    public class XaEmotion
    {
        public string category;
        public string level;
    }

    /// <summary>
    /// Device-control intent record; most of its members are plain values, while several are
    /// object-typed and keep whatever JSON token arrives.
    /// </summary>
    public class XaMiot_Device_Intention
    {
        public string query;
        public string action;
        public int score;
        public string domain;
        public bool complete;
        public string dialog_status;
        public int dialog_ask_round;
        public object to_operate_devices;
        public List<XaDeviceIntention_To_operate_alias_devices> to_operate_alias_devices;
        public object alias_rooms;
        public bool is_all_to_operate;
        public int slot_ratio;
        public bool is_device_list_empty;
        public bool is_device_extended;
        public bool device_request_timeout;
        public string source;
        public string target_device_category;
        public object scene_names;
        public int context_number;
        public int num_target_device;
        public string intention_source;
        public int status_code;
        public object exec_infos;
        public object tactics;
        public string expected_reply_type;
        public object reminder_devices;
        public object switch_names;
        public object on;
        public string device_alias_name;
        public string entity;
        /// <summary>
        /// Starts out holding a short JSON-formatted text; deserializing leaves this default in
        /// place when the key is absent, and serializing writes it as a plain string, not as a
        /// nested object.
        /// </summary>
        public string description = "{\"label\":[\"test\"]}";
    }
    public class XaDeviceIntention_Override_info
    {
        public string session_status;
    }
    public class XaDeviceIntention_Debug_info
    {
    }
    public class XaDeviceIntention_To_operate_alias_devices
    {
        public string name;
        public string type;
        public string category;
        public string did;
        public bool is_shared;
        public int cloud_id;
        public string device_binding_type;
        public bool alias;
        public bool online;
        public string rid;
        public string real_did;
        public object alias_names;
        public object expended_categories;
        public object expended_sub_categories;
        public object expended_room_names;
    }

    /// <summary>
    /// OptIn mode means Newtonsoft.Json reads and writes only the members carrying JsonProperty, so
    /// status and devices come from JSON and the other three members are ignored by the serializer.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class XaMiot
    {
        [JsonProperty()]
        public XaMiot_status status;
        [JsonProperty()]
        public List<XaMiot_devices> devices;
        /// <summary>
        /// Not opted in, so it stays null after deserialization until code assigns it.
        /// </summary>
        public XaMiot_scene_info scene_info;
        /// <summary>
        /// Not opted in; left for code to fill, for example with the raw text the object came from.
        /// </summary>
        public string origin_String;
        /// <summary>
        /// Not opted in; a lookup from a string key to alias content lists that code must build
        /// itself, since the serializer never fills or writes it.
        /// </summary>
        public Dictionary<string, List<XaMiot_Alias_Content_details>> Device_Dictionary;
    }

    public class XaMiot_scene_info
    {
        public string image_url;
    }

    public class XaMiot_status
    {
        public int code;
        public string name;
        public string type;
    }

    /// <summary>
    /// Both members are opted in, so a device entry round-trips with its data and its info.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class XaMiot_devices
    {
        [JsonProperty()]
        public XaMiot_devices_DeviceData device;
        [JsonProperty()]
        public XaMiot_devices_Info info;
    }
    public class XaMiot_devices_DeviceData
    {
        public string name;
        public string type;
        public string category;
        public string did;
        public bool is_shared;
        public int cloud_id;
        public string device_binding_type;
        public bool alias;
        public bool online;
        public string rid;
        public string real_did;

    }

    /// <summary>
    /// Under OptIn only alias_instructions is serialized; model, model_name, category_name and
    /// instructions stay null after parsing unless code sets them.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class XaMiot_devices_Info
    {
        public string model;
        public string model_name;
        public string category_name;
        public List<XaMiot_instructions> instructions;
        /// <summary>
        /// The one member of this class that Newtonsoft.Json fills.
        /// </summary>
        [JsonProperty()]
        public List<XaMiot_Alias_instructions> alias_instructions;

    }

    /// <summary>
    /// Same shape as XaMiot_Alias_instructions, but in the devices info class this list is not
    /// opted in, so the serializer skips it there.
    /// </summary>
    public class XaMiot_instructions //指令类型
    {
        public string title;
        public List<string> contents;
        public List<XaMiot_Content_details> content_details;
    }
    public class XaMiot_Content_details //指令类型细节
    {
        public string content;
        /// <summary>
        /// Slot values are all strings, including brightness, so numeric use needs parsing.
        /// </summary>
        public instructions_Slot_value slot_Value;
    }
    public class instructions_Slot_value //指令类型细节键值对
    {
        public string on;
        public string brightness;
        public string color;
    }
    public class XaMiot_Alias_instructions
    {
        public string title;
        public List<string> contents;
        public List<XaMiot_Alias_Content_details> content_details;
    }
    /// <summary>
    /// Same fields as XaMiot_Content_details; this is the value type of XaMiot.Device_Dictionary.
    /// </summary>
    public class XaMiot_Alias_Content_details
    {
        public string content;
        public instructions_Slot_value slot_Value;
    }
    /// <summary>
    /// One suggested follow-up query with a score and an icon.
    /// </summary>
    public class XaSuggestions
    {
        public string domain;

        public int min_version;

        public string pkg_name;

        public string query;

        public float score;

        public string send_query;

        public string suggest_query_type;

        public XaIcon icon;
    }

    public class XaCloudControl
    {
        public int show_layout;

        public bool with_double_quotation;
    }

    /// <summary>
    /// A weather card; it can carry the current reading, a single day detail and a list of
    /// multi-day items at once.
    /// </summary>
    public class XaWeather
    {
        public string aqi;

        public string date;

        public XaIcon icon;

        public string location;

        public string low_temperature;

        public string high_temperature;

        /// <summary>
        /// Holds current, from and to codes as strings, so a day with changing weather has both
        /// ends.
        /// </summary>
        public XaWeatherCode weather_code;

        public string current_temperature;

        public XaWind wind;

        public int offset;

        public XaSingleDayWeather single_day_weather;

        public XaLauncher launcher;

        public string type;

        /// <summary>
        /// Multi-day entries repeat the single day fields, so the same display code can read both.
        /// </summary>
        public List<XaMultiWeatherItems> multi_weather_items;

        public List<XaAlerts> alerts;
    }

    public class XaWeatherCode
    {
        public string current;

        public string from;

        public string to;
    }

    public class XaIcon
    {
        public string description;

        public List<XaSources> sources;
    }

    public class XaTarget
    {
        public string name;

    }

    public class XaLauncher
    {
        public string url;

        public XaIntent intent;

        public XaNextRequest next_request;
    }

    public class XaNextRequest
    {
        public string query;
    }

    /// <summary>
    /// Describes an app launch target; min_version here is long, while XaAndroidIntent uses int and
    /// XaApps uses string for the same key name.
    /// </summary>
    public class XaIntent
    {
        public string uri;

        public string type;

        public string pkg_name;

        public long min_version;

        /// <summary>
        /// The key must be "paramss" with the doubled s to map onto this field.
        /// </summary>
        public XaParamss paramss;
    }

    /// <summary>
    /// One playable audio entry; item_id and stream come as separate objects.
    /// </summary>
    public class XaAudioItmes
    {
        public XaItmeId item_id;

        public XaStream stream;

        public int play_index;
    }

    public class XaStream
    {
        public bool authentication;

        /// <summary>
        /// Duration and offset arrive as strings here, unlike XaItems.duration_in_ms which is an
        /// int.
        /// </summary>
        public string duration_in_ms;

        public string offset_in_ms;

        public string url;

        public bool redirect;
    }

    public class XaItmeId
    {
        public string audio_id;

        public XaCp cp;
    }

    public class XaAbstractItem
    {
        public string k;
        public string v;
        public string entity;
    }

    public class XaCp
    {
        public string id;

        public string name;
    }

    public class XaUri
    {
        public string type;
        public string page;
    }

    /// <summary>
    /// Skill icon with an optional dialog id; the parameterless constructor is what Newtonsoft.Json
    /// uses when there is more than one constructor and none is marked.
    /// </summary>
    public class XaSkillIcon
    {
        public string dialogId;

        public string description;

        public List<XaSources> sources;

        public XaSkillIcon()
        {

        }
        public XaSkillIcon(string dialogId, string description, List<XaSources> sources)
        {
            this.dialogId = dialogId;
            this.description = description;
            this.sources = sources;
        }
    }

    public class XaSources
    {
        public string url;
    }

    /// <summary>
    /// One display or media item; the same class is used for music, text cards and device entries,
    /// and info is set only for device entries.
    /// </summary>
    public class XaItems
    {
        public string audio_id;

        public string audio_type;

        public List<string> controls;

        public XaProvider provider;

        public string text;

        public XaTitle title;

        public int duration_in_ms;

        public List<XaImages> images;

        public XaLauncher launcher;

        public XaSkillIcon skill_icon;
        public XaCover cover;
        public string lyric_uri;
        public string mv_id;

        public XaInfo info;

        public int play_index;
    }

    public class XaProvider
    {
        public string name;

        public XaLogo logo;
    }

    public class XaLogo
    {
        public string description;

        public List<XaSources> sources;

        public XaTitle title;
    }

    /// <summary>
    /// A title block used across many cards; main_title and sub_title are plain strings, and the
    /// nested text offers a second title pair with its own launcher.
    /// </summary>
    public class XaTitle
    {
        public string main_title;

        public string sub_title;

        public XaLauncher launcher;

        public XaImage image;

        public XaText text;
    }

    public class XaMainTitle
    {
        public string html;

        public string text;
    }

    public class XaSubTitles
    {
        public string bg_color;

        public string color;

        public string html;

        public string text;
    }

    public class XaTexts
    {
        public string color;

        public string html;

        public string text;
    }

    /// <summary>
    /// Image whose sources carry size and dimensions, unlike XaImages, whose sources hold only a
    /// url.
    /// </summary>
    public class XaImage
    {
        public string description;
        public List<XaImageSource> sources;
    }

    public class XaImages
    {
        public string description;
        public List<XaSources> sources;
    }


    /// <summary>
    /// width and height stay 0 when the JSON omits them, so 0 means unknown, not an empty image.
    /// </summary>
    public class XaImageSource
    {
        public string url;

        public int id;

        public string bg_url;

        public string size;

        public int width;

        public int height;
    }

    /// <summary>
    /// One recognition hypothesis with its confidence.
    /// </summary>
    public class XaResults
    {
        public float confidence;
        public string text;
    }

    public class XaDisplay
    {
        public XaFullScreen full_screen;

        public string display_mode;
    }

    public class XaFullScreen
    {
        public string task;
    }

    public class XaInvokeNlpRequest
    {
        public string query;
    }

    /// <summary>
    /// One alarm or reminder entry; every time value, including datetime and update_datetime, is
    /// kept as a raw string.
    /// </summary>
    public class XaAlertItem
    {
        public string id;

        public string type;

        public string status;

        public string datetime;

        public string circle;

        public string circle_extra;

        public string offset;

        public string events;

        public string reminder;

        public string reminder_url;

        public int volume;

        public string ringtone;

        public string update_datetime;

        public string disable_datetime;
    }

    /// <summary>
    /// Generic card with a title, text, icons, launcher, images and key-value abstracts.
    /// </summary>
    public class XaGeneral
    {
        public XaTitle title;

        public string text;

        public XaImage skill_icon;

        public XaLauncher launcher;

        public List<XaImage> images;

        public List<XaAbstractItem> abstracts;

        public string type;
    }

    public class XaErrorDetail
    {
        public string description;

        public string audio_url;
    }

    /// <summary>
    /// Per-failure messages for an app launch: too old a version, not installed, or any other case.
    /// </summary>
    public class XaOnError
    {
        public XaErrorDetail version_too_low;

        public XaErrorDetail not_installed;

        public XaErrorDetail unknown;
    }

    public class XaAndroidIntent
    {
        public string type;

        public string pkg_name;

        public string uri;

        public string permission;

        public XaOnError on_error;

        public int min_version;
    }

    public class XaListsMoreItem
    {
        public XaTitle title;

        public XaLauncher launcher;
    }

    public class XaListsSubItem
    {
        public XaTitle title;

        public string text;

        public XaImage images;

        public XaLauncher launcher;

        public XaImage skill_icon;
    }

    public class XaListsItem
    {
        public XaTitle title;

        public string text;

        public XaImage images;

        public XaLauncher launcher;

        public XaImage skill_icon;

        public XaListsSubItem sub_items;
    }

    /// <summary>
    /// List card; items and sub_items are single objects, not collections, so a JSON array under
    /// those keys does not fit this shape.
    /// </summary>
    public class XaLists
    {
        public XaTitle title;

        public XaImage skill_icon;

        public XaListsItem items;

        public XaListsMoreItem more;

        public string item_display_type;
    }

    /// <summary>
    /// Advertising flags and the monitor url lists for each app install stage.
    /// </summary>
    public class XaAppAds
    {
        public bool with_ads;

        public string ext_apk_channel;

        public List<string> view_monitor_urls;

        public List<string> click_monitor_urls;

        public List<string> launch_monitor_urls;

        public List<string> start_download_monitor_urls;

        public List<string> finish_download_monitor_urls;

        public List<string> start_install_monitor_urls;

        public List<string> finish_install_monitor_urls;

        public string ex;
    }

    public class XaAppControl
    {
        public string type;
        public string name;

        public XaLauncher launcher;

        public string app_sign;

        public string nonce;

    }

    public class XaAppVersion
    {
        public int min;

        public int latest;
    }

    public class XaAndroidApp
    {
        public string name;

        public string pkg_name;

        public string slogan;

        public string tag;

        public XaImage icon;

        /// <summary>
        /// Rating as a float and size as an int; their units are whatever the service sends.
        /// </summary>
        public float rating_score;

        public int apk_size;

        public XaAppVersion version;

    }

    public class XaAppEntity
    {
        public XaAndroidApp app;
        public XaAppControl control;
        public XaAppAds ads;
    }

    public class XaApplication
    {
        public XaImage skill_icon;
        public XaAppEntity apps;

    }

    public class XaRichPicture
    {
        public XaImage image;
        public XaStream bg_stream;
    }

    /// <summary>
    /// Same fields as XaAbstractItem in a different order; both map the same JSON keys.
    /// </summary>
    public class XaAbstracts
    {
        public string entity;
        public string k;
        public string v;
    }

    public class XaMore
    {
        public XaLauncher launcher;
        public XaTitle title;
    }

    public class XaCover
    {
        public string description;

        public List<XaSources> sources;
    }

    /// <summary>
    /// Numeric range with from, to and current, plus text and value strings; XaSpeed has the
    /// identical shape.
    /// </summary>
    public class XaDirection
    {
        public string text;

        public string value;

        public double from;

        public double to;

        public double current;
    }

    public class XaSpeed
    {
        public string text;

        public string value;

        public double from;

        public double to;

        public double current;
    }

    public class XaWind
    {

        public XaDirection direction;

        public XaSpeed speed;
    }

    public class XaInfo
    {
        public string category;
        public string device_id;
        public string room;
    }

    /// <summary>
    /// App entry that repeats XaAndroidApp's fields and adds app, control and launch state.
    /// </summary>
    public class XaApps
    {
        public string name;

        public string pkg_name;

        public string slogan;

        public string tag;

        public XaIcon icon;

        public float rating_score;

        public int apk_size;

        public XaAppVersion version;

        public XaApp app;

        public XaControl control;

        /// <summary>
        /// string here, while cur_version is int; a JSON number for min_version is read as its
        /// text.
        /// </summary>
        public string min_version;

        public int cur_version;

        public bool launched;

        public bool is_system_app;
    }

    public class XaHints
    {
        public string description;
        public string tag;
    }

    public class XaApp
    {
        public XaIcon icon;
        public string name;
        public string pkg_name;
    }

    public class XaControl
    {
        public string app_sign;
        public string name;
        public string nonce;
        public string type;
    }

    /// <summary>
    /// 打开语天目的应用后返回数据的封装
    /// </summary>
    public class XaFeedBackRes
    {
        public int code;

        public int status;

        public string result;
    }

    public class XaMoreLink
    {
        public XaLauncher launcher;

        public XaTitle title;
    }

    public class XaSchedule
    {
        public XaLauncher launcher;
        public string score;
        public string status;
        public XaTeam1 team1;
        public XaTeam2 team2;
    }

    /// <summary>
    /// XaTeam1 and XaTeam2 are identical shapes; home marks which side is the home team.
    /// </summary>
    public class XaTeam1
    {
        public bool home;

        public XaLauncher launcher;

        public XaLogo logo;

        public string name;
    }

    public class XaTeam2
    {
        public bool home;

        public XaLauncher launcher;

        public XaLogo logo;

        public string name;
    }

    public class XaText
    {
        public XaLauncher launcher;

        public string main_title;

        public string sub_title;
    }

    public class XaValues
    {
        /// <summary>
        /// Jagged array, so each row can hold a different number of cells; header texts sit in
        /// headers.
        /// </summary>
        public XaData[][] data;

        public List<XaHeaders> headers;
    }

    public class XaHeaders
    {
        public string text;
    }

    /// <summary>
    /// Instruction record whose control, website and value fields are filled according to the event
    /// that sends it.
    /// </summary>
    public class XaDirective
    {
        public XaControl control;

        public string intent;

        public XaWebsite website;

        public bool confirmation;

        public string operation;

        public string name;

        public string value;
    }

    public class XaWebsite
    {
        public string name;

        public string pkg_name;
    }

    public class XaLocation
    {
        public string main_title;

        public string sub_title;
    }

    public class XaSingleDayWeather
    {
        public string aqi;

        public string current_temperature;

        public string date;

        public string high_temperature;

        public string location;

        public string low_temperature;

        public XaWeatherCode weather_code;

        public XaWind wind;
    }

    public class XaMultiWeatherItems
    {
        public string aqi;

        public string date;

        public string high_temperature;

        public string location;

        public string low_temperature;

        public XaWeatherCode weather_code;

        public XaWind wind;

        public string current_temperature;
    }

    /// <summary>
    /// Launch parameters; big_card_data carries the weather cards shown with the launch.
    /// </summary>
    public class XaParamss
    {
        public List<XaBigCardData> big_card_data;

        public string pkg_name;

        public string type;

        public string uri;
    }

    /// <summary>
    /// Weather card inside launch parameters, with indices as extra titled detail entries.
    /// </summary>
    public class XaBigCardData
    {
        public List<XaMultiWeatherItems> multi_weather_items;

        public int offset;

        public XaTitle title;

        public string type;

        public XaSingleDayWeather single_day_weather;

        public List<XaIndices> indices;
    }

    public class XaIndices
    {
        public string detail;

        public XaIcon icon;

        public XaTitle title;
    }

    public class XaAlerts
    {
        public string detail;

        public XaIcon icon;

        public XaTitle title;
    }
    public class XaCheckAppsFailed
    {
        public List<XaApps> apps;

        public string dialog_id;
    }

    /// <summary>
    /// Request body for an update check; the constructor fills every field from the version, a type
    /// key and a device id.
    /// </summary>
    class OtaQuery
    {
        public string deviceId;
        public string osVersion;
        public string coreVersion;
        public string phoneName;
        public string appPackage;
        public int appVersion;
        public List<string> fileNames;
        public OtaQuery(string Version, string Type, string deviceid)
        {
            // The file name is the fixed prefix plus the type key, so each type asks for its own
            // file.
            fileNames = new List<string> { "Xiaoai_Mouse_" + Type };
            deviceId = deviceid;
            phoneName = "iphone8";
            osVersion = Version;
            coreVersion = Version;
            // Picks the package and the way the version number is formed by type; for any other
            // type appPackage stays null and appVersion stays 0.
            switch (Type)
            {
                case "PCapp_windows":
                    appPackage = "bratelix.moer.mouse.pcapp";
                    appVersion = int.Parse(Version.Split('.')[3]);
                    break;
                case "mouse_bin":
                    appPackage = "bratelix.moer.mouse.mouse";
                    // Firmware types go through passVersion, which returns 0 for a null version
                    // instead of throwing.
                    appVersion = passVersion(Version);
                    break;
                case "dongle_bin":
                    appPackage = "bratelix.moer.mouse.dongle";
                    appVersion = passVersion(Version);
                    break;
                case "m1mouse_bin":
                    appPackage = "bratelix.moer.mouse.m1mouse";
                    appVersion = passVersion(Version);
                    break;
                case "m1dongle_bin":
                    appPackage = "bratelix.moer.mouse.m1dongle";
                    appVersion = passVersion(Version);
                    break;
            }
        }
        /// <summary>
        /// Packs a four-part dotted version into one int, weighting the parts by 4096, 256, 16 and
        /// 1.
        /// </summary>
        public int passVersion(string version)
        {
            // Null gives 0; an empty string still reaches Split and int.Parse and throws
            // FormatException.
            if (version == null) return 0;
            string[] s = version.Split('.');
            return int.Parse(s[0]) * 256 * 16 + int.Parse(s[1]) * 16 * 16 + int.Parse(s[2]) * 16 + int.Parse(s[3]);
        }
    }
    /// <summary>
    /// Status block of an update reply: numeric code, error type, details and message.
    /// </summary>
    public class OtaStatus
    {
        public int code;
        public string error_type;
        public string error_details;
        public string message;
    }
    /// <summary>
    /// One update file description from the service: version, url, checksum, file name and any
    /// filter reason.
    /// </summary>
    public class OtaData
    {

        public string versionName;
        public string url;
        public string fileMD5;
        public string fileName;
        public string fileVersion;
        public string filterReason;
        public string versionDescribe;
        public string filterCode;

        /// <summary>
        /// Returns the text after the last slash of url, for example ".../files/a.bin" gives
        /// "a.bin"; with no slash, LastIndexOf gives -1, so the whole url is returned, and a null
        /// url throws.
        /// </summary>
        public string getUrlName()
        {
            return url.Substring(url.LastIndexOf('/') + 1);
        }
    }
    /// <summary>
    /// Translation request; the three constructors fill different field sets, and getParams writes
    /// every field whether set or not.
    /// </summary>
    public class TranslateQuery
    {
        public string appId;
        public string from;
        public string to;
        public string text;
        public string requestId;
        public string language;
        /// <summary>
        /// Full form with app id and request id; language stays null.
        /// </summary>
        public TranslateQuery(string appId, string from, string to, string text, string requestId)
        {
            this.appId = appId;
            this.from = from;
            this.to = to;
            this.text = text;
            this.requestId = requestId;
        }
        /// <summary>
        /// Leaves appId, requestId and language null.
        /// </summary>
        public TranslateQuery(string from, string to, string text)
        {
            this.from = from;
            this.to = to;
            this.text = text;
        }
        /// <summary>
        /// Language-only form; from and to stay null.
        /// </summary>
        public TranslateQuery(string language, string text)
        {
            this.language = language;
            this.text = text;
        }
        /// <summary>
        /// Joins all six fields in a fixed order as key=value pairs separated by &amp;; values go
        /// in exactly as stored with no escaping, and a null field adds nothing after its "=", for
        /// example "&amp;to=&amp;language=en".
        /// </summary>
        public string getParams()
        {
            return "appId=" + appId + "&from=" + from + "&requestId=" + requestId + "&text=" + text + "&to=" + to+ "&language=" + language;
        }
    }
    /// <summary>
    /// Translation reply: translated text, the engine name and a numeric status.
    /// </summary>
    public class TranslateResult
    {
        public string result;
        public string engine;
        public int status;
    }
    /// <summary>
    /// Status block with a string code, a trace, a message and detail strings.
    /// </summary>
    public class XaStatus
    {
        public string code;
        public XaTrace trace;
        public string message;
        public string[] details;
    }
    /// <summary>
    /// Trace id and duration of a service call.
    /// </summary>
    public class XaTrace
    {
        public string trace_id;
        public double duration;
    }
    /// <summary>
    /// Sentence annotation request; GetParams turns it into a query string.
    /// </summary>
    public class AnnoSentenceReq
    {
        public string appId;
        public string lang;
        public string text;
        public string requestId;
        /// <summary>
        /// The second argument becomes lang and the third becomes text.
        /// </summary>
        public AnnoSentenceReq(string appId, string form, string str, string requestId)
        {
            this.appId = appId;
            lang = form;
            text = str;
            this.requestId = requestId;
        }
        /// <summary>
        /// Writes appId, lang, requestId and text in that fixed order, inserting each value as
        /// stored with no escaping; a null field leaves an empty value.
        /// </summary>
        public string GetParams()
        {
            return "appId=" + appId + "&lang=" + lang + "&requestId=" + requestId + "&text=" + text;
        }

    }

    /// <summary>
    /// Annotation reply with a numeric status and a result string.
    /// </summary>
    public class AnnoSentenceRes
    {
        public int status;
        public string result;
    }
    /// <summary>
    /// One command entry from XaPayload.cmds, a cmd and a type string.
    /// </summary>
    public class Xacmd_Personal_Training
    {
        public string cmd;
        public string type;
    }
    #endregion
}
