/*
 * Builds the header row of CSV import templates. Each public Generate method takes a fixed header
 * list and joins it with commas. Some also append supplier columns or user-field columns drawn
 * from classification data. Header lists are properties that build a new list on every read, so a
 * caller that extends one does not change later reads. User-field names come from
 * UserFieldsForImportType, which prefixes each classification description with "(User Field)" or
 * falls back to three example columns. Only header names are produced; no data rows are written.
 */
namespace Garrora.CSV
{
    using System.Collections.Generic;
    using System.Linq;
    using Garrora.Data;

    public class TCSVTemplateGenerator
    {
        /// <summary>
        /// Adds additionalHeaders to the caller's standardHeaders list in place, so that list holds
        /// both afterwards, then joins them with no user fields. Example: ["A"] and ["B","C"] give
        /// "A,B,C" and leave standardHeaders as ["A","B","C"].
        /// </summary>
        public static string GenerateCSV(List<string> standardHeaders, List<string> additionalHeaders)
        {
            standardHeaders.AddRange(additionalHeaders);
            return GenerateCSV(standardHeaders, false);
        }

        public static string GenerateStandardProductCSV()
        {
            return GenerateCSV(StandardProductHeaders, false);
        }

        /// <summary>
        /// Writes the product columns and then the user fields for the Product table. When that
        /// table has no default classifications, the three example columns are used instead.
        /// </summary>
        public static string GenerateStandardProductWithUserFieldsCSV()
        {
            return GenerateCSV(StandardProductHeaders, true, eClassificationTableName.Product);
        }

        /// <summary>
        /// The 15 supplier columns follow the 27 product columns, giving 42 in all. AppendCSV
        /// supplies the separating comma, so the two strings are concatenated directly.
        /// </summary>
        public static string GenerateProductWithSuppliersCSV()
        {
            var startingCSV = GenerateCSV(StandardProductHeaders, false);
            return startingCSV + AppendCSV(startingCSV, ProudctSupplierHeaders);
        }

        /// <summary>
        /// The columns run product, then supplier, then user fields: 27 + 15 + the user-field
        /// count, for example 45 with the three example columns.
        /// GenerateStandardProductWithUserFieldsCSV differs, because there the user fields sit
        /// right after the product columns.
        /// </summary>
        public static string GenerateProductWithSuppliersAndUserFieldsCSV()
        {
            var userFields = UserFieldsForImportType(eClassificationTableName.Product);
            if(userFields.Count == 0)
            {
                userFields = ExampleUserFields;
            }

            var startingCSV = GenerateCSV(StandardProductHeaders, false);
            var suppliersCSV = startingCSV + AppendCSV(startingCSV, ProudctSupplierHeaders);
            // AppendCSV returns only a leading comma and the new names, so each step is
            // concatenated onto the line built so far.
            return suppliersCSV + AppendCSV(suppliersCSV, userFields);
        }

        public static string GenerateStandardContactCSV()
        {
            return GenerateCSV(StandardContactHeaders, false);
        }

        /// <summary>
        /// Follows the same pattern as the product variant: the table name passed here chooses
        /// which classifications become "(User Field)" columns.
        /// </summary>
        public static string GenerateStandardContactWithUserFieldsCSV()
        {
            return GenerateCSV(StandardContactHeaders, true, eClassificationTableName.Contact);
        }

        public static string GenerateStandardCompanyCSV()
        {
            return GenerateCSV(StandardCompanyHeaders, false);
        }

        public static string GenerateStandardCompanyWithUserFieldsCSV()
        {
            return GenerateCSV(StandardCompanyHeaders, true, eClassificationTableName.Company);
        }

        /// <summary>
        /// Uses its own certification list; no user-field variant exists for it.
        /// </summary>
        public static string GenerateStandardCertificationCompanyCSV()
        {
            return GenerateCSV(StandardCertificationCompanyHeaders, false);
        }

