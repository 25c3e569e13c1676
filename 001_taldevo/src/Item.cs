using System.Windows;
using System.Windows.Media;

namespace taldevo
{
    /// <summary>
    /// 卡片列表行的数据，XAML 通过 {Binding} 读取，故全部为属性
    /// </summary>
    public class Item
    {
        public int Index { get; set; }
        public int Tag { get; set; }
        public string MainTitle { get; set; }
        public string SubTitle { get; set; }
        public string V { get; set; }
        public string V2 { get; set; }
        public string K { get; set; }
        public string K2 { get; set; }
        public string Icons { get; set; }
        public string Icons2 { get; set; }
        public ImageSource Icon { get; set; }
        public ImageSource Icon2 { get; set; }
        public string Aqi { get; set; }
        public string Week { get; set; }
        public string Temperatures { get; set; }
        public string Score { get; set; }
        public string Status { get; set; }
        public Thickness M { get; set; }
        public Thickness M2 { get; set; }
        public Visibility Visibility { get; set; }
        public Visibility Visibility2 { get; set; }
        public Visibility Visibility3 { get; set; }
        public Visibility Visibility4 { get; set; }
    }
}
