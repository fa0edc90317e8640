/*
 * Assigns group numbers to list rows and selects rows by group. It looks up the list type named by
 * the binding in the parent certificate and treats that type's property named "Group" as the group
 * field. A new row is numbered one above the highest group in BackingData, and GetGroup returns
 * the rows whose Group parses to a given number.
 */
using System.Collections.Generic;

namespace Garrora.CertificateBuilder.Core.CertificateCore
{
    public class GroupProcessor
    {
        private Certificate parentCertificate { get; set; }
        private List<GarroraListRow> BackingData { get; set; }
        private CertificateProperty Binding { get; set; }

        public GroupProcessor(Certificate certificate, List<GarroraListRow> BakcingData, CertificateProperty binding)
        {
            parentCertificate = certificate;
            BackingData = BakcingData;
            Binding = binding;
        }

        /// <summary>
        /// True only if the list type exists and has a property named exactly "Group".
        /// </summary>
        public bool HasGroup()
        {
            CertificateType ListType = parentCertificate.Types.Find(o => o.TypeName == Binding.ListType);
            if (ListType != null)
            {
                CertificateProperty found = ListType.TypeProperties.Find(o => o.PropertyName == "Group");
                return found != null;
            }
            return false;
        }

        /// <summary>
        /// Returns the highest integer among the rows' values for the property, or 0 if none parse.
        /// Example: "1", "3" and "" give 3.
        /// </summary>
        private int GetMaxAutoNumberValue(string propertyName)
        {
            int Max = 0;
            foreach (var Row in BackingData)
            {
                object val = Row.GetPropertyValue(propertyName);

                if (val != null)
                {
                    int? ivalue = null;

                    int valParsed = -1;
                    if (int.TryParse(val.ToString(), out valParsed))
                    {
                        ivalue = valParsed;
                    }

                    if (ivalue != null && ivalue > Max)
                    {
                        Max = (int)ivalue;
                    }
                }
            }
            return Max;
        }

        /// <summary>
        /// Rows are returned in backing order. Rows whose Group is null or not an integer are never
        /// included, even when asking for group 0.
        /// </summary>
        public List<GarroraListRow> GetGroup(int Group)
        {
            List<GarroraListRow> retVal = new List<GarroraListRow>();

            foreach (var Row in BackingData)
            {
                object groupVal = Row.GetPropertyValue("Group");
                int? ivalue = null;

                int valParsed = -1;
                if (groupVal != null && int.TryParse(groupVal.ToString(), out valParsed))
                {
                    ivalue = valParsed;
                }

                if (ivalue != null && ivalue == Group)
                {
                    retVal.Add(Row);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Gives the row the next group number, so each processed row starts a new group. Example:
        /// existing groups 1, 1 and 2 give 3. If the row is already in BackingData, its own value
        /// counts. Nothing is set when the list type has no "Group" property.
        /// </summary>
        public void ProcessGroupNumbers(GarroraListRow Row)
        {
            CertificateType ListType = parentCertificate.Types.Find(o => o.TypeName == Binding.ListType);

            List<CertificateProperty> AutoNumberProperties = new List<CertificateProperty>();

            if (ListType != null)
            {
                AutoNumberProperties.AddRange(ListType.TypeProperties.FindAll(o => o.PropertyName == "Group"));
            }

            foreach (var property in AutoNumberProperties)
            {
                int Max = GetMaxAutoNumberValue(property.PropertyName);
                Row.SetPropertyValue(property.PropertyName, Max + 1);
            }
        }
    }
}
