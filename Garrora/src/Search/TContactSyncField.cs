/*
 * Lists the fields a contact-sync search can filter on, each a label|(type)|table|column string
 * with an optional fifth hint. Top-level fields sit on ContactSync, whose rows point at another
 * record through ForeignTable and ForeignID. The nested classes group fields from the contact, its
 * address, a linked address and that address's company, a linked certificate, or a linked job.
 * Each group's table segment is the alias TContactSyncSearch gives the join it adds when a
 * criterion uses that group.
 */
namespace Garrora.Search
{
    using System;
    using Garrora.Data;

    public class TContactSyncField : TSearchableFieldClass
    {
        public const string contactsyncTable = "ContactSync";
        /// <summary>
        /// Marker placed in Contact.Name's column segment, in the place where other fields hold a
        /// real column name.
        /// </summary>
        public const string CONTACTSYNC_VIRTUAL_CONTACT_NAME = "***VIRTUAL_CONTACTSYNC_CONTACT_NAME";
        /// <summary>
        /// Private aliases, each a join prefix followed by the table name, for example _CONTACT_
        /// plus Contact; they have to agree with the aliases in TContactSyncSearch's ON clauses.
        /// </summary>
        const string contactTable = "_CONTACT_Contact";
        const string contactAddressTable = "_CONTACTADDRESS_Address";
        const string addressTable = "_ADDRESS_Address";
		/// <summary>
		/// The Address and Company tables are joined under the shared _ADDRESSCOMPANY_ prefix,
		/// which is used for the company that owns a linked address.
		/// </summary>
		const string addressCompany_AddressTable = "_ADDRESSCOMPANY_Address";
		const string addressCompany_CompamyTable = "_ADDRESSCOMPANY_Company";
		/// <summary>
		/// Alias for the certificate join, formed from the CERTIFICATEData_ prefix and the
		/// CertificateData table name.
		/// </summary>
		const string certificaeTable = "CERTIFICATEData_CertificateData";
		const string jobTable = "_JOB_Job";


		/// <summary>
		/// Typed (int) as the stored contact ID; the STAFF_MEMBERS_DROPDOWN hint travels as the
		/// fifth segment.
		/// </summary>
		[GarroraCanFilterAttribute()]
        public const string ContactID = "Contact|(int)|" + TContactSyncField.contactsyncTable + "|ContactID|STAFF_MEMBERS_DROPDOWN";
        [GarroraCanFilterAttribute()]
        public const string SyncFlavour = "SyncFlavour|(string)|" + TContactSyncField.contactsyncTable + "|SyncFlavour";
        [GarroraCanFilterAttribute()]
        public const string ForeignTable = "ContactSync|(string)|" + TContactSyncField.contactsyncTable + "|ForeignTable";
        [GarroraCanFilterAttribute()]
        public const string ForeignID = "ContactSync|(int)|" + TContactSyncField.contactsyncTable + "|ForeignID";
         /// <summary>
         /// Unlike the fields above, CreatedBySystem carries no GarroraCanFilter attribute.
         /// </summary>
         public const string CreatedBySystem = "ContactSync|(bool)|" + TContactSyncField.contactsyncTable + "|CreatedBySystem";


        public class Contact
        {
            [GarroraCanFilterAttribute()]
            public const string Salutation = "Contact Salutation|(string)|" + TContactSyncField.contactTable + "|Salutation";
            [GarroraCanFilterAttribute()]
            public const string Surname = "Contact Surname|(string)|" + TContactSyncField.contactTable + "|Surname";
            [GarroraCanFilterAttribute()]
            public const string FirstName = "Contact First Name|(string)|" + TContactSyncField.contactTable + "|FirstName";
            [GarroraCanFilterAttribute()]
            public const string Position = "Contact Position|(string)|" + TContactSyncField.contactTable + "|Position";
			[GarroraCanFilterAttribute()]
			public const string Name = "Contact Name|(string)|" + TContactSyncField.contactTable + "|" + TContactSyncField.CONTACTSYNC_VIRTUAL_CONTACT_NAME;

