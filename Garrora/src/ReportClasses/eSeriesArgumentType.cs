/*
 * Tells whether a report series argument is qualitative or a value.
 */
namespace Garrora.ReportClasses
{
    public enum eSeriesArgumentType
    {
        Qualitative,
        Value     
    }
}
