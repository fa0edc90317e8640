/*
 * Copies values from one property map into another. When the certificate map does not auto-map,
 * the copy follows its listed field pairs; when it auto-maps certificates of the same type,
 * properties are paired by matching names. Process does the whole copy in one call, and Dest stays
 * public so the caller can read the filled map afterwards. Only top-level properties are paired,
 * since every lookup goes through FindProperty.
 */
namespace Garrora.CertificateBuilder.Core.CertificateCore.Mapping
{
    /// <summary>
    /// Upgrades an existing PropertyMap against a schema using a CertificateMap
    /// </summary>
    public class TemplateConverter
    {
        CertificateMap Map { get; set; }
        PropertyMap Source { get;set; }
        public PropertyMap Dest { get; set; }

        public TemplateConverter(CertificateMap map, PropertyMap source, PropertyMap dest)
        {
            this.Map = map;
            this.Source = source;
            this.Dest = dest;
        }

        /// <summary>
        /// Process the upgrade 
        /// </summary>
        public void Process()
        {
            // Nothing is copied when either map is missing.
            if (this.Source == null)
            {
                return;
            }

            if (this.Dest == null)
            {
                return;
            }

            // When AutoMap is set but CertsOfSameType is not, neither branch runs and Dest is left
            // unchanged.
            if (!this.Map.AutoMap)
            {
                foreach (var map in Map.Fields)
                {
                    GarroraProperty sourceProperty = null;
                    GarroraProperty destProperty = null;

                    // Entries with a blank destination name are skipped, while the source name is
                    // used exactly as given.
                    if (!string.IsNullOrEmpty(map.DestFieldName))
                    {
                        sourceProperty = Source.FindProperty(map.SourceFieldName);
                        destProperty = Dest.FindProperty(map.DestFieldName);

                        if (sourceProperty != null && destProperty != null)
                        {
                            // The value is copied with refresh set to true; if either name is not
                            // found, no value is copied.
                            destProperty.setValue(sourceProperty.getValue(), true);
                        }

                        // The database link (class type and ID) is copied only when both ends are
                        // GarroraDBProperty, since each as-cast yields null otherwise.
                        var sourceDBProperty = sourceProperty as GarroraDBProperty;

                        if (sourceDBProperty != null)
                        {
                            var destDBProperty = destProperty as GarroraDBProperty;

                            if (destDBProperty != null)
                            {
                                destDBProperty.GarroraClassType = sourceDBProperty.GarroraClassType;
                                destDBProperty.GarroraID = sourceDBProperty.GarroraID;
                            }
                        }
                    }




                }
            }
            else
            {
                // Every source property is written into the destination property of the same name.
                // Names missing from Dest are ignored, and properties found only in Dest keep
                // their values.
                if (Map.CertsOfSameType)
                {
                    foreach (var newProperty in Source.PropertiesValues)
                    {
                        var oldProperty = Dest.FindProperty(newProperty.PropertyName);

                        if (oldProperty != null)
                        {
                            oldProperty.setValue(newProperty.getValue(), true);

                            var sourceDBProperty = newProperty as GarroraDBProperty;

                            if (sourceDBProperty != null)
                            {
                                var destDBProperty = oldProperty as GarroraDBProperty;

                                if (destDBProperty != null)
                                {
                                    destDBProperty.GarroraClassType = sourceDBProperty.GarroraClassType;
                                    destDBProperty.GarroraID = sourceDBProperty.GarroraID;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
