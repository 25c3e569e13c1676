/*
 * Gives COM callers one entry point that opens one of three fixed account web pages, chosen by
 * number, through Utils.OpenWebStart.
 */
using System.Runtime.InteropServices;
using System.Windows;

namespace taldevo
{
    [ComVisible(true)]
    public class ScriptEvent
    {
        private string registUrl = "https://account.example/pass/register";
        private string fogetPsUrl = "https://account.example/pass/forgetPassword";
        private string codeUrl= "https://static.account.example/html/faq/zh_CN/faqSMSerror.html";

        /// <summary>
        /// Tag 1 opens the registration page, 2 the password reset page and 3 the SMS code help
        /// page; any other value does nothing.
        /// </summary>
        public void ExecuteTag(int tag)
        {
            switch (tag)
            {
                case 1:
                    {
                        Utils.OpenWebStart(registUrl);
                        break;
                    }
                case 2:
                    {
                        Utils.OpenWebStart(fogetPsUrl);
                        break;
                    }
                case 3:
                    {
                        Utils.OpenWebStart(codeUrl);
                        break;
                    }
            }
        }
    }
}