        public static string GenerateStandardEquipmentCSV()
        {
            return GenerateCSV(StandardEquipmentHeaders, false);
        }

        public static string GenerateStandardEquipmentWithUserFieldsCSV()
        {
            return GenerateCSV(StandardEquipmentHeaders, true, eClassificationTableName.Equipment);
        }

        public static string GeneratePurchaseInvoiceCSV()
        {
            return GenerateCSV(StandardPurchaseInvoiceHeaders, false);
        }

        public static string GenerateQuoteCSV()
        {
            return GenerateCSV(StandardQuoteHeaders, false);
        }

        public static string GenerateCertificationAddressCSV()
        {
            return GenerateCSV(CertificationAddressHeaders, false);
        }

        /// <summary>
        /// Writes only StandardJobHeaders; the columns in OptionalJobHeaders are not part of this
        /// template.
        /// </summary>
        public static string GenerateJobCSV()
        {
            return GenerateCSV(StandardJobHeaders, false);
        }

        /// <summary>
        /// Address columns come first, followed by a "(Main Contact)" group. The parenthesised
        /// prefix keeps the contact's Tel, Mobile and Email headers distinct from the address
        /// columns of the same name.
        /// </summary>
        public static List<string> CertificationAddressHeaders
        {
            get
            {
                return new List<string>()
                {
                    "Customer",
                    "Site Description",
                    "Site Reference",
                    "Line1",
                    "Line2",
                    "Line3",
                    "Town",
                    "County",
                    "Postcode",
                    "Main Address",
                    "Tel",
                    "Mobile",
                    "Fax",
                    "Email",
                    "Website",
                    "Notes",
                    "(Main Contact)Salutation",
                    "(Main Contact)First Name",
                    "(Main Contact)Surname",
                    "(Main Contact)Engineer",
                    "(Main Contact)Tel",
                    "(Main Contact)Mobile",
                    "(Main Contact)Email",
                    "(Main Contact)Line1",
                    "(Main Contact)Line2",
                    "(Main Contact)Line3",
                    "(Main Contact)Town",
                    "(Main Contact)County",
                    "(Main Contact)Postcode"
                };
            }
        }

        /// <summary>
        /// This list is public, like OptionalJobHeaders, and each read returns a new list that the
        /// caller may change freely.
        /// </summary>
        public static List<string> StandardJobHeaders
        {
            get
            {
                return new List<string>()
                {
                    "Template",
                    "Customer",
                    "First Name",
                    "Surname",
                    "Salutation",
                    "Account Code",
                    "Invoice Company",
                    "Invoice Account Code",
                    "Location Company",
                    "Location Account Code",
                    "Location Site Ref",
                    "Equipment Serial",
                    "Equipment Reference",
                    "Prefix",
                    "Title",
                    "Call Date",
                    "Start Date",
                    "End Date",
                    "Fault Code",
                    "Category",
                    "Status",
                    "Our Ref",
                    "Customer Ref",
                    "Responsible Contact",
                    "Site Contact Fullname",
                    "Notes",
                    "Work to be done"
                };
            }
        }

        /// <summary>
        /// Holds extra location-site, site-contact and equipment columns. None of them appear in
        /// StandardJobHeaders, and GenerateJobCSV does not include them.
        /// </summary>
        public static List<string> OptionalJobHeaders
        {
            get
            {
                return new List<string>()
                {
                    "Location Site Description",
                    "Location Site Line 1",
                    "Location Site Line 2",
                    "Location Site Line 3",
                    "Location Site Town/City",
                    "Location Site Postcode",
                    "Location Site County/State",
                    "Location Site Country",
                    "Location Site Telephone",
                    "Location Site Email",
                    "Location Site Notes",
                    "Site Contact First Name",
                    "Site Contact Surname",
                    "Site Contact Mobile",
                    "Equipment Description",
                    "Equipment Make",
                    "Equipment Model"
                };
            }
        }

