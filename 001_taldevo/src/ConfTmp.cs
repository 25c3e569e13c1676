/*
 * Defines the settings tree that ConfManager serializes to JSON. Config holds top-level flags and
 * button values, one section object per area, a list of users and the pending upgrade offers.
 * Section classes set their defaults in field initializers, and their initDef methods only return
 * this, so new X().initDef() is just a defaulted instance. Config.initDef builds a full default
 * tree, while Check repairs a deserialized one by recreating null sections and reports whether it
 * changed anything. ReqParam is a separate request body that stamps the local time when
 * constructed.
 */
using RestSharp;
using System;
using System.Collections.Generic;
using System.Management;
using System.Windows;

namespace taldevo
{
    public class VersionInfo
    {
        public String appForm;
        public OtaMsg appTo;

        public String mouseForm;
        public OtaMsg mouseTo;

        public String dongleForm;
        public OtaMsg dongleTo;

        public bool isUpgreadReview;

        public  VersionInfo initDef()
        {
            return this;
        }

        /// <summary>
        /// Records the current version vf and the offer om for the component named by type. A null
        /// om, or one whose first data entry has no url, is stored as null, so isUpgread ignores
        /// it. The mouse_bin/m1mouse_bin and dongle_bin/m1dongle_bin pairs write the same fields,
        /// and an unknown type changes nothing.
        /// </summary>
        public void setOtaMsg(String vf, OtaMsg om, String type)
        {
            switch (type)
            {
                case "PCapp_windows":
                    if (om != null &&om.data[0].url == null)
                        this.appTo = null;
                    else
                        this.appTo = om;
                    this.appForm = vf;
                    break;
                case "mouse_bin":
                    if (om != null && om.data[0].url == null)
                        this.mouseTo = null;
                    else
                        this.mouseTo = om;
                    this.mouseForm = vf;
                    break;
                case "dongle_bin":
                    if (om != null && om.data[0].url == null)
                        this.dongleTo = null;
                    else
                        this.dongleTo = om;
                    this.dongleForm = vf;
                    break;
                case "m1mouse_bin":
                    if (om != null && om.data[0].url == null)
                        this.mouseTo = null;
                    else
                        this.mouseTo = om;
                    this.mouseForm = vf;
                    break;
                case "m1dongle_bin":
                    if (om != null && om.data[0].url == null)
                        this.dongleTo = null;
                    else
                        this.dongleTo = om;
                    this.dongleForm = vf;
                    break;
            }
        }

        /// <summary>
        /// True when at least one of the three components holds an offer.
        /// </summary>
        public bool isUpgread()
        {
            if (this.appTo != null || this.mouseTo != null || this.dongleTo != null)
                return true;
            return false;
        }
    }

    public class Config
    {
        public bool isLog;
        public String deviceid;
        public String pid_vid;

        public bool isFristStart;
        public bool isFristASK;
        public bool isFristHelp;

        public bool isUpgradeHint;

        public int buttonLeft;
        public int buttonRight;
        public int buttonSide;
        public int buttonMiddle;
        public int buttonPair;

        public MouseConf mouseConf;
        public AccountConf accountConf;
        public TransConf transConf;
        public VoiceBtConf voiceBtConf;
        public XiaoAiConf xiaoAiInfo;

        public List<UserInfo> usrs;
        public VersionInfo versionInfo;

        public void initDef()
        {
           
            // Check repeats this whenever the loaded deviceid is null or empty.
            this.deviceid = Utils.GetMAC();
            this.pid_vid = "501d_2717";
            // Four button fields start at -1; buttonPair is not set and keeps 0.
            this.buttonLeft = -1;
            this.buttonRight = -1;
            this.buttonSide = -1;
            this.buttonMiddle = -1;

            this.isFristStart = true;
            this.isFristASK = true;
            this.isFristHelp = true;

            this.isUpgradeHint = true;
            this.isLog = false;

            this.accountConf = new AccountConf().initDef();
            this.mouseConf = new MouseConf().initDef();
            this.transConf = new TransConf().initDef();
            this.voiceBtConf = new VoiceBtConf().initDef();
            this.xiaoAiInfo = new XiaoAiConf().initDef();
            // A fresh config starts with one user whose id is "default", the same as
            // ConfManager.usrid's initial value.
            this.usrs = new List<UserInfo>() { new UserInfo("default") };
            this.versionInfo = new VersionInfo().initDef();
           
        }

