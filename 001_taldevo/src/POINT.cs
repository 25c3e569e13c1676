using System.Runtime.InteropServices;

namespace taldevo
{
    /// <summary>
    /// 屏幕坐标；按顺序布局，可作为 MouseHookStruct.pt 按值读出
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class POINT
    {
        public int x;
        public int y;

        public POINT()
        {
        }

        public POINT(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public void setPoint(POINT p)
        {
            x = p.x;
            y = p.y;
        }
    }
}
