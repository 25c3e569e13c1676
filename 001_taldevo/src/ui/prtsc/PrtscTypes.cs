namespace taldevo.ui.prtsc
{
    /// <summary>
    /// 绘图工具；None 与 Null 同值：都表示未选工具（拖动即移动选区）
    /// </summary>
    public enum Tool
    {
        Null,
        None = Null,
        Rectangle,
        Ellipse,
        Arrow,
        Pen,
        Text,
        Mosaic
    }

    /// <summary>
    /// 选区内元素当前的操作
    /// </summary>
    public enum Operate
    {
        Null,
        Click,
        Move,
        Zoom,
        ZoomFather,
        SizeColor
    }

    /// <summary>
    /// 撤销栈中的命令类型
    /// </summary>
    public enum Cmd
    {
        INVALID,
        Add,
        Delete,
        Move,
        Select,
        Zoom,
        SizeColor
    }

    /// <summary>
    /// 选区的拖动方向；控制点名称含 Left/Right/Top/Bottom，None 与 Null 同值
    /// </summary>
    public enum Direction
    {
        Null,
        None = Null,
        UnStart,
        Move,
        Left,
        Top,
        Right,
        Bottom,
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }

    /// <summary>
    /// 调色板颜色，顺序同 SizeColorBar.ColorBars
    /// </summary>
    public enum DefaultColor
    {
        Red,
        Yellow,
        Blue,
        Green,
        Black,
        Gray,
        White
    }

    /// <summary>
    /// 属性栏样式：线宽+颜色、字号+颜色、仅线宽
    /// </summary>
    public enum Bar
    {
        SizeColor,
        FontColor,
        Size
    }

    /// <summary>
    /// 箭头的起点、终点控制点
    /// </summary>
    public enum Arrow
    {
        Start,
        End
    }

    public interface ISelectable
    {
        bool IsSelected { get; set; }
    }

    /// <summary>
    /// 范围（左上右下）；无参构造为空范围，任何 ResetLimit 都会把它撑开
    /// </summary>
    public class Limit
    {
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }

        public Limit() : this(double.MaxValue, double.MaxValue, double.MinValue, double.MinValue)
        {
        }

        public Limit(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
    }

    /// <summary>
    /// 已注册元素的名称及其范围
    /// </summary>
    public class NameAndLimit
    {
        public string Name { get; }
        public Limit Limit { get; set; }

        public NameAndLimit(string name, Limit limit)
        {
            Name = name;
            Limit = limit;
        }
    }
}
