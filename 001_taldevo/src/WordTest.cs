/*
 * Runs a test console window whose mode comes from the type string. When a line is entered, the
 * text goes to App.radioEvent under codes chosen by that mode. In recording mode nothing is sent.
 * A static FileStream shared across the class is flushed and closed by Stop_Click. WriteToFile
 * saves a byte array to a file.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Windows.Forms;
using NAudio.Wave;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace taldevo
{
    public partial class WordTest : Window
    {
        public static FileStream fs;
        private string type = "技能测试";

        /// <summary>
        /// The window shows itself from the constructor, and the title appends an input hint that
        /// depends on the mode.
        /// </summary>
        public WordTest(string type)
        {
            this.type = type;
            InitializeComponent();
            String text = "【回车发送】";
            switch (type)
            {
                case "录音":
                    text = "【回车发送录音文件位置】";
                    break;
                case "文字转语音":
                    text = "【回车发送需要转换的文字】";
                    break;
            }
            this.Title = type + text;
            this.Show();
            Stop.Visibility = Visibility.Hidden;
        }

        private void Words_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Acts only once the text contains a line break. Clearing the box at the end raises
            // this event again, but with no break it does nothing.
            if (result.Text.Contains("\r\n"))
            {
                String inputmsg = result.Text.Trim();
                if (!String.IsNullOrEmpty(inputmsg))
                {
                    switch (type)
                    {
                        case "技能测试":
                            App.radioEvent(1049, inputmsg);
                            break;
                        case "ASR测试":
                            App.radioEvent(6004, inputmsg);
                            break;
                        case "录音":
                            // Recording mode returns before the box is cleared, so the typed path
                            // stays in place.
                            return;
                        case "文字转语音":
                            App.radioEvent(6004, inputmsg);
                            // Text-to-speech mode sends the same text under two codes, 6004 first
                            // and then 2011.
                            App.radioEvent(2011, inputmsg);
                            break;
                        default:
                            break;
                    }
                }
                result.Text = "";
            }
        }

        private void Stop_Click(object sender, RoutedEventArgs e)
        {
            App.Debug("停止录音");
            Stop.Visibility = Visibility.Hidden;
            // Setting fs to null after closing makes a repeated click do nothing.
            if (fs != null)
            {
                fs.Flush();
                fs.Close();
                fs = null;
            }
        }

        public static void WriteToFile(byte[] arr, string fileName)
        {
            // FileMode.Create overwrites an existing file; this local fs hides the static field
            // and leaves it untouched.
            FileStream fs = new FileStream(fileName, FileMode.Create);
            fs.Write(arr, 0, arr.Length);
            fs.Close();
        }
    }
}
