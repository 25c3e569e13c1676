using System;
using System.Windows.Forms;
using System.Windows;

namespace taldevo
{
    /// <summary>
    /// Watches the global mouse hook for three triggers: a long right press, a right drag of 50 px,
    /// and a circle drawn with the cursor.
    /// </summary>
    public class ShortcutGlobalHookListener : GlobalHookListener
    {
        private int ALLOWANCE_TINE = 1; //可以允许两次方向不对

        private ShortcutWindow window;

        private ConfManager CFM;
        public POINT pointStartPoint;
        private bool isDown = false;
        private bool isRun = false;
        /// <summary>
        /// Set when a gesture has opened the main window. The next right-button release is then
        /// swallowed instead of replayed.
        /// </summary>
        private bool isFack = false;
        /// <summary>
        /// Set while a right click is being replayed, so the hook lets that synthetic click through
        /// instead of catching it again.
        /// </summary>
        private bool isHoding = false; //短快捷键锁
        private bool isRecording = false;
        private bool isSlopeTimeRuning = false;

        private POINT _1stPoint;
        private POINT _2ndPoint;
        private POINT _3rdPoint;
        private double oldCircleSlope = Double.PositiveInfinity;
        private double newCircleSlope = Double.PositiveInfinity;
        private int DirectionChangeTime;
        public ShortcutGlobalHookListener(ShortcutWindow window)
        {
            this.window = window;
            CFM = ConfManager.Entity();
            GlobalHook.Entity().AddListener(1, this);
        }

        private void ShowMain()
        {
            if(MainWindow.main.isExit)
            {
                return;
            }
            window.ShowMain();
        }

        public override NextType MouseListen(int nCode, int wParam, IntPtr lParam)
        {
            MouseHookStruct hookStruct = (MouseHookStruct)System.Runtime.InteropServices.Marshal.PtrToStructure(lParam, typeof(MouseHookStruct));
            if(CFM == null)
            {
                return NextType.RETURN_NEXT;
            }
            if(isHoding)
            {
                return NextType.RETURN_NEXT;
            }
            // Right button presses and releases are handled here; mouse moves go to the last
            // branch.
            if (nCode > -1 && wParam != GlobalHook.WM_MOUSEMOVE && GlobalHook.GetButton(wParam) == MouseButtons.Right)
            {
                switch (GlobalHook.GetEventType(wParam))
                {
                    case GlobalHook.MouseEventType.MouseDown://右键按下
                        // With both right-button triggers off, the right button passes through
                        // untouched.
                        if (!CFM.conf.xiaoAiInfo.IsLongRightKeys && !CFM.conf.xiaoAiInfo.IsRightMoveKeys)
                        {
                            break;
                        }
                        isDown = true;
                        isRun = true;
                        pointStartPoint = new POINT(hookStruct.pt.x, hookStruct.pt.y);
                        if (CFM.conf.xiaoAiInfo.IsLongRightKeys)
                        {
                            new System.Threading.Thread(NewTimeCount).Start(); //开启计时长按右键计时
                        }
                        // Every right press is swallowed. The release below either replays the
                        // click or drops it.
                        return NextType.CUT_OUT;//拦截右键(关闭右键菜单)
                    case GlobalHook.MouseEventType.MouseUp://右键弹起
                        if (!isDown)
                        {
                            break;
                        }
                        isRun = false;
                        isDown = false;
                        if (isFack)
                        {
                            isFack = false;
                        }
                        else
                        {
                            // No gesture fired, so a right click is replayed after 40 ms and the
                            // context menu still shows. isHoding keeps this thread's own click
                            // from being intercepted.
                            new System.Threading.Thread(() =>
                            {
                                isHoding = true;
                                System.Threading.Thread.Sleep(40);
                                new WindowsInput.InputSimulator().Mouse.RightButtonClick();
                                System.Threading.Thread.Sleep(40);
                                isHoding = false;
                            }).Start();
                        }
                        return NextType.CUT_OUT;
                }
            }
            else if (nCode > -1 && wParam != GlobalHook.WM_MOUSEMOVE && GlobalHook.GetButton(wParam) == MouseButtons.Left)
            {
                if (GlobalHook.GetEventType(wParam) == GlobalHook.MouseEventType.MouseDown)//添加左键
                {
                    window.ButtonCheck();
                }
            }
            else if (nCode > -1 && wParam == GlobalHook.WM_MOUSEMOVE) //mouse move
            {//划圆手势
                if (CFM.conf.xiaoAiInfo.IsCircleKeys)//有圆手势触发
                {
                    circle_calculate(hookStruct.pt);
                }

                if (isRun && CFM.conf.xiaoAiInfo.IsRightMoveKeys)
                {
                    App.Debug("MOUSE_KEY_LEFT_MOVING");
                    // A movement of 50 px on either axis while the button is held counts as a
                    // right drag.
                    if (Math.Abs(hookStruct.pt.x - pointStartPoint.x) >= 50 || Math.Abs(hookStruct.pt.y - pointStartPoint.y) >= 50)
                    {
                        isRun = false;
                        isFack = true;
                        ShowMain();
                    }
                }
            }
            return NextType.RETURN_NEXT;
        }

