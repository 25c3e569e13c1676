namespace taldevo.Properties
{
    /// <summary>
    /// 强类型资源类：三份协议文本（Properties 下的 HTML 文件）
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCode()]
    [global::System.Runtime.CompilerServices.CompilerGenerated()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("taldevo.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>隐私政策</summary>
        internal static string PrivacyPolicy => ResourceManager.GetString("PrivacyPolicy");

        /// <summary>用户协议</summary>
        internal static string UserAgreement => ResourceManager.GetString("UserAgreement");

        /// <summary>用户体验改善计划</summary>
        internal static string UserPlan => ResourceManager.GetString("UserPlan");
    }
}
