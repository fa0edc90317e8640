/*
 * Holds the fields of a sales account and can create it in QuickBooks as a new customer.
 * AccountsProvider supplies the shared message set and sends it. SaveAsNew clears that set, fills
 * a single CustomerAdd request from the properties, sends it, and on success stores the new
 * customer's ListID in AccountReference. AccountsProvider must be set before SaveAsNew is called.
 */
using Garrora.Accounting.Interfaces;
using QBFC11Lib;

namespace Garrora.Accounting.Providers.QuickBooks
{
    class QBSalesRecord : ISalesRecord
    {
        public QBAccountsProvider AccountsProvider { get; set; }

        #region ISalesRecord Members

        public string AccountReference { get; set; }

        public string Name { get; set; }

        public Address Address { get; set; }

        public Address DeliveryAddress { get; set; }

        public string Telephone { get; set; }

        public string Fax { get; set; }

        public string Email { get; set; }

        public string ContactName { get; set; }

        public string Analysis1 { get; set; }

        public string Analysis2 { get; set; }
        public string Analysis3 { get; set; }


        public string Terms { get; set; }

        public string DefaultNominalCode { get; set; }

        public string DefaultTaxCode { get; set; }

        public string VatRegistrationNumber { get; set; }

        public string CountryCode { get; set; }

        public string Department { get; set; }
        public string Currency { get; set; }

        #endregion

        /// <summary>
        /// Both addresses start as empty Address objects, so SaveAsNew can read their lines without
        /// null checks.
        /// </summary>
        public QBSalesRecord()
        {
            Address = new Address();
            DeliveryAddress = new Address();
        }

        public bool SaveAsNew()
        {
            bool result = false;
            IMsgSetRequest requestMsgSet = AccountsProvider.RequestMsgSet;
            Garrora.Accounting.Providers.QuickBooks.Helpers.QBFCHelper.ClearExistingRequests(requestMsgSet);

            ICustomerAdd CustomerAddRq = requestMsgSet.AppendCustomerAddRq();
            // Each value goes through Utils.LimitChars, with 41 for name, address and contact
            // lines and 21 for phone, fax and tax registration number. Email, analysis, terms,
            // nominal, tax code, country, department and currency are not part of this request.
            CustomerAddRq.Name.SetValue(Utils.LimitChars(Name, 41));

            CustomerAddRq.BillAddress.Addr1.SetValue(Utils.LimitChars(Address.Line1, 41));
            CustomerAddRq.BillAddress.Addr2.SetValue(Utils.LimitChars(Address.Line2, 41));
            CustomerAddRq.BillAddress.Addr3.SetValue(Utils.LimitChars(Address.Line3, 41));
            CustomerAddRq.BillAddress.Addr4.SetValue(Utils.LimitChars(Address.Line4, 41));
            // Line5 is sent as the postal code rather than as a fifth address line, for both the
            // billing and the shipping address.
            CustomerAddRq.BillAddress.PostalCode.SetValue(Utils.LimitChars(Address.Line5, 41));

            CustomerAddRq.ShipAddress.Addr1.SetValue(Utils.LimitChars(DeliveryAddress.Line1, 41));
            CustomerAddRq.ShipAddress.Addr2.SetValue(Utils.LimitChars(DeliveryAddress.Line2, 41));
            CustomerAddRq.ShipAddress.Addr3.SetValue(Utils.LimitChars(DeliveryAddress.Line3, 41));
            CustomerAddRq.ShipAddress.Addr4.SetValue(Utils.LimitChars(DeliveryAddress.Line4, 41));
            CustomerAddRq.ShipAddress.PostalCode.SetValue(Utils.LimitChars(DeliveryAddress.Line5, 41));

            CustomerAddRq.Phone.SetValue(Utils.LimitChars(Telephone, 21));
            CustomerAddRq.Fax.SetValue(Utils.LimitChars(Fax, 21));
            CustomerAddRq.Contact.SetValue(Utils.LimitChars(ContactName, 41));
            CustomerAddRq.IsActive.SetValue(true);
            CustomerAddRq.TaxRegistrationNumber.SetValue(Utils.LimitChars(VatRegistrationNumber, 21));

            // A null response makes the method return false without an exception.
            IResponse response = AccountsProvider.GetResponseFromHelper(null);

            if (response != null)
            {
                // Status 0 means success. Detail is then cast to ICustomerRet to read the new
                // ListID, and a failed cast or read is wrapped in a QBException.
                if (response.StatusCode == 0) //OK
                {
                    try
                    {
                        AccountReference = Garrora.Accounting.Providers.QuickBooks.Helpers.QBFCHelper.GetValue<string>(((ICustomerRet)(response.Detail)).ListID);
                        result = true;
                    }
                    catch (System.Exception ex)
                    {
                        throw new QBException("Error while adding customer. See inner exception for details.", ex);
                    }
                }

                else
                {
                    // Any non-zero status throws, carrying the status code, severity and message
                    // returned by QuickBooks.
                    throw new QBException("Error while adding customer. Error code was " + response.StatusCode.ToString() + ", severity was " + response.StatusSeverity + ", description was \"" + response.StatusMessage + "\".");
                }
            }

            return result;
        }
    }
}
