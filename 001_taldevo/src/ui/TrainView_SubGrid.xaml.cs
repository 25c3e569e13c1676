/*
 * Shows one action row: exeTEXT holds the action's value, and blueTEXT holds a label chosen from
 * the type code.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace taldevo.ui
{
    /// <summary>
    /// TrainView_SubGrid.xaml 的交互逻辑
    /// </summary>
    public partial class TrainView_SubGrid : Grid
    {
        public TrainView_SubGrid(String type,String exe)
        {
            InitializeComponent();
            exeTEXT.Text = exe;
            // Codes "0" to "6" map to fixed labels. Any other string becomes the label itself,
            // which is how example rows pass ready-made labels.
            switch (type)
            {
                case "0":
                    this.blueTEXT.Text = "#一句话回复#"; break;
                case "1":
                    this.blueTEXT.Text = "#输入文本#"; break;
                case "2":
                    this.blueTEXT.Text = "#打开软件#"; break;
                case "3":
                    this.blueTEXT.Text = "#打开文件#"; break;
                case "4":
                    this.blueTEXT.Text = "#打开网页#"; break;
                case "5":
                    this.blueTEXT.Text = "#智能家居#"; break;
                case "6":
                    this.blueTEXT.Text = "#打开文件夹#"; break;
                default :
                    this.blueTEXT.Text = type; break;
            }
        }
    }
}
