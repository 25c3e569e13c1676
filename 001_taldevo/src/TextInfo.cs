/*
 * Carries text, a size or a TranslateQuery, together with a screen position. Each constructor
 * copies the point's coordinates only when a point is given, and otherwise x and y stay 0. Fields
 * that a constructor does not take keep their defaults.
 */
namespace taldevo
{
    public class TextInfo
    {
        public string text;
        public int size;
        public int x;
        public int y;
        public TranslateQuery tq;

        public TextInfo(TranslateQuery tq, POINT point)
        {
            this.tq = tq;
            if (point != null)
            {
                this.x = point.x;
                this.y = point.y;
            }
        }

        public TextInfo(string text, POINT point)
        {
            this.text = text;
            if (point != null)
            {
                this.x = point.x;
                this.y = point.y;
            }
        }

        public TextInfo(int size, POINT point)
        {
            this.size = size;
            if (point != null)
            {
                this.x = point.x;
                this.y = point.y;
            }
        }

        public TextInfo(int size, POINT point, TranslateQuery tq)
        {
            this.size = size;
            this.tq = tq;
            if (point != null)
            {
                this.x = point.x;
                this.y = point.y;
            }
        }
    }
}
