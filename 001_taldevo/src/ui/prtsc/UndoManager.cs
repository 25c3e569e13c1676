/*
 * Records editing steps on a stack and reverses the most recent one by sending it to the matching
 * undo method on PrtscWindow.Entity(). The constructor publishes itself through the static Self,
 * so the most recently constructed instance is the one reachable there. Add pushes steps and
 * remembers the last one. AddZoom and AddSizeColor pack their values into a keyed dictionary
 * before pushing. After each undo the area limit is refreshed, and once the stack is empty the
 * undo state becomes INVALID.
 */
using System;
using System.Collections.Generic;

namespace taldevo.ui.prtsc
{
    public class UndoManager
    {

        private static UndoManager _Self;
        public static UndoManager Self { get { return _Self; } }

        public Stack<CmdInfo> UndoStack;
        private CmdInfo LastCmd;
        public UndoManager()
        {
            _Self = this;
            UndoStack = new Stack<CmdInfo>();
            LastCmd = null;
        }

        public void OnUndo()
        {
            if (!HasChild()) return;
            CmdInfo cmd = UndoStack.Pop();
            // The new top becomes LastCmd, so Add's repeat check compares against the remaining
            // steps, or nothing once empty.
            LastCmd = HasChild() ? UndoStack.Peek() : null;
            App.Debug("Undo：" + cmd.Cmd.ToString() + "-" + cmd.Name?.ToString() + "-" + cmd.Father?.ToString());
            switch (cmd.Cmd)
            {
                case Cmd.Add:
                    PrtscWindow.Entity().UndoAdd((String)cmd.Name);
                    break;
                case Cmd.Delete:
                    PrtscWindow.Entity().UndoItemDelete(cmd.Father, cmd.Data);
                    break;
                case Cmd.Move:
                    // Move steps must carry a System.Windows.Point in Data, or this cast throws.
                    PrtscWindow.Entity().UndoItemMove((String)cmd.Name, cmd.Father, (System.Windows.Point)cmd.Data);
                    break;
                case Cmd.Select:
                    PrtscWindow.Entity().ClearSelectState();
                    break;
                case Cmd.Zoom:
                    PrtscWindow.Entity().UndoItemZoom((String)cmd.Name, cmd.Father, cmd.Data);
                    break;
                case Cmd.SizeColor:
                    PrtscWindow.Entity().UndoItemSizeColor((String)cmd.Name, cmd.Data);
                    break;
            }
            // While steps remain, the current undo state is kept unchanged.
            AppUI.Self.UndoState = HasChild() ? AppUI.Self.UndoState : Cmd.INVALID;
            PrtscWindow.Entity().UpdateAreaLimit();
        }

        public void AddSizeColor(String name, Object father, Object size, Object data, Object color)
        {
            // Data becomes a dictionary keyed "size", "color" and "data".
            Dictionary<String, Object> info = new Dictionary<string, object>();
            info.Add("size", size);
            info.Add("color", color);
            info.Add("data", data);
            Add(new CmdInfo(name, Cmd.SizeColor, father, info));
        }
        public void AddZoom(String name, Object father, Object rect, Object data)
        {
            Dictionary<String, Object> info = new Dictionary<string, object>();
            info.Add("rect", rect);
            info.Add("data", data);
            Add(new CmdInfo(name, Cmd.Zoom, father, info));
        }

        public bool HasChild()
        {
            return UndoStack.Count > 0;
        }

        public void Add(CmdInfo cmdInfo)
        {
            // Names compare by ToString; for example, with UndoState not INVALID and the last step
            // named "r1", a new Select for "r1" is dropped, while any other command for "r1" is
            // still pushed.
            if (AppUI.Self.UndoState != Cmd.INVALID && cmdInfo.Name != null && LastCmd != null && LastCmd.Name != null && cmdInfo.Name.ToString() == LastCmd.Name.ToString())
            {
                App.Debug("Undo Add:" + cmdInfo.Name.ToString() + "-" + cmdInfo.Cmd.ToString() + " State:" + AppUI.Self.UndoState.ToString());
                if (cmdInfo.Cmd == Cmd.Select) return;
            }
            UndoStack.Push(cmdInfo);
            LastCmd = cmdInfo;
        }

        public void Clear()
        {
            UndoStack.Clear();
            // LastCmd is reset too, so the next Add never matches a step that is no longer stored.
            LastCmd = null;
        }

    }
}
