/*
 * Types recognised speech into whichever window has focus, as simulated keystrokes. Callers queue
 * XaInput items through addInput, and a background thread started by the constructor drains them
 * in DataHandle. Partial results are typed as a running draft and corrected in place, while a
 * final result replaces the draft after optional translation and punctuation calls. tmpText holds
 * what has been typed for the current draft. Release ends the queue, and the worker then stops and
 * disposes it.
 */
using System.Collections.Concurrent;
using System.Threading;
using System.Windows.Forms;

namespace taldevo
{
    public class AsrHandler
    {
        public AsrManager AM;
        ConfManager CFM;
        /// <summary>
        /// Producer-consumer queue between addInput and the DataHandle thread; it is set to null
        /// once the worker has disposed it.
        /// </summary>
        BlockingCollection<XaInput> datablk;

        /// <summary>
        /// Text typed so far for the current partial result, so that its length is how many
        /// Backspaces a correction needs.
        /// </summary>
        public string tmpText = "";

        public AsrHandler(ConfManager CFM, AsrManager AM)
        {
            this.CFM = CFM;
            this.AM = AM;
            datablk = new BlockingCollection<XaInput>();
            // The worker runs for the lifetime of the handler until Release is called.
            new Thread(DataHandle).Start();
        }

        public void Release()
        {
            // Exceptions are swallowed, for example when the collection has already been disposed
            // by the worker.
            try
            {
                if (datablk != null)
                {
                    datablk.CompleteAdding();
                }
            }
            catch (System.Exception){}
        }

        public void addInput(XaInput input)
        {
            // Input arriving after Release, or after disposal, is silently dropped.
            if (datablk != null && !datablk.IsAddingCompleted)
            {
                datablk.Add(input);
            }
        }

        public void DataHandle()
        {
            // Items still queued when Release is called are not processed, because the loop checks
            // completion before taking.
            while (!datablk.IsAddingCompleted)
            {
                try
                {
                    XaInput tmpInput;
                    // Blocks until an item arrives; after CompleteAdding on an empty queue it
                    // returns false with null, so the loop re-checks and exits.
                    datablk.TryTake(out tmpInput, -1);
                    if (tmpInput == null)
                    {
                        continue;
                    }
                    if (tmpInput.isEnd)
                    {
                        string msg = tmpInput.text;
                        // Type 1002 marks a result that should be translated from tForm to tTo.
                        var isTrans = (tmpInput.type == 1002);
                        if (AM.isRun && isTrans)
                        {
                            TranslateQuery tq = new TranslateQuery(SET.ConvertParam(CFM.conf.transConf.tForm),
                                SET.ConvertParam(CFM.conf.transConf.tTo), msg);
                            // Mode 0 requests a translation; on any non-200 or null reply the
                            // untranslated text is kept.
                            var r = HttpHelper.HttpTranslate(0, CFM.token(), tq);
                            if (r != null && r.status.code == "200")
                            {
                                msg = r.data.result;
                            }
                        }
                        if (AM.isRun && AM.canSymbol)
                        {
                            // Mode 2 punctuates the text in the target language when translating,
                            // otherwise in the voice input language.
                            TranslateQuery tq = new TranslateQuery(isTrans ? SET.ConvertParam(CFM.conf.transConf.tTo) : SET.ConvertParam(CFM.conf.voiceBtConf.LanInput), msg);
                            var r = HttpHelper.HttpTranslate(2, CFM.token(), tq);
                            if (r != null && r.status.code == "200")
                            {
                                msg = r.data.result;
                            }
                        }
                        //不是翻译
                        if (AM.isRun && !isTrans && CFM.conf.voiceBtConf.SymbolMode == "⾃动省略句末句号")
                        {
                            // Each symbol-mode rewrite applies only to non-translated results.
                            msg = Utils.RemovePeriod(msg);
                        }
                        if (AM.isRun && !isTrans && CFM.conf.voiceBtConf.SymbolMode == "空格代替所有标点")
                        {
                            msg = Utils.ReplacePeriod(msg);
                        }
                        if (AM.isRun)
                        {
                            // Deletes the whole typed draft and types the final text in its place.
                            writeText(msg, tmpText.Length);
                        }
                        // Reset even when not running, so the next utterance starts a fresh draft.
                        tmpText = "";
                    }
                    else
                    {
                        // Nothing typed yet: type the partial text as it is.
                        if (string.IsNullOrEmpty(tmpText))
                        {
                            writeText(tmpInput.text, 0);
                        }
                        else if (tmpInput.text.StartsWith(tmpText))
                        {
                            if (tmpInput.text.Length > tmpText.Length)
                            {
                                // Extension of the draft, e.g. "hello wor" then "hello world",
                                // types only "ld".
                                writeText(tmpInput.text.Substring(tmpText.Length), 0);
                            }
                        }
                        else
                        {
                            // Diverging draft: if getSameSize gives 2 for "abcd" and "abxy", two
                            // Backspaces remove "cd" and "xy" is typed.
                            int size = Utils.getSameSize(tmpText, tmpInput.text);
                            writeText(tmpInput.text.Substring(size, tmpInput.text.Length - size), tmpText.Length - size);
                        }
                        tmpText = tmpInput.text;
                    }
                }
                catch
                {
                    System.Console.WriteLine("DataHandle err...");
                }
            }
            try
            {
                datablk.Dispose();
                datablk = null;
            }
            catch { }
        }

        void writeText(string msg, int delete)
        {
            // No keystrokes while stopped or while a custom key is active, so the draft state and
            // the screen can diverge.
            if (!this.AM.isRun || AM.isCustomKey)
            {
                return;
            }
            try
            {
                for (int i = 0; i < delete; i++)
                {
                    InputUtil.SendKeys(new Keys[] { Keys.Back });
                }
                InputUtil.SendUnicode(msg);
            }
            catch
            {
                System.Console.WriteLine("writeText err(" + delete + "):" + msg);
            }
        }
    }
}
