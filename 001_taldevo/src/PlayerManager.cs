/*
 * Plays the voice assistant's audio. Spoken replies arrive as MP3 bytes collected in AsrTts, and
 * streams arrive as a URL list in an AudioPlayer Play message. Events from App.onRadioBroadcast
 * drive it: a Dialog Finish message calls Play, and many session events stop playback. Play runs
 * on a worker thread. MP3 bytes go straight to NAudio, while URLs are decoded by the native XFPG
 * functions into 16-bit mono PCM that runPlay feeds to WaveOut. When WaveOut stops and the state
 * is still PLAY_TTS or PLAY_ING, PlayerStopped calls Play again, moving from reply to list and
 * from item to item.
 */
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace taldevo
{

    /// <summary>
    /// 小爱音乐播放
    /// </summary>
    public class PlayerManager
    {
        /// <summary>
        /// These native calls take no handle, so the decoder holds one stream at a time. runPlay
        /// and closeFFmageThred close it before the next initFFmage.
        /// </summary>
        [DllImport("XFPG.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "initFFmage")]
        private static extern int initFFmage(String url);
        /// <summary>
        /// Play uses this byte[] overload and passes UTF-8 bytes, so the URL does not go through
        /// the ANSI conversion that the string overload would apply.
        /// </summary>
        [DllImport("XFPG.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "initFFmage")]
        private static extern int initFFmage(byte[] url);
        [DllImport("XFPG.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "readFFmage")]
        private static extern int readFFmage(byte[] buf);
        [DllImport("XFPG.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "closeFFmage")]
        private static extern void closeFFmage();
        [DllImport("XFPG.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "getFMT")]
        private static extern int getFMT();
        #region ENUM
        public enum PSTATE
        {/// <summary>
         /// tts播放
         /// </summary>
            PLAY_TTS = 0,
            /// <summary>
            /// 开始播放
            /// </summary>
            PLAY_ING = 1,
            /// <summary>
            /// 暂停播放
            /// </summary>
            PLAY_PAUSE = 2,
            /// <summary>
            /// 结束播放
            /// </summary>
            PLAY_STOP = 3,
            /// <summary>
            /// 正常结束
            /// </summary>
            PLAY_END = 4,
            /// <summary>
            /// 错误退出
            /// </summary>
            PLAY_ERROR = 5
        }
        /// <summary>
        /// The values are numbered implicitly from -1 upward (U8 is 0, S16 is 1, and so on). The
        /// order must match the integers getFMT returns, because checkFMT casts that result
        /// straight to this enum.
        /// </summary>
        public enum FMT
        {
            AV_SAMPLE_FMT_NONE = -1,
            AV_SAMPLE_FMT_U8,          ///< unsigned 8 bits
            AV_SAMPLE_FMT_S16,         ///< signed 16 bits
            AV_SAMPLE_FMT_S32,         ///< signed 32 bits
            AV_SAMPLE_FMT_FLT,         ///< float
            AV_SAMPLE_FMT_DBL,         ///< double
            AV_SAMPLE_FMT_U8P,         ///< unsigned 8 bits, planar
            AV_SAMPLE_FMT_S16P,        ///< signed 16 bits, planar
            AV_SAMPLE_FMT_S32P,        ///< signed 32 bits, planar
            AV_SAMPLE_FMT_FLTP,        ///< float, planar
            AV_SAMPLE_FMT_DBLP,        ///< double, planar
            AV_SAMPLE_FMT_S64,         ///< signed 64 bits
            AV_SAMPLE_FMT_S64P,        ///< signed 64 bits, planar
            AV_SAMPLE_FMT_NB
        }
        #endregion

        private ConfManager CFM;
        /// <summary>
        /// The Play worker, the runPlay threads and PlayerStopped all share this state. Moving it
        /// out of PLAY_ING and PLAY_PAUSE is what makes the runPlay loops exit.
        /// </summary>
        public PlayerManager.PSTATE playState = PlayerManager.PSTATE.PLAY_STOP;
        private bool isSpeech;
        public bool isPreparing;
        private WaveOut player;
        private List<byte> AsrTts;
        /// <summary>
        /// The current AudioPlayer message. playIndex is the position of the next item to load, so
        /// the item playing is normally playIndex - 1.
        /// </summary>
        private XaMessage play;
        private int playIndex;
        private BufferedWaveProvider pcmP;
        /// <summary>
        /// The value returned by initFFmage, used as the sample rate of the output format. Only a
        /// positive value starts playback.
        /// </summary>
        private int reat;
        private int fmt;
        private bool saveVoice;
        private static PlayerManager self;
        /// <summary>
        /// True while runPlay runs. closeFFmageThred waits on it before closing the decoder.
        /// </summary>
        private bool isReading;
        private PlayerManager()
        {
            // Entity creates the instance on its first call and returns it afterwards, so these
            // subscriptions are made once for that instance.
            CFM = ConfManager.Entity();
            AsrTts = new List<byte>();
            player = new WaveOut();
            player.PlaybackStopped += PlayerStopped;
            App.onRadioBroadcast += OnEvent;


        }

        public static PlayerManager Entity()
        {
            if (self == null)
            {
                self = new PlayerManager();
            }
            return self;
        }
        public XaMessage getPlayInfo()
        {
            return play;
        }

        public void setPlayInfo(XaMessage play)
        {
            this.play = play;
        }

        public void clearAsrTts()
        {
            AsrTts?.Clear();
        }
        /// <summary>
        /// Downloads the stream and appends it to the TTS buffer, so the next Play plays it as MP3.
        /// A failed download is only logged.
        /// </summary>
        public void InitAudioUrl(String url)
        {
            try
            {
                AsrTts?.AddRange(HttpHelper.GetStream(url));
            }
            catch (Exception ex)
            {
                App.Debug("play init:" + ex.Message);
            }

        }


        private void OnEvent(int evt, object obj)
        {
            switch (evt)
            {
                case ASR.ASR_XA_MESSAGE:
                    MsgCallBack((XaMessage)obj);
                    break;
                case ASR.ASR_XA_TTS:
                    // Chunks build up into one MP3 stream until Play consumes it or Stop clears
                    // it.
                    AsrTts.AddRange((byte[])obj);
                    break;
                case HID.APP_MIC_UNENABLE:
                case HID.APP_PC_SLEEP:
                case HID.DEV_UNCONNECT:
                case HID.DEV_FIND_DEVICE:
                case ASR.ASR_VOICE_SKILL:
                case ASR.ASR_VOICE_INPUT:
                case ASR.ASR_TRANSLATE_INPUT:
                case ASR.ASR_ASR_LISTEN:
                case ASR.ASR_ASR_THINK:
                case ASR.ASR_HIDE_TOAST:
                case ASR.ASR_STRAT_NLPTTS:
                case UI.UI_USER_LOGOUT:
                case UI.UI_HIDE_TOAST:
                    // Listening and thinking only stop the current audio. They keep isSpeech and
                    // isPreparing so a follow-up turn is treated as part of the same dialog.
                    if (ASR.ASR_ASR_LISTEN != evt && ASR.ASR_ASR_THINK != evt)
                    {
                        isSpeech = false;
                        isPreparing = false;
                    }
                    // Stop also drops the AudioPlayer message and the buffered TTS bytes, so a
                    // later Dialog Finish has nothing to play unless new data arrives.
                    Stop();
                    break;
                case ASR.ASR_EXPECT_SPEECH:
                    isSpeech = (bool)obj;
                    break;
                case PLAY.PLAYER_OPERAT:
                    if (play == null || play.payload == null || play.payload.audio_items == null)
                    {
                        break;
                    }
                    try
                    {

                        OperatData od = (OperatData)obj;

                        int index = GetIndex(od.items);
                        // The two clamps keep playIndex between 1 and the item count, so playIndex
                        // - 1 names a valid current item. For example, 0 becomes 1, and with 5
                        // items 6 becomes 5.
                        playIndex = playIndex - 1 <= 0 ? 1 : playIndex;
                        playIndex = playIndex - 1 >= play.payload.audio_items.Count ? play.payload.audio_items.Count : playIndex;
                        App.Debug("Pause:" + index + "-" + playIndex + "-" + playState + "-" + player.PlaybackState);
                        // Choosing the current item toggles pause; when that item is a placeholder
                        // (see IsFilter), the one before it is compared instead. For example, with
                        // playIndex 3 and item 2 normal, the index is compared with 2; with item 2
                        // a placeholder, with 1. Any other index restarts playback from that item.
                        if (index == playIndex - (IsFilter(playIndex - 1) ? 2 : 1))
                        {
                            Pause();
                            break;
                        }
                        else
                        {
                            playIndex = index;
                            play.payload.audio_items[index].play_index = index;
                            Play();
                        }

                    }
                    catch (Exception ex)
                    {
                        App.Debug("[PLAY OPERAT] [" + ex.Message + "]");
                        break;
                    }
                    break;
                case UI.UI_XIAOAI_ISPLAY:
                    SetVoice();
                    break;
                case PLAY.PLAYER_VOICE_SAVE:
                    saveVoice = true;
                    break;
                case UI.UI_EXIT_APP:
                    Stop();
                    // Unsubscribing keeps events from reaching this instance after exit.
                    App.onRadioBroadcast -= OnEvent;
                    break;

            }
        }
        private void MsgCallBack(XaMessage jsmsg)
        {
            // Routes assistant messages by namespace and name. Namespaces and names not listed
            // here are ignored.
            switch (jsmsg.header.ns)
            {
                case "Nlp":
                    switch (jsmsg.header.name)
                    {
                        case "StartAnswer":
                            Stop();
                            break;
                    }
                    break;
                case "SpeechRecognizer":
                    switch (jsmsg.header.name)
                    {
                        case "ExpectSpeech":
                            isSpeech = true;
                            break;
                    }
                    break;
                case "AudioPlayer":
                    switch (jsmsg.header.name)
                    {
                        case "Play":
                            // This only stores the list and rewinds to its first item. Nothing
                            // plays until a Dialog Finish message calls Play.
                            play = jsmsg;
                            playIndex = 0;
                            ToastViewMainWindow.Entity().DealPlayInfo(jsmsg);
                            break;
                    }
                    break;
                case "Application":
                    // Any Application message stops playback, whatever its name.
                    Stop();
                    break;
                case "Dialog":
                    switch (jsmsg.header.name)
                    {
                        case "Finish":
                            Play();
                            break;
                    }
                    break;
            }
        }
        public void Stop()
        {
            // The state changes before player.Stop. If stopping raises PlaybackStopped,
            // PlayerStopped then sees PLAY_STOP and does not start the next item.
            playState = PlayerManager.PSTATE.PLAY_STOP;
            player.Stop();
            play = null;
            AsrTts.Clear();
        }

        public void Pause()
        {
            // From PLAY_ING or PLAY_PAUSE this only toggles WaveOut. Any other state goes through
            // Play.
            if (playState == PlayerManager.PSTATE.PLAY_ING)
            {
                playState = PlayerManager.PSTATE.PLAY_PAUSE;
                player.Pause();
                App.Debug("Pause PLAY_PAUSE");
            }
            else if (playState == PlayerManager.PSTATE.PLAY_PAUSE)
            {
                playState = PlayerManager.PSTATE.PLAY_ING;
                player.Play();
                App.Debug("Pause PLAY_ING");
            }
            else
            {
                if (playState == PlayerManager.PSTATE.PLAY_END) playIndex--;
                Play();
            }

        }
        /// <summary>
        /// Playback runs on a new thread so the caller never waits for network or decoder setup.
        /// isPreparing keeps a second call from starting another worker while one is running.
        /// </summary>
        public void Play()
        {
            App.Debug("[START PLAY] [" + isPreparing + "] [" + isReading + "]");
            if (isPreparing) return;
            isPreparing = true;
            SetVoice();

            new Thread(() =>
            {
                try
                {
                    // Stops the previous stream and waits for its runPlay to finish before the
                    // native decoder is closed and reused.
                    closeFFmageThred();
                    App.Debug("[INIT PLAY FINISH]");
                    // Buffered TTS comes before the URL list. AsrTts is cleared afterwards, so
                    // when the reply ends PlayerStopped calls Play again and any loaded list
                    // starts next.
                    if (AsrTts.Count > 0)
                    {//tts播放
                        App.Debug("[START PLAY TTS] [" + AsrTts.Count + "]");
                        try
                        {
                            player.Init(new Mp3FileReader(new MemoryStream(AsrTts.ToArray())));
                            SaveVedio();
                            player.Play();
                            playState = PlayerManager.PSTATE.PLAY_TTS;
                            App.radioEvent(PLAY.PLAYER_PLAYING, null);
                        }
                        catch (Exception ex)
                        {
                            App.Debug("[PLAY TTS EXCEPTION]" + ex.Message);
                            App.radioEvent(PLAY.PLAYER_END, false);
                        }
                        AsrTts.Clear();
                    }
                    else if (play != null && play.payload != null && play.payload.audio_items != null && play.payload.audio_items.Count > 0)
                    {//url播放
                        App.Debug("[START PLAY URL]");

                        // Tries items in order from playIndex. An item whose URL fails to open, or
                        // whose format checkFMT rejects, is logged and skipped, and the loop moves
                        // on to the next one.
                        while (true)
                        {

                            if (playIndex >= play.payload.audio_items.Count)
                            {
                                playIndex = 0;
                                playState = PlayerManager.PSTATE.PLAY_END;
                                isPreparing = false;
                                App.radioEvent(PLAY.PLAYER_END, isSpeech);
                                return;
                            }
                            String url = getURL(play);

                            // playIndex advances before the open, so after a success it points one
                            // past the item now playing.
                            playIndex++;
                            if (url != null)
                            {
                                reat = initFFmage(Encoding.UTF8.GetBytes(url));
                                if (reat > 0 && checkFMT())
                                {
                                    pcmP = new BufferedWaveProvider(new WaveFormat(reat, 16, 1));
                                    player.Init(pcmP);
                                    player.Play();
                                    playState = PlayerManager.PSTATE.PLAY_ING;
                                    // Decoding and buffering run on their own thread so this
                                    // worker can clear isPreparing and return.
                                    new Thread(runPlay).Start();
                                    break;
                                }
                                else
                                {
                                    App.Error("PLAY ERROR:" + reat + " " + fmt + " " + url);
                                    closeFFmage();
                                }
                            }
                        }
                        //更新播放进度UI
                        if (playState == PlayerManager.PSTATE.PLAY_ING && !IsFilter(playIndex - 1) && play != null && play.payload != null && play.payload.audio_items != null)
                            App.radioEvent(PLAY.PLAYER_PLAY, new OperatData(true, play.payload.audio_items[playIndex - 1]));
                    }
                    else
                    {
                        play = null;
                        player.Stop();
                        playState = PlayerManager.PSTATE.PLAY_STOP;
                        App.radioEvent(PLAY.PLAYER_END, isSpeech);
                    }
                }
                catch (Exception ex)
                {
                    App.Debug("[PLAYER ERROR] [" + ex.StackTrace + "] [" + playState + "]");
                    // Only this exact exception message is reported as a missing audio device. Any
                    // other error just stops playback.
                    if (ex.Message == "BadDeviceId calling waveOutOpen")
                    {
                        App.radioEvent(PLAY.PLAYER_NO_DEVICE, null);
                    }
                    Stop();
                }
                // Reached on every path except the list-end return, which clears isPreparing itself.
                isPreparing = false;
            }).Start();


        }
        /// <summary>
        /// Runs on its own thread for each URL. A reader thread pulls PCM from the decoder into myQ
        /// while this thread moves chunks into pcmP. After the buffer drains, it closes the decoder
        /// and stops WaveOut.
        /// </summary>
        private void runPlay()
        {
            isReading = true;
            bool read = true;
            int re = 0;
            try
            {
                Queue<byte[]> myQ = new Queue<byte[]>();
                // Holds one read from the decoder: reat * 10 bytes, which at 16-bit mono is five
                // seconds of audio, e.g. 160000 bytes at 16000 Hz.
                byte[] msg = new byte[reat * 10];
                new Thread(() =>
                {
                    // Each chunk of re bytes is copied out of the shared msg buffer before it is
                    // queued, because the next readFFmage call overwrites msg. The reader ends on
                    // a negative return or when the state leaves PLAY_ING and PLAY_PAUSE, then
                    // clears read.
                    while ((playState == PlayerManager.PSTATE.PLAY_ING || playState == PlayerManager.PSTATE.PLAY_PAUSE )&& (re = readFFmage(msg)) >= 0)
                    {//正常接受数据
                        byte[] pcm = new byte[re];
                        for (int i = 0; i < pcm.Length; i++)
                        {
                            pcm[i] = msg[i];
                        }
                        try
                        {
                            lock (myQ)
                            {
                                myQ.Enqueue(pcm);
                            }
                        }
                        catch (Exception ex)
                        {
                            App.Debug("runPlay lost Fram:" + ex.StackTrace);
                        }
                    }
                    read = false;

                }).Start();
                do
                {
                    while (playState == PlayerManager.PSTATE.PLAY_ING || playState == PlayerManager.PSTATE.PLAY_PAUSE)
                    {//缓存全部等待结束
                        // Feeds only while less than 500 ms is buffered, and never while paused.
                        // Decoded data waits in the queue instead, which keeps pcmP small.
                        while (playState == PlayerManager.PSTATE.PLAY_PAUSE || (playState == PlayerManager.PSTATE.PLAY_ING && pcmP.BufferedDuration.TotalMilliseconds > 500))
                        {//播放器缓存没被消耗完跳过
                            Thread.Sleep(10);
                        }
                        byte[] buf = null;
                        bool end = false;
                        lock (myQ)
                        {
                            // An empty queue ends feeding only after the reader has returned a
                            // negative result. Otherwise the feeder waits 10 ms and checks again.
                            if (myQ.Count > 0) buf = myQ.Dequeue();
                            else end = re < 0;
                        }
                        if (buf != null)
                        {
                            //更新缓存
                            pcmP.AddSamples(buf, 0, buf.Length);
                        }
                        else if (end) break;
                        else Thread.Sleep(10);
                    }
                } while (playState == PlayerManager.PSTATE.PLAY_PAUSE);
                //所有缓存全被消耗完等待结束
                while (playState == PlayerManager.PSTATE.PLAY_ING && pcmP.BufferedDuration.TotalMilliseconds > 0) { Thread.Sleep(10); }

            }
            catch (Exception e)
            {
                App.Debug("runPlay error:" + e.StackTrace);
                playState = PlayerManager.PSTATE.PLAY_ERROR;
            }
            // The decoder is closed only after the reader has stopped calling readFFmage. The
            // following player.Stop raises PlaybackStopped, and after a natural end the state is
            // still PLAY_ING, so PlayerStopped moves on to the next item.
            while (read) { Thread.Sleep(10); }//等待读线程退出
            closeFFmage();
            player.Stop();
            isReading = false;
            App.Debug("runPlay stop:" + re);
        }
        private void closeFFmageThred()
        {
            // Setting PLAY_STOP first makes a running runPlay and its reader leave their loops, so
            // the isReading wait can finish.
            playState = PlayerManager.PSTATE.PLAY_STOP;
            player.Stop();
            while (isReading) { Thread.Sleep(10); }
            closeFFmage();
        }
        public void SaveVedio()
        {
        }
        public bool IsFilter(int index)
        {
            // True only when the item exists and its audio_id is one of the three placeholder
            // values that getURL also tests. Such items still play but get no loading or progress
            // broadcasts.
            return play != null && play.payload != null && play.payload.audio_items != null && play.payload.audio_items.Count > index && play.payload.audio_items[index] != null && play.payload.audio_items[index].item_id != null && play.payload.audio_items[index].item_id.audio_id != null
                && (play.payload.audio_items[index].item_id.audio_id == "0" || play.payload.audio_items[index].item_id.audio_id == "" || play.payload.audio_items[index].item_id.audio_id == "audio_id");
        }
        public int GetIndex(XaItems items)
        {
            // A play_index of -1 means no position was recorded. The item is then looked up by
            // audio_id through Utils.GetAudioIndex, with a null list when no message is loaded.
            if (items.play_index != -1) return items.play_index;
            return Utils.GetAudioIndex(play != null && play.payload != null ? play.payload.audio_items : null, items.audio_id);
        }
        /// <summary>
        /// 设置播放状态下的静音状态
        /// </summary>
        public void SetVoice()
        {
            try
            {
                // Mutes rather than stops: when the IsPlayTTS setting is off, playback keeps
                // running at volume 0. This runs at the start of every Play and on
                // UI_XIAOAI_ISPLAY.
                player.Volume = CFM.conf.xiaoAiInfo.IsPlayTTS ? 1 : 0;
            }
            catch (Exception e)
            {
                App.Debug("[SET VOICE] [" + e.StackTrace + "]");
            }
        }
        private String getURL(XaMessage play)
        {
            if (play == null)
            {
                return null;
            }
            // Real items get their position recorded and a PLAYER_LOADING broadcast.
            if (playIndex >= 0 && play.payload.audio_items[playIndex].item_id.audio_id != "0" && play.payload.audio_items[playIndex].item_id.audio_id != "" && play.payload.audio_items[playIndex].item_id.audio_id != "audio_id")
            {
                play.payload.audio_items[playIndex].play_index = playIndex;
                App.radioEvent(PLAY.PLAYER_LOADING, new OperatData(true, play.payload.audio_items[playIndex]));
            }

            XaAudioItmes audio = play.payload.audio_items[playIndex];
            String url = audio.stream.url;
            // Redirected or authenticated streams get their URL rebuilt with the token from
            // AsrManager.
            if (audio.stream.redirect || audio.stream.authentication)
            {
                String token = AsrManager.Entity().getToken();
                url = HttpHelper.GetAuthUrl(audio.stream.url, token);
            }

            App.Debug("play url:" + url);
            return url;
        }
        private bool checkFMT()
        {
            // Accepts signed 16-bit, float and double samples, interleaved or planar. U8, S32, S64
            // and their planar forms are rejected, and Play then skips the item.
            fmt = getFMT();
            switch ((FMT)fmt)
            {
                case FMT.AV_SAMPLE_FMT_S16:
                case FMT.AV_SAMPLE_FMT_FLT:
                case FMT.AV_SAMPLE_FMT_DBL:
                case FMT.AV_SAMPLE_FMT_S16P:
                case FMT.AV_SAMPLE_FMT_FLTP:
                case FMT.AV_SAMPLE_FMT_DBLP:
                    App.Debug("reat:" + reat + " FMT:" + fmt);
                    return true;
                default:
                    App.Debug("UN Spout FMT...");
                    return false;
            }
        }

        private void PlayerStopped(object sender, EventArgs e)
        {
            //播放结束
            App.Debug("PlayerStopped( " + playState + " ):" + playIndex);
            // PLAY_TTS or PLAY_ING here means no other state was set before the stop, so Play
            // continues with the next source. Any other state settles to PLAY_STOP.
            switch (playState)
            {
                case PlayerManager.PSTATE.PLAY_TTS:
                case PlayerManager.PSTATE.PLAY_ING:
                    Play();
                    break;
                default:
                    playState = PlayerManager.PSTATE.PLAY_STOP;
                    break;
            }

        }

    }
}
