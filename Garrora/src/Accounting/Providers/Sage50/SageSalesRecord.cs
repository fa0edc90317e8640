/*
 * Holds a customer sales account and moves it between plain properties and a record object created
 * through a dynamic workspace. A record can be filled from an existing record object through the
 * constructor that takes one, or set by hand. Update looks up the stored account by its reference
 * and overwrites its fields, while SaveAsNew adds a new one. Both write the same field set through
 * WriteFields, which passes length limits for text and turns department, tax code and currency
 * strings into numbers. WorkSpace must be assigned before either save method is called.
 */
using Garrora.Accounting.Interfaces;
using Garrora.Data;

namespace Garrora.Accounting.Providers.Sage50
{
    public class SageSalesRecord : Interfaces.ISalesRecord
    {
        /// <summary>
        /// Backing field for Name; the setter keeps it at 60 characters or fewer.
        /// </summary>
        private string _Name;
        /// <summary>
        /// Creates the record objects used by Update and SaveAsNew; both throw a SageException
        /// while it is null.
        /// </summary>
        public dynamic WorkSpace { get; set; }
        public string AccountReference { get; set; }
        public string Name
        {
            get
            {
                return _Name;
            }
            // The value must not be null, since its Length is read. For example, a 75-character
            // name keeps only its first 60 characters.
            set
            {
                _Name = value;
                if (_Name.Length > 60)
                    _Name = _Name.Substring(0, 60);
            }
        }
        public Address Address { get; set; }
        public Address DeliveryAddress { get; set; }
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

        /// <summary>
        /// Both addresses are created here so that the record constructor and WriteFields can reach
        /// their lines without null checks.
        /// </summary>
        public SageSalesRecord()
        {
            Address = new Address();
            DeliveryAddress = new Address();
        }

        /// <summary>
        /// Returns true only if the account is found, opened for editing and saved. A missing
        /// account, a refused edit or a failed save all give false.
        /// </summary>
        public bool Update()
        {
            bool ret = false;

            if (WorkSpace == null) throw new SageException("WorkSpace must be initialised before calling this method.");

            dynamic oRecord = WorkSpace.CreateObject("SalesRecord");
            // The account reference is written before Find(false) is called, so that the lookup
            // has a key to search on.
            SDOHelper.Write(oRecord, "ACCOUNT_REF", AccountReference);
            if (oRecord.Find(false))
            {
                if (oRecord.Edit())
                {
                    WriteFields(oRecord);
                    if (oRecord.Update())
                        ret = true;
                }
            }

            return ret;

        }

        /// <summary>
        /// Shared by Update and SaveAsNew. Text fields are passed with the limits shown, for
        /// example 8 for the nominal code and 2 for the country code. The three numeric fields are
        /// parsed last. A parse failure throws a SageException after the earlier fields are already
        /// written, and the caller's Update call is then never reached.
        /// </summary>
        private void WriteFields(dynamic oSalesRecord)
        {
            SDOHelper.Write(oSalesRecord, "NAME", Utils.LimitChars(Name, 60));
            SDOHelper.Write(oSalesRecord, "ADDRESS_1", Utils.LimitChars(Address.Line1, 60));
            SDOHelper.Write(oSalesRecord, "ADDRESS_2", Utils.LimitChars(Address.Line2, 60));
            SDOHelper.Write(oSalesRecord, "ADDRESS_3", Utils.LimitChars(Address.Line3, 60));
            SDOHelper.Write(oSalesRecord, "ADDRESS_4", Utils.LimitChars(Address.Line4, 60));
            SDOHelper.Write(oSalesRecord, "ADDRESS_5", Utils.LimitChars(Address.Line5, 60));
            SDOHelper.Write(oSalesRecord, "CONTACT_NAME", Utils.LimitChars(ContactName,30));
            SDOHelper.Write(oSalesRecord, "TELEPHONE", Utils.LimitChars(Telephone, 30));
            SDOHelper.Write(oSalesRecord, "FAX", Utils.LimitChars(Fax, 30));
            SDOHelper.Write(oSalesRecord, "E_MAIL", Utils.LimitChars(Email, 255));
            SDOHelper.Write(oSalesRecord, "ANALYSIS_1", Utils.LimitChars(Analysis1, 30));
            SDOHelper.Write(oSalesRecord, "ANALYSIS_2", Utils.LimitChars(Analysis2, 30));
            SDOHelper.Write(oSalesRecord, "ANALYSIS_3", Utils.LimitChars(Analysis3, 30));
            SDOHelper.Write(oSalesRecord, "TERMS", Utils.LimitChars(Terms, 30));
            SDOHelper.Write(oSalesRecord, "DEF_NOM_CODE", Utils.LimitChars(DefaultNominalCode, 8));
            SDOHelper.Write(oSalesRecord, "VAT_REG_NUMBER", Utils.LimitChars(VatRegistrationNumber, 30));
            SDOHelper.Write(oSalesRecord, "COUNTRY_CODE", Utils.LimitChars(CountryCode, 2));
            // Department must parse as a short. For example, "1" is written as 1, while "" or
            // "abc" throws.
            if (short.TryParse(Department, out short Dept))
            {
                SDOHelper.Write(oSalesRecord, "DEPT_NUMBER", Dept);
            }
            else
            {
                throw new SageException("The Dept Number \"" + Department + "\" was not recognised.");
            }
            if (short.TryParse(DefaultTaxCode, out short TaxCode))
            {
                SDOHelper.Write(oSalesRecord, "DEF_TAX_CODE", TaxCode);
            }
            else
            {
                throw new SageException("The Tax Code \"" + DefaultTaxCode + "\" was not recognised.");
            }
            // Currency must fit a byte (0 to 255), so "3" is accepted but "300" or "-1" throws.
            if (byte.TryParse(Currency, out byte Curr))
            {
                SDOHelper.Write(oSalesRecord, "CURRENCY", Curr);
            }
            else
            {
                throw new SageException("The currency \"" + Currency + "\" was not recognised.");
            }
        }

