using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.Data;
using Garrora.Printing;
using Garrora.Printing.Binding;
using Garrora.Printing.Shared.Document;

namespace Garrora.CertificateBuilder.Core.Print
{
    /// <summary>
    /// A certificate with its saved record, printed through its print template: the stored print
    /// template (deflated document XML, as the print designer keeps it) is read, and the certificate's
    /// property map, its TCertificateData, the print mode, the logos and the registration state
    /// are bound to its tags.
    /// </summary>
    public class CertificationPrintableCertificate : IPrintCertificate
    {
        public TCertificateData CertificateData { get; private set; }
        public Certificate Certificate { get; private set; }
        /// <summary>
        /// True when printed on a field device.
        /// </summary>
        public bool IsDevice { get; private set; }
        public bool IsRegistered { get; private set; }
        public string TemplateFilename { get; private set; }
        public string OutputFilename { get; private set; }
        public OnShowPrintPreviewHandler PreviewHandler { get; set; }
        public CertificatePrintMode Mode { get; set; }

        public CertificationPrintableCertificate(TCertificateData certificateData, bool isDevice, bool isRegistered, string templateFilename, Certificate certificate, string outputFilename)
        {
            CertificateData = certificateData;
            IsDevice = isDevice;
            IsRegistered = isRegistered;
            TemplateFilename = templateFilename;
            Certificate = certificate;
            OutputFilename = outputFilename;
        }

        /// <summary>
        /// The print template as a document: the verified template of type Print that the template
        /// sync stored under the SchemaGUID the certificate names; its schema string is the
        /// deflated document XML in base 64 (as the service's JSON carries a template's bytes).
        /// </summary>
        public DocumentOutline ReadTemplate()
        {
            TVerifiedTemplate template = string.IsNullOrWhiteSpace(TemplateFilename) ? null : TVerifiedTemplate.GetTemplate(TemplateFilename, true);
            if (template == null)
                throw new FileNotFoundException(string.Format("The print template {0} is not stored; check for certificate updates", TemplateFilename));
            DocumentOutline document = DocumentPreviewHelper.GetDocumentFromTemplate(Convert.FromBase64String(template.SchemaDataString));
            if (document == null)
                throw new InvalidDataException(string.Format("The print template {0} can't be read", TemplateFilename));
            return document;
        }

        /// <summary>
        /// The template with the certificate's values bound; the map's values come first, then the
        /// record's fields, the mode, the logos and the registration state. Each list property of
        /// the map feeds the tables (and repeating pages) bound to its name.
        /// </summary>
        public PrintEngine.PrintPackage GetPrintPackage()
        {
            DocumentOutline document = ReadTemplate();
            // The preview's page options keep the user's choices per certificate type by this.
            document.Type = CertificateData.ShortCode;
            PrintEngine.PrintPackage package = new PrintEngine.PrintPackage(document) { OutputFilename = OutputFilename };
            package.Binder.Add(new PropertyMapBinder(Certificate.Map));
            package.Binder.Add(new CertificateDBBinder(CertificateData));
            package.Binder.Add(new ModeBinder(Mode));
            package.Binder.Add(new CompanyLogoBinder());
            package.Binder.Add(new GasSafeLogoBinder());
            package.Binder.Add(new RegistrationBinder(this));
            foreach (GarroraProperty property in Certificate.Map.PropertiesValues)
            {
                if (property?.getValue() is IList rows)
                    package.ListBinders.Add(new ListRowBinder(property.PropertyName, rows));
            }
            return package;
        }

        /// <summary>
        /// A field of a value: a row's property for a list row, else the value's own property.
        /// </summary>
        private static object ValueOf(object value, string name)
        {
            return value is GarroraListRow row ? row.GetPropertyValue(name) : PrintEngine.GetPropertyValue(value, name);
        }

        /// <summary>
        /// The map's values by property name; "Name.Field" reads a field of the value (a row's
        /// property for a list row).
        /// </summary>
        private class PropertyMapBinder : TemplateBinder
        {
            private readonly PropertyMap Map;

            public PropertyMapBinder(PropertyMap map) : base(map)
            {
                Map = map;
            }

            public override object GetValue(string propertyname)
            {
                string[] path = propertyname.Split(new[] { '.' }, 2);
                object value = Map?.FindProperty(path[0])?.getValue();
                if (path.Length == 1 || value == null)
                    return value;
                return ValueOf(value, path[1]);
            }
        }

        /// <summary>
        /// The rows of a list property of the map.
        /// </summary>
        private class ListRowBinder : TemplateListBinder
        {
            public ListRowBinder(string listName, IList rows) : base(rows, rows.Count)
            {
                ListName = listName;
            }

            public override object GetValue(string propertyname, int index, Garrora.Printing.Shared.Entity currentEntity = null)
            {
                return ValueOf(GetObject(index), PrintEngine.GetProperty(propertyname));
            }
        }

        /// <summary>
        /// "#Registered" and "#Device" as the printer was given them, for the template's tags.
        /// </summary>
        private class RegistrationBinder : TemplateBinder
        {
            private readonly CertificationPrintableCertificate Printable;

            public RegistrationBinder(CertificationPrintableCertificate printable) : base(printable)
            {
                Printable = printable;
            }

            public override object GetValue(string propertyname)
            {
                if (propertyname == "#Registered")
                    return Printable.IsRegistered;
                if (propertyname == "#Device")
                    return Printable.IsDevice;
                return null;
            }
        }
    }
}
