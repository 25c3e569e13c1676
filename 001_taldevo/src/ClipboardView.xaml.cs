/*
 * One entry in the ShortcutClipboard list, showing a stored clipboard item as RTF text or as an
 * image, with pin, delete and paste actions. Each action passes this view's index to the parent,
 * which owns the data. Entries whose index is below topSize count as pinned, and once seven or
 * more are pinned, unpinned entries cannot be pinned.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace taldevo
{
	public partial class ClipboardView : Grid
	{
		public int index;
		string file;
		ShortcutClipboard father;

		public ClipboardView(int topSize,int index, ShortcutClipboard father)
		{
			this.InitializeComponent();

			this.index = index;
			this.father = father;
			// Pinned when the position falls inside the first topSize entries.
			SetTop.IsChecked = index < topSize;
			if (topSize >= 7)
			{
				if (!SetTop.IsChecked.Value)
				{
					this.SetTop.IsEnabled = false;
				}
			}
		}

		void initData()
		{
			Stream stream = null;
			try
			{
				// Any failure to open leaves the stream null, so initView shows nothing.
				stream = father.GetStream(file);
		
			}
			catch { }
			initView(stream);
		}

		void initView(Stream stream)
		{
			// Runs on the UI thread at idle priority, because the controls may only be touched
			// there.
			this.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, (ThreadStart)delegate
			{
				if (stream != null)
				{
					// The file extension picks the renderer: ".rtf" loads into the rich text box,
					// anything else is decoded as an image.
					if (file.EndsWith(".rtf"))
					{
						TextRange rtft = new TextRange(clipboard_RTB.Document.ContentStart, clipboard_RTB.Document.ContentEnd);
						rtft.Load(stream, DataFormats.Rtf);
						this.clipboard_RTB.Document.PageWidth = 320;
						this.Scroll.Visibility = Visibility.Visible;
					}
					else
					{
						this.ImageView.Visibility = Visibility.Visible;
						// OnLoad reads the whole image now, so closing the stream below does not
						// blank it.
						ImageView.Source = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
					}
					stream.Close();
					stream.Dispose();
				}
			});
		}

		public void setIndex(int topSize, int index)
		{
			this.index = index;
			if(index < topSize)
			{
				this.SetTop.IsChecked = true;
			}
			else
			{
				// Unpinned entries stay pinnable only while fewer than seven are pinned.
				this.SetTop.IsEnabled = topSize < 7;
			}
		}

		private void ClipboardView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			father.paste(index);
		}

		private void SetTop_Click(object sender, RoutedEventArgs e)
		{
			father.top(index, SetTop.IsChecked.Value);
		}

		private void Del_Click(object sender, RoutedEventArgs e)
		{
			father.delete(index);
		}

		private void Scroll_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			// Wheel events at the top or bottom of this entry's own scroller move the parent list
			// by 48 instead, so scrolling is not trapped inside one entry.
			if (e.Delta > 0 && Scroll.VerticalOffset == 0)
			{
				father.Scroll.ScrollToVerticalOffset(father.Scroll.VerticalOffset - 48);
			}
			if (e.Delta < 0 && Scroll.VerticalOffset == Scroll.ExtentHeight - Scroll.ActualHeight)
			{
				father.Scroll.ScrollToVerticalOffset(father.Scroll.VerticalOffset + 48);
			}
		}
	}
}
