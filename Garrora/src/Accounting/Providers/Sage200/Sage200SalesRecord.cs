/*
 * Holds a customer account's details and writes them to Sage 200 through the version-specific
 * customer type chosen by Sage200.Version. SaveAsNew(out) creates a customer from the reference,
 * name, currency, the five address lines, country, telephone, fax and the split contact name.
 * Update fetches an existing customer by AccountReference and writes back only its name. Unlike
 * the supplier record, the name is stored as given, with no length limit.
 */
using Garrora.Accounting.Interfaces;
using static Garrora.Settings.Accounts;
using System;

namespace Garrora.Accounting.Providers.Sage200
{
    using Sage200 = global::Garrora.Settings.Accounts.Sage200;

    /// <summary>
    /// Wraps a customer account for the Sage 200 version chosen by
    /// global::Garrora.Settings.Accounts.Sage200.Version (16 to 20).
    /// </summary>
    public class Sage200SalesRecord : ISalesRecord
    {
        public string AccountReference { get; set; }
        private string _Name;
        /// <summary>
        /// Stored exactly as set, so null and names over 60 characters pass through unchanged,
        /// unlike Sage200PurchaseRecord.Name.
        /// </summary>
        public string Name { get
            {
                return _Name;
            }
            set
            {
                _Name = value;
            }
        }

        public Address Address { get; set; }
        public Address DeliveryAddress { get; set; }
        public string Telephone { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }
        public string ContactName { get; set; }

        /// <summary>
        /// SaveAsNew sends these four parts as the contact; it does not send ContactName.
        /// </summary>
        public string ContactFirstName { get; set; }
        public string ContactMiddleName { get; set; }
        public string ContactSurname { get; set; }
        public string ContactSalutation { get; set; }

        public string DefaultTaxCode {get;set;}
        public string Analysis1 { get; set; }
        public string Analysis2 { get; set; }
        public string Analysis3 { get; set; }
        public string Terms { get; set; }
        public string DefaultNominalCode { get; set; }
        public string VatRegistrationNumber { get; set; }
        public string CountryCode { get; set; }
        public string Department { get; set; }
        public string Currency { get; set; }

        public Sage200SalesRecord()
        {
            // Both addresses exist from the start, so SaveAsNew can read Address.Line1 to Line5
            // even when none were set.
            Address = new Address();
            DeliveryAddress = new Address();
        }

        public bool Update()
        {
            Sage200Core_Common.ISage200CoreCustomer theAccount = null;

            if (Sage200.Version == 16)
                theAccount = Sage200Core16.Sage200_16_CustomerFactory.Fetch(AccountReference);
            else if (Sage200.Version == 17)
                theAccount = Sage200Core17_r2_sp1.Sage200_17_r2_sp1_CustomerFactory.Fetch(AccountReference);
            else if (Sage200.Version == 18)
                theAccount = Sage200Core18.Sage200_18_CustomerFactory.Fetch(AccountReference);
            else if (Sage200.Version == 19)
                theAccount = Sage200Core19.Sage200_19_CustomerFactory.Fetch(AccountReference);
            else if (Sage200.Version == 20)
                theAccount = Sage200Core20.Sage200_20_CustomerFactory.Fetch(AccountReference);

            // Returns false only when no customer object was obtained, which includes any Version
            // outside 16 to 20.
            if (theAccount != null)
            {
                theAccount.Name = Name;
                theAccount.Update();
                return true;
            }
            else
                return false;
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
            // parameter. Email, DeliveryAddress, Terms, the analysis fields and the default codes
            // are not sent.
            generatedAccountNumber = "";
            Sage200Core_Common.ISage200CoreCustomer theAccount = null;
            if (Sage200.Version == 16)
                theAccount = new Sage200Core16.Sage200_16_Customer();
            else if (Sage200.Version == 17)
                theAccount = new Sage200Core17_r2_sp1.Sage200_17_r2_sp1_Customer();
            else if (Sage200.Version == 18)
                theAccount = new Sage200Core18.Sage200_18_Customer();
            else if (Sage200.Version == 19)
                theAccount = new Sage200Core19.Sage200_19_Customer();
            else if (Sage200.Version == 20)
                theAccount = new Sage200Core20.Sage200_20_Customer();

            if (theAccount != null)
                theAccount.SaveAsNew(ref generatedAccountNumber, AccountReference, Name, Currency, Address.Line1,
                    Address.Line2, Address.Line3, Address.Line4, Address.Line5, CountryCode,
                    Telephone, Fax, ContactFirstName, ContactMiddleName, ContactSurname, ContactSalutation);
            return true;
        }
    }
}
