/*
 * Turns a QuickBooks Online vendor record into the application's supplier address object. The
 * static Convert copies the vendor's id, payment terms, addresses, name, contact numbers and
 * currency. It uses the caller's list of terms to resolve the vendor's term reference into a day
 * count. Addresses are added in a fixed order (shipping, billing, then other), and the first one
 * present becomes the main address.
 */
using Garrora.Accounting.Interfaces;
using Core;
using Intuit.Ipp.Data;
using System;
using System.Collections.Generic;

namespace Garrora.Accounting.Providers.QuickBooksOnline
{
    public class QBOSupplierAddress : QBOBusinessAddress, ISupplierAddress
    {
        public QBOSupplierAddress()
        {
        }

        /// <summary>
        /// Convert does not set Supplier; it is left for callers to fill.
        /// </summary>
        public object Supplier
        {
            get;set;
        }

        /// <summary>
        /// Whenever the vendor has a TermRef, terms must contain a term whose Id equals its value,
        /// because the result of Find is used directly.
        /// </summary>
        public static QBOSupplierAddress Convert(Vendor c,List<Intuit.Ipp.Data.Term> terms)
        {
            QBOSupplierAddress ret = new QBOSupplierAddress();

            ret.Id = c.Id;

            ret.AddressType = Address.AddressType.RegisteredAddress;

            if (c.TermRef != null)
            {
                Intuit.Ipp.Data.Term term = terms.Find(o => o.Id == c.TermRef.Value);

                // ItemsElementName and AnyIntuitObjects are parallel arrays: the name at index i
                // says what the object at index i holds. Each DueDays entry that parses as an int
                // sets Terms, so a later one overwrites an earlier one. With none, Terms is not
                // assigned here.
                for (int i = 0; i < term.ItemsElementName.Length; i++)
                {
                    bool valid = false;

                    if (term.ItemsElementName[i] == Intuit.Ipp.Data.ItemsChoiceType.DueDays)
                    {
                        valid = true;
                    }

                    if (valid)
                    {
                        int dueDays;
                        if (term.AnyIntuitObjects[i] != null && int.TryParse(term.AnyIntuitObjects[i].ToString(), out dueDays))
                        {
                            ret.Terms = dueDays;
                        }
                    }
                }
            }

            // firstAddress becomes true once a Main address has been assigned; every address after
            // that gets a secondary type.
            bool firstAddress = false;

            if (c.ShipAddr != null)
            {
                QBOAddressItem a = new QBOAddressItem();
                ret.Addresses.Add(a);

                a.Line1 = c.ShipAddr.Line1;
                a.Line2 = c.ShipAddr.Line2;
                a.Line3 = c.ShipAddr.Line3;
                a.Line4 = c.ShipAddr.Line4;
                a.Line5 = c.ShipAddr.Line5;
                a.City = c.ShipAddr.City;
                a.CountryCode = c.ShipAddr.Country;
                a.PostalCode = c.ShipAddr.PostalCode;
                firstAddress = true;

                a.GarroraAddressType = QBOAddressItem.eGarroraAddressType.Main;
            }

            // The billing address becomes Invoice when a shipping address came first, and
            // otherwise takes Main. For example, no ShipAddr, a BillAddr and two OtherAddr entries
            // give Main, Site, Site.
            if (c.BillAddr != null)
            {
                QBOAddressItem a = new QBOAddressItem();
                ret.Addresses.Add(a);

                a.Line1 = c.BillAddr.Line1;
                a.Line2 = c.BillAddr.Line2;
                a.Line3 = c.BillAddr.Line3;
                a.Line4 = c.BillAddr.Line4;
                a.Line5 = c.BillAddr.Line5;
                a.City = c.BillAddr.City;
                a.CountryCode = c.BillAddr.Country;
                a.PostalCode = c.BillAddr.PostalCode;

                if (firstAddress)
                {
                    a.GarroraAddressType = QBOAddressItem.eGarroraAddressType.Invoice;
                }
                else
                {
                    a.GarroraAddressType = QBOAddressItem.eGarroraAddressType.Main;
                    firstAddress = true;
                }
            }

            if (c.OtherAddr != null)
            {
                foreach (var x in c.OtherAddr)
                {
                    QBOAddressItem a = new QBOAddressItem();
                    ret.Addresses.Add(a);

                    a.Line1 = x.Line1;
                    a.Line2 = x.Line2;
                    a.Line3 = x.Line3;
                    a.Line4 = x.Line4;
                    a.Line5 = x.Line5;
                    a.City = x.City;
                    a.CountryCode = x.Country;
                    a.PostalCode = x.PostalCode;

                    if (firstAddress)
                    {
                        a.GarroraAddressType = QBOAddressItem.eGarroraAddressType.Site;
                    }
                    else
                    {
                        a.GarroraAddressType = QBOAddressItem.eGarroraAddressType.Main;
                        firstAddress = true;
                    }
                }
            }

            ret.CompanyType = eCompanyType.Company;

            ret.Name = c.DisplayName;

            // Name fields equal to the literal field names "Title", "FamilyName" and "GivenName"
            // are skipped rather than copied.
            if (c.Title != "Title")
            {
                ret.Title = c.Title;
            }

            if (c.FamilyName != "FamilyName")
            {
                ret.Surname = c.FamilyName;
            }

            if (c.GivenName != "GivenName")
            {
                ret.FirstName = c.GivenName;
            }

            // CompanyType stays Company unless CompanyName is empty and at least one of title,
            // first name or surname was copied. For example, no company name with only GivenName
            // set gives Person.
            if (string.IsNullOrEmpty(c.CompanyName))
            {
                if (!string.IsNullOrEmpty(ret.Title) || !string.IsNullOrEmpty(ret.FirstName) || !string.IsNullOrEmpty(ret.Surname))
                {
                    ret.CompanyType = eCompanyType.Person;
                }
            }

            // A missing phone object leaves null, while the literal "FreeFormNumber" becomes an
            // empty string. The same rule applies to fax and mobile, but not to email.
            ret.Telephone = c.PrimaryPhone?.FreeFormNumber;
            if (ret.Telephone == "FreeFormNumber")
            {
                ret.Telephone = "";
            }

            ret.Email = c.PrimaryEmailAddr?.Address;
         
            ret.Fax = c.Fax?.FreeFormNumber;
            if (ret.Fax == "FreeFormNumber")
            {
                ret.Fax = "";
            }

            ret.Telephone2 = c.Mobile?.FreeFormNumber;
            if (ret.Telephone2 == "FreeFormNumber")
            {
                ret.Telephone2 = "";
            }

            // CurrencyCode is null when the vendor has no currency reference.
            ret.CurrencyCode = c.CurrencyRef?.Value;

            return ret;
        }

    }
}
