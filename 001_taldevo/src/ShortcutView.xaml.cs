/*
 * Renders one shortcut tile. On construction it reloads configuration, picks an icon and sets the
 * title from the ShortcutViewBuild it wraps. Clicks and popup requests go to the owning
 * ShortcutWindow, which does the actual work. Hovering enlarges the icon from 26 to 32 units, and
 * leaving restores it.
 */
using Newtonsoft.Json;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace taldevo
{
    /// <summary>
    /// Interaction logic for ShortcutView.xaml
    /// </summary>
    public partial class ShortcutView : UserControl
    {
        public ShortcutViewBuild viewBuild;
        private ConfManager CFM;
        private ShortcutWindow window;
        public ShortcutView(ShortcutViewBuild viewBuild,ShortcutWindow window)
        {
            InitializeComponent();
            this.viewBuild = viewBuild; 
            this.window = window;
            CFM = ConfManager.Entity();
            initView();
        }

       
        public void initView()
        {
            string[] cp = viewBuild.cmd.Split('\\');
            string dic=null;
            // Configuration is reloaded before the icon lookup so GetIconImgPath reads current
            // settings.
            CFM.LoadConf();
            if (cp !=null&& cp.Length>1)
            {
                for(int k = 1; k < cp.Length; k++)
                {
                    dic+= "\\"+cp[k];
                }
            }
            // An icon path stored in configuration under the tile's title wins; only when none is
            // found does the build supply its own image.
            string path = CFM.GetIconImgPath(viewBuild.title);
            if (path !=null)
            {
                Img.Source = viewBuild.CatchImg(ConfManager.GetImagesPath(), path);
               
            }else
            {
                Img.Source = viewBuild.GetImageSource();
            }         
            Title.Text = viewBuild.title;
        }

        public void ShowPopupWindow(string type)
        {
            window.ShowPopupWindow(type, viewBuild);
        }

       private void ShortcutView_Click(object sender, RoutedEventArgs e)
        {
            
            // The window's switch has no case for an empty type, so this call falls to its default
            // branch.
            window.OnShortcutViewClick("", viewBuild);
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            Img.Width = 32;
            Img.Height = 32;
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            Img.Width = 26;
            Img.Height = 26;
        }

        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {


        }

        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
           
        }

        private void UserControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
