namespace taldevo
{
    /// <summary>
    /// 翻译、语种识别、标点接口的返回值：status.code 为 "200" 时 data 有效(result 译文，language/prob 语种及其概率)
    /// </summary>
    public class XaTranslate
    {
        public XaStatus status;
        public XaData data;

        public XaTranslate()
        {
        }

        /// <summary>
        /// h5web(GET) 只取响应头：状态码与说明进 status，最终地址进 data.result
        /// </summary>
        public XaTranslate(HttpResult response)
        {
            status = new XaStatus { code = response.m_StatusCode, message = response.m_StatusDescription };
            data = new XaData { result = response.m_Uri };
        }
    }
}
