using Garrora.CertificateBuilder.Core.Print;
using System.Collections.Generic;

namespace Garrora.CertificateBuilder.Core
{
    /// <summary>
    /// Settings of a certificate template: its type, defaults, colour, print layout and modes.
    /// </summary>
    public class CertificateConfig
    {
        public string Type { get; set; }
        public string ConfigGUID { get; set; }
        public List<ColourValues> ColourValues { get; set; } = new List<ColourValues>();
        /// <summary>
        /// A certificate can't be completed without a valid number.
        /// </summary>
        public bool MustHaveNumberToComplete { get; set; }
        public string BaseColour { get; set; }
        public string PrintTemplateFilename { get; set; }
        public bool SupportsCustomNumbers { get; set; }
        public string PurchaseURL { get; set; }
        public List<CertificatePropertyDefault> DefaultPropertyValues { get; set; } = new List<CertificatePropertyDefault>();
        public List<CertificatePrintMode> PrintModes { get; set; } = new List<CertificatePrintMode>();
    }

    /// <summary>
    /// The DataType editor choice list: the schema data type codes.
    /// </summary>
    public class FormatStringConverter : System.ComponentModel.StringConverter
    {
        public override bool GetStandardValuesSupported(System.ComponentModel.ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(System.ComponentModel.ITypeDescriptorContext context)
        {
            List<string> codes = new List<string>();
            foreach (var t in CertificateProperty.PROPERTY_TYPES)
            {
                codes.Add(t.Value);
            }
            foreach (var t in CertificateProperty.EXT_PROPERTY_TYPES)
            {
                codes.Add(t.Value);
            }
            return new StandardValuesCollection(codes);
        }
    }
}

namespace Garrora.CertificateBuilder.Core.Print
{
    /// <summary>
    /// Where a certificate is output: printer, preview window, on-screen copy, PDF file, or the
    /// printer in the read-only (completed) form.
    /// </summary>
    public enum eOutputMode
    {
        Print,
        Preview,
        WYSIWYG,
        PDF,
        ROM_Print
    }

    /// <summary>
    /// One way a certificate may be printed (e.g. complete or blank form), named for the user.
    /// </summary>
    public class CertificatePrintMode
    {
        public enum ePrintMode
        {
            Draft,
            Complete,
            Stamped,
            Both
        }

        public string Title { get; set; }
        public string Description { get; set; }
        public ePrintMode PrintMode { get; set; }
        /// <summary>
        /// The print template of this mode; blank keeps the configuration's one.
        /// </summary>
        public string Template { get; set; }
    }
}

namespace Garrora.CertificateBuilder.Core.CertificateCore
{
    /// <summary>
    /// Copies a certificate value into a field of the certificate's database record.
    /// </summary>
    public class DbPropertyToCertPropertyMapper
    {
        public string CertProperty { get; set; }
        public string DBProperty { get; set; }
    }

    /// <summary>
    /// A default value the user may set for one property of a certificate type.
    /// </summary>
    public class CertificateUserSetting : CertificateSettingBase
    {
        /// <summary>
        /// Whether the setting picks a type (of the template's Type) rather than a value.
        /// </summary>
        public bool IsType { get; set; }
        public string Type { get; set; }
        public override Garrora.Data.TAuxiliaryData.eAuxiliaryDataType SettingsType => Garrora.Data.TAuxiliaryData.eAuxiliaryDataType.CertUserSetting;
    }

    /// <summary>
    /// The user's defaults of one certificate type, kept as JSON in the auxiliary data.
    /// </summary>
    public class ClientUserSettings
    {
        public List<CertificateUserSetting> Settings { get; set; } = new List<CertificateUserSetting>();
    }

    /// <summary>
    /// The reminder defaults of one certificate type in their first stored form (the settings'
    /// rows, one per ReminderSettingsWrapper GUID), kept as JSON in the auxiliary data.
    /// </summary>
    public class CertificateReminderSettings
    {
        public List<CertificateReminderSetting> Settings { get; set; } = new List<CertificateReminderSetting>();
    }