        /// <summary>
        /// Needs three samples that move steadily left or steadily right. The sign of the two
        /// slopes and which slope is larger then pick a quarter-arc and a direction. In every other
        /// case it returns Int32.MinValue.
        /// </summary>
        private int DirectionCaculate()
        {
            if ((oldCircleSlope > 0 && newCircleSlope > 0) && oldCircleSlope > newCircleSlope)
            {
                if (_1stPoint.x > _2ndPoint.x && _2ndPoint.x > _3rdPoint.x)
                {
                    return (int)clock_Direction.clockWise_3rd; //完美的(-)
                }
                else if (_1stPoint.x < _2ndPoint.x && _2ndPoint.x < _3rdPoint.x)
                {
                    return (int)clock_Direction.clockWise_2nd;//(+)
                }
            }
            else if ((oldCircleSlope > 0 && newCircleSlope > 0) && oldCircleSlope < newCircleSlope)
            {
                if (_1stPoint.x > _2ndPoint.x && _2ndPoint.x > _3rdPoint.x)
                {
                    return (int)clock_Direction.anti_clockWise_3rd; //完美的(-)
                }
                else if (_1stPoint.x < _2ndPoint.x && _2ndPoint.x < _3rdPoint.x)
                {
                    return (int)clock_Direction.anti_clockWise_2nd;//(+)
                }
            }
            else if ((oldCircleSlope < 0 && newCircleSlope < 0) && oldCircleSlope > newCircleSlope)
            {
                if (_1stPoint.x > _2ndPoint.x && _2ndPoint.x > _3rdPoint.x)
                {
                    return (int)clock_Direction.clockWise_1st; //完美的(-)
                }
                else if (_1stPoint.x < _2ndPoint.x && _2ndPoint.x < _3rdPoint.x)
                {
                    return (int)clock_Direction.clockWise_4th;//(+)
                }
            }
            else if ((oldCircleSlope < 0 && newCircleSlope < 0) && oldCircleSlope < newCircleSlope)
            {
                if (_1stPoint.x > _2ndPoint.x && _2ndPoint.x > _3rdPoint.x)
                {
                    return (int)clock_Direction.anti_clockWise_1st; //完美的(-)
                }
                else if (_1stPoint.x < _2ndPoint.x && _2ndPoint.x < _3rdPoint.x)
                {
                    return (int)clock_Direction.anti_clockWise_4th;//(+)
                }
            }
            return Int32.MinValue;
        }

        /// <summary>
        /// NaN marks a vertical step, which has no finite slope.
        /// </summary>
        private double SlopeCaculate(POINT origin, POINT New)
        {
            //除数不能为0，不然计算不出来
            if (origin.x == New.x)
            {
                return double.NaN;
            }
            return (origin.y - New.y) * 1.0 / (origin.x - New.x);
        }

        /// <summary>
        /// 计时器计数长按右键是否
        /// </summary>
        private void NewTimeCount()
        {
            // The pre-decrement gives 29 sleeps of 10 ms, about 290 ms. times reaches 0 only if
            // isRun stayed true the whole time.
            var times = 30;
            while (isRun && --times > 0) //是否按下右键
            {
                System.Threading.Thread.Sleep(10);
            }
            // Clearing isRun here also stops a later move from counting as a drag during this
            // press.
            isRun = false;
            if (times <= 0)
            {
                Utils.POINT point = Utils.GetMouseLoc();
                int NORMAL_RANGE = 6;
                App.Debug("MOUSE_KEY_RIGHT:" + times.ToString() + " [" + point.X.ToString()
                    + "," + point.Y.ToString() + "-" + pointStartPoint.x.ToString() + "," + pointStartPoint.y.ToString() + "]");
                // The long press counts only if the cursor stayed within 6 px of the press point.
                if (point.X >= (pointStartPoint.x - NORMAL_RANGE) && point.X <= (pointStartPoint.x + NORMAL_RANGE)
                && (point.Y >= pointStartPoint.y - NORMAL_RANGE) && point.Y <= (pointStartPoint.y + NORMAL_RANGE)) //判断用户定位是否发生偏移
                {
                    isFack = true;
                    ShowMain();
                }
            }
        }