        /// <summary>
        /// A JSON file missing a section deserializes it as null, not as defaults, so each null is
        /// rebuilt and marks res for saving. For example, a file without versionInfo gets a new
        /// VersionInfo, and Check returns true.
        /// </summary>
        public bool Check()
        {
            bool res = false;
            if (this.accountConf == null)
            {
                this.accountConf = new AccountConf().initDef();
                res = true;
            }
            if (this.mouseConf == null)
            {
                this.mouseConf = new MouseConf().initDef();
                res = true;
            }
            if (this.transConf == null)
            {
                this.transConf = new TransConf().initDef();
                res = true;
            }
            if (this.voiceBtConf == null)
            {
                this.voiceBtConf = new VoiceBtConf().initDef();
                res = true;
            }
            if (this.xiaoAiInfo == null)
            {
                this.xiaoAiInfo = new XiaoAiConf().initDef();
                res = true;
            }
            // An empty list counts as missing and is reset to the single default user; isLog, the
            // first-run flags and the button values are not checked.
            if (this.usrs == null || this.usrs.Count == 0)
            {
                this.usrs = new List<UserInfo>() { new UserInfo("default") };
                res = true;
            }
            if (this.versionInfo == null)
            {
                this.versionInfo = new VersionInfo().initDef();
                res = true;
            }
            if (String.IsNullOrEmpty(deviceid))
            {
                this.deviceid = Utils.GetMAC();
                res = true;
            }
            return res;
        }
    }

    public class AccountConf
    {
        public bool IsCode;
        public String code;
        public String text;


        public  AccountConf initDef()
        {
            return this;
        }
     }
    
    public class MouseConf
    {

        /// <summary>
        /// Newtonsoft runs these initializers before filling fields from JSON, so keys absent from
        /// the file keep these values.
        /// </summary>
        public bool IsAutoStart = true;
        public bool IsLowerHint = true;
        public bool IsRemember;
        public bool IsSwitchHint = true;
        public string LowerHint;

        public MouseConf initDef()
        {
            return this;
        }

    }

    public class TransConf
    {

        /// <summary>
        /// Defaults come from SET's arrays by index, so formShort and toShort need at least one
        /// entry and transShort at least two.
        /// </summary>
        public string tForm = SET.formShort[0];
        public string tTo = SET.toShort[0];
        public bool IsCustom;
        public string tTransFrom = SET.transShort[1];
        public string tTransTo = SET.transShort[0];
        public bool IsSelectTranslate = true;
        public bool IsShortWait = true;

        public TransConf initDef()
        {
            return this;
        }
    }

    public class VoiceBtConf
    {
        public VoiceBtConf initDef()
        {
            return this;
        }

        public String LanInput = SET.formShort[0];
        public String SearchEngine = "百度";
        public Boolean IsPlayTTS = true;
        public String SymbolMode = "智能添加完整标点";
        public bool IsShortWait = true;
    }

    public class XiaoAiConf
    {
        public string SearchEngine = "百度";
        public Boolean IsPlayTTS = true;
        public String VoiceSelection = "AiNiRobot";
        public bool IsSphere = true;
        public Boolean IsLongRightKeys;
        public bool IsLongCenterKeys = true;
        public bool IsCircleSlopeKeys = true;
        public Boolean IsCircleKeys;
        public Point SphereLocation = new Point(-80, -120);
        public String PrtscrKey = "Alt + M";
        public Boolean IsRightMoveKeys = false;
        public String UserPlan = null;
        public XiaoAiConf initDef()
        {
            return this;
        }

    }
    

    public class FeedBackConf
    {
        public String QuestionType = "鼠标连接";
        public FeedBackConf initDef()
        {
            return this;
        }
    }

    public class ReqParam
    {
        public String appid { get; set; }
        public String system { get; set; }
        public String softVersion { get; set; }
        public String mouseFirmVersion { get; set; }
        public String dongleVersion { get; set; }
        public String problemType { get; set; }
        public String desc { get; set; }
        public String moduleName { get; set; }
        public String feedbackTime { get; set; }
        public String userContact { get; set; }

        public ReqParam() { }
        /// <summary>
        /// feedbackTime is taken from the local clock here, formatted as year-month-day then
        /// 24-hour time, and moduleName is fixed rather than passed in; the parameterless
        /// constructor leaves every property null.
        /// </summary>
        public ReqParam(String appid, String system, String softVersion, String mouseFirmVersion,
           String dongleVersion,  String problemType, String desc,String userContact)
        {
            this.appid = appid;
            this.system = system;
            this.softVersion = softVersion;
            this.mouseFirmVersion = mouseFirmVersion;
            this.dongleVersion = dongleVersion;
            this.problemType = problemType;
            this.desc = desc;
            this.feedbackTime = String.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);
            this.moduleName = "小爱鼠标";
            this.userContact = userContact;
        }
    }

   
}
