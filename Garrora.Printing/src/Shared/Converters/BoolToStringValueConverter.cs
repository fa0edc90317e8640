/*
 * Maps a cell value to one of two configurable strings, "Y" or "N" by default, depending on
 * whether its text parses as true.
 */
using Garrora.Printing.Shared.Document;
using System.ComponentModel;

namespace Garrora.Printing.Shared.Converters
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class BoolToStringValueConverter : BoolToBaseClass
    {
        public string PositiveValue { get; set; } = "Y";

        public string NegativeValue { get; set; } = "N";

        public override object GetConvertedValue(object current, object rowObject, DocumentOutline document)
        {
            bool val = false;
            // Text that is not a bool, such as "1", parses to false and yields NegativeValue.
            bool.TryParse(current.ToString(), out val);
            return val ? PositiveValue : NegativeValue;
        }

        public override string ToString()
        {
            return $"Bool To String";
        }
    }
}
