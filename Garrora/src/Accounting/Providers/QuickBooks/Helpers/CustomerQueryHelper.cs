/*
 * Queries all customers through QBFC and maps each returned customer into a QBCustomerAddress.
 * BuildQueryRq clears the message set and appends an unfiltered customer query. Once the response
 * arrives, GetFromRetList walks the returned list in order and builds one record per customer from
 * its identity, hierarchy, name, billing address, contact and tax fields. A null list yields an
 * empty result.
 */
#region namespaces

using System.Collections.Generic;
using Garrora.Accounting.Interfaces;
using Garrora.Accounting.Interfaces.QuickBooks;
using QBFC11Lib;

#endregion

namespace Garrora.Accounting.Providers.QuickBooks.Helpers
{
    // Utility functions relating to customer query requests and responses
    public class CustomerQueryHelper : IQBQueryHelper
    {
        #region IQBHelper Members

        public void BuildQueryRq(IMsgSetRequest requestMsgSet)
        {
            QBFCHelper.ClearExistingRequests(requestMsgSet);

            //Set up the request
            requestMsgSet.AppendCustomerQueryRq();
        }

        #endregion

        public static List<ICustomerAddress> GetFromRetList(ICustomerRetList customerRetList)
        {
            List<ICustomerAddress> results = new List<ICustomerAddress>();
            if (customerRetList == null)
            {
                return results;
            }
            for (int i = 0; i < customerRetList.Count; i++)
            {
                QBCustomerAddress c = new QBCustomerAddress();
                ICustomerRet customer = customerRetList.GetAt(i);
                c.TotalBalance = QBFCHelper.GetValue<double>(customer.TotalBalance);
                // ListID is read without a null check and serves as both Id and CustomerRef.
                c.Id = customer.ListID.GetValue();
                c.CustomerRef = c.Id;
                c.Name = customer.Name.GetValue();
                if (customer.ParentRef != null) { c.ParentListID = customer.ParentRef.ListID.GetValue(); }
                c.SubLevel = customer.Sublevel.GetValue();
                // Missing first and last names become empty strings, so the person-or-company test
                // below can compare against "" rather than null.
                if (customer.FirstName != null) { c.FirstName = customer.FirstName.GetValue(); } else { c.FirstName = ""; };
                if (customer.LastName != null) { c.Surname = customer.LastName.GetValue(); } else { c.Surname = ""; };
                if (customer.Salutation != null) { c.Salutation = customer.Salutation.GetValue(); }
                // Either name part is enough to mark a person: FirstName "Ann" with no last name
                // gives Person, while both names empty gives Company.
                if (c.FirstName != "" || c.Surname != "")
                {
                    c.CompanyType = eCompanyType.Person;
                }
                else { c.CompanyType = eCompanyType.Company; }
                // The address lines are not touched at all when the customer has no billing
                // address block.
                if (customer.BillAddressBlock != null)
                {
                    c.Address.Line1 = QBFCHelper.GetValue<string>(customer.BillAddressBlock.Addr1);
                    c.Address.Line2 = QBFCHelper.GetValue<string>(customer.BillAddressBlock.Addr2);
                    c.Address.Line3 = QBFCHelper.GetValue<string>(customer.BillAddressBlock.Addr3);
                    c.Address.Line4 = QBFCHelper.GetValue<string>(customer.BillAddressBlock.Addr4);
                    c.Address.Line5 = QBFCHelper.GetValue<string>(customer.BillAddressBlock.Addr5);
                }
                c.Telephone = QBFCHelper.GetValue<string>(customer.Phone);
                c.Telephone2 = QBFCHelper.GetValue<string>(customer.AltPhone);
                c.Fax = QBFCHelper.GetValue<string>(customer.Fax);
                c.Email = QBFCHelper.GetValue<string>(customer.Email);
                c.ContactName = QBFCHelper.GetValue<string>(customer.Contact);
                if (customer.SalesTaxCodeRef != null)
                {
                    c.TaxCode = QBFCHelper.GetValue<string>(customer.SalesTaxCodeRef.ListID);
                }
                // When both a sales tax code ref and an item sales tax ref are present, the item
                // sales tax ListID wins because it is assigned last.
                if (customer.ItemSalesTaxRef != null)
                {
                    c.TaxCode = QBFCHelper.GetValue<string>(customer.ItemSalesTaxRef.ListID);
                }
                c.Notes = QBFCHelper.GetValue<string>(customer.Notes);
                results.Add(c);
            }
            return results;
        }
    }
}
