/*
 * Builds a QuickBooks vendor query and turns the returned vendor list into supplier address
 * records. BuildQueryRq clears the message set and then appends one vendor query to it.
 * GetFromRetList maps each vendor from the response.
 */
#region namespaces

using System.Collections.Generic;
using Garrora.Accounting.Interfaces;
using Garrora.Accounting.Interfaces.QuickBooks;
using QBFC11Lib;

#endregion

namespace Garrora.Accounting.Providers.QuickBooks.Helpers
{
    // Utility functions relating to vendor (supplier) query requests and responses
    public class SupplierQueryHelper : IQBQueryHelper
    {
        #region IQBHelper Members

        /// <summary>
        /// The caller owns the message set; this method only adds a request to it and sends
        /// nothing.
        /// </summary>
        public void BuildQueryRq(IMsgSetRequest requestMsgSet)
        {
            QBFCHelper.ClearExistingRequests(requestMsgSet);

            //Set up the request
            requestMsgSet.AppendVendorQueryRq();
        }

        #endregion

        /// <summary>
        /// Maps each vendor to a QBSupplierAddress, using the ListID as both Id and CustomerRef, as
        /// customers are mapped. Null input gives an empty list.
        /// </summary>
        public static List<ISupplierAddress> GetFromRetList(IVendorRetList vendorRetList)
        {
            List<ISupplierAddress> results = new List<ISupplierAddress>();
            if (vendorRetList == null)
            {
                return results;
            }
            // Vendors are read by index from 0 to Count - 1, so the results keep the response
            // order. An empty list gives an empty result.
            for (int i = 0; i < vendorRetList.Count; i++)
            {
                QBSupplierAddress s = new QBSupplierAddress();
                IVendorRet vendor = vendorRetList.GetAt(i);
                // The raw vendor is kept so that callers can reach fields that are not copied
                // below.
                s.Supplier = vendor;
                // ListID and Name are read with GetValue directly, while the optional fields below
                // go through QBFCHelper.GetValue<string>.
                s.Id = vendor.ListID.GetValue();
                s.CustomerRef = s.Id;
                s.Name = vendor.Name.GetValue();
                // Every vendor is marked as a company; no other company type is ever chosen here.
                s.CompanyType = eCompanyType.Company;
                // Address lines are set only when an address block exists. Otherwise Address keeps
                // whatever a new QBSupplierAddress starts with.
                if (vendor.VendorAddressBlock != null)
                {
                    s.Address.Line1 = QBFCHelper.GetValue<string>(vendor.VendorAddressBlock.Addr1);
                    s.Address.Line2 = QBFCHelper.GetValue<string>(vendor.VendorAddressBlock.Addr2);
                    s.Address.Line3 = QBFCHelper.GetValue<string>(vendor.VendorAddressBlock.Addr3);
                    s.Address.Line4 = QBFCHelper.GetValue<string>(vendor.VendorAddressBlock.Addr4);
                    s.Address.Line5 = QBFCHelper.GetValue<string>(vendor.VendorAddressBlock.Addr5);
                }
                s.Telephone = QBFCHelper.GetValue<string>(vendor.Phone);
                s.Fax = QBFCHelper.GetValue<string>(vendor.Fax);
                s.ContactName = QBFCHelper.GetValue<string>(vendor.Contact);
                // The vendor's TaxRegistrationNumber is stored as VatNumber.
                s.VatNumber = QBFCHelper.GetValue<string>(vendor.TaxRegistrationNumber);
                results.Add(s);
            }
            return results;
        }
    }
}
