/*
 * Fills a help page with 24 question-and-answer entries about the mouse and its driver software.
 * The constructor builds the page's generated controls, then creates one ModelView per entry from
 * a question string and an answer string. It passes each ModelView to the Navigate method of a
 * named element, Page_0 through Page_23, in order. Each element is filled once, during
 * construction, and the page does not change the entries afterwards.
 */
using System.Windows.Controls;

namespace taldevo.ui
{
    /// <summary>
    /// PageComProblem.xaml 的交互逻辑
    /// </summary>
    // ReSharper disable once RedundantExtendsListEntry
    public partial class PageComProblem : Page
    {
        /// <summary>
        /// Scratch reference reused for every entry. Each assignment creates a new ModelView, so
        /// overwriting the field does not touch objects already passed to Navigate. After the
        /// constructor finishes, it holds the ModelView given to Page_23.
        /// </summary>
        private ModelView page;
        public PageComProblem()
        {
            // Must run before any Navigate call: it loads the XAML and sets the Page_0 to Page_23
            // fields, and using them before this would hit null references.
            this.InitializeComponent();
            
            // Every entry passes the same values 0, "0", 0, 415, 400 first and an empty string
            // last, so only the question (the sixth argument) and the answer (the seventh) differ.
            // The answer keeps inline tags such as the url element and goes to ModelView
            // unchanged.
            page = new ModelView(0, "0", 0, 415, 400, "使用语音、翻译等功能，需要下载驱动软件吗？", "需要。访问网址<url>www.vendor.example/drivers</url>下载驱动软件并登录星禾帐号，即可使用语音、翻译和按键自定义等功能。", "");
            // The element number follows the order of the entries, so Page_0 gets the first
            // question and Page_23 gets the last.
            this.Page_0.Navigate(page);

            page = new ModelView(0, "0", 0, 415, 400, "使用语音、翻译等功能需要连网吗？", "需要电脑正常连网。", "");
            this.Page_1.Navigate(page);

            // Embedded \n sequences put line breaks inside the answer. A blank line, written as
            // \n\n, separates the note from the version list.
            page = new ModelView(0, "0", 0, 415, 400, "支持哪些电脑系统？", "Windows 7及以上版本（Windows 8及以下仅支持USB接收器模式，不支\n持蓝牙连接）。\nmacOS 10.13及以上版本。\n\n注意：Windows和macOS功能存在差异。", "");
            this.Page_2.Navigate(page);

            page = new ModelView(0, "0", 0, 415, 400, "在Windows 7系统无法使用驱动软件，怎么办？", "可能是Windows 7系统电脑的.NET Framework软件缺失或版本较低，可根据驱动软件提示下载并安装.NET Framework。", "");
            this.Page_3.Navigate(page);

            page = new ModelView(0, "0", 0, 415, 400, "无法连接电脑，怎么办？", "同时长按鼠标语音键和翻译键3秒，直至指示灯快闪，清除之前的配对记录，重新进入配对模式，重新尝试连接。", "");
            this.Page_4.Navigate(page);

            // Numbered troubleshooting steps are written as one string joined by \n, not as
            // separate entries, so each question keeps its own element.
            page = new ModelView(0, "0", 0, 415, 400, "鼠标无法连接电脑蓝牙？", "请检查排除以下情况：\n1.鼠标被其他电脑连接：同时长按语音键和翻译键3秒，清除配对记录，重新连接电脑。\n2.电脑蓝牙版本过低：使用USB接收器模式连接电脑。\n3.Windows 8及以下系统不支持该产品蓝牙模式：使用USB接收器模式连接电脑。", "");
            this.Page_5.Navigate(page);
            
            page = new ModelView(0, "0", 0, 415, 400, "如何进行语音输入？支持方言吗？", "将光标置于输入窗口，短按语音键后说话即可进行语音输入。仅支持中文普通话。", "");
            this.Page_6.Navigate(page);

            page = new ModelView(0, "0", 0, 415, 400, "语音输入时，需要将鼠标拿到嘴边吗？", "不需要。将本产品置于桌面，保持正常办公姿势即可。建议收音距离为65cm以内。", "");
            this.Page_7.Navigate(page);

            page = new ModelView(0, "0", 0, 415, 400, "语音翻译和划词翻译分别支持哪些语种？", "语音翻译支持中译英/日/韩，划词翻译支持中英、中日互译、中译韩，目标语言可在驱动软件中设置。翻译结果仅供参考。", "");
            this.Page_8.Navigate(page);

            page = new ModelView(0, "0", 0, 415, 400, "语音和翻译服务是免费的吗？", "是，本产品语音和翻译服务全部免费。", "");
            this.Page_9.Navigate(page);

            page = new ModelView(0, "0", 0, 415, 400, "唤醒小爱同学需要语音唤醒词吗？", "不需要语音唤醒，长按语音键即可。", "");
            this.Page_10.Navigate(page);

            page = new ModelView(0, "0", 0, 415, 400, "使用小爱同学时需要一直按着语音键吗？", "不需要，长按语音键唤醒小爱同学后即可松开。", "");
            this.Page_11.Navigate(page);

            page = new ModelView(0, "0", 0, 415, 400, "按键功能支持自定义吗？", "支持滚轮左右拨动、短按滚轮中键和短按翻译键的自定义快捷操作，可在驱动软件中设置。", "");
            this.Page_12.Navigate(page);
            
            page = new ModelView(0, "0", 0, 415, 400, "按键功能自定义为灰色，无法设置？", "鼠标未连接电脑。请用USB接收器或蓝牙连接电脑后即可使用。", "");
            this.Page_13.Navigate(page);

            page = new ModelView(0, "0", 0, 415, 400, "自定义按键功能在两台电脑间切换后异常？", "请检查排除以下情况：\n1.驱动软件不是最新版本：下载安装最新版驱动软件。 \n2.驱动软件未开启：切换电脑后，及时开启驱动软件。", "");
            this.Page_14.Navigate(page);

            page = new ModelView(0, "0", 0, 415, 400, "USB接收器无反应", "将USB接收器插入电脑其他USB接口。", "");
            this.Page_15.Navigate(page);

            page = new ModelView(0, "0", 0, 415, 400, "光标无法移动", "请检查排除以下情况：\n1.鼠标未开机： 将鼠标开机。\n2.鼠标电量不足：连接充电线后重试。\n3.鼠标未成功连接电脑： 参照USB接收器模式或蓝牙模式说明，重新连接电脑。", "");
            this.Page_16.Navigate(page);
            
            page = new ModelView(0, "0", 0, 415, 400, "DPI是多少？支持调节吗？", "本产品鼠标灵敏度支持800-4000DPI多挡自由调节，可根据屏幕尺寸、分辨率及个人使用习惯在驱动软件中调节合适的DPI。", "");
            this.Page_17.Navigate(page);

            page = new ModelView(0, "0", 0, 415, 400, "支持充电吗？能续航多久？", "支持。本产品配备Type-C充电接口，内置750mAh可充电锂离子电池，采用蓝牙5.0低功耗设计。续航时间达30天（按每天连续使用语音功能4小时计算），待机时间达180天（按鼠标闲置10分钟后自动进入休眠模式计算）。充电时也可正常使用。", "");
            this.Page_18.Navigate(page);

            // This answer holds an inline font element around the settings path. Like the url
            // element in the first entry, the markup stays in the string as written.
            page = new ModelView(0, "0", 0, 415, 400, "语音等功能异常，怎么办？", "请检查排除以下情况：\n1.未打开驱动软件：下载并打开驱动软件后重试。\n2.电脑未连网：检查电脑网络，确保网络正常。\n3.未登录星禾帐号：在驱动软件中登录星禾账号后重试。\n4.如使用的是macOS，隐私权限未打开：在电脑<font>系统偏好设置 > 安全与隐私 > 隐私 > 输入监视&辅助功能</font>中按照提示开启权限后即可使用。", "");
            this.Page_19.Navigate(page);

            page = new ModelView(0, "0", 0, 415, 400, "语音识别不准确，怎么办？", "请检查排除以下情况：\n1.周围环境嘈杂：在相对安静的环境中使用。\n2.使用方言：使用标准普通话。\n3.说话声音太大或太小：使用正常音量说话。\n4.语速太快：使用正常语速重试。\n5.离鼠标较远：靠近鼠标后重试，建议距离鼠标65cm以内。", "");
            this.Page_20.Navigate(page);

            page = new ModelView(0, "0", 0, 415, 400, "小爱同学查询天气预报，播报地址不准确", "天气预报地址使用网络定位，有些网络定位不准确。查询天气的语音指令限定地域，例如“北京天气”。", "");
            this.Page_21.Navigate(page);

            page = new ModelView(0, "0", 0, 415, 400, "软件功能未来会持续升级吗？", "本产品软件功能将通过OTA方式持续升级，更多功能敬请期待。", "");
            this.Page_22.Navigate(page);

            page = new ModelView(0, "0", 0, 415, 400, "有什么特色功能？", "本产品内置小爱同学，长按语音键唤醒小爱同学后松开说话，即可查百科、开软件或控制智能设备。\n1.控制电脑：打开计算器、调节音量、关机、重启等常用操作。\n2.打开软件：打开Word、打开微信、打开QQ音乐等常用软件。\n3.打开网站：打开星禾商城、打开百度、打开知乎等常用网站。\n4.控制智能设备：控制同一星禾帐号下的智能设备，例如空气净化器、扫地机机器人、台灯等。\n5.更多小爱技能：询问百科、天气、汇率、新闻、星座、笑话等，可在驱动软件中查看。\n提示：相关联动设备需另行购买，具体功能实现以实际为准。", "");
            // Last and longest entry. Adding another question means adding a matching Page_24
            // element in the XAML, because only the elements defined there exist as fields.
            this.Page_23.Navigate(page);
        }
    }
}
