/*
 * Maps one contact-link row onto a read-only object and exposes contact and address details
 * reached through joined records. LoadDataSpecific copies the link's own columns from a data
 * reader, and BuildResultSpecific fills the Address, AddressIncDeleted and Contact navigation
 * properties. The remaining properties read through those navigation properties. Each one names,
 * with XPropertyDependency, the navigation property and the members it reads. Most return an empty
 * string or null when their navigation property is null.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace Garrora.Data.X
{
    public class XContactLink : XBase
    {
        /// <summary>
        /// The table name comes from the metadata registered for TContactLink, not for this class,
        /// so this object reads the table that TContactLink is mapped to.
        /// </summary>
        protected override string GetDatabaseTableName => TConst.ObjectMetadata[typeof(TContactLink)].DatabaseTable;

        public override Search.TSearch GetSearchObject()
        {
            throw new NotImplementedException();
        }

        // REGULAR FIELDS

        [XField("ContactID")]
        public string ContactID { get; private set; }

        [XField("MainContact")]
        public bool MainContact { get; private set; }

        [XField("InvoiceContact")]
        public bool InvoiceContact { get; private set; }

        //MANUAL FIELDS

        [XForeignKey("Address", "Grouping|#LITERAL_STRING#[Company]|CurrentVersion", "AddressGrouping|ForeignTable|#LITERAL_BOOL#{true}", eXReadOption.Active, eXJoinType.LEFT, "")]
        public XAddress Address { get; private set; }
        /// <summary>
        /// Uses the same join keys as Address, but with the read option NONE_UseWithCare instead of
        /// Active. CompanyNameIncDeleted is the only property in this class that reads through it.
        /// </summary>
        [XForeignKey("Address", "Grouping|#LITERAL_STRING#[Company]|CurrentVersion", "AddressGrouping|ForeignTable|#LITERAL_BOOL#{true}", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
        public XAddress AddressIncDeleted { get; private set; }

        /// <summary>
        /// Nullable so it can report null when the LEFT join gave no address.
        /// </summary>
        [XPropertyDependency("Address", "Grouping")]
        public int? AddressGrouping
        {
            get
            {
                if (Address != null)
                {
                    return Address.Grouping;
                }
                else
                {
                    return null;
                }
            }
        }

        [XPropertyDependency("Address", "Description")]
        public string AddressDescription
        {
            get
            {
                if (Address != null)
                {
                    return Address.Description;
                }
                else
                {
                    return "";
                }
            }
        }

        [XPropertyDependency("Address", "Reference")]
        public string AddressReference
        {
            get
            {
                if (Address != null)
                {
                    return Address.Reference;
                }
                else
                {
                    return "";
                }
            }
        }

        [XPropertyDependency("Address", "DescriptionAndAddressOneLine")]
        public string AddressDescriptionAndAddressOneLine
        {
            get
            {
                if (Address != null)
                {
                    return Address.DescriptionAndAddressOneLine;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// The dependency list names the address columns that the single-line text is built from.
        /// Keep it in step with what Address.ToString uses for eAddressFormat.SingleLine, or a
        /// change to a column it reads will not be listed as a dependency.
        /// </summary>
        [XPropertyDependency("Address", "Line1", "Line2", "Line3", "Town", "County", "Postcode", "CountryCode", "Country")]
        public string AddressOneLine
        {
            get
            {
                if (Address != null)
                {
                    // Prints the full country name rather than only its code.
                    return Address.ToString(eAddressFormat.SingleLine, false);
                }
                else
                {
                    return "";
                }
            }
        }

        [XPropertyDependency("Address", "CompanyName")]
        public string CompanyName
        {
            get
            {
                if (Address != null)
                {
                    return Address.CompanyName;
                }
                else
                {
                    return "";
                }
            }
        }

        [XPropertyDependency("Address", "CompanyID")]
        public int? CompanyID
        {
            get
            {
                if (Address != null)
                {
                    return Address.CompanyID;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Reads through AddressIncDeleted rather than Address, so it uses the join made with the
        /// NONE_UseWithCare read option instead of Active.
        /// </summary>
        [XPropertyDependency("AddressIncDeleted", "CompanyNameIncDeleted")]
        public string CompanyNameIncDeleted
        {
            get
            {
                if (AddressIncDeleted != null)
                {
                    return AddressIncDeleted.CompanyNameIncDeleted;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// LEFT join from this row's ContactID to the contact's ID, with the Active read option.
        /// When Contact is null, each Contact-based property below returns an empty string.
        /// </summary>
        [XForeignKey("Contact", "ID", "ContactID", eXReadOption.Active, eXJoinType.LEFT, "")]
        public XContact Contact { get; private set; }

        [XPropertyDependency("Contact", "FullName")]
        public string ContactName
        {
            get
            {
                if (Contact != null)
                {
                    return Contact.FullName;
                }
                else
                {
                    return "";
                }
            }
        }

        [XPropertyDependency("Contact", "Salutation")]
        public string ContactSalutation
        {
            get
            {
                if (Contact != null)
                {
                    return Contact.Salutation;
                }
                else
                {
                    return "";
                }
            }
        }

        [XPropertyDependency("Contact", "FirstName")]
        public string ContactFirstName
        {
            get
            {
                if (Contact != null)
                {
                    return Contact.FirstName;
                }
                else
                {
                    return "";
                }
            }
        }

        [XPropertyDependency("Contact", "Surname")]
        public string ContactSurname
        {
            get
            {
                if (Contact != null)
                {
                    return Contact.Surname;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// The contact properties from here down have no Contact prefix in their names but are read
        /// through Contact in the same way.
        /// </summary>
        [XPropertyDependency("Contact", "TelephoneNumber")]
        public string TelephoneNumber
        {
            get
            {
                if (Contact != null)
                {
                    return Contact.TelephoneNumber;
                }
                else
                {
                    return "";
                }
            }
        }

        [XPropertyDependency("Contact", "MobileNumber")]
        public string MobileNumber
        {
            get
            {
                if (Contact != null)
                {
                    return Contact.MobileNumber;
                }
                else
                {
                    return "";
                }
            }
        }

        [XPropertyDependency("Contact", "Email")]
        public string Email
        {
            get
            {
                if (Contact != null)
                {
                    return Contact.Email;
                }
                else
                {
                    return "";
                }
            }
        }

        [XPropertyDependency("Contact", "FaxNumber")]

        public string FaxNumber
        {
            get
            {
                if (Contact != null)
                {
                    return Contact.FaxNumber;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Fills each navigation property by name from the joined result under path. The three
        /// names match the properties declared with XForeignKey above, so a new foreign-key
        /// property needs a matching call here.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            this.ReadSingleton<XContactLink, XAddress>(path, stuff, "Address", true);
            this.ReadSingleton<XContactLink, XAddress>(path, stuff, "AddressIncDeleted", true);
            this.ReadSingleton<XContactLink, XContact>(path, stuff, "Contact", true);
        }

        /// <summary>
        /// Copies the link's own columns from the reader; each FieldItem carries a column name and
        /// that column's ordinal in dr. Names that no case matches are skipped, so a new XField
        /// property also needs a case here. XAssignValue receives the current property value
        /// alongside the raw column value.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (FieldItem fi in nonXBaseFieldItems)
            {
                switch (fi.FieldName)
                {
                    case "ContactID":
                        ContactID = XAssignValue(ContactID, dr[fi.Ordinal]);
                        break;

                    case "MainContact":
                        MainContact = XAssignValue(MainContact, dr[fi.Ordinal]);
                        break;

                    case "InvoiceContact":
                        InvoiceContact = XAssignValue(InvoiceContact, dr[fi.Ordinal]);
                        break;
                }
            }
        }
    }
}