			/// <summary>
			/// Addresses owned by the contact, joined where the address's ForeignID is the sync
			/// row's ContactID and its ForeignTable is [Contact].
			/// </summary>
			public class Address
            {
                [GarroraCanFilterAttribute()]
                public const string Description = "Contact Address Description|(string)|" + TContactSyncField.contactAddressTable + "|Description";
                [GarroraCanFilterAttribute()]
                public const string Line1 = "Contact Address Line 1|(string)|" + TContactSyncField.contactAddressTable + "|Line1";
                [GarroraCanFilterAttribute()]
                public const string Line2 = "Contact Address Line 2|(string)|" + TContactSyncField.contactAddressTable + "|Line2";
                [GarroraCanFilterAttribute()]
                public const string Line3 = "Contact Address Line 3|(string)|" + TContactSyncField.contactAddressTable + "|Line3";
                [GarroraCanFilterAttribute()]
                public const string Town = "Contact Address Town|(string)|" + TContactSyncField.contactAddressTable + "|Town";
                [GarroraCanFilterAttribute()]
                public const string Postcode = "Contact Address Postcode|(string)|" + TContactSyncField.contactAddressTable + "|Postcode";
                [GarroraCanFilterAttribute()]
                public const string County = "Contact Address County|(string)|" + TContactSyncField.contactAddressTable + "|County";
                [GarroraCanFilterAttribute()]
                public const string CountryCode = "Contact Address Country Code|(string)|" + TContactSyncField.contactAddressTable + "|CountryCode";

            }
        }

        
        /// <summary>
        /// Addresses matched by comparing the address Grouping with the sync row's ForeignGrouping,
        /// for sync rows whose ForeignTable is [Address] and for addresses owned by a company.
        /// </summary>
        public class Address
        {
            [GarroraCanFilterAttribute()]
            public const string Description = "Address Description|(string)|" + TContactSyncField.addressTable + "|Description";
            [GarroraCanFilterAttribute()]
            public const string Line1 = "Address Line 1|(string)|" + TContactSyncField.addressTable + "|Line1";
            [GarroraCanFilterAttribute()]
            public const string Line2 = "Address Line 2|(string)|" + TContactSyncField.addressTable + "|Line2";
            [GarroraCanFilterAttribute()]
            public const string Line3 = "Address Line 3|(string)|" + TContactSyncField.addressTable + "|Line3";
            [GarroraCanFilterAttribute()]
            public const string Town = "Address Town|(string)|" + TContactSyncField.addressTable + "|Town";
            [GarroraCanFilterAttribute()]
            public const string Postcode = "Address Postcode|(string)|" + TContactSyncField.addressTable + "|Postcode";
            [GarroraCanFilterAttribute()]
            public const string County = "Address County|(string)|" + TContactSyncField.addressTable + "|County";
            [GarroraCanFilterAttribute()]
            public const string CountryCode = "Address Country Code|(string)|" + TContactSyncField.addressTable + "|CountryCode";
            [GarroraCanFilterAttribute()]
            public const string CurrentVersion= "Current Version|(string)|" + TContactSyncField.addressTable + "|CountryCode";


			/// <summary>
			/// Company that owns the linked address, reached through a second Address alias and
			/// then the Company row whose ID is that address's ForeignID.
			/// </summary>
			public class Company
			{

				[GarroraCanFilterAttribute(false, true)]
				public const string CompanyName = "Company Name|(string)|" + TContactSyncField.addressCompany_CompamyTable + "|CompanyName";
				[GarroraCanFilterAttribute(false, true)]
				public const string FirstName = "First Name|(string)|" + TContactSyncField.addressCompany_CompamyTable + "|FirstName";
				[GarroraCanFilterAttribute(false, true)]
				public const string Surname = "Surname|(string)|" + TContactSyncField.addressCompany_CompamyTable + "|Surname";

			}
		}

		/// <summary>
		/// Certificate referenced by the sync row, joined where ForeignTable is [CertificateData]
		/// and ForeignID is the certificate ID.
		/// </summary>
		public class Certificates
		{

			[GarroraCanFilterAttribute()]
			public const string ID = "ID|(int)|" + TContactSyncField.certificaeTable + "|ID";
			[GarroraCanFilterAttribute()]
			public const string IsTemplate = "Is Template|(bool)|" + TContactSyncField.certificaeTable + "|IsTemplate|";

		}

		/// <summary>
		/// Job referenced by the sync row through ForeignID when ForeignTable is [Job].
		/// </summary>
		public class Job
		{
			[GarroraCanFilterAttribute()]
			public const string ID = "ID|(int)|" + TContactSyncField.jobTable + "|ID";
			[GarroraCanFilterAttribute()]
			public const string Complete = "Complete|(bool)|" + TContactSyncField.jobTable + "|Complete|";
			[GarroraCanFilterAttribute()]
			public const string StartDate = "Start Date|(datetime)|" + TContactSyncField.jobTable + "|StartDate";
			[GarroraCanFilterAttribute()]
			public const string EndDate = "End Date|(datetime)|" + TContactSyncField.jobTable + "|EndDate";
		}
	}

}