        /// <summary>
        /// Mixes quote-level columns with item columns that start at "Item Date"; all of them share
        /// the one header row.
        /// </summary>
        private static List<string> StandardQuoteHeaders
        {
            get
            {
                return new List<string>()
                {
                    "Customer",
                    "Account Code",
                    "Quote Date",
                    "Prefix",
                    "Title",
                    "Due By",
                    "Our Ref",
                    "Customer Ref",
                    "Category",
                    "Status",
                    "Revision",
                    "Responsible User",
                    "Quote Address Site Ref",
                    "Location Address Site Ref",
                    "Carriage",
                    "Carriage Tax Code",
                    "Callout Charge",
                    "Callout Tax Code",
                    "Prospect Percent",
                    "Item Date",
                    "Item Type",
                    "Description",
                    "Tax Code",
                    "Group",
                    "Engineer",
                    "Hours Duration Decimal",
                    "Cost Rate Decimal",
                    "Charge Rate Decimal",
                    "Travel Duration Decimal",
                    "Travel Cost Rate Decimal",
                    "Travel Charge Rate Decimal",
                    "Mileage",
                    "Mileage Cost Rate Decimal",
                    "Mileage Charge Rate Decimal",
                    "Quantity",
                    "Price Each",
                    "Cost Each",
                    "Markup Discount",
                    "Commission Rate",
                    "PartRef"
                };
            }
        }

        /// <summary>
        /// Names here are written without spaces (for example "PIRef" and "TaxCode"), unlike most
        /// other lists.
        /// </summary>
        private static List<string> StandardPurchaseInvoiceHeaders
        {
            get
            {
                return new List<string>()
                {
                    "PurchaseOrder",
                    "PIRef",
                    "PIOurRef",
                    "PICategory",
                    "PIDate",
                    "SupplierCode",
                    "PartRef",
                    "Description",
                    "Quantity",
                    "Price",
                    "TaxCode",
                    "TaxRate",
                    "TaxAmount",
                    "NominalCode",
                    "Currency",
                    "ExchangeRate",
                    "AccountsDescription",
                    "JobNumber"
                };
            }
        }

        /// <summary>
        /// These 16 names are exactly the dictionary keys that TEquipmentImport reads, with the two
        /// site columns serving as its link options. Renaming one header therefore means changing
        /// the matching key there as well.
        /// </summary>
        public static List<string> StandardEquipmentHeaders
        {
            get
            {
                return new List<string>()
                {
                    "Site Description",
                    "Site Reference",
                    "Description",
                    "Make",
                    "Model",
                    "Serial",
                    "Reference",
                    "Category",
                    "Install Date",
                    "Warranty Date",
                    "Next Service Due",
                    "Decommissioned Date",
                    "Decommissioned",
                    "Unknown Install Date",
                    "Notes",
                    "Plant Location"
                };
            }
        }

