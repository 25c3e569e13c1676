/*
 * Describes one tile in a four-column shortcut grid, with its form, type, title, icon, colour and
 * position. The title-based constructor maps known titles to icon names and fixes form to
 * "Shortcut" and type to "Xa". Both building constructors derive the grid cell and the palette
 * colour from the same count.
 */
using System.Windows.Forms;

namespace taldevo
{
    public class ShortcutViewBuild
    {
        /// <summary>
        /// The id argument is stored in type.
        /// </summary>
        public ShortcutViewBuild(string id, string form, string name, string icon, int count)
        {
            this.form = form;
            this.type = id;
            this.title = name;
            this.icon = icon;
            setXY(count);
            setColor(count);
        }

        /// <summary>
        /// Leaves every field unset and isNew false.
        /// </summary>
        public ShortcutViewBuild()
        {
            

        }

        public string form;
        public string type;
        public string title;
        public string icon;
        public string color;
        public int x;
        public int y;


        public bool isNew = false;
        public ShortcutViewBuild(string title, int count)
        {
            this.form = "Shortcut";
            this.type = "Xa";
            this.title = title;
            // A title not listed here leaves icon null.
            switch (title)
            {
                case "添加":
                    icon = "add";
                    break;
                case "睡眠":
                    icon = "standby";
                    break;
                case "关机":
                    icon = "shutdown";
                    break;
                case "便笺":
                    icon = "note";
                    break;
                case "记事本":
                    icon = "notepad";
                    break;
                case "计算器":
                    icon = "counter";
                    break;
                case "我的电脑":
                       icon = "computer";
                    break;
                case "控制面板":
                    icon = "control";
                    break;
                case "截图":
                    icon = "prtsc";
                    break;
                case "划词翻译":
                    icon = "translate";
                    break;
                case "划词搜索":
                    icon = "search";
                    break;
                case "剪贴板":
                    icon = "cutclip";
                    break;
                case "天气":
                    icon = "weather";
                    break;
                case "限行":
                    icon = "traffic";
                    break;
                case "回收站":
                    icon = "RecycleBin";
                    break;
                case "OCR":
                    icon = "ocr";
                    break;
                case "蓝牙":
                    icon = "BlueTooth";
                    break;
                case "卸载软件":
                    icon = "Uninstall";
                    break;
                case "新闻":
                    icon = "News";
                    break;
                case "电台":
                    icon = "FM";
                    break;
                case "笑话":
                    icon = "Joke";
                    break;

            }
            // "添加" gets a fixed colour instead of a palette entry.
            if (title == "添加")
            {
                color = "#1A2b8dff";
            } else
            {
                setColor(count);
            }
            
            setXY(count);
        }
        /// <summary>
        /// Only form, type, title and icon are copied; colour, position and isNew keep their
        /// current values.
        /// </summary>
        public void reset(ShortcutViewBuild sv)
        {
            this.form = sv.form;
            this.type = sv.type;
            this.title = sv.title;
            this.icon = sv.icon;
        }

        /// <summary>
        /// Index 9 gives x = 9 % 4 = 1 and y = (9 - 1) / 4 = 2, so indexes fill rows left to right.
        /// </summary>
        public void setXY(int ixdex)
        {
            x = ixdex % 4;
            y = (ixdex - (ixdex % 4)) / 4;
        }

        private void setColor(int count)
        {
            string[] color_list = { "#2D8CFF", "#00CD9A", "#F39B3C", "#E96759", "#E9597A", "#00A9ED", "#41B965" };
            // The colour cycles through seven entries, so count 9 picks index 2, "#F39B3C".
            color = color_list[count % 7];
        }
    }

    

    

}