        /// <summary>
        /// Unlike Update, no lookup is done. AddNew must succeed before any field is written, and
        /// the result is true only if the final Update also succeeds.
        /// </summary>
        public bool SaveAsNew()
        {
            bool ret = false;

            if (WorkSpace == null) throw new SageException("WorkSpace must be initialised before calling this method.");

            dynamic oRecord = WorkSpace.CreateObject("SalesRecord");

            if (oRecord.AddNew())
            {
                //Set the account reference first
                SDOHelper.Write(oRecord, "ACCOUNT_REF", AccountReference);


                WriteFields(oRecord);

                if (oRecord.Update())
                    ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Chains to the parameterless constructor so that both addresses exist before their lines
        /// are set. Name passes through its setter, so the 60-character cap applies here too.
        /// </summary>
        public SageSalesRecord(dynamic oSalesRecord)
            : this()
        {

            AccountReference = (string)SDOHelper.Read(oSalesRecord, "ACCOUNT_REF");
            this.Name = (string)SDOHelper.Read(oSalesRecord, "NAME");
            this.Address.Line1 = (string)SDOHelper.Read(oSalesRecord, "ADDRESS_1");
            this.Address.Line2 = (string)SDOHelper.Read(oSalesRecord, "ADDRESS_2");
            this.Address.Line3 = (string)SDOHelper.Read(oSalesRecord, "ADDRESS_3");
            this.Address.Line4 = (string)SDOHelper.Read(oSalesRecord, "ADDRESS_4");
            this.Address.Line5 = (string)SDOHelper.Read(oSalesRecord, "ADDRESS_5");
            this.DeliveryAddress.Line1 = (string)SDOHelper.Read(oSalesRecord, "DEL_ADDRESS_1");
            this.DeliveryAddress.Line2 = (string)SDOHelper.Read(oSalesRecord, "DEL_ADDRESS_2");
            this.DeliveryAddress.Line3 = (string)SDOHelper.Read(oSalesRecord, "DEL_ADDRESS_3");
            this.DeliveryAddress.Line4 = (string)SDOHelper.Read(oSalesRecord, "DEL_ADDRESS_4");
            this.DeliveryAddress.Line5 = (string)SDOHelper.Read(oSalesRecord, "DEL_ADDRESS_5");
            this.Telephone = (string)SDOHelper.Read(oSalesRecord, "TELEPHONE");
            this.ContactName = (string)SDOHelper.Read(oSalesRecord, "CONTACT_NAME");
            // The numeric fields are cast by unboxing, which throws unless the value read has
            // exactly the type named. Each is then turned into a string that WriteFields can parse
            // back to the same number.
            this.DefaultTaxCode = ((short)SDOHelper.Read(oSalesRecord, "DEF_TAX_CODE")).ToString();
            this.Currency = ((byte)SDOHelper.Read(oSalesRecord, "CURRENCY")).ToString();
            this.Department = ((short)SDOHelper.Read(oSalesRecord, "DEPT_NUMBER")).ToString();
        }
    }
}
