/*
 * Pairs a display keyword with the strings it stands for; valuesStrings falls back to a
 * one-element array holding the keyword when no values were stored, and ToString returns the
 * keyword.
 */
namespace taldevo
{
    public class AutoCompleteEntry
    {
        private string keyword;
        private string[] values;
        public string[] valuesStrings
        {
            get
            {
                // params always supplies an array, possibly empty, so this fallback runs only when
                // null was passed in; once stored, it does not follow later displayName changes.
                if (values == null)
                {
                    values = new string[] { this.keyword };
                }
                return values;
            }
        }
        public string displayName
        {
            get
            {
                return keyword;
            }
            set
            {
                keyword = value;
            }
        }


        public AutoCompleteEntry(string keyword, params string[] values)
        {
            this.keyword = keyword;
            this.values = values;
        }

        public AutoCompleteEntry(string[] keywords)
        {
            this.values = keywords;
        }

        public override string ToString()
        {
            return keyword;
        }
    }
}
