using System.Reflection;

namespace Garrora.Data.X
{
    /// <summary>
    /// Names a property the way reports head its column.
    /// </summary>
    public static class PropertyInfoManager
    {
        /// <summary>
        /// The column heading of the property's GarroraReportOptions, or its name when it has none.
        /// </summary>
        public static string GetFriendlyName(PropertyInfo property)
        {
            if (property == null)
            {
                return "";
            }
            GarroraReportOptions options = property.GetCustomAttribute<GarroraReportOptions>();
            return string.IsNullOrEmpty(options?.ColumnHeading) ? property.Name : options.ColumnHeading;
        }
    }
}
