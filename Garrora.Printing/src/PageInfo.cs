/*
 * Groups a page's sizes and offsets, with separate inch fields, plus bounds that start empty.
 */
using System.Drawing;

namespace Garrora.Printing {
    public class PageInfo {
        public float pageWidth_Inch, pageHeight_Inch, pageWidth, pageHeight, pageLeft, pageTop;
        public RectangleF pageBounds=RectangleF.Empty;
    }
}
