/*
 * Base for column value converters: each subclass turns a cell value into output, given its row
 * object and document, and carries a fit mode.
 */
using Garrora.Printing.Shared.Document;
using System.ComponentModel;

namespace Garrora.Printing.Shared.Converters
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public abstract class ColumnValueConverter
    {
		public enum eFit
		{
			None,
			FillMaintainAspect,
			Fill
		}

		public eFit Fit { get; set; } = eFit.None;

		public abstract object GetConvertedValue(object current, object rowObject, DocumentOutline document);

        public string ConverterID { get; set; }

        /// <summary>
        /// Description mirrors ToString, so each subclass names itself by overriding ToString.
        /// </summary>
        public string Description { get { return ToString(); } }
    }
}