        /// <summary>
        /// Four prefixed groups (Main Address, Invoice Address, Main Contact, Invoice Contact)
        /// repeat the same field names, and the prefix is what keeps each header unique. The
        /// currency column takes ISO 4217 codes such as "GBP".
        /// </summary>
        public static List<string> StandardCompanyHeaders
        {
            get
            {
                return new List<string>()
                {
                    "Company Name",
                    "Customer Account Code",
                    "Supplier Account Code",
                    "FirstName",
                    "Surname",
                    "Salutation",
                    "Company Type",
                    "Currency (ISO 4217)",
                    "Terms",
                    "Credit Limit",
                    "VAT Number",
                    "Customer Nominal Code",
                    "Supplier Nominal Code",
                    "Customer",
                    "Supplier",
                    "Other",
                    "Account Manager",
                    "(Main Address)Description",
                    "(Main Address)Reference",
                    "(Main Address)Line1",
                    "(Main Address)Line2",
                    "(Main Address)Line3",
                    "(Main Address)Town",
                    "(Main Address)Postcode",
                    "(Main Address)County",
                    "(Main Address)Country",
                    "(Main Address)Tel",
                    "(Main Address)Mobile",
                    "(Main Address)Fax",
                    "(Main Address)Email",
                    "(Main Address)Website",
                    "(Invoice Address)Description",
                    "(Invoice Address)Reference",
                    "(Invoice Address)Line1",
                    "(Invoice Address)Line2",
                    "(Invoice Address)Line3",
                    "(Invoice Address)Town",
                    "(Invoice Address)Postcode",
                    "(Invoice Address)County",
                    "(Invoice Address)Country",
                    "(Invoice Address)Tel",
                    "(Invoice Address)Mobile",
                    "(Invoice Address)Fax",
                    "(Invoice Address)Email",
                    "(Invoice Address)Website",
                    "(Main Contact)Salutation",
                    "(Main Contact)First Name",
                    "(Main Contact)Surname",
                    "(Main Contact)Position",
                    "(Main Contact)Tel",
                    "(Main Contact)Mobile",
                    "(Main Contact)Fax",
                    "(Main Contact)Email",
                    "(Main Contact)Website",
                    "(Invoice Contact)Salutation",
                    "(Invoice Contact)First Name",
                    "(Invoice Contact)Surname",
                    "(Invoice Contact)Position",
                    "(Invoice Contact)Tel",
                    "(Invoice Contact)Mobile",
                    "(Invoice Contact)Fax",
                    "(Invoice Contact)Email",
                    "(Invoice Contact)Website",
                    "Notes"
                };
            }
        }

        /// <summary>
        /// Unlike StandardCompanyHeaders, this list has Subcontractor, Designer and Installer flags
        /// and a "(Main Contact)Engineer" column. It has no invoice address or invoice contact
        /// groups.
        /// </summary>
        public static List<string> StandardCertificationCompanyHeaders
        {
            get
            {
                return new List<string>()
                {
                    "Company Name",
                    "Customer Account Code",
                    "Salutation",
                    "FirstName",
                    "Surname",
                    "Company Type",
                    "Customer",
                    "Supplier",
                    "Subcontractor",
                    "Designer",
                    "Installer",
                    "(Main Address)Reference",
                    "(Main Address)Description",
                    "(Main Address)Line1",
                    "(Main Address)Line2",
                    "(Main Address)Line3",
                    "(Main Address)Town",
                    "(Main Address)Postcode",
                    "(Main Address)County",
                    "(Main Address)Tel",
                    "(Main Address)Email",
                    "(Main Address)Website",
                    "(Main Contact)Salutation",
                    "(Main Contact)First Name",
                    "(Main Contact)Surname",
                    "(Main Contact)Engineer",
                    "(Main Contact)Tel",
                    "(Main Contact)Mobile",
                    "(Main Contact)Email",
                    "Notes"
                };
            }
        }

        /// <summary>
        /// Address columns here use a plain "Address " prefix rather than the parenthesised form
        /// used in the company lists.
        /// </summary>
        public static List<string> StandardContactHeaders
        {
            get
            {
                return new List<string>()
                {
                    "Site Description",
                    "Site Reference",
                    "Salutation",
                    "First Name",
                    "Surname",
                    "Position",
                    "Main Contact",
                    "Invoice Contact",
                    "Engineer",
                    "Tel",
                    "Mobile",
                    "Fax",
                    "Email",
                    "Website",
                    "Notes",
                    "Address Description",
                    "Address Line 1",
                    "Address Line 2",
                    "Address Line 3",
                    "Address Town",
                    "Address Postcode",
                    "Address County",
                    "Address Country",
                    "Address Tel",
                    "Address Mobile",
                    "Address Fax",
                    "Address Email",
                    "Address Website"
                };
            }
        }

