using System;
using System.Collections.Generic;
using System.IO;

namespace taldevo
{
    /// <summary>
    /// 独立调试窗口（DBUG()）的助手：勾选“保存音频”后，每段录音（106 开始到 107 结束）的 PCM 存成所选目录下的一个文件。
    /// </summary>
    public class DbugManager
    {
        DBUG window;
        string path;
        List<byte> pcm = new List<byte>();

        /// <summary>
        /// debug 时打开调试日志，窗口的日志栏才有 App.Debug 的内容。
        /// </summary>
        public DbugManager(DBUG window, bool debug)
        {
            this.window = window;
            if (debug)
                App.log = true;
            App.onRadioPcm += onPcm;
            App.onRadioBroadcast += onEvent;
        }

        public void setSaveState(bool save, string path)
        {
            lock (pcm)
            {
                this.path = save ? path : null;
                pcm.Clear();
            }
            window.setTitle(save ? "DBUG 保存音频：" + path : "DBUG");
        }

        void onPcm(byte[] data)
        {
            lock (pcm)
            {
                if (path != null)
                    pcm.AddRange(data);
            }
        }

        void onEvent(int evt, object obj)
        {
            if (evt != 106 && evt != 107)
                return;
            lock (pcm)
            {
                if (evt == 107 && path != null && pcm.Count > 0)
                {
                    string file = Path.Combine(path, DateTime.Now.ToString("yyyyMMddHHmmss") + ".pcm");
                    try
                    {
                        WordTest.WriteToFile(pcm.ToArray(), file);
                        App.Debug("保存音频:" + file);
                    }
                    catch (Exception e)
                    {
                        App.Error("保存音频失败:" + e.Message);
                    }
                }
                pcm.Clear();
            }
        }
    }
}
