/*
 * Displays one trained voice command as a grid showing the query text and one TrainView_SubGrid
 * row per action. It is built either from a Skill or from one of four built-in examples chosen by
 * index. Tag holds the Skill or the index and is passed back through onTrinViewClick. Wheel events
 * at the scroll limits raise onTrinViewRoll, so the parent can scroll instead.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;


namespace taldevo.ui
{
    /// <summary>
    /// TrainView_MainGrid.xaml 的交互逻辑
    /// </summary>
    public partial class TrainView_MainGrid : Grid
    {
        public delegate void OnTrinViewClick(String evt, Object obj);
        public delegate void OnTrinViewRoll(int rollDistance);

        public event OnTrinViewClick onTrinViewClick;
        public event OnTrinViewRoll onTrinViewRoll;

        //用于显示数据
        public TrainView_MainGrid(Skill Skill)
        {
            InitializeComponent();
            // Listeners of onTrinViewClick receive this Tag, so they get the Skill here and an int
            // index for the examples.
            this.Tag = Skill;
            planBackground.Tag = "new";

            //对Grid进行赋值;
            foreach (result_action result in Skill.results)
            {
                // Result types other than "text", "localexec" and "miotV2" add no row. A "text"
                // result is shown with type "0".
                if (result.type == "text")
                {
                    TrainView_SubGrid subGrid = new TrainView_SubGrid("0", result.value);
                    this.exeGrid.Children.Add(subGrid);
                    this.exeGrid.RowDefinitions.Add(new RowDefinition());
                    // Each action adds one child and one row, so Children.Count - 1 is the row of
                    // the child just added.
                    Grid.SetRow(subGrid, exeGrid.Children.Count - 1);
                }
                else if (result.type == "localexec")
                {
                    // A quoted value has its outer quotes removed and \" turned into " before
                    // deserializing; for example "{\"exectype\":\"1\"}" becomes {"exectype":"1"}.
                    Value_in_result_action value_result;

                    //万一别的技能类型，传入的类型不是标准双引号
                    if (result.value.StartsWith("\"") &&  result.value.EndsWith("\""))
                        value_result = JsonConvert.DeserializeObject<Value_in_result_action>(result.value.Substring(1, result.value.Length - 2).Replace(@"\""", "\""));
                    else
                        value_result = JsonConvert.DeserializeObject<Value_in_result_action>(result.value);
                    // Only exectype "1" is unescaped; every other type is shown as stored.
                    if (value_result.exectype=="1")
                    {
                        //20210820,自定义语音执行，还原特殊字符，例如\r\n是换行符。
                        value_result.execvalue = Regex.Unescape(value_result.execvalue);
                    }
                    TrainView_SubGrid subGrid = new TrainView_SubGrid(value_result.exectype, value_result.execvalue);
                    this.exeGrid.Children.Add(subGrid);
                    this.exeGrid.RowDefinitions.Add(new RowDefinition());
                    Grid.SetRow(subGrid, exeGrid.Children.Count - 1);
                }
                else if (result.type == "miotV2")
                {
                    // Only the first intention and its first device are shown, as "name/query"
                    // with type "5".
                    List<XaMiot_Device_Intention> xaMiot = JsonConvert.DeserializeObject<List<XaMiot_Device_Intention>>(result.value);
                    TrainView_SubGrid subGrid = new TrainView_SubGrid("5", xaMiot[0].to_operate_alias_devices[0].name +"/"+ xaMiot[0].query);
                    this.exeGrid.Children.Add(subGrid);
                    this.exeGrid.RowDefinitions.Add(new RowDefinition());
                    Grid.SetRow(subGrid, exeGrid.Children.Count - 1);
                }
            }

            String searchText = "";
            // Trigger values are joined with "/", so items "A" and "B" show as "A/B".
            for(int i=0 ; i<Skill.trigger.items.Count ;i++  )
            {
                String str = Skill.trigger.items[i].value;
                searchText += (i == 0 ? str: "/" + str);
            }
            queryText.Text=searchText;
        }

        //用于显示例子
        public TrainView_MainGrid(int index)
        {
            // index picks from query and resultsList, so only 0 to 3 are valid; the edit controls
            // are hidden for examples.
            InitializeComponent();
            this.Tag = index;
            editGrid.Visibility=Visibility.Collapsed;
            String[] query = { "我的收件地址", "进入学习模式", "开启战斗模式", "剁手模式" };
            List<String[][]> resultsList = new List<String[][]>(){ 
                new String[][]{
                    new String[]{"#输入文本#", "示例省示例市示例路1号" }
                },
                new String[][]{
                    new String[]{"#一句话回复#","冲鸭！"},
                    new String[]{"#打开文件#","D:\\学习计划\\网课\\高数.mp4" }
                },
                new String[][]{
                    new String[]{ "#打开软件#", "魔兽世界"}
                },
                new String[][]{
                    new String[]{"#打开网页#","https://www.shop.example" }
                }            
            };
            this.queryText.Text =  query[index];

            //对Grid进行赋值;
            String[][] results= resultsList[index];
            for (int i = 0; i < results.Length; i++)
            {
                // Example rows pass ready-made labels such as "#输入文本#" as the type, and
                // TrainView_SubGrid shows an unknown type as-is.
                TrainView_SubGrid subGrid = new TrainView_SubGrid(results[i][0], results[i][1]);
                this.exeGrid.Children.Add(subGrid);
                this.exeGrid.RowDefinitions.Add(new RowDefinition());
                Grid.SetRow(subGrid, exeGrid.Children.Count - 1);
            }

            Plan_Type_Text.Content = "示例";
        }

        //点击编辑按钮
        private void editButton_Click(object sender, RoutedEventArgs e)
        {
            this.Edit_Popup.IsOpen = !Edit_Popup.IsOpen;
        }

        //点击编辑，点击删除
        private void BtnClick(object sender, EventArgs e)
        {
            // The clicked Grid's Name tells listeners which action was chosen; the popup is closed
            // afterwards.
            onTrinViewClick?.Invoke(((Grid)sender).Name, this.Tag);
            this.Edit_Popup.IsOpen = false;
        }

        #region 方法——滚动鼠标滚轮
        /// <summary>
        /// Scrolling up at the top raises -48. Scrolling down at the bottom, or with nothing to
        /// scroll, raises 48. Otherwise nothing is raised.
        /// </summary>
        public void Scroll_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            //根据上下位置和滚动距离 确定是否滚动
            if (e.Delta > 0 && this.Scroll.VerticalOffset == 0)
            {
                this.onTrinViewRoll?.Invoke(-48);
            }
            // && binds tighter than ||, so this reads as (down and at bottom) or (down and no
            // scrollable height).
            if (e.Delta < 0 && ((this.Scroll.VerticalOffset == this.Scroll.ExtentHeight - Scroll.ActualHeight)) ||
                e.Delta < 0 && this.Scroll.ScrollableHeight <= 0)
            {
                this.onTrinViewRoll?.Invoke(48);
            }
        }
        #endregion


    }
}
