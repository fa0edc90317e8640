/*
 * Assigns sequential numbers to list rows for properties whose data type is "AUTONUMBER". The list
 * type is found in the parent certificate's Types by the binding's ListType name, and its
 * AUTONUMBER properties are read from that type. Each new number is derived from the rows already
 * in BackingData, so the list must hold the existing rows before a new row is numbered.
 * ProcessAutoNumbers gives a row one more than the current maximum, and ResetAutoNumbers renumbers
 * the existing rows from 1.
 */
using System.Collections.Generic;

namespace Garrora.CertificateBuilder.Core.CertificateCore
{
    public class AutoNumberProcessor
    {
        private Certificate parentCertificate { get; set; }
        private List<GarroraListRow> BackingData { get; set; }
        private CertificateProperty Binding { get; set; }

        /// <summary>
        /// The list is held by reference, so rows added to it later are seen by later calls.
        /// </summary>
        public AutoNumberProcessor(Certificate certificate, List<GarroraListRow> BakcingData, CertificateProperty binding)
        {
            parentCertificate = certificate;
            BackingData = BakcingData;
            Binding = binding;
        }

        public bool HasAutoNumbers()
        {
            CertificateType ListType = parentCertificate.Types.Find(o => o.TypeName == Binding.ListType);
            if (ListType != null)
            {
                CertificateProperty found = ListType.TypeProperties.Find(o => o.DataType == "AUTONUMBER");
                return found != null;
            }
            return false;
        }

        private List<CertificateProperty> GetAutonumberFields()
        {
            CertificateType ListType = parentCertificate.Types.Find(o => o.TypeName == Binding.ListType);
            if (ListType != null)
            {
                return ListType.TypeProperties.FindAll(o => o.DataType == "AUTONUMBER");
            }
            return new List<CertificateProperty>();
        }

        /// <summary>
        /// Each value is parsed from its string form, and nulls and non-integers are skipped. The
        /// result starts at 0, so an empty list or a list with no numeric values gives 0, and
        /// negative values never raise it. Example: values "3", "x", 7 and null give 7.
        /// </summary>
        public int GetMaxAutoNumberValue(string propertyName)
        {
            int Max = 0;
            foreach (var Row in BackingData)
            {
                object val = Row.GetPropertyValue(propertyName);
                int? ivalue = null;

                int valParsed = -1;
                if (val != null && int.TryParse(val.ToString(), out valParsed))
                {
                    ivalue = valParsed;
                }

                if (ivalue != null && ivalue > Max)
                {
                    Max = (int)ivalue;
                }
            }
            return Max;
        }

        /// <summary>
        /// Each AUTONUMBER property of the list type gets the maximum plus one. If the row is
        /// already in BackingData, its own value counts toward that maximum. Example: rows numbered
        /// 1, 2 and 5 give the new row 6. If the list type is not found, nothing is set.
        /// </summary>
        public void ProcessAutoNumbers(GarroraListRow Row)
        {
            CertificateType ListType = parentCertificate.Types.Find(o => o.TypeName == Binding.ListType);

            List<CertificateProperty> AutoNumberProperties = new List<CertificateProperty>();

            if (ListType != null)
            {
                AutoNumberProperties.AddRange(ListType.TypeProperties.FindAll(o => o.DataType == "AUTONUMBER"));
            }

            foreach (var property in AutoNumberProperties)
            {
                int Max = GetMaxAutoNumberValue(property.PropertyName);
                Row.SetPropertyValue(property.PropertyName, Max + 1);
            }
        }

        /// <summary>
        /// Numbers only the given property, and only when its DataType is "AUTONUMBER"; otherwise
        /// the row is left unchanged.
        /// </summary>
        public void ProcessAutoNumbers(GarroraListRow Row,CertificateProperty autoNumberProperty)
        {

            if (autoNumberProperty.DataType == "AUTONUMBER")
            {
                List<CertificateProperty> AutoNumberProperties = new List<CertificateProperty>();
                AutoNumberProperties.Add(autoNumberProperty);
                
                foreach (var property in AutoNumberProperties)
                {
                    int Max = GetMaxAutoNumberValue(property.PropertyName);
                    Row.SetPropertyValue(property.PropertyName, Max + 1);
                }
            }
        }

        /// <summary>
        /// startnumber is shared across all properties and grows for every row, even when a row
        /// lacks the property. Example: three rows and two AUTONUMBER properties number the first
        /// property 1, 2, 3 and the second 4, 5, 6.
        /// </summary>
        public void ResetAutoNumbers()
        {
            int startnumber = 1;

            var AutoNumberProperties = GetAutonumberFields();

            foreach (var property in AutoNumberProperties)
            {
                if (property.DataType == "AUTONUMBER")
                {
                    foreach (var Row in BackingData)
                    {
                        GarroraProperty cp = Row.GetProperty(property.PropertyName);

                        if (cp != null)
                        {
                            Row.SetPropertyValue(cp.PropertyName, startnumber);
                        }
                        startnumber++;
                    }
                }
            }
        }
    }
}
