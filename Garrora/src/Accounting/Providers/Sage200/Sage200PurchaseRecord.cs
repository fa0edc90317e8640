/*
 * Holds a supplier account's details and writes them to Sage 200 through the version-specific
 * supplier type chosen by Sage200.Version. SaveAsNew(out) creates a new supplier from the
 * reference, name, currency and country code. Update fetches an existing supplier by
 * AccountReference and writes back only its name. The other fields, such as the address and
 * telephone, are held here, but these methods do not pass them to Sage.
 */
using Garrora.Accounting.Interfaces;
using static Garrora.Settings.Accounts;
using System;

namespace Garrora.Accounting.Providers.Sage200
{
    using Sage200 = global::Garrora.Settings.Accounts.Sage200;

    /// <summary>
    /// Wraps a supplier account for the installed Sage 200 version chosen by
    /// global::Garrora.Settings.Accounts.Sage200.Version (16 to 20).
    /// </summary>
    public class Sage200PurchaseRecord : IPurchaseRecord
    {
        public string AccountReference { get; set; }

        private string _Name;
        public string Name { get
            {
                return _Name;
            }
            set
            {
                // Names longer than 60 characters are cut to their first 60; for example, a
                // 75-character name keeps characters 0 to 59. Setting null throws
                // NullReferenceException at the length check.
                _Name = value;
                if (_Name.Length > 60)
                    _Name = _Name.Substring(0, 60);
            }
        }
        public Address Address { get; set; }
        public string Telephone { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }
        public string ContactName { get; set; }
        public string DefaultTaxCode { get; set; }
        public string Analysis1 { get; set; }
        public string Analysis2 { get; set; }
        public string Analysis3 { get; set; }
        public string Terms { get; set; }
        public string DefaultNominalCode { get; set; }
        public string VatRegistrationNumber { get; set; }
        public string CountryCode { get; set; }
        public string Department { get; set; }
        public string Currency { get; set; }
        public Sage200PurchaseRecord()
        {
            Address = new Address();
        }
        public bool SaveAsNew()
        {
            // Always throws, which steers callers to the overload that returns the generated
            // account number.
            throw new Core.Exceptions.GarroraDeveloperException("Use SaveAsNew(string) overload with Sage200");
        }
        public bool SaveAsNew(out string generatedAccountNumber)
        {
            // Starts empty and is filled, if at all, by the core SaveAsNew through its ref
            // parameter. With a Version outside 16 to 20, no supplier object is created and the
            // value stays empty.
            generatedAccountNumber = "";
            Sage200Core_Common.ISage200CoreSupplier theAccount = null;
            if (Sage200.Version == 16)
                theAccount = new Sage200Core16.Sage200_16_Supplier();
            else if (Sage200.Version == 17)
                theAccount = new Sage200Core17_r2_sp1.Sage200_17_r2_sp1_Supplier();
            else if (Sage200.Version == 18)
                theAccount =  new Sage200Core18.Sage200_18_Supplier();
            else if (Sage200.Version == 19)
                theAccount = new Sage200Core19.Sage200_19_Supplier();
            else if (Sage200.Version == 20)
                theAccount = new Sage200Core20.Sage200_20_Supplier();
            if (theAccount != null)
                theAccount.SaveAsNew(ref generatedAccountNumber, AccountReference, Name, Currency, CountryCode);
            return true;
        }

        public bool Update()
        {
            Sage200Core_Common.ISage200CoreSupplier theAccount = null;

            if (Sage200.Version == 16)
                theAccount = Sage200Core16.Sage200_16_SupplierFactory.Fetch(AccountReference);
            else if (Sage200.Version == 17)
                theAccount = Sage200Core17_r2_sp1.Sage200_17_r2_sp1_SupplierFactory.Fetch(AccountReference);
            else if (Sage200.Version == 18)
                theAccount = Sage200Core18.Sage200_18_SupplierFactory.Fetch(AccountReference);
            else if (Sage200.Version == 19)
                theAccount = Sage200Core19.Sage200_19_SupplierFactory.Fetch(AccountReference);
            else if (Sage200.Version == 20)
                theAccount = Sage200Core20.Sage200_20_SupplierFactory.Fetch(AccountReference);

            // Returns false only when no supplier object was obtained, which includes any Version
            // outside 16 to 20. Only Name is copied before Update.
            if (theAccount != null)
            {
                theAccount.Name = Name;
                theAccount.Update();
                return true;
            }
            else
                return false;
        }

    }
}
