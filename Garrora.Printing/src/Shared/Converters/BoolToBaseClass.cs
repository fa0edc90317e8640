/*
 * Returns the value's text unchanged, so current must not be null; the bool converters override
 * this.
 */
using Garrora.Printing.Shared.Document;
using System.ComponentModel;

namespace Garrora.Printing.Shared.Converters
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class BoolToBaseClass : ColumnValueConverter
    {
        public override object GetConvertedValue(object current, object rowObject, DocumentOutline document)
        {
            return current.ToString();
        }
    }




}
