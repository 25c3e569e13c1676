/*
 * Bundles WPF layout and text settings. The first two constructors describe a titled item with a
 * size and an optional horizontal alignment. The third describes text with its color, font size,
 * alignments, margin and wrapping. Fields a constructor does not take keep their defaults, such as
 * fontSize 0 and childPage null.
 */
using System;
using System.Windows;

namespace taldevo
{
    public class Styles
    {
        public Point size;
        public HorizontalAlignment ha;
        public VerticalAlignment va;
        public object childPage;
        public String title;
        public String color;
        public String value;
        public int fontSize;
        public Thickness margin;
        public TextWrapping wrap;

        public Styles(string title, Point size)
        {
            this.title = title;
            this.size = size;
        }

        public Styles(string title, Point size, HorizontalAlignment ha)
        {
            this.title = title;
            this.size = size;
            this.ha = ha;
        }


        public Styles(String value, String color, int fontSize, HorizontalAlignment ha, VerticalAlignment va, Thickness margin, TextWrapping wrap)
        {
            this.value = value;
            this.color = color;
            this.fontSize = fontSize;
            this.ha = ha;
            this.va = va;
            this.margin = margin;
            this.wrap = wrap;
        }
    }
}
