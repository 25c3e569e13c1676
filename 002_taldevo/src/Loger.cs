/*
 * Writes log lines asynchronously. Info, Error, Debug and Exception format a timestamped line and
 * queue it in a BlockingCollection. A background thread started by the constructor takes each
 * line, raises onLog with it, and appends it as UTF-8 to a file under
 * App.ApptempPath\log\year\month. It moves to a new file after about 5 MB. Release completes
 * adding, after which the writer drains the queue, disposes the file and the collection, and sets
 * isRealse so later log calls are dropped. Exception waits until the writer has flushed or
 * stopped.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows;

namespace taldevo
{
    public class Loger
    {
        public delegate void OnLog(string log);
        public event OnLog onLog;
        /// <summary>
        /// Hands lines from any caller thread to the single writer thread. The writer disposes it
        /// and sets it to null when it exits.
        /// </summary>
        BlockingCollection<string> datablk;

        /// <summary>
        /// Size limit for one log file: 5 * 1024 * 1024 = 5,242,880 bytes. It is used both to roll
        /// the open stream and to skip oversized files in getName.
        /// </summary>
        const long MAX_SIZE = 5*1024*1024;
        public Loger()
        {
            datablk = new BlockingCollection<string>();
            var thread = new Thread(DataHandle);
            thread.Start();
        }
        /// <summary>
        /// isNew is true while written bytes may still be unflushed, and the writer clears it after
        /// a flush. isRealse blocks further Add calls once Release or the writer's exit has run.
        /// </summary>
        bool isNew = false;
        bool isRealse = false;
        public void Release()
        {
            isRealse = true;
            try
            {
                if (datablk != null)
                    datablk.CompleteAdding();
            }
            catch
            {

            }

        }
        /// <summary>
        /// Runs on the writer thread until the queue is completed and empty, or until opening,
        /// writing or flushing the file fails.
        /// </summary>
        void DataHandle()
        {
            long cnt = 0;
            var fs = getFile();
            while ((fs!=null) && (!datablk.IsCompleted))
            {
                string data;
                // Waits up to 2 seconds. On timeout data stays null, and that idle pass flushes
                // any writes still pending.
                datablk.TryTake(out data, 2000);

                if (data == null)
                {
                    if (isNew)
                    {
                        isNew = false;
                        try
                        {
                            fs.Flush();
                        }catch
                        {
                            break;
                        }
                    }

                }
                else
                {
                    onLog?.Invoke(data);
                    try
                    {
                        var b = System.Text.Encoding.UTF8.GetBytes(data);
                        fs.Write(b, 0, b.Length);
                        isNew = true;
                        // Flushes only once the queue has drained, so a burst of lines is written
                        // before a single flush.
                        if (datablk.Count == 0)
                        {
                            fs.Flush();
                            isNew = false;
                        }
                        // cnt counts only bytes written through this stream, not what an appended
                        // file already held. A reopened file therefore gets a fresh 5 MB budget on
                        // top of its existing size.
                        cnt += b.Length;
                        if (cnt> MAX_SIZE)
                        {
                            Console.WriteLine(cnt + " " + MAX_SIZE);
                            cnt = 0;

                            try
                            {
                                fs.Dispose();
                                fs = null;
                            }catch
                            {

                            }
                            // getFile skips to the next index when the current name already
                            // exceeds MAX_SIZE, so the new stream normally lands in a different
                            // file.
                            fs = getFile();
                            if (fs == null)
                                break;
                        }
                    }catch
                    {
                        break;
                    }
                }
            }
            try
            {
                fs.Dispose();
                fs = null; 
            }
            catch
            {

            }
            // Marks the logger as released even without a Release call, so the public methods stop
            // adding to the disposed queue.
            isRealse = true;
            try
            {
                datablk.Dispose();
                datablk = null;
            }
            catch
            {

            }
        }

        public void Exception(String msg)
        {
            if (!isRealse)
                if(!datablk.IsAddingCompleted)
                    datablk.Add(getTitle("Exception", msg));
            // Exception returns only after the writer has flushed or stopped, so the message is on
            // disk when the call returns.
            isNew = true;
            // If the writer flushed before isNew was set to true here, the loop waits until the
            // writer's next 2-second idle pass clears the flag.
            Thread.Sleep(200);
            while (isNew && !isRealse)
                Thread.Sleep(10);
        }

        public void Error(String msg)
        {
            if (!isRealse)
                if (!datablk.IsAddingCompleted)
                    datablk.Add(getTitle("ERROR", msg));
        }   
        public void Info(String msg)
        {
            if (!isRealse)
                if (!datablk.IsAddingCompleted)
                    datablk.Add(getTitle("INFO", msg));
        }

        public void Debug(string msg)
        {
            if (!isRealse)
                if (!datablk.IsAddingCompleted)
                    datablk.Add(getTitle("DEBUG", msg));
        } 
        FileStream getFile()
        {
            var time = DateTime.Now;
        
            // Year and month are not zero-padded, so month 3 gives a folder named 3 under the year
            // folder.
            DirectoryInfo dir = new DirectoryInfo(App.ApptempPath + "\\log\\" + time.Year + "\\" + time.Month + "\\");
            if (!dir.Exists)
            {
                Directory.CreateDirectory(dir.FullName);
            }
          
            try
            {
                // Append mode continues an existing file of the same name instead of truncating
                // it. A failure to open returns null, which ends the writer loop.
                return new FileStream(getName(dir.FullName, 0),FileMode.Append ,FileAccess.Write);
            }catch
            {

            }
            return null;

        }
        string getName(string path,int index)
        {


            var time = DateTime.Now;
            // Joins year, month, day, month, day, hour and index as plain numbers without
            // separators or padding.
            string name = path + "\\" + time.Year+ time.Month + time.Day + time.Month +  time.Day+ time.Hour+index+".log";
            
            // Recurses with index + 1 while the candidate exists and is larger than MAX_SIZE. For
            // example, if index 0 holds 6 MB, index 1 is tried next.
            if ((File.Exists(name))&&(new FileInfo(name).Length> MAX_SIZE))
            {
                return getName(path, index + 1);
            }
            return name;


        }

        string getTitle(string level,string msg)
        {
         
            var time = DateTime.Now;
            // A newline is added only when msg contains none, so a multi-line message is written
            // exactly as passed.
            return "["+time.Year+"-"+time.Month+"-"+time.Day + " " + time.Hour + ":" +    time.Minute + ":" + time.Second + ":" + time.Millisecond  +"]"+"["+ level +"]" + msg+(msg.Contains("\n")? "" : "\n");
        }
    }
}
