
/*
 * Declares the widget table bound to TWidget. It holds a report ID, value and widget type codes,
 * display title, URL, colour and icon, chart and result-list flags, a custom type ID, a UID and
 * threshold settings.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class Widget : TableSchemaBase
    {
        public Widget()
            : base(typeof(TWidget))
        {
        }

        /// <summary>
        /// ThresholdValue is a float and so holds approximate values; the threshold enable flag,
        /// colour and above-value flag are separate columns.
        /// </summary>
        public override string[,] Columns => new string[,]
                {
					{ "[ReportID]" ,"[int] NULL"},
					{ "[ValueType]" ,"[int] NULL"},
					{ "[Title]" ,"[nvarchar](100) NULL"},
					{ "[URL]" ,"[nvarchar](255) NULL"},
					{ "[HexColour]" ,"[nvarchar](50) NULL"},
					{ "[Icon]" ,"[nvarchar](50) NULL"},
					{ "[WidgetType]" ,"[int] NULL"},
					{ "[ShowChart]" ,"[bit] NULL"},
					{ "[ShowResultList]" ,"[bit] NULL"},
					{ "[CustomTypeID]" ,"[int] NULL"},
					{ "[UID]" ,"[nvarchar](100) NULL"},
					{ "[EnableThresholdAction]" ,"[bit] NULL"},
					{ "[ThresholdValue]" ,"[float] NULL"},
					{ "[ThresholdColour]" ,"[nvarchar](100) NULL"},
					{ "[ThresholdActionIfAboveValue]" ,"[bit] NULL"},
                };
    }
}
