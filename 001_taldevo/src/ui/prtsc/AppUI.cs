using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace taldevo.ui.prtsc
{
    /// <summary>
    /// 截图窗口的共享状态（PrtscWindow 的 DataContext，最近创建的实例即 Self）
    /// FrameMode：0 隐藏，1 悬停选窗口，2 拖出/调整选区，3 选区已定，4 移动选区，5 使用绘图工具
    /// </summary>
    public class AppUI : INotifyPropertyChanged
    {
        public static AppUI Self { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public AppUI()
        {
            Self = this;
            Init();
        }

        /// <summary>
        /// 回到初始状态：整屏遮罩，无工具，红色，撤销栈为空
        /// </summary>
        public void Init()
        {
            FrameMode = 0;
            MaskLeftWidth = ScreenUtil.ScreenWidth;
            MaskRightWidth = MaskTopWidth = MaskTopHeight = MaskBottomHeight = 0;
            MaxHeight = 0;
            SelectTool = Tool.Null;
            SelectColor = DefaultColor.Red;
            UndoState = Cmd.INVALID;
            SizeShow = RGB = "";
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (Equals(field, value)) { return; }
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private int frameMode;
        public int FrameMode { get { return frameMode; } set { Set(ref frameMode, value); } }

        private double maskLeftWidth, maskRightWidth, maskTopWidth, maskTopHeight, maskBottomHeight;
        public double MaskLeftWidth { get { return maskLeftWidth; } set { Set(ref maskLeftWidth, value); } }
        public double MaskRightWidth { get { return maskRightWidth; } set { Set(ref maskRightWidth, value); } }
        public double MaskTopWidth { get { return maskTopWidth; } set { Set(ref maskTopWidth, value); } }
        public double MaskTopHeight { get { return maskTopHeight; } set { Set(ref maskTopHeight, value); } }
        public double MaskBottomHeight { get { return maskBottomHeight; } set { Set(ref maskBottomHeight, value); } }

        private double magnifierLeft, magnifierTop, sizeLeft, sizeTop;
        public double MagnifierLeft { get { return magnifierLeft; } set { Set(ref magnifierLeft, value); } }
        public double MagnifierTop { get { return magnifierTop; } set { Set(ref magnifierTop, value); } }
        public double SizeLeft { get { return sizeLeft; } set { Set(ref sizeLeft, value); } }
        public double SizeTop { get { return sizeTop; } set { Set(ref sizeTop, value); } }

        private string sizeShow, rgb;
        public string SizeShow { get { return sizeShow; } set { Set(ref sizeShow, value); } }
        public string RGB { get { return rgb; } set { Set(ref rgb, value); } }

        private Tool selectTool;
        public Tool SelectTool { get { return selectTool; } set { Set(ref selectTool, value); } }

        private DefaultColor selectColor;
        public DefaultColor SelectColor { get { return selectColor; } set { Set(ref selectColor, value); } }

        /// <summary>
        /// 拖出选区时的高度
        /// </summary>
        public double MaxHeight { get; set; }
        public bool OcrState { get; set; }
        public Cmd UndoState { get; set; }
    }
}
