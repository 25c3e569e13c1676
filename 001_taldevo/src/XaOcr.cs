/*
 * Deserialisation shapes for an OCR response: a status with code, message and trace, plus data
 * holding an orientation and a list of regions.
 */
using System.Collections.Generic;

namespace taldevo
{
    public class XaOcr
    {
        public XaOcrStatus status;
        public XaOcrData data;
        public string message;
    }
    public class XaOcrStatus
    {
        public string code;
        public XaOcrTrace trace;
        public string message;
    }
    public class XaOcrTrace
    {
        public string trace_id;
        public double duration;
    }
    public class XaOcrData
    {
        public string orientation;
        public List<XaOcrRegions> regions;
    }
    public class XaOcrRegions
    {
        /// <summary>
        /// Each region lists its outline points as x and y pairs.
        /// </summary>
        public List<XaOcrRegionBox> region_box;
        public List<XaOcrLines> lines;
    }
    public class XaOcrRegionBox
    {
        public int x;
        public int y;
    }
    public class XaOcrLines
    {
        public string text;
        /// <summary>
        /// Every recognised line carries its text with two point lists, box and rect, both plain x
        /// and y pairs.
        /// </summary>
        public List<XaOcrBox> box;
        public List<XaOcrRect> rect;
    }
    public class XaOcrBox
    {
        public int x;
        public int y;
    }
    public class XaOcrRect
    {
        public int x;
        public int y;
    }


}
