using Garrora.CertificateBuilder.Core.CertificateCore;
using System.Collections.Generic;

namespace Garrora.CertificateBuilder.Core.Helpers
{
    /// <summary>
    /// Deep copies of certificate values.
    /// </summary>
    public static class ObjectCopy
    {
        /// <summary>
        /// A copy of the row and of the rows it holds, made through the map's own JSON form.
        /// </summary>
        public static GarroraListRow Copy(GarroraListRow row)
        {
            if (row == null)
            {
                return null;
            }
            PropertyMap holder = new PropertyMap();
            GarroraProperty list = GarroraProperty.Create("Rows", "LIST", "");
            list.setValue(new List<GarroraListRow>() { row }, false);
            holder.PropertiesValues.Add(list);

            PropertyMap copy = PropertyMap.DeserializePropertyMap(PropertyMap.SerializeMap(holder));
            List<GarroraListRow> rows = copy?.FindProperty("Rows")?.getValue() as List<GarroraListRow>;
            return rows != null && rows.Count > 0 ? rows[0] : null;
        }
    }
}