        /// <summary>
        /// Samples the cursor at most once per 100 ms tick, on the first move after isRecording is
        /// set. It checks that each three-sample step moves to the next quarter-arc in order.
        /// </summary>
        private void circle_calculate(POINT get_point)
        {
            if (_1stPoint == null)
            {
                this._1stPoint = get_point;
                if (!isSlopeTimeRuning)
                {
                    //goto for 0.1sec; _1st_point will not update its value x&y;
                    isSlopeTimeRuning = true;
                    new System.Threading.Thread(CircleSlopeMoveingTimeCounter).Start();
                }
            }
            else if (isRecording)
            {
                isRecording = false;
                if (_2ndPoint == null)
                {
                    _2ndPoint = get_point;
                }
                else
                {
                    _3rdPoint = get_point;
                    // Repeated samples have no usable slope, so tracking starts over.
                    if (_1stPoint == _2ndPoint || _2ndPoint == _3rdPoint)
                    {
                        ResetCircleSlope();
                        return;
                    }
                    oldCircleSlope = SlopeCaculate(_1stPoint, _2ndPoint);
                    newCircleSlope = SlopeCaculate(_2ndPoint, _3rdPoint);
                    // A flat or vertical first segment cannot be classified, so tracking starts
                    // over. A flat or vertical second segment only uses up one allowance.
                    if (oldCircleSlope == 0 || Double.IsNaN(oldCircleSlope))
                    {
                        ResetCircleSlope();
                        return;
                    }

                    if (newCircleSlope == 0 || Double.IsNaN(newCircleSlope))
                    {
                        ALLOWANCE_TINE--;
                        if (ALLOWANCE_TINE == 0)
                        {
                            ResetCircleSlope();
                        }
                        return;
                    }
                    if (_2ndPoint != null && _3rdPoint != null)
                    {
                        int temp_direction = DirectionCaculate();

                        // Allowed next arcs: clockwise 1→2→4→3→1, anticlockwise 1→3→4→2→1. Any
                        // other change uses up an allowance and keeps the old points.
                        switch (Direction)
                        {
                            default:
                                // Int32.MaxValue means there is no direction yet. The first arc
                                // counts as change 1.
                                if (Direction == Int32.MaxValue) //检查是否初始化Direction
                                {
                                    Direction = temp_direction; //init
                                    if (Direction == Int32.MinValue)
                                    {
                                        ResetCircleSlope();
                                    }
                                    DirectionChangeTime++;
                                }
                                break;
                            case (int)clock_Direction.clockWise_1st:
                                if (Direction != temp_direction && temp_direction != Int32.MinValue)
                                {
                                    if (temp_direction == (int)clock_Direction.clockWise_2nd)
                                    {
                                        DirectionChangeTime++;
                                        Direction = temp_direction;
                                    }
                                    else
                                    {
                                        ALLOWANCE_TINE--;
                                        if (ALLOWANCE_TINE == 0)
                                        {
                                            ResetCircleSlope();
                                        }
                                        else
                                        {
                                            return;
                                        }
                                    }
                                }
                                break;
                            case (int)clock_Direction.clockWise_2nd:
                                if (Direction != temp_direction && temp_direction != Int32.MinValue)
                                {
                                    if (temp_direction == (int)clock_Direction.clockWise_4th)
                                    {
                                        DirectionChangeTime++;
                                        Direction = temp_direction;
                                    }
                                    else
                                    {
                                        ALLOWANCE_TINE--;
                                        if (ALLOWANCE_TINE == 0)
                                        {
                                            ResetCircleSlope();
                                        }
                                        else
                                        {
                                            return;
                                        }
                                    }
                                }
                                break;
                            case (int)clock_Direction.clockWise_3rd:
                                if (Direction != temp_direction && temp_direction != Int32.MinValue)
                                {
                                    if (temp_direction == (int)clock_Direction.clockWise_1st)
                                    {
                                        DirectionChangeTime++;
                                        Direction = temp_direction;
                                    }
                                    else
                                    {
                                        ALLOWANCE_TINE--;
                                        if (ALLOWANCE_TINE == 0)
                                        {
                                            ResetCircleSlope();
                                        }
                                        else
                                        {
                                            return;
                                        }
                                    }
                                }
                                break;
                            case (int)clock_Direction.clockWise_4th:
                                if (Direction != temp_direction && temp_direction != Int32.MinValue)
                                {
                                    if (temp_direction == (int)clock_Direction.clockWise_3rd)
                                    {
                                        DirectionChangeTime++;
                                        Direction = temp_direction;
                                    }
                                    else
                                    {
                                        ALLOWANCE_TINE--;
                                        if (ALLOWANCE_TINE == 0)
                                        {
                                            ResetCircleSlope();
                                        }
                                        else
                                        {
                                            return;
                                        }
                                    }
                                }
                                break;
                            case (int)clock_Direction.anti_clockWise_1st:
                                if (Direction != temp_direction && temp_direction != Int32.MinValue)
                                {
                                    if (temp_direction == (int)clock_Direction.anti_clockWise_3rd)
                                    {
                                        DirectionChangeTime++;
                                        Direction = temp_direction;
                                    }
                                    else
                                    {
                                        ALLOWANCE_TINE--;
                                        if (ALLOWANCE_TINE == 0)
                                        {
                                            ResetCircleSlope();
                                        }
                                        else
                                        {
                                            return;
                                        }
                                    }
                                }
                                break;
                            case (int)clock_Direction.anti_clockWise_2nd:
                                if (Direction != temp_direction && temp_direction != Int32.MinValue)
                                {
                                    if (temp_direction == (int)clock_Direction.anti_clockWise_1st)
                                    {
                                        DirectionChangeTime++;
                                        Direction = temp_direction;
                                    }
                                    else
                                    {
                                        ResetCircleSlope();
                                    }
                                }
                                break;
                            case (int)clock_Direction.anti_clockWise_3rd:
                                if (Direction != temp_direction && temp_direction != Int32.MinValue)
                                {
                                    if (temp_direction == (int)clock_Direction.anti_clockWise_4th)
                                    {
                                        DirectionChangeTime++;
                                        Direction = temp_direction;
                                    }
                                    else
                                    {
                                        ALLOWANCE_TINE--;
                                        if (ALLOWANCE_TINE == 0)
                                        {
                                            ResetCircleSlope();
                                        }
                                        else
                                        {
                                            return;
                                        }
                                    }
                                }
                                break;
                            case (int)clock_Direction.anti_clockWise_4th:
                                if (Direction != temp_direction && temp_direction != Int32.MinValue)
                                {
                                    if (temp_direction == (int)clock_Direction.anti_clockWise_2nd)
                                    {
                                        DirectionChangeTime++;
                                        Direction = temp_direction;
                                    }
                                    else
                                    {
                                        ALLOWANCE_TINE--;
                                        if (ALLOWANCE_TINE == 0)
                                        {
                                            ResetCircleSlope();
                                        }
                                        else
                                        {
                                            return;
                                        }
                                    }
                                }
                                break;
                            case (int)clock_Direction.undefined:
                                break;
                        }

                        // The first arc plus four moves to a new arc give 5, which counts as a
                        // closed circle.
                        if (DirectionChangeTime == 5) //图形闭合
                        {
                            App.Debug("MOUSE_KEY_CIRCLE");
                            ShowMain();
                            ResetCircleSlope();
                            return;
                        }
                        // Slides the window one sample, so the next sample is compared with the
                        // last two.
                        _1stPoint = _2ndPoint; //start a new circle slope
                        _2ndPoint = _3rdPoint;//start a new circle slope
                    }


                }
            }

        }

