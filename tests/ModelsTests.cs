using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace taldevo.Tests
{
    public class SetTests
    {
        [Fact]
        public void ConvertParam_MapsVoiceLanguagesToApiCodesAndKeepsApiCodes()
        {
            Assert.Equal("zh-Hans", SET.ConvertParam("zh_CN"));
            Assert.Equal("en", SET.ConvertParam("en_US"));
            Assert.Equal("ko", SET.ConvertParam("ko_KR"));
            Assert.Equal("zh-Hans", SET.ConvertParam("zh-Hans"));
            Assert.Equal("en", SET.ConvertParam("en"));
        }

        [Fact]
        public void LanguageTables_LineUpWithTheirParameters()
        {
            Assert.Equal(SET.formLan.Length, SET.formShort.Length);
            Assert.Equal(SET.toLan.Length, SET.toShort.Length);
            Assert.Equal(SET.transLan.Length, SET.transShort.Length);
            Assert.True(SET.transFromLan.Length <= SET.transShort.Length);
            // 默认划词翻译为英译中，custom 模式下源语言直接与 "en" 比较
            Assert.Equal("en", SET.transShort[1]);
            Assert.Equal("zh-Hans", SET.transShort[0]);
            Assert.Equal("中文", SET.transFromLan[0]);
        }

        [Fact]
        public void SymbolModes_MatchTheStringsTheTypingCodeCompares()
        {
            Assert.Contains("\u2F83动省略句末句号", SET.smartCh);
            Assert.Contains("空格代替所有标点", SET.smartCh);
            Assert.Contains("智能添加完整标点", SET.smartCh);
        }

        [Fact]
        public void IsSupport_OnlyChineseAndEnglish()
        {
            Assert.True(SET.IsSupport(Detected("zh-Hans")));
            Assert.True(SET.IsSupport(Detected("en")));
            Assert.False(SET.IsSupport(Detected("ja")));
            Assert.False(SET.IsSupport(new XaTranslate()));
        }

        static XaTranslate Detected(string language)
        {
            return new XaTranslate { data = new XaData { language = language } };
        }

        [Fact]
        public void GetDpi_ListFirmwareHasFourStepsOthersTheSlider()
        {
            Assert.Equal(new[] { "1200", "1800", "2400", "4000" }, SET.GetDpi("4.12"));
            string[] slider = SET.GetDpi("4.15");
            Assert.Equal(17, slider.Length);
            Assert.Equal("800", slider[0]);
            Assert.Equal("4000", slider[16]);
        }

        [Fact]
        public void GetIndex_FindsInArraysAndListsAndIsMinusOneWhenMissing()
        {
            Assert.Equal(2, SET.GetIndex(SET.searchEngine, "谷歌"));
            Assert.Equal(1, SET.GetIndex(new List<string> { "a", "b" }, "b"));
            Assert.Equal(-1, SET.GetIndex(SET.searchEngine, "无"));
        }

        [Fact]
        public void WeatherPhenomena_NamesEveryCode()
        {
            Assert.Equal(SET.WeatherPhenomenaCode.Length, SET.WeatherPhenomena.Length);
            Assert.Equal("晴", SET.WeatherPhenomena[SET.GetIndex(SET.WeatherPhenomenaCode, "0")]);
            Assert.Equal("雨", SET.WeatherPhenomena[SET.GetIndex(SET.WeatherPhenomenaCode, "301")]);
        }

        [Fact]
        public void SkillExamples_OnePerPanelWithQueries()
        {
            Assert.Equal(24, SET.skillType.Length);
            Assert.Equal(SET.skillType.Length, SET.skillQuery.Length);
            Assert.All(SET.skillQuery, q => Assert.True(q.Length >= 2));
        }
    }

    public class KeyUtilsTests
    {
        static readonly string Ctrl = "162", Alt = "164", Shift = "160", RShift = "161", Win = "91";

        [Fact]
        public void CombKeyParas_PutsModifiersInTheirSlotsAndTheKeyInSlot7()
        {
            byte[] paras = KeyUtils.CombKeyParas(new[] { "65", Ctrl });
            Assert.Equal(new byte[] { 0xE0, 0, 0, 0, 0, 0, 0, 0x04 }, paras);
            Assert.Equal("Ctrl+A", KeyUtils.CombStrParas(paras));
        }

        [Fact]
        public void CombStrParas_OrdersCtrlAltShiftWinThenKey()
        {
            byte[] paras = KeyUtils.CombKeyParas(new[] { "34", Shift, Win, Alt, Ctrl });
            Assert.Equal("Ctrl+Alt+Shift+Win+Page Down", KeyUtils.CombStrParas(paras));
        }

        [Fact]
        public void ModifiersOnly_LeaveSlot7EmptyAndRightKeysHaveOwnCodes()
        {
            byte[] paras = KeyUtils.CombKeyParas(new[] { RShift });
            Assert.Equal(0, paras[7]);
            Assert.Equal(0xE5, paras[2]);
            Assert.Equal("Shift", KeyUtils.CombStrParas(paras));
        }

        [Fact]
        public void KeyTable_NamesSupportedKeysAndIsNullForOthers()
        {
            Assert.Equal("NumPad+", KeyUtils.KeyTable("107", 0, 7)[2]);
            Assert.Equal("Delete", KeyUtils.KeyTable("46", 0, 7)[2]);
            Assert.Null(KeyUtils.KeyTable("65", 0, 3));
            Assert.Null(KeyUtils.KeyTable("255", 0, 7));
            Assert.Equal(new byte[8], KeyUtils.CombKeyParas(new[] { "255" }));
        }

        [Fact]
        public void ButtonFunctions_OfferTheCustomShortcut()
        {
            Assert.Contains("自定义快捷键", KeyUtils.GetRollerAble("4.12"));
        }
    }

    public class SignUtilTests
    {
        const string Date = "Mon, 01 Jan 2024 00:00:00 GMT";

        [Fact]
        public void GetAuth_IsAppIdColonBase64Sha256()
        {
            string auth = SignUtil.GetAuth("app", "appId=app&text=hi", Date);
            Assert.StartsWith("app:", auth);
            Assert.Equal(32, Convert.FromBase64String(auth.Substring(4)).Length);
        }

        [Fact]
        public void GetAuth_DependsOnParametersAndDateButNotTheirOrder()
        {
            string auth = SignUtil.GetAuth("app", "appId=app&lang=zh&text=hi", Date);
            Assert.Equal(auth, SignUtil.GetAuth("app", "text=hi&appId=app&lang=zh", Date));
            Assert.NotEqual(auth, SignUtil.GetAuth("app", "appId=app&lang=zh&text=ho", Date));
            Assert.NotEqual(auth, SignUtil.GetAuth("app", "appId=app&lang=zh&text=hi", "Tue, 02 Jan 2024 00:00:00 GMT"));
        }

        [Fact]
        public void GetUUID_IsNew32HexEachTime()
        {
            string id = SignUtil.GetUUID();
            Assert.Matches("^[0-9a-f]{32}$", id);
            Assert.NotEqual(id, SignUtil.GetUUID());
        }
    }

    public class JsonModelTests
    {
        [Fact]
        public void XaTranslate_ReadsStatusAndData()
        {
            XaTranslate tr = JsonConvert.DeserializeObject<XaTranslate>(
                "{\"status\":{\"code\":\"200\",\"message\":\"ok\"},\"data\":{\"result\":\"你好\",\"language\":\"en\",\"prob\":0.98}}");
            Assert.Equal("200", tr.status.code);
            Assert.Equal("你好", tr.data.result);
            Assert.Equal("en", tr.data.language);
            Assert.Equal(0.98f, tr.data.prob);
        }

        [Fact]
        public void XaTranslate_FromHttpResultKeepsStatusAndAddress()
        {
            XaTranslate tr = new XaTranslate(new HttpResult { m_StatusCode = "200", m_StatusDescription = "OK", m_Uri = "http://h5/" });
            Assert.Equal("200", tr.status.code);
            Assert.Equal("http://h5/", tr.data.result);
        }

        [Fact]
        public void OtaMsg_ReadsCodeAndPackages()
        {
            OtaMsg msg = JsonConvert.DeserializeObject<OtaMsg>("{\"code\":0,\"data\":[{\"url\":\"http://x/a.bin\",\"fileMD5\":\"m\"}]}");
            Assert.Equal(0, msg.code);
            Assert.Equal("a.bin", msg.data[0].getUrlName());
        }

        [Fact]
        public void UserInfo_RoundTripKeepsItsListsWithoutDoublingExamples()
        {
            UserInfo user = new UserInfo("u1") { topSize = 1 };
            user.clipboards.Add("a.png");
            user.examples[2] = false;
            UserInfo back = JsonConvert.DeserializeObject<UserInfo>(JObject.FromObject(user).ToString());
            Assert.Equal("u1", back.id);
            Assert.Equal(1, back.topSize);
            Assert.Equal(new[] { "a.png" }, back.clipboards);
            Assert.Equal(new[] { true, true, false, true }, back.examples);
        }

        [Fact]
        public void Skill_ReadsTriggerResultsAndStrategy()
        {
            PersonalPlans plans = JsonConvert.DeserializeObject<PersonalPlans>(
                "{\"code\":0,\"result\":{\"count\":1,\"skills\":[{\"id\":\"7\",\"trigger\":{\"op\":\"or\",\"items\":[{\"type\":\"text\",\"value\":\"工作\"}]}," +
                "\"results\":[{\"type\":\"text\",\"value\":\"好的\"}],\"strategy\":\"randomPick\"}]}}");
            Skill skill = plans.result.skills[0];
            Assert.Equal("7", skill.id);
            Assert.Equal("工作", skill.trigger.items[0].value);
            Assert.Equal("text", skill.results[0].type);
            Assert.Equal("randomPick", skill.strategy);
        }

        [Fact]
        public void BuildRequest_SerializesTriggerItemsAndResults()
        {
            string json = JsonConvert.SerializeObject(new Build_Request_JSON("", "private",
                new Train_Trigger("or", new List<Query_Items> { new Query_Items("text", "工作") }),
                new List<result_action> { new result_action { type = "localexec", value = "{}" } }, "default", 1));
            JObject o = JObject.Parse(json);
            Assert.Equal("or", (string)o["trigger"]["op"]);
            Assert.Equal("工作", (string)o["trigger"]["items"][0]["value"]);
            Assert.Equal("localexec", (string)o["results"][0]["type"]);
        }
    }

    public class HookStructTests
    {
        [Fact]
        public void MouseHookStruct_ReadsThePointFromHookMemory()
        {
            IntPtr p = Marshal.AllocHGlobal(32);
            try
            {
                Marshal.WriteInt32(p, 0, 120);
                Marshal.WriteInt32(p, 4, -40);
                MouseHookStruct s = (MouseHookStruct)Marshal.PtrToStructure(p, typeof(MouseHookStruct));
                Assert.Equal(120, s.pt.x);
                Assert.Equal(-40, s.pt.y);
            }
            finally
            {
                Marshal.FreeHGlobal(p);
            }
        }
    }
}
