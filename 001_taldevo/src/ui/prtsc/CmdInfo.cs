/*
 * Holds one undoable step: its command kind, item name, Father reference and untyped Data whose
 * shape depends on the command.
 */
using System;

namespace taldevo.ui.prtsc
{
    public class CmdInfo
    {

        public Object Name { get; set; }
        public Object Father { get; set; }
        public Cmd Cmd { get; set; }
        public Object Data { get; set; }

        public CmdInfo(Object name, Cmd cmd, Object father, Object data)
        {
            this.Name = name;
            this.Cmd = cmd;
            this.Father = father;
            this.Data = data;
        }
    }
}