    /// <summary>
    /// One step of a database lookup: the query it runs and the field it shows.
    /// </summary>
    public class LookupStep
    {
        public string Title { get; set; }
        public string DisplayName { get; set; }
        public string QueryKey { get; set; }
        public List<DbPropertyToCertPropertyMapper> Map { get; set; } = new List<DbPropertyToCertPropertyMapper>();
        /// <summary>
        /// Certificate properties whose values the query takes (the first one filters it).
        /// </summary>
        public List<LookupParam> InputParams { get; set; } = new List<LookupParam>();
        /// <summary>
        /// The result grid's columns; none shows the mapped ones.
        /// </summary>
        public List<DbGridViewProperty> VisibleColumns { get; set; } = new List<DbGridViewProperty>();

        /// <summary>
        /// Identifies the step's query and mapping (the key under which its grid layout is kept).
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string Hash
        {
            get
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder(QueryKey + "|" + DisplayName);
                foreach (var m in Map)
                {
                    sb.Append("|" + m.DBProperty + ">" + m.CertProperty);
                }
                return sb.ToString();
            }
        }
    }

    /// <summary>
    /// How the values of one certificate type move to another: field by field, or (AutoMap) by
    /// matching names when both are of the same type.
    /// </summary>
    public class CertificateMap
    {
        public class FieldMap
        {
            public string SourceFieldName { get; set; }
            public string DestFieldName { get; set; }
        }

        public string MapGUID { get; set; }
        public int Version { get; set; }
        public bool AutoMap { get; set; }
        public bool CertsOfSameType { get; set; }
        public List<FieldMap> Fields { get; set; } = new List<FieldMap>();
    }

    /// <summary>
    /// Shows a list row's properties (by name) to grids and property editors.
    /// </summary>
    public class GarroraListRowTypeDescriptionProvider : System.ComponentModel.TypeDescriptionProvider
    {
        public GarroraListRowTypeDescriptionProvider() : base(System.ComponentModel.TypeDescriptor.GetProvider(typeof(object)))
        {
        }

        public override System.ComponentModel.ICustomTypeDescriptor GetTypeDescriptor(System.Type objectType, object instance)
        {
            return new RowDescriptor(base.GetTypeDescriptor(objectType, instance), instance as GarroraListRow);
        }

        private class RowDescriptor : System.ComponentModel.CustomTypeDescriptor
        {
            private readonly GarroraListRow row;

            public RowDescriptor(System.ComponentModel.ICustomTypeDescriptor parent, GarroraListRow row) : base(parent)
            {
                this.row = row;
            }

            public override System.ComponentModel.PropertyDescriptorCollection GetProperties()
            {
                return GetProperties(null);
            }

            public override System.ComponentModel.PropertyDescriptorCollection GetProperties(System.Attribute[] attributes)
            {
                List<System.ComponentModel.PropertyDescriptor> list = new List<System.ComponentModel.PropertyDescriptor>();
                foreach (System.ComponentModel.PropertyDescriptor pd in base.GetProperties(attributes))
                {
                    list.Add(pd);
                }
                if (row != null)
                {
                    foreach (GarroraProperty p in row.RowProperties)
                    {
                        if (p != null && !string.IsNullOrEmpty(p.PropertyName))
                        {
                            list.Add(new RowPropertyDescriptor(p.PropertyName));
                        }
                    }
                }
                return new System.ComponentModel.PropertyDescriptorCollection(list.ToArray());
            }
        }

        private class RowPropertyDescriptor : System.ComponentModel.PropertyDescriptor
        {
            public RowPropertyDescriptor(string name) : base(name, null)
            {
            }

            public override System.Type ComponentType { get { return typeof(GarroraListRow); } }
            public override bool IsReadOnly { get { return false; } }
            public override System.Type PropertyType { get { return typeof(object); } }
            public override bool CanResetValue(object component) { return false; }
            public override void ResetValue(object component) { }
            public override bool ShouldSerializeValue(object component) { return false; }

            public override object GetValue(object component)
            {
                return (component as GarroraListRow)?.GetPropertyValue(Name);
            }

            public override void SetValue(object component, object value)
            {
                (component as GarroraListRow)?.SetPropertyValue(Name, value, false);
            }
        }
    }
}

namespace Garrora.CertificateBuilder.Core.Helpers
{
    /// <summary>
    /// The description and short code the user gives a new library item.
    /// </summary>
    public class AuxillaryItemAdderModel
    {
        public string Description { get; set; }
        public string ShortCode { get; set; }
    }
}