        private int Direction = Int32.MaxValue;//init the global variable
        private void ResetCircleSlope()
        {
            isRecording = false;
            // Clearing this flag stops the timer thread. The next move then records a new first
            // point and starts a new timer.
            isSlopeTimeRuning = false;
            Direction = Int32.MaxValue;
            DirectionChangeTime = 0;
            _1stPoint = null;
            _2ndPoint = null;
            _3rdPoint = null;
            ALLOWANCE_TINE = 3;
        }

        /// <summary>
        /// Raises isRecording every 100 ms until a reset. circle_calculate clears it after each
        /// sample.
        /// </summary>
        private void CircleSlopeMoveingTimeCounter()
        {
            while (isSlopeTimeRuning)
            {
                System.Threading.Thread.Sleep(100);
                if (!isSlopeTimeRuning)
                {
                    return;
                }
                isRecording = true;
            }
        }
        /// <summary>
        /// 顺时针
        /// </summary>
        /// 第一象限2 第二象限1 第三象限4 第四象限3
        public enum clock_Direction
        {
            /// <summary>
            /// 顺时针第一象限
            /// </summary>
            clockWise_1st = 1,
            /// <summary>
            /// 顺时针第二象限
            /// </summary>
            clockWise_2nd = 2,
            /// <summary>
            /// 顺时针第三象象限
            /// </summary>
            clockWise_3rd = 3,
            /// <summary>
            /// 顺时针第四象限
            /// </summary>
            clockWise_4th = 4,
            /// <summary>
            /// Clockwise values are positive and anticlockwise values are negative.
            /// </summary>
            undefined = 0,
            /// <summary>
            /// 逆时钟第一象限
            /// </summary>
            anti_clockWise_1st = -1,
            /// <summary>
            /// 逆时钟第二象限
            /// </summary>
            anti_clockWise_2nd = -2,
            /// <summary>
            /// 逆时钟第三象限
            /// </summary>
            anti_clockWise_3rd = -3,
            /// <summary>
            /// 逆时钟第四象限
            /// </summary>
            anti_clockWise_4th = -4,
        }
    }


}
