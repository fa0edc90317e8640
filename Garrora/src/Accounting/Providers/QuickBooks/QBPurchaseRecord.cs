/*
 * Holds a supplier's details and adds them to QuickBooks as a new vendor. It works through the
 * owning QBAccountsProvider, clearing that provider's shared request set, appending one VendorAdd
 * request and sending it. On success the new vendor's ListID is stored in AccountReference, so the
 * record can then be referred to by that ID.
 */
using Garrora.Accounting.Interfaces;
using Garrora.Accounting.Providers.QuickBooks.Helpers;
using Core.Exceptions;
using QBFC11Lib;
using System;

namespace Garrora.Accounting.Providers.QuickBooks
{
    internal class QBPurchaseRecord : IPurchaseRecord
    {
        /// <summary>
        /// Must be set before SaveAsNew is called; CreatePurchaseRecord sets it.
        /// </summary>
        public QBAccountsProvider AccountsProvider { get; set; }

        #region ISupplierRecord Members

        public string AccountReference { get; set; }

        public string Name { get; set; }

        public Address Address { get; set; }

        public string Telephone { get; set; }

        public string Fax { get; set; }

        public string Email { get; set; }

        public string ContactName { get; set; }

        public string Analysis1 { get; set; }

        public string Analysis2 { get; set; }

        public string Analysis3 { get; set; }

        public string Terms { get; set; }

        public string DefaultNominalCode { get; set; }

        public string VatRegistrationNumber { get; set; }

        public string CountryCode { get; set; }

        public string DefaultTaxCode { get; set; }

        public string Department { get; set; }

        public string Currency { get; set; }

        #endregion

        public QBPurchaseRecord()
        {
            Address = new Address();
        }

        /// <summary>
        /// Only name, address, phone, fax, contact and tax registration number are sent; the other
        /// properties stay on this object. Phone, fax and tax number are cut to 21 characters, and
        /// the other text fields to 41.
        /// </summary>
        public bool SaveAsNew()
        {
            bool rtn = false;
            IMsgSetRequest RequestMsgSet = AccountsProvider.RequestMsgSet;

            QBFCHelper.ClearExistingRequests(RequestMsgSet);
            IVendorAdd vendorAddRq = RequestMsgSet.AppendVendorAddRq();

            vendorAddRq.Name.SetValue(Utils.LimitChars(Name, 41));
            vendorAddRq.VendorAddress.Addr1.SetValue(Utils.LimitChars(Address.Line1, 41));
            vendorAddRq.VendorAddress.Addr2.SetValue(Utils.LimitChars(Address.Line2, 41));
            vendorAddRq.VendorAddress.Addr3.SetValue(Utils.LimitChars(Address.Line3, 41));
            vendorAddRq.VendorAddress.Addr4.SetValue(Utils.LimitChars(Address.Line4, 41));
            vendorAddRq.VendorAddress.PostalCode.SetValue(Utils.LimitChars(Address.Line5, 41));
            vendorAddRq.Phone.SetValue(Utils.LimitChars(Telephone, 21));
            vendorAddRq.Fax.SetValue(Utils.LimitChars(Fax, 21));
            vendorAddRq.Contact.SetValue(Utils.LimitChars(ContactName, 41));
            vendorAddRq.IsActive.SetValue(true);
            vendorAddRq.TaxRegistrationNumber.SetValue(Utils.LimitChars(VatRegistrationNumber, 21));

            // A null helper makes the provider send the VendorAdd request already in the set,
            // unchanged.
            IResponse response = AccountsProvider.GetResponseFromHelper(null);

            if (response != null)
            {
                // Any nonzero status, warnings included, throws with its code, severity and
                // message. A null response skips all of this and returns false.
                if (response.StatusCode == 0)
                {
                    try
                    {
                        // If Detail is not an IVendorRet, the cast yields null and reading ListID
                        // throws; the catch below wraps that in QBException.
                        AccountReference = QBFCHelper.GetValue<string>((response.Detail as IVendorRet).ListID);
                        rtn = true;
                    }
                    catch (Exception ex)
                    {
                        throw new QBException("Error while adding supplier. See inner exception for details.", ex);
                    }

                }
                else
                {
                    throw new QBException("Error while adding supplier. Error code was " + response.StatusCode.ToString() + ", severity was \"" + response.StatusSeverity + "\", description was \"" + response.StatusMessage + "\".");
                }
            }

            return rtn;
        }
    }
}
