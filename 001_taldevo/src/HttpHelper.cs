/*
 * Static helpers that send the application's outbound HTTP calls: login URL building, user-info
 * and signature fetches, a native connectivity check, raw and authorized downloads, update-package
 * queries, translation and punctuation requests, and skill and device-list calls. Each request
 * method joins a base address from App with its own path or query, sends through either WebRequest
 * or a RestSharp RestClient, and turns the response body into a model type with Json.NET. Most
 * methods catch exceptions and return null, false or an empty string, so callers must treat those
 * values as failure. Many methods set ServicePointManager properties before sending; these are
 * process-wide, so they also apply to every later request in the process.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;

namespace taldevo
{
    /// <summary>
    /// Holds no instance state. Its only shared state is the process-wide ServicePointManager
    /// settings and the static configuration read from App.
    /// </summary>
    public class HttpHelper
    {
        #region 小爱
        public static string getLoginUrl(string deviceid)
        {
            // The appended text starts with "&", so App.mi_login is expected to already carry a
            // query part. The state value is the SHA-1 of "d=" plus the device id, so the same
            // device always gets the same state and a returned state can be checked by recomputing
            // it.
            return App.mi_login + "&redirect_uri=http://voice-mouse.example&client_id=YOUR_APP_ID&device_id=" + deviceid + "&state=" + Utils.sha1("d=" + deviceid) + "&_locale=zh_CN&skip_confirm=false&_bannerBiz=aiService";
        }
        /// <summary>
        /// 获取登录的个人信息
        /// </summary>
        /// <param name="token"></param>
        public static XaUserInfo userInfo(string token)
        {
            try
            {
                // Rewrites a "key:value,key:value" token string into a JSON object. For example,
                // "app_id:5,access_token:abc" becomes app_id":"5","access_token":"abc and is then
                // wrapped as {"app_id":"5","access_token":"abc"}. A space turns the word before it
                // into a key with an empty value, so "a b:c" gives {"a":"","b":"c"}. The space
                // replacement inserts ":" and ",", so it must run last or the earlier replacements
                // would split its output again. Values that contain ":", "," or spaces cannot pass
                // through intact.
                token = token.Replace(":", "\":\"").Replace(",", "\",\"").Replace(" ", "\":\"\",\"");
                token = "{\"" + token + "\"}";
                // Only app_id and access_token are read from the parsed token.
                XaToken t = JsonConvert.DeserializeObject<XaToken>(token);
                // These settings apply process-wide. They disable the Expect: 100-continue
                // handshake and allow TLS 1.0 to 1.2 for this request and for any request sent
                // later.
                ServicePointManager.Expect100Continue = false;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                // GetResponse throws WebException on a non-success HTTP status. The catch below
                // logs it, and the method then returns null.
                WebResponse response = WebRequest.Create(App.mi_userinfo + t.app_id + "&token=" + t.access_token).GetResponse();
                Stream s = response.GetResponseStream();
                string str = "";
                if (s != null)
                {
                    using (StreamReader reader = new StreamReader(s, Encoding.UTF8))
                    {
                        str = reader.ReadToEnd();
                        reader.Close();
                    }
                }
                response.Close();
                // The raw body is logged before parsing, so a reply that fails to deserialize can
                // still be inspected in the log.
                App.Info(str);
                return JsonConvert.DeserializeObject<XaUserInfo>(str);
            }
            catch (Exception err)
            {
                App.Error(err.Message);
            }
            return null;
        }
        /// <summary>
        /// 获取签名
        /// </summary>
        /// <param name="deviceid"></param>
        public static string getSing(string deviceid)
        {
            try
            {
                ServicePointManager.Expect100Continue = false;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                // The device id is appended as-is to App.moer_sign, so that address must end where
                // the id belongs.
                WebResponse response = WebRequest.Create(App.moer_sign + deviceid).GetResponse();
                Stream s = response.GetResponseStream();
                string str = "";
                if (s != null)
                {
                    using (StreamReader reader = new StreamReader(s, Encoding.UTF8))
                    {
                        str = reader.ReadToEnd();
                        reader.Close();
                    }
                }
                response.Close();
                // Only the sign field of the reply is returned. Any failure, from the request or
                // from parsing, is swallowed without logging, and the method returns null.
                return JsonConvert.DeserializeObject<XaSing>(str).sign;
            }
            catch (Exception)
            {
            }
            return null;
        }
        #endregion

        /// <summary>
        /// P/Invoke into the Windows WinINet library. It fills Description with connection flags
        /// and returns whether the machine reports a connection.
        /// </summary>
        [DllImport("wininet.dll")]
        public extern static bool InternetGetConnectedState(out int Description, int ReservedValue);

        /// <summary>
        /// Bit flags tested against the Description value from InternetGetConnectedState.
        /// </summary>
        public const int NET_CONNECT_MODEM = 0X01;
        public const int NET_CONNECT_LAN = 0X02;
        public const int NET_CONNECT_PROXY = 0X04;
        const int NET_INTERNET_RAS = 0X08;
        public const int NET_CONNECT_OFFLINE = 0X14;
        public const int NET_CONNECT_CONFIGURED = 0X40;
        /// <summary>
        /// Returns true only when the native call succeeds and at least one of the modem, LAN,
        /// proxy or configured bits is set. The 0x08 RAS bit is not tested. For example, a flag
        /// value of 0x12 has the LAN bit (0x02) set and returns true. A value of 0x10 matches none
        /// of the tested bits, so the method logs "NET:16-0-0-0-0" and returns false.
        /// </summary>
        public static bool isNet()
        {
            int I_Desc = 0;
            if (InternetGetConnectedState(out I_Desc, 0))
            {
                if ((I_Desc & HttpHelper.NET_CONNECT_MODEM) != 0)
                    return true;
                else if ((I_Desc & HttpHelper.NET_CONNECT_LAN) != 0)
                    return true;
                else if ((I_Desc & HttpHelper.NET_CONNECT_PROXY) != 0)
                    return true;
                else if ((I_Desc & HttpHelper.NET_CONNECT_CONFIGURED) != 0)
                    return true;
                else
                App.Debug("NET:" + ((I_Desc & HttpHelper.NET_CONNECT_OFFLINE)) + "-" + (I_Desc & HttpHelper.NET_CONNECT_MODEM) + "-" + (I_Desc & HttpHelper.NET_CONNECT_LAN) + "-" + (I_Desc & HttpHelper.NET_CONNECT_PROXY) + "-" + (I_Desc & HttpHelper.NET_CONNECT_CONFIGURED));
                
            }
            // This is reached when the native call returns false, which is not logged, or when
            // none of the tested bits is set.
            return false;
        }

        /// <summary>
        /// Downloads the whole body of url into a byte array. It returns null on any exception, and
        /// an empty array when the body is empty.
        /// </summary>
        public static byte[] GetStream(string url)
        {
            try
            {
                ServicePointManager.Expect100Continue = false;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                using (Stream s = WebRequest.Create(url).GetResponse().GetResponseStream())
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        byte[] b = new byte[1024];
                        int r = 0;
                        // Stream.Read returns 0 only at the end of the stream, so the loop copies
                        // every chunk of up to 1024 bytes until the body ends.
                        while ((r = s.Read(b, 0, b.Length)) != 0)
                        {
                            ms.Write(b, 0, r);
                        }
                        return ms.ToArray();
                    }
                }
            }
            catch (Exception)
            {

            }
            return null;
        }
        /// <summary>
        /// Same download as the overload above, but sends auth verbatim as the Authorization
        /// header.
        /// </summary>
        public static byte[] GetStream(string url, string auth)
        {
            try
            {
                ServicePointManager.Expect100Continue = false;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                WebRequest w = WebRequest.Create(url);
                w.Headers.Add("Authorization", auth);
                using (Stream s = w.GetResponse().GetResponseStream())
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        byte[] b = new byte[1024];
                        int r = 0;
                        while ((r = s.Read(b, 0, b.Length)) != 0)
                        {
                            ms.Write(b, 0, r);
                        }
                        return ms.ToArray();
                    }
                }
            }
            catch (Exception)
            {

            }
            return null;
        }
        /// <summary>
        /// 授权访问URL
        /// </summary>
        /// <param name="url"></param>
        /// <param name="auth"></param>
        /// <returns></returns>
        public static string GetAuthUrl(string url, string auth)
        {
            WebResponse response = null;
            try
            {
                ServicePointManager.Expect100Continue = false;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                WebRequest w = WebRequest.Create(url);
                w.Timeout = 5 * 1000;
                w.Headers.Add("Authorization", auth);
                response = w.GetResponse();
                // The WebResponse is serialized to JSON and read back as HttpResult. This only
                // works when HttpResult's member names match the names Json.NET writes for the
                // response object.
                HttpResult response1 = JsonConvert.DeserializeObject<HttpResult>(JsonConvert.SerializeObject(response));
                response.Close();
                // The comparison is exact and case-sensitive, so any other description yields
                // null.
                if ("OK".Equals(response1.m_StatusDescription))
                {
                    return response1.m_Uri;
                }
            }
            catch (Exception e)
            {
                App.Debug("[URL ERROR] [" + e.Message + "]");
            }
            if (response != null)
            {
                response.Close();
            }
            return null;
        }
        /// <summary>
        /// Returns the open response stream of an authorized GET. On success the response is left
        /// open because the stream depends on it, so the caller owns the stream and must dispose it
        /// to release the connection. On failure it returns null.
        /// </summary>
        public static Stream GetAuthStream(string url, string auth)
        {
            WebResponse response = null;
            try
            {
                ServicePointManager.Expect100Continue = false;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                WebRequest w = WebRequest.Create(url);
                w.Headers.Add("Authorization", auth);
                response = w.GetResponse();
                return response.GetResponseStream();
            }
            catch (Exception e)
            {
                App.Debug("[URL AUTH ERROR] [" + e.Message + "]");
            }
            if (response != null)
            {
                response.Close();
            }
            return null;
        }
        /// <summary>
        /// 获取最新升级包信息
        /// </summary>
        /// <param name="auth"></param>
        /// <param name="appVersion"></param>
        /// <param name="Type"></param>
        /// <param name="deviceid"></param>
        /// <returns></returns>
        public static OtaMsg GetOtaPackMsg(string auth, string appVersion, string Type, string deviceid)
        {
            try
            {
                var client = new RestClient(App.otapackUrl);
                var request = new RestRequest(RestSharp.Method.POST);
                request.AddHeader("cache-control", "no-cache");
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("Authorization", auth);
                var Json_string = JsonConvert.SerializeObject(new OtaQuery(appVersion, Type, deviceid));
                request.AddParameter("application/json; charset=utf-8", Json_string, RestSharp.ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);
                var content = Encoding.UTF8.GetString(response.RawBytes);
                App.Debug("update:" + content);
                return JsonConvert.DeserializeObject<OtaMsg>(content);
            }
            catch
            {

            }
            return null;
        }
        /// <summary>
        /// 翻译-V1
        /// </summary>
        /// <param name="form"></param>
        /// <param name="to"></param>
        /// <param name="str"></param>
        /// <param name="requestId"></param>
        public static string HttpTranslate(string form, string to, string str, string requestId)
        {
            try
            {
                ServicePointManager.Expect100Continue = false;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                TranslateQuery tq = new TranslateQuery("YOUR_APP_ID", form, to, str, requestId);
                var client = new RestClient(App.translateUrl + "text");
                // The "R" format gives an RFC 1123 date. The same string is passed to the
                // signature and to the Bratelix-Date header, so the two must come from this one
                // value.
                string date = DateTime.Now.ToString("R");
                // The signature covers tq's parameters and the same date string sent in the
                // Bratelix-Date header, so changing either side alone invalidates the request.
                string auth = SignUtil.GetAuth("YOUR_APP_ID", tq.getParams(), date);
                RestRequest request = new RestRequest(RestSharp.Method.POST);
                request.AddHeader("Path", "/v1/opentranslator");
                request.AddHeader("Bratelix-Date", date);
                request.AddHeader("md5", "YOUR_APP_KEY_MD5");
                request.AddHeader("host", "translator.api.bratelix.net");
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("Authorization", auth);
                var tquestStr = JsonConvert.SerializeObject(tq);
                            request.AddParameter("application/json; charset=utf-8", tquestStr, RestSharp.ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);
                TranslateResult tr = JsonConvert.DeserializeObject<TranslateResult>(Encoding.UTF8.GetString(response.RawBytes));
                if (tr.status == 0)
                {
                    return tr.result;
                }
                
            }
            catch
            {

            }
            return null;
        }
        /// <summary>
        /// Sends a translation-family request chosen by type: 0 translate, 1 language, 2 punctuate,
        /// 3 an H5 GET. Any other value keeps the default translate address. The base domain is
        /// App.proviewDomain when App.isDebug is set, and App.productDomain otherwise. It returns
        /// null on any failure, including a null tq.
        /// </summary>
        public static XaTranslate HttpTranslate(int type,string auth, TranslateQuery tq)
        {
            try
            {
                if (tq == null)
                {
                    return null;
                }
                ServicePointManager.Expect100Continue = false;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                
                string domin = App.isDebug ? App.proviewDomain : App.productDomain;
                string url = domin + App.translateUrl;
                switch (type)
                {
                    case 0:
                        {
                            url = domin + App.translateUrl;
                        }
                        break;
                    case 1:
                        {
                            url = domin + App.translateLanguageUrl;
                        }
                        break;
                    case 2:
                        {
                            url = domin + App.punctuateUrl;
                        }
                        break;
                    case 3:
                        {
                            url = domin + App.translateH5WebUrl;
                            // GET
                            tq.text = HttpUtility.UrlEncode(tq.text, Encoding.UTF8);
                            auth = HttpUtility.UrlEncode(auth, Encoding.UTF8);
                            tq.from = HttpUtility.UrlEncode(tq.from, Encoding.UTF8);
                            tq.to = HttpUtility.UrlEncode(tq.to, Encoding.UTF8);
                            string u = url + "?text=" + tq.text + "&from=" + tq.from + "&to=" + tq.to + "&Authorization=" + auth;
                            WebResponse response = null;
                            HttpResult response1 = null;
                            try
                            {
                                response = WebRequest.Create(u).GetResponse();
                                response1 = JsonConvert.DeserializeObject<HttpResult>(JsonConvert.SerializeObject(response));
                                response.Close();
                                // This logs the response object after Close, so it shows the
                                // response's properties, not its body.
                                App.Debug("response:" + JsonConvert.SerializeObject(response));
                            }
                            catch (Exception e)
                            {
                                App.Debug("et:" + e.Message);
                            }
                            if (response1 != null)
                            {
                                return new XaTranslate(response1);
                            }
                        }
                        // Type 3 always returns here, so it never reaches the RestClient path
                        // below.
                        return null;
                    default:
                        break;
                }
                
                var client = new RestClient(url);
                // The user agent is "mouse_1/" plus the version with its dots removed. For
                // example, version "1.2.3" gives "mouse_1/123".
                client.UserAgent = "mouse_1/" + App.version.Replace(".", "");
                //请求命令
                RestRequest request= SetTranslateRequest(auth,tq);
                // Every path except type 3 ends here, posting the request built by
                // SetTranslateRequest and parsing the UTF-8 body as XaTranslate.
                return JsonConvert.DeserializeObject<XaTranslate>(Encoding.UTF8.GetString(client.Execute(request).RawBytes));
            }
            catch
            {
               
            }
            return null;
        }
        /// <summary>
        /// Builds the POST used by the RestClient path of HttpTranslate, with the Authorization
        /// header and tq serialized to JSON as the body. It sends nothing itself.
        /// </summary>
        public static RestRequest SetTranslateRequest(string auth, TranslateQuery tq)
        {
            RestRequest request = new RestRequest(RestSharp.Method.POST);
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Authorization", auth);
            var tquestStr = JsonConvert.SerializeObject(tq);
            request.AddParameter("application/json; charset=utf-8", tquestStr, RestSharp.ParameterType.RequestBody);
            return request;
        }
        /// <summary>
        /// http请求
        /// </summary>
        /// <param name="url"></param>
        /// <param name="requestData"></param>
        /// <param name="headers"></param>
        /// <param name="isGzip"></param>
        /// <returns></returns>
        public static string HttpPost(string url, Dictionary<string, string> requestData, Dictionary<string, string> headers, bool isGzip)
        {
            string result = "";
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                if (isGzip)
                {
                    request.AutomaticDecompression = DecompressionMethods.GZip;
                }
                //添加请求属性
                foreach (var item in headers)
                {
                    // Content-Type and User-Agent are restricted headers on HttpWebRequest, and
                    // Headers.Add throws for them. They must go through the ContentType and
                    // UserAgent properties, selected by the dictionary keys "ContentType" and
                    // "UserAgent".
                    switch (item.Key)
                    {
                        case "ContentType":
                            request.ContentType = item.Value;
                            break;
                        case "UserAgent":
                            request.UserAgent = item.Value;
                            break;
                        default:
                            request.Headers.Add(item.Key + ": " + item.Value);
                            break;
                    }
                }
                //添加请求正文
                using (StreamWriter sw = new StreamWriter(request.GetRequestStream(), Encoding.UTF8))
                {
                    string strRd = JsonConvert.SerializeObject(requestData);
                    sw.Write(strRd);
                }
                //获得回应流
                using (Stream stream = ((HttpWebResponse)request.GetResponse()).GetResponseStream())
                {
                    using (StreamReader sr = new StreamReader(stream, Encoding.UTF8))
                    {
                        result = sr.ReadToEnd();
                    }
                }
            }
            catch (WebException ex)
            {
                App.Debug("[HTTP EXCEPTION]" + ex.Message);
                // When the server answered with an error status, its body is returned in place of
                // a success body, so the return value alone does not show whether the call
                // succeeded. With no response, such as on a timeout, the result stays an empty
                // string.
                using (Stream stream = (ex.Response as HttpWebResponse)?.GetResponseStream())
                {
                    if (stream != null)
                    {
                        using (StreamReader sr = new StreamReader(stream, Encoding.UTF8))
                        {
                            result = sr.ReadToEnd();
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// 标点符号填充-V1
        /// </summary>
        /// <param name="form"></param>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string AnnoSentence(string form, string str)
        {
            try
            {
                ServicePointManager.Expect100Continue = false;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                AnnoSentenceReq annoSentenceReq = new AnnoSentenceReq("YOUR_APP_ID", form, str, SignUtil.GetUUID());
                
               
                var client = new RestClient(App.translateUrl + "punc");
                string date = DateTime.Now.ToString("R");
                // As in HttpTranslate, the signed date and the Bratelix-Date header must be this
                // same string.
                string auth = SignUtil.GetAuth("YOUR_APP_ID", annoSentenceReq.GetParams(), date);
                RestRequest request = new RestRequest(RestSharp.Method.POST);
                request.AddHeader("Path", "/v1/opentranslator");
                request.AddHeader("Bratelix-Date", date);
                request.AddHeader("md5", "YOUR_APP_KEY_MD5");
                request.AddHeader("host", "translator.api.bratelix.net");
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("Authorization", auth);
                var translateStr = JsonConvert.SerializeObject(annoSentenceReq);
                request.AddParameter("application/json; charset=utf-8", translateStr, RestSharp.ParameterType.RequestBody);
                AnnoSentenceRes response = JsonConvert.DeserializeObject<AnnoSentenceRes>(Encoding.UTF8.GetString(client.Execute(request).RawBytes));
                if (response.status == 0)
                {
                    return response.result;
                }
            }
            catch
            {

            }
            return null;
        }
        #region 米家技能
        /// <summary>
        /// Fetches the device list for a token and returns it with the raw JSON kept in
        /// origin_String. It returns null for a null token, an unparseable reply or any exception,
        /// which is logged.
        /// </summary>
        public static XaMiot Load_Miot_List(string token)
        {
            if (token == null)
                return null;

            try
            {
                XaMiot XaMiot_data;
                // Uses the same key:value-to-JSON rewrite as userInfo, but into a separate
                // variable. The original token string is then still sent unchanged in the
                // Authorization header below.
                string tokenJson = token.Replace(":", "\":\"").Replace(",", "\",\"").Replace(" ", "\":\"\",\"");
                tokenJson = "{\"" + tokenJson + "\"}";
                XaToken t = JsonConvert.DeserializeObject<XaToken>(tokenJson);
                var client = new RestClient(App.trainingPlanUrl + "/deviceList?miotAppID=YOUR_APP_ID&accessToken=" + t.access_token);
                RestRequest request = new RestRequest(RestSharp.Method.GET);
                request.AddHeader("Authorization", token);
                // The timeout is 700 ms, much shorter than most calls here, so a slow server makes
                // the list load fail.
                client.Timeout = 700;
                IRestResponse response = client.Execute(request);
                if (response != null)
                {
                   App.Debug("Load_Miot_List:" + response.Content);
                }
                XaMiot_data = JsonConvert.DeserializeObject<XaMiot>(response.Content);
                if (XaMiot_data != null)
                {
                    // The raw response text is kept alongside the parsed object, so callers can
                    // reach fields the model does not declare.
                    XaMiot_data.origin_String = response.Content;
                    return XaMiot_data;
                }
                return null;
            }
            catch (Exception Error_msg)
            {
                App.Error("Load_Miot_List:" + Error_msg.Message);
                return null;
            }
        }
        /// <summary>
        /// 加载自定义控制模式
        /// </summary>
        public static string Load_Intention_Device(XaMiot_devices_DeviceData device, string Content_Details_str, string token)
        {
            try
            {
                string device_serialize = JsonConvert.SerializeObject(device);

                var client = new RestClient(App.trainingPlanUrl + "/smartmiot/intention/device" +
                    "?device=" + HttpUtility.UrlEncode(device_serialize) + "&contentDetail=" + HttpUtility.UrlEncode(Content_Details_str));
                RestRequest request = new RestRequest(RestSharp.Method.POST);

                request.AddHeader("Authorization", token);
                client.Timeout = 10000;
                IRestResponse response = client.Execute(request);
                if (response != null)
                {
                    App.Debug("Load_Intention_Device_request_List:" + response.Content);
                    return response.Content;
                }
                return null;
            }
            catch (Exception Error_msg)
            {
                App.Error("Load_Intention_Device_request_Error:" + Error_msg.Message);
                return null;
            }
        }
        /// <summary>
        /// 加载技能菜单
        /// </summary>
        public static List<Skill> request_TrainingPlan_List(int status, int lastSkillId, int limit, string token)
        {
            try
            {
                //==================列出所有技能======================
                var client = new RestClient(App.trainingPlanUrl + "/skillsList?status=" + status.ToString() + "&lastSkillId=" + lastSkillId.ToString() + "&limit=" + limit.ToString());
                RestRequest request = new RestRequest(RestSharp.Method.GET);
                request.AddHeader("Authorization", token);
                client.Timeout = 1000;
                IRestResponse response = client.Execute(request);
                if (response != null)
                {
                    App.Debug("request_TrainingPlan_List:" + response.Content);
                    PersonalPlans resultmsg = JsonConvert.DeserializeObject<PersonalPlans>(response.Content);

                    if (resultmsg != null && resultmsg.code == 0 && resultmsg.result != null && resultmsg.result.skills != null)
                    {
                        return resultmsg.result.skills;
                    }
                }
            }
            catch (Exception Error_msg)
            {
                App.Error("request_TrainingPlan_List:" + Error_msg.Message);
            }
            return null;
        }
        /// <summary>
        /// 创建高级技能
        /// </summary>
        public static string request_TrainingPlan_Build(string sid, List<Query_Items> Query_items,
            List<result_action> result_Actions, bool strategy, string token)
        {           
            try
            {
                var client = new RestClient(App.trainingPlanUrl + "/skills/" + sid);
                RestRequest request = new RestRequest(RestSharp.Method.POST);
                client.Timeout = 10000;
                request.AddHeader("Authorization", token);
                var Json_string = JsonConvert.SerializeObject(new Build_Request_JSON(sid, "private", new Train_Trigger("or", Query_items), result_Actions,strategy? "randomPick":"default", 1));
                // The JSON payload is sent as a form body with one field, data, whose value is the
                // URL-encoded JSON.
                request.AddParameter("application/x-www-form-urlencoded; charset=UTF-8", "data=" + HttpUtility.UrlEncode(Json_string), RestSharp.ParameterType.RequestBody);
                var builder = new System.Text.StringBuilder();
                foreach (var param in request.Parameters)
                {
                    // Logs every entry in request.Parameters before sending. In this RestSharp
                    // API, headers added with AddHeader are stored as parameters too.
                    builder.AppendFormat("name:{0}:value:{1}\r\n", param.Name, param.Value);
                }
                App.Debug("[MESSAGE]:" + builder?.ToString());
                IRestResponse response = client.Execute(request);
                if (response != null)
                {
                    App.Debug("request_TrainingPlan_Build:" + response.Content);
                    return response.Content;                              
                }
            }
            catch (Exception Error_msg)
            {
                App.Debug("request_TrainingPlan_Build:" + Error_msg.Message);
            }
            return null;
        }
        /// <summary>
        /// Deletes the skills named in sidlist, which goes into the query unencoded. It returns
        /// true only when the reply text contains "code":0, and false for any other reply or any
        /// exception.
        /// </summary>
        public static bool request_TrainingPlan_Delete(string sidlist, string token)
        {
            try
            {
                //删除技能
                var client = new RestClient(App.trainingPlanUrl + "/skillsList?sidList=" + sidlist);

                client.Timeout = 10000;
                RestRequest request = new RestRequest(RestSharp.Method.DELETE);
                request.AddHeader("Authorization", token);
                IRestResponse response = client.Execute(request);
                if (response != null)
                {
                    App.Debug("request_TrainingPlan_Delete:" + response.Content);
                    // Success is found by substring match, so the reply must write code:0 with no
                    // space, as in {"code":0}. A reply of {"code": 0} returns false.
                    if (response.Content.Contains("\"code\":0"))
                    {
                        return true;
                    }
                    else
                        return false;
                }
            }
            catch (Exception Error_msg)
            {
                App.Debug("request_TrainingPlan_Delete:" + Error_msg.Message);
            }
            return false;
        }
        #endregion
    }
}