        /// <summary>
        /// The first five columns describe the default supplier in the same order (name, base
        /// price, discount, currency, part ref) that each block in ProudctSupplierHeaders repeats.
        /// </summary>
        private static List<string> StandardProductHeaders
        {
            get
            {
                return new List<string>()
                {
                    "Default Supplier",
                    "Default Supplier Base Price",
                    "Default Supplier Discount",
                    "Default Supplier Currency",
                    "Default Supplier Part Ref",
                    "Location",
                    "Location ReOrder Qty",
                    "Location ReOrder Level",
                    "Location BINRef",
                    "Category",
                    "Product Code",
                    "Description",
                    "Type",
                    "Manufacturers Ref",
                    "Package Description",
                    "Weight",
                    "Weight Unit",
                    "Tax Code",
                    "Base Price",
                    "Markup",
                    "Unit of Sale",
                    "Sell Price",
                    "Currency (ISO 4217)",
                    "Sales Nominal Code",
                    "Purchase Nominal Code",
                    "Notes",
                    "Stock Level"
                };
            }
        }

        /// <summary>
        /// Holds three supplier blocks of five columns each, numbered #1 to #3, for 15 columns in
        /// all.
        /// </summary>
        private static List<string> ProudctSupplierHeaders
        {
            get
            {
                return new List<string>()
                {
                    "Supplier #1",
                    "Supplier #1 Base Price",
                    "Supplier #1 Discount",
                    "Supplier #1 Currency",
                    "Supplier #1 Part Ref",
                    "Supplier #2",
                    "Supplier #2 Base Price",
                    "Supplier #2 Discount",
                    "Supplier #2 Currency",
                    "Supplier #2 Part Ref",
                    "Supplier #3",
                    "Supplier #3 Base Price",
                    "Supplier #3 Discount",
                    "Supplier #3 Currency",
                    "Supplier #3 Part Ref"
                };
            }
        }

        /// <summary>
        /// Placeholder user-field columns that already carry the "(User Field)" prefix, which
        /// UserFieldsForImportType adds to real classifications.
        /// </summary>
        private static List<string> ExampleUserFields
        {
            get
            {
                return new List<string>()
                {
                    "(User Field)Example One",
                    "(User Field)Example Two",
                    "(User Field)Example Three"
                };
            }
        }

        /// <summary>
        /// Returns the three example columns when the table is UNKNOWN or has no default
        /// classifications. Otherwise it returns one column per classification, in list order, each
        /// as "(User Field)" plus its Description; a classification "Colour" becomes "(User
        /// Field)Colour". Either way, any list it returns has at least one entry.
        /// </summary>
        public static List<string> UserFieldsForImportType(eClassificationTableName eClassificationTableName)
        {
            var classifications = TClassification.GetDefaultList(eClassificationTableName);
            if (eClassificationTableName == eClassificationTableName.UNKNOWN || classifications.Count == 0)
            {
                return ExampleUserFields;
            }

            return classifications.Select(o => "(User Field)" + o.Description).ToList();
        }

        /// <summary>
        /// Joins the headers and, when includeUserFields is set, appends the user fields for
        /// tableName. If tableName is left at UNKNOWN, the example columns are appended.
        /// </summary>
        private static string GenerateCSV(List<string> csvHeaders, bool includeUserFields, eClassificationTableName tableName = eClassificationTableName.UNKNOWN)
        {
            var result = ListToCSV(csvHeaders);
            if (includeUserFields)
            {
                result += AppendCSV(result, UserFieldsForImportType(tableName));
            }

            return result;
        }

        private static string ListToCSV(List<string> headers)
        {
            // Headers are joined without quoting, so a header containing a comma would split into
            // two columns; none of the names here contain one. An empty list gives an empty
            // string.
            return string.Join(",", headers.Select(x => x.ToString()).ToArray());
        }

        private static string AppendCSV(string csv, List<string> headers)
        {
            // Returns a comma plus the joined headers, ready to follow an existing line: ["X","Y"]
            // gives ",X,Y". An empty list still yields a single ",".
            return "," + string.Join(",", headers);
        }
    }
}
