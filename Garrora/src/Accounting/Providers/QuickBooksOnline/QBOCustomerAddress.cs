/*
 * Builds a QBOCustomerAddress from a QuickBooks Customer and resolves the sales term's due days
 * from a list of terms the caller passes in. Ship, bill and other addresses are copied into
 * Addresses in that order, and the first one present is marked Main. Name and phone values equal
 * to the field's own name are dropped, and the record is classed as a person or a company from its
 * name fields.
 */
using Garrora.Accounting.Interfaces;
using Intuit.Ipp.Data;
using Intuit.Ipp.DataService;
using System.Collections.Generic;

namespace Garrora.Accounting.Providers.QuickBooksOnline
{
    public class QBOCustomerAddress : QBOBusinessAddress, ICustomerAddress
    {
        public QBOCustomerAddress()
        {
        }
        
        /// <summary>
        /// Level and ParentID come from the customer's Level and ParentRef. ParentID stays null
        /// when there is no ParentRef.
        /// </summary>
        public int Level { get; set; }

        public string ParentID { get; set; }
        public static QBOCustomerAddress Convert(Intuit.Ipp.Data.Customer c, List<Term> terms)
        {
            QBOCustomerAddress address = new QBOCustomerAddress();

            address.Id = c.Id;
            address.Level = c.Level;
            if (c.ParentRef != null)
            {
                address.ParentID = c.ParentRef.Value;
            }
            
            address.AddressType = Accounting.Address.AddressType.RegisteredAddress;


            if (c.SalesTermRef!=null)
            {
                // Whenever SalesTermRef is set, terms must hold a Term with the same Id, because
                // the matched Term's arrays are read directly.
                Term t = terms.Find(o => o.Id == c.SalesTermRef.Value);

                // ItemsElementName and AnyIntuitObjects are parallel arrays, and the name at index
                // i says what the value at i is. Only DueDays values that parse as an int set
                // Terms, so a DueDays value of 30 gives Terms = 30; if several parse, the last one
                // wins.
                for (int i = 0; i < t.ItemsElementName.Length; i++)
                {
                    bool isTerms = false;
                    if (t.ItemsElementName[i] == ItemsChoiceType.DueDays)
                    {
                        isTerms = true;
                    }
                    int n;
                    if (isTerms && t.AnyIntuitObjects[i] != null)
                    {
                        if(int.TryParse(t.AnyIntuitObjects[i].ToString(), out n))
                        {
                            address.Terms = n;
                        }
                        
                    }
                }
            }

            // This flag makes the first address added the Main one. With no ShipAddr, a BillAddr
            // and two OtherAddr entries, the bill address is Main and both others are Site. With
            // only two OtherAddr entries, the first is Main and the second is Site.
            bool foundMainAddress = false;
            if (c.ShipAddr != null)
            {
                QBOAddressItem i1 = new QBOAddressItem();
                // The item is added before its fields are set. The list holds the same reference,
                // so the assignments that follow still show in Addresses.
                address.Addresses.Add(i1);

                i1.Line1 = c.ShipAddr.Line1;
                i1.Line2 = c.ShipAddr.Line2;
                i1.Line3 = c.ShipAddr.Line3;
                i1.Line4 = c.ShipAddr.Line4;
                i1.Line5 = c.ShipAddr.Line5;
                i1.City = c.ShipAddr.City;
                i1.CountryCode = c.ShipAddr.Country;
                i1.PostalCode = c.ShipAddr.PostalCode;
                foundMainAddress = true;
                i1.GarroraAddressType = QBOAddressItem.eGarroraAddressType.Main;
            }

            if (c.BillAddr != null)
            {
                QBOAddressItem i1 = new QBOAddressItem();
                address.Addresses.Add(i1);

                i1.Line1 = c.BillAddr.Line1;
                i1.Line2 = c.BillAddr.Line2;
                i1.Line3 = c.BillAddr.Line3;
                i1.Line4 = c.BillAddr.Line4;
                i1.Line5 = c.BillAddr.Line5;
                i1.City = c.BillAddr.City;
                i1.CountryCode = c.BillAddr.Country;
                i1.PostalCode = c.BillAddr.PostalCode;
                if (foundMainAddress)
                {
                    i1.GarroraAddressType = QBOAddressItem.eGarroraAddressType.Invoice;
                }
                else
                {
                    i1.GarroraAddressType = QBOAddressItem.eGarroraAddressType.Main;
                    foundMainAddress = true;
                }
            }

            if (c.OtherAddr != null)
            {
                foreach (PhysicalAddress item in c.OtherAddr)
                {
                    QBOAddressItem i1 = new QBOAddressItem();
                    address.Addresses.Add(i1);

                    i1.Line1 = item.Line1;
                    i1.Line2 = item.Line2;
                    i1.Line3 = item.Line3;
                    i1.Line4 = item.Line4;
                    i1.Line5 = item.Line5;
                    i1.City = item.City;
                    i1.CountryCode = item.Country;
                    i1.PostalCode = item.PostalCode;
                    if (foundMainAddress)
                    {
                        i1.GarroraAddressType = QBOAddressItem.eGarroraAddressType.Site;
                    }
                    else
                    {
                        i1.GarroraAddressType = QBOAddressItem.eGarroraAddressType.Main;
                        foundMainAddress = true;
                    }
                }
            }

            address.CompanyType = eCompanyType.Company;
            address.Name = c.DisplayName;
            // A value equal to the literal field name counts as unset and leaves the property
            // null.
            if (c.Title != "Title")
            {
                address.Title = c.Title;
            }
            if (c.FamilyName != "FamilyName")
            {
                address.Surname = c.FamilyName;
            }
            if (c.GivenName != "GivenName")
            {
                address.FirstName = c.GivenName;
            }

            // The record becomes Person only when CompanyName is null or empty and at least one
            // kept Title, FirstName or Surname is non-empty; otherwise it stays Company.
            if (string.IsNullOrEmpty(c.CompanyName))
            {
                if (!string.IsNullOrEmpty(address.Title) || !string.IsNullOrEmpty(address.FirstName) || !string.IsNullOrEmpty(address.Surname))
                {
                    address.CompanyType = eCompanyType.Person;
                }
            }

            // ?. gives null when the phone object is absent, while the literal placeholder becomes
            // an empty string, so a missing number can reach callers as either null or "".
            address.Telephone = c.PrimaryPhone?.FreeFormNumber;
            if (address.Telephone == "FreeFormNumber") address.Telephone = "";
            address.Email = c.PrimaryEmailAddr?.Address;
            address.Fax = c.Fax?.FreeFormNumber;
            if (address.Fax == "FreeFormNumber") address.Fax = "";
            address.Telephone2 = c.Mobile?.FreeFormNumber;
            if (address.Telephone2 == "FreeFormNumber") address.Telephone2 = "";

            // CurrencyCode is null when the customer has no CurrencyRef.
            address.CurrencyCode = c.CurrencyRef?.Value;
            return address;
        }
    }
}
