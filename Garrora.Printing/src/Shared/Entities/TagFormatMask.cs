/*
 * Pairs a tag with a format mask and applies that mask to formattable values.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Garrora.Printing.Shared.Entities
{
    public class TagFormatMask
    {
        public static BindingList<TextFormatMask> FormatMasks
        {
            get
            {
                return new BindingList<TextFormatMask>(PrintEngine.TextFormatMasks);
            }
        }

        public string GetFormattedValue(IFormattable obj)
        {
            // A null provider uses the current culture, so 3.5 with mask 0.00 gives 3.50 where the
            // decimal separator is a point.
            return obj.ToString(FormatMask, null);
        }

        public string Tag { get; set; }
        public string FormatMask { get; set; }
        public bool Highlighted { get; set; }
    }
}
