using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;//interface com
using System.Diagnostics;
namespace taldevo.ui
{
    /// <summary>
    /// js 执行 c# 代码
    /// </summary>
    [ComVisible(true)]
    public class ScriptEvent
    {
        /*
         * js 脚本通过 ExecuteTag 调用不同的方法
         * */
        public void ExecuteTag(int tag)
        {
            // Numbering starts at 1 here, so tag 0 or anything above 3 is ignored without error.
            switch (tag)
            {
                // Each case hands the address to Process.Start, which opens it in the default
                // browser rather than inside the app.
                case 1://注册
                    Process.Start(registUrl);
                    break;
                case 2://忘记密码
                    Process.Start(fogetPsUrl);
                    break;
                // Opens a help page for problems receiving the verification code, not a code
                // request itself.
                case 3://获取验证码
                    Process.Start(codeUrl);
                    break;
            }
        }
        /// <summary>
        /// 注册
        /// </summary>
        private string registUrl = "https://account.brand.example/pass/register";
        /// <summary>
        /// 忘记密码
        /// </summary>
        private string fogetPsUrl = "https://account.brand.example/pass/forgetPassword";
        /// <summary>
        ///  获取验证码问题
        /// </summary>
        private string codeUrl = "https://static.account.brand.example/html/faq/zh_CN/faqSMSerror.html";
    }
}
