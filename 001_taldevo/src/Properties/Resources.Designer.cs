namespace taldevo.Properties {
    
    
    // 动画帧和天气图标只按名字经 ResourceManager.GetObject 取用，故只生成代码用到的成员
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal Resources() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("taldevo.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Drawing.Icon mouse_dongleConnect {
            get {
                return (global::System.Drawing.Icon)ResourceManager.GetObject("mouse_dongleConnect");
            }
        }
        
        internal static global::System.Drawing.Icon mouse_findDongle {
            get {
                return (global::System.Drawing.Icon)ResourceManager.GetObject("mouse_findDongle");
            }
        }
        
        internal static global::System.Drawing.Icon mouse_Unconnect {
            get {
                return (global::System.Drawing.Icon)ResourceManager.GetObject("mouse_Unconnect");
            }
        }
        
        internal static string PrivacyPolicy {
            get {
                return ResourceManager.GetString("PrivacyPolicy");
            }
        }
        
        internal static string UserAgreement {
            get {
                return ResourceManager.GetString("UserAgreement");
            }
        }
        
        internal static string UserPlan {
            get {
                return ResourceManager.GetString("UserPlan");
            }
        }
    }
}
