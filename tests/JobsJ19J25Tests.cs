using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Xunit;

namespace taldevo.Tests
{
    public class JobsJ19J25Tests
    {
        // J19：文字请求的回答里的建议按钮，点击时把 send_query 作为 1049 再发给语义服务
        [Fact]
        public void TextQueryAnswer_KeepsSuggestionChipsWithTheirSendQuery()
        {
            string json = "{\"code\":0,\"message\":\"ok\",\"messages\":[" +
                "{\"header\":{\"ns\":\"Template\",\"name\":\"Toast\",\"dialog_id\":\"q\"},\"payload\":{\"text\":\"晴\"}}," +
                "{\"header\":{\"ns\":\"Suggestion\",\"name\":\"ShowContextSuggestions\",\"dialog_id\":\"q\"}," +
                "\"payload\":{\"suggestions\":[{\"query\":\"明天呢\",\"send_query\":\"明天天气怎么样\"}]}}]}";
            bool ok;
            var evts = AsrManager.ToEvents(1000, 200, json, out ok);
            Assert.True(ok);
            Assert.All(evts, e => Assert.Equal(1500, e.Key));
            XaSuggestions chip = ((XaMessage)evts[1].Value).payload.suggestions.Single();
            Assert.Equal("明天呢", chip.query);
            Assert.Equal("明天天气怎么样", chip.send_query);
        }

        // J20：卡片上点的曲目按 play_index 定位，未定位时按 audio_id 查；占位 id 的曲目不更新界面
        [Fact]
        public void PlayList_PicksTheTrackAndSkipsPlaceholders()
        {
            var pm = (PlayerManager)FormatterServices.GetUninitializedObject(typeof(PlayerManager));
            pm.setPlayInfo(new XaMessage
            {
                payload = new XaPayload
                {
                    audio_items = new List<XaAudioItmes>
                    {
                        new XaAudioItmes { item_id = new XaItmeId { audio_id = "audio_id" } },
                        new XaAudioItmes { item_id = new XaItmeId { audio_id = "s1" } },
                        new XaAudioItmes { item_id = new XaItmeId { audio_id = "" } },
                    }
                }
            });
            Assert.Equal(2, pm.GetIndex(new XaItems { play_index = 2, audio_id = "s1" }));
            Assert.Equal(1, pm.GetIndex(new XaItems { play_index = -1, audio_id = "s1" }));
            Assert.True(pm.IsFilter(0));
            Assert.False(pm.IsFilter(1));
            Assert.True(pm.IsFilter(2));
            Assert.False(pm.IsFilter(3));
        }
    }
}
