using System.Collections.Generic;

namespace Garrora.CertificateBuilder.Core.CertificateCore
{
    /// <summary>
    /// Brings a certificate's map, saved under an older version of its template, up to the
    /// template: the template's properties that the map lacks are added empty, list rows get the
    /// columns their type has gained, and the map takes the template's version.
    /// </summary>
    public class CertificateUpgrade
    {
        private readonly PropertyMap map;
        private readonly Certificate certificate;
        private readonly int schemaVersion;

        public CertificateUpgrade(PropertyMap map, Certificate certificate, int schemaVersion)
        {
            this.map = map;
            this.certificate = certificate;
            this.schemaVersion = schemaVersion;
        }

        /// <summary>
        /// Does nothing when the map is already at the template's version.
        /// </summary>
        public void UpgradeCertificateMap()
        {
            if (map == null || certificate == null || map.SchemaVersion >= schemaVersion)
            {
                return;
            }

            List<CertificateProperty> schema = certificate.GetAllSchemaProperties(false);
            foreach (CertificateProperty cp in schema)
            {
                if (map.FindProperty(cp.PropertyName) == null)
                {
                    map.PropertiesValues.Add(GarroraProperty.Create(cp.PropertyName, cp.DataType, cp.DataType == "OBJECT" ? cp.DBObjectType : ""));
                }
            }

            foreach (CertificateProperty cp in schema)
            {
                UpgradeRows(map.FindProperty(cp.PropertyName), cp.ListType);
            }

            map.SchemaVersion = schemaVersion;
        }

        /// <summary>
        /// Brings one property (from a library item, say) up to the certificate's template: its
        /// rows get the columns their type has. A property the template lacks is left alone.
        /// </summary>
        public void VerifiyItem(GarroraProperty property)
        {
            if (property == null || certificate == null)
            {
                return;
            }
            CertificateProperty cp = certificate.GetAllSchemaProperties(true).Find(o => o.PropertyName == property.PropertyName);
            if (cp != null)
            {
                UpgradeRows(property, cp.ListType);
            }
        }

        private void UpgradeRows(GarroraProperty property, string listType)
        {
            List<GarroraListRow> rows = property?.getValue() as List<GarroraListRow>;
            CertificateType type = string.IsNullOrEmpty(listType) ? null : certificate.Types.Find(o => o.TypeName == listType);
            if (rows == null || type == null)
            {
                return;
            }
            foreach (GarroraListRow row in rows)
            {
                row.VerifyRowProperties(type);
                // Rows of a row (a board's circuits) are brought up to their own type.
                foreach (CertificateProperty cp in type.TypeProperties)
                {
                    UpgradeRows(row.GetProperty(cp.PropertyName), cp.ListType);
                }
            }
        }
    }
}
