/*
 * Holds one postal address as flat lines, tagged with the role it plays for its owner, and can
 * compare two addresses field by field or copy one.
 */
namespace Garrora.Accounting.Providers.QuickBooksOnline
{
    public class QBOAddressItem
    {
        public string Description { get; set; }
        public string PostalCode { get; set; }
        public string CountryCode { get; set; }
        public string Line5 { get; set; }
        public string Line4 { get; set; }
        public string Line3 { get; set; }
        public string Line2 { get; set; }
        public string Line1 { get; set; }
        public string City { get; set; }
        public eGarroraAddressType GarroraAddressType { get; set; }
        /// <summary>
        /// QBOCustomerAddress.Convert sets the role. It gives Main to the first address it builds,
        /// Invoice to a later billing address and Site to later extra addresses.
        /// </summary>
        public enum eGarroraAddressType
        {
            Main,
            Invoice,
            Site
        }

        /// <summary>
        /// Compares postal code, lines one to five and city with ordinal string equality;
        /// CountryCode and GarroraAddressType are never compared, so two items differing only
        /// there count as the same.
        /// </summary>
        public bool IsSameAddress(QBOAddressItem compareTo, bool includeDescription)
        {
            // Description only counts when includeDescription is true. compareTo must be non-null,
            // because its properties are read at once.
            if (includeDescription && Description != compareTo.Description)
            {
                return false;
            }

            if (PostalCode != compareTo.PostalCode)
            {
                return false;
            }

            if (Line1 != compareTo.Line1)
            {
                return false;
            }

            if (Line2 != compareTo.Line2)
            {
                return false;
            }

            if (Line3 != compareTo.Line3)
            {
                return false;
            }

            if (Line4 != compareTo.Line4)
            {
                return false;
            }

            if (Line5 != compareTo.Line5)
            {
                return false;
            }

            if (City != compareTo.City)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy. Every field is a string or an enum, so setting a
        /// property on the copy leaves the original unchanged.
        /// </summary>
        public QBOAddressItem Clone()
        {
            return this.MemberwiseClone() as QBOAddressItem;
        }
    }
}
