/*
 * Captures microphone audio as 16 kHz, 16-bit mono PCM and forwards each chunk through
 * App.radioPcm. Recording is driven by numeric events arriving on App.onRadioBroadcast. Entity()
 * hands out one shared instance, whose constructor subscribes to those events and configures the
 * WaveIn source. Microphone presence is reported as event 1047, either once or from a polling
 * thread that runs until isRun is cleared.
 */
using NAudio.Wave;
using System;
using static taldevo.App;

namespace taldevo
{
    public class RecordManager
    {
        private bool isRecord;
        WaveIn waveSource = null;
        public bool isMic = false;

        static RecordManager self = null;
        private bool isRun = true;

        public RecordManager()
        {
            App.onRadioBroadcast += onEvent;
            waveSource = new WaveIn();
            waveSource.WaveFormat = new WaveFormat(16000, 16, 1);
            waveSource.DataAvailable += new EventHandler<WaveInEventArgs>(waveSource_DataAvailable);
            // At 16000 samples per second, 2 bytes each and 20 ms per buffer, each chunk carries
            // about 640 bytes.
            waveSource.BufferMilliseconds = 20;
        }

        public static RecordManager Entity()
        {
            if (self == null)
            {
                self = new RecordManager();
            }
            return self;
        }

        /// <summary>
        /// Events 4005 and 1048 check the mic once on a new thread, while 4023 and 7008 start the
        /// polling loop when given true and stop it otherwise.
        /// </summary>
        void onEvent(int evt, object obj)
        {
            switch (evt)
            {
                case 4005:
                    new System.Threading.Thread(this.CheckMic).Start();
                    break;
                case 4:
                case 17:
                    // The check short-circuits, so while recording any event 4 or 17 stops
                    // capture; when idle, an "open_mouse" payload returns without calling
                    // stopRecord.
                    if (!isRecord &&  obj.Equals("open_mouse"))
                        return;
                    stopRecord();
                    break;

                case 3:
                    if (obj.Equals("open_mouse"))
                        return;
                    startRecord();
                    break;

                case 1048:
                    new System.Threading.Thread(this.CheckMic).Start();
                    break;

                case 4023:
                case 7008:
                    if (obj != null && (bool)obj)
                    {
                        new System.Threading.Thread(this.Runer).Start();
                    }else
                    {
                        isRun = false;
                    }
                 
                    break;

                case 19:
                    isRun = false;
                    break;
            }
        }

        public void CheckMic()
        {
            isMic = Utils.IsFindMic();
            App.radioEvent(1047, isMic);
        }

        /// <summary>
        /// Polls every 3 seconds and broadcasts 1047 only when the detected mic state differs from
        /// isMic.
        /// </summary>
        public void Runer()
        {
            isRun = true;
            while (isRun)
            {
                bool hasMic = Utils.IsFindMic();
                if (isMic != hasMic)
                {
                    isMic = hasMic;
                    App.radioEvent(1047, isMic);
                }

                System.Threading.Thread.Sleep(3000);
            }
        }

        void stopRecord()
        {
            try
            {
                isRecord = false;
                // Event 107 is sent only when StopRecording returns without throwing, and any
                // exception is swallowed.
                waveSource.StopRecording();
                App.radioEvent(107, null);
            } catch (Exception)
            {

            }
          

        }

        void startRecord()
        {
            try
            {

                // An active capture is stopped first, so starting twice restarts recording instead
                // of calling StartRecording on a running source.
                if (isRecord)
                {
                    stopRecord();
                }

                isRecord = true;

                waveSource.StartRecording();
                App.radioEvent(106, null);

            }
            catch (Exception)
            {
                // Any failure while starting is reported as event 105 instead of being thrown, and
                // isRecord stays true.
                App.radioEvent(105, null);
            }

        }


        void waveSource_DataAvailable(object sender, WaveInEventArgs e)
        {
            // Listeners receive a separate copy of the buffer array.
            App.radioPcm((byte[])e.Buffer.Clone());
        }


    }
}
