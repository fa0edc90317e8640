/*
 * Holds a saved import mapping (an object type key, a name and a category) along with the fixed
 * target column names each supported object type accepts, plus user fields built from
 * classifications. GarroraColumnNames picks a column list from ObjectType, appends
 * classification-driven user fields, and returns the result sorted by name. The mapping's rows are
 * TImportMappingColumn children, loaded lazily into a cached list and saved after the parent in
 * UpdateSpecific, so that new rows can take the parent's ID. GetImportColumnMapper turns the live
 * rows into a Garrora.CSV.ImportColumnMapper, and GetFieldsOfColumnType uses that mapper to report
 * which fixed columns of one kind have a user column assigned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using System.Data.Common;
using System.Reflection;

namespace Garrora.Data {
    /// <summary>
    /// Persisted through TBase: the overrides in this class hand it the table name, the field reads
    /// in LoadDataSpecific, the field writes in UpdateSpecific and the delete method, while child
    /// rows are cached and saved here.
    /// </summary>
    public class TImportMapping : TBase {

        /// <summary>
        /// Both statics are filled once, during type initialization, from this type's
        /// TConst.ObjectMetadata entry. They are public and not readonly, so an assignment anywhere
        /// changes what GetDatabaseTableName, GetList and the constructor use.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TImportMapping)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TImportMapping)].FriendlyName;
        /// <summary>
        /// Backing fields for the three persisted properties; LoadDataSpecific writes them
        /// directly, so values read from the database skip the change checks that the setters run.
        /// </summary>
        private string _ObjectType;
        private string _MappingName;
        private string _Category;

        /// <summary>
        /// These overrides give TBase the same static values that the rest of this class uses.
        /// </summary>
        protected override string GetDatabaseTableName { get { return DatabaseTableName; } }
        protected override string GetObjectFriendlyName { get { return FriendlyName; } }

        /// <summary>
        /// ObjectType is compared, as an exact case-sensitive string, against the bracketed keys of
        /// ImportTypes and FriendlyNames, for example "[Company]", so any other spelling or casing
        /// selects no columns.
        /// </summary>
        [DatabaseFieldName("ObjectType")]
        public string ObjectType {
            get { return _ObjectType; }
            set {
                // The new value is stored only when propertyChangeChecks returns true.
                // GetCurrentMethod inside a setter reports the accessor itself, so
                // afterPropertyChanged receives "set_ObjectType" while propertyChangeChecks is
                // given the plain "ObjectType".
                if (propertyChangeChecks(this, _ObjectType, value, "ObjectType")) { _ObjectType = value; afterPropertyChanged(MethodInfo.GetCurrentMethod().Name); }
            }
        }

        [DatabaseFieldName("MappingName")]
        public string MappingName {
            get { return _MappingName; }
            set {
                // Same guarded pattern as ObjectType: nothing is stored or announced unless
                // propertyChangeChecks agrees, and afterPropertyChanged gets "set_MappingName".
                if (propertyChangeChecks(this, _MappingName, value, "MappingName")) { _MappingName = value; afterPropertyChanged(MethodInfo.GetCurrentMethod().Name); }
            }
        }

        [DatabaseFieldName("Category")]
        public string Category {
            get { return _Category; }
            set {
                // Same guarded pattern again; afterPropertyChanged gets "set_Category" here.
                if (propertyChangeChecks(this, _Category, value, "Category")) { _Category = value; afterPropertyChanged(MethodInfo.GetCurrentMethod().Name); }
            }
        }

        /// <summary>
        /// Returns an empty string for null or empty input, the display name for a known key and
        /// "&lt;unknown&gt;" otherwise. For example "[Address]" gives "Site", while "[address]"
        /// gives "&lt;unknown&gt;" because FriendlyNames uses the default case-sensitive string
        /// comparer.
        /// </summary>
        public static string GetFriendlyObjectType(string objectType) {
            if (string.IsNullOrEmpty(objectType))
                return string.Empty;
            else if (FriendlyNames.ContainsKey(objectType))
                return FriendlyNames[objectType];
            else
                return "<unknown>";
        }

        /// <summary>
        /// Recomputed from the current ObjectType on every read; nothing is cached, so it follows
        /// the setter immediately.
        /// </summary>
        public string FriendlyObjectType {
            get {
                return GetFriendlyObjectType(this.ObjectType);
            }
        }

        /// <summary>
        /// Maps each bracketed object type key to its entity class. GarroraColumnNames consults it
        /// only in its reflection fallback, after the key has already passed the FriendlyNames
        /// check, so a type reaches that fallback only when it has an entry in both dictionaries.
        /// </summary>
        public static Dictionary<string,Type> ImportTypes = new Dictionary<string, Type>() {
            {"[Product]", typeof(TProduct)},
            {"[PurchaseInvoice]", typeof(TPurchaseInvoice)},
            {"[Equipment]", typeof(TEquipment)},
            {"[Contact]", typeof(TContact)},
            {"[Company]", typeof(TCompany)},
            {"[Address]", typeof(TAddress)},//Site
            {"[Quote]", typeof(TQuote)},
            {"[Job]", typeof(TJob)},//Ticket
        };

        /// <summary>
        /// Display names for the same keys. A key missing here makes GarroraColumnNames return an
        /// empty list even if ImportTypes has it, and makes GetFriendlyObjectType answer
        /// "&lt;unknown&gt;". Both dictionaries are public, mutable static fields shared by every
        /// instance.
        /// </summary>
        public static Dictionary<string, string> FriendlyNames = new Dictionary<string, string>() {
            {"[Product]", "Product"},
            {"[PurchaseInvoice]", "Purchase Invoice"},
            {"[Equipment]", "Equipment"},
            {"[Contact]", "Contact"},
            {"[Company]", "Company"},
            {"[Address]", "Site"},
            {"[Quote]", "Quote"},
            {"[Job]", "Job"},
        };

        /// <summary>
        /// Describes one target column offered for mapping: its name, its kind, and at most one
        /// source of allowed values. No entry built in this class sets both drop-down names:
        /// DropDownName holds a fixed list key such as "COUNTRY" or TrueFalseDropDown, and
        /// ClassificationDropDownName holds a classification description.
        /// </summary>
        public class ImportColumnInfo
        {
            /// <summary>
            /// The kind groups columns so that GetFieldsOfColumnType can return every mapped field
            /// of one kind; every generated user field and most fixed fields are Normal.
            /// </summary>
            public enum eColumnType
            {
                Normal,
                Link,
                Duplicate,
                LineItem,
                // just make sure you do a check for any of these in the code whereever you do stuff.. and grep the entire codebase for the one that begins 'TImportMapping.ImportColumnInfo.eColumnType.'
            };

            public eColumnType ColumnType { get; set; }

            /// <summary>
            /// Name is the string that GetFieldsOfColumnType passes to the mapper's GetUserColumn;
            /// the same mapper carries each row's GarroraColumn as OriginalColumName.
            /// </summary>
            public string Name { get; set; }
            public string DropDownName { get; set; }
            public string ClassificationDropDownName { get; set; }
        }

        /// <summary>
        /// Shared drop-down key for yes/no columns, used both by fixed boolean columns such as
        /// Customer or Decommissioned and by YesNo user fields.
        /// </summary>
        private const string TrueFalseDropDown = "TrueFalse";

        /// <summary>
        /// Builds one Normal column per classification returned by TClassification.GetAllInUse for
        /// the table, in that order. For example, a non-YesNo Contact classification "Region"
        /// becomes Name "(User Field)Region" with ClassificationDropDownName "Region". For Address
        /// the name is left bare, so it can equal a fixed Address column name such as "Notes".
        /// </summary>
        private List<ImportColumnInfo> UserFieldImportColumnInfos(eClassificationTableName tablename) {
            // The classifications are copied into a new list before the loop; an empty result
            // gives an empty column list.
            List<TClassification> classifications = new List<TClassification>(TClassification.GetAllInUse(tablename)); 
            List<ImportColumnInfo> cols = new List<ImportColumnInfo>();
            foreach (var item in classifications) {
                ImportColumnInfo info = new ImportColumnInfo();
                if (tablename == eClassificationTableName.Address)
                    info.Name = item.Description;//not called '(User Field)' because it is just address classifications
                else
                    info.Name = "(User Field)"+item.Description;
                // User fields are always Normal, so GetFieldsOfColumnType with Link, Duplicate or
                // LineItem never returns them.
                info.ColumnType = ImportColumnInfo.eColumnType.Normal;
                // Only YesNo classifications use the fixed true/false list; every other free type
                // is tied to a classification drop-down keyed by the description.
                if (item.FreeType == eClassificationFreeType.YesNo) info.DropDownName = TrueFalseDropDown;
                else info.ClassificationDropDownName = item.Description;
                cols.Add(info);
            }
            return cols;
        }

        /// <summary>
        /// Rebuilt on every read, including fresh TClassification.GetAllInUse calls for the types
        /// that add user fields, so reading it repeatedly repeats that work. An empty or
        /// unrecognised ObjectType yields an empty list. Because the result is sorted by Name at
        /// the end, the order of the Add calls below never changes the order that callers see.
        /// </summary>
        public List<ImportColumnInfo> GarroraColumnNames {
            get {
                List<ImportColumnInfo> cols = new List<ImportColumnInfo>();
                // Both checks must pass; a key that is present in ImportTypes but not in
                // FriendlyNames produces no columns.
                if (!string.IsNullOrEmpty(ObjectType) && FriendlyNames.ContainsKey(ObjectType)) {
                    if (ObjectType == "[Company]") {
                        // Company: the company name and both account codes are the Duplicate
                        // columns; all the others are Normal, some tied to fixed drop-down lists.
                        cols.Add(new ImportColumnInfo() { Name = "Company Name", ColumnType = ImportColumnInfo.eColumnType.Duplicate });
                        cols.Add(new ImportColumnInfo() { Name = "Customer Account Code", ColumnType = ImportColumnInfo.eColumnType.Duplicate });
                        cols.Add(new ImportColumnInfo() { Name = "Supplier Account Code", ColumnType = ImportColumnInfo.eColumnType.Duplicate });
                        cols.Add(new ImportColumnInfo() { Name = "FirstName", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Surname", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Salutation", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Company Type", ColumnType = ImportColumnInfo.eColumnType.Normal, DropDownName = "COMPANY_TYPE" });
                        cols.Add(new ImportColumnInfo() { Name = "Currency (ISO 4217)", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Terms", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Credit Limit", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "VAT Number", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Customer Nominal Code", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Supplier Nominal Code", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Customer", ColumnType = ImportColumnInfo.eColumnType.Normal, DropDownName = TrueFalseDropDown });
                        cols.Add(new ImportColumnInfo() { Name = "Supplier", ColumnType = ImportColumnInfo.eColumnType.Normal, DropDownName = TrueFalseDropDown });
                        cols.Add(new ImportColumnInfo() { Name = "Other", ColumnType = ImportColumnInfo.eColumnType.Normal, DropDownName = TrueFalseDropDown });
                        cols.Add(new ImportColumnInfo() { Name = "Account Manager", ColumnType = ImportColumnInfo.eColumnType.Normal, DropDownName = "COMPANY_ACCOUNT_MANAGER" });

                        // The Main and Invoice address groups carry the same thirteen fields, told
                        // apart only by their parenthesised prefix; only Country has a drop-down.
                        cols.Add(new ImportColumnInfo() { Name = "(Main Address)Description", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "(Main Address)Line1", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "(Main Address)Line2", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "(Main Address)Line3", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "(Main Address)Town", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "(Main Address)Postcode", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "(Main Address)County", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "(Main Address)Country", ColumnType = ImportColumnInfo.eColumnType.Normal, DropDownName = "COUNTRY" });
                        cols.Add(new ImportColumnInfo() { Name = "(Main Address)Tel", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "(Main Address)Mobile", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "(Main Address)Fax", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "(Main Address)Email", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "(Main Address)Website", ColumnType = ImportColumnInfo.eColumnType.Normal });

                        cols.Add(new ImportColumnInfo() { Name = "(Invoice Address)Description", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "(Invoice Address)Line1", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "(Invoice Address)Line2", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "(Invoice Address)Line3", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "(Invoice Address)Town", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "(Invoice Address)Postcode", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "(Invoice Address)County", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "(Invoice Address)Country", ColumnType = ImportColumnInfo.eColumnType.Normal, DropDownName = "COUNTRY" });
                        cols.Add(new ImportColumnInfo() { Name = "(Invoice Address)Tel", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "(Invoice Address)Mobile", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "(Invoice Address)Fax", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "(Invoice Address)Email", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "(Invoice Address)Website", ColumnType = ImportColumnInfo.eColumnType.Normal });

                        // The Main and Invoice contact groups likewise share the same nine fields
                        // each, with no drop-downs.
                        cols.Add(new ImportColumnInfo() { Name = "(Main Contact)Salutation", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "(Main Contact)First Name", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "(Main Contact)Surname", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "(Main Contact)Position", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "(Main Contact)Tel", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "(Main Contact)Mobile", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "(Main Contact)Fax", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "(Main Contact)Email", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "(Main Contact)Website", ColumnType = ImportColumnInfo.eColumnType.Normal });

                        cols.Add(new ImportColumnInfo() { Name = "(Invoice Contact)Salutation", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "(Invoice Contact)First Name", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "(Invoice Contact)Surname", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "(Invoice Contact)Position", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "(Invoice Contact)Tel", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "(Invoice Contact)Mobile", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "(Invoice Contact)Fax", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "(Invoice Contact)Email", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "(Invoice Contact)Website", ColumnType = ImportColumnInfo.eColumnType.Normal });

                        cols.Add(new ImportColumnInfo() { Name = "Notes", ColumnType = ImportColumnInfo.eColumnType.Normal });

                        // Company user fields follow the fixed list, each with the "(User Field)"
                        // prefix, so they cannot equal any unprefixed fixed name.
                        foreach (var item in UserFieldImportColumnInfos(eClassificationTableName.Company)) {//base
                            cols.Add(item);
                        }
                    } else if (ObjectType == "[Contact]") {
                        // Contact: the two site columns are the only Link columns and no column is
                        // Duplicate.
                        cols.Add(new ImportColumnInfo() { Name = "Site Description", ColumnType = ImportColumnInfo.eColumnType.Link });
                        cols.Add(new ImportColumnInfo() { Name = "Site Reference", ColumnType = ImportColumnInfo.eColumnType.Link });
                        // Main Contact, Invoice Contact and Engineer carry no drop-down here,
                        // unlike the Company true/false columns.
                        cols.Add(new ImportColumnInfo() { Name = "Salutation", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "First Name", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Surname", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Position", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Main Contact", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Invoice Contact", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Engineer", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Tel", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Mobile", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Fax", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Email", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Website", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Notes", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        // This address group uses an "Address " prefix with a space rather than
                        // the parenthesised form that Company uses.
                        cols.Add(new ImportColumnInfo() { Name = "Address Description", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Address Line 1", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Address Line 2", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Address Line 3", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Address Town", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Address Postcode", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Address County", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Address Country", ColumnType = ImportColumnInfo.eColumnType.Normal, DropDownName = "COUNTRY" });
                        cols.Add(new ImportColumnInfo() { Name = "Address Tel", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Address Mobile", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Address Fax", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Address Email", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Address Website", ColumnType = ImportColumnInfo.eColumnType.Normal });

                        // These three fixed names use the same "(User Field)" prefix as generated
                        // fields, so a Contact classification with one of these descriptions adds
                        // a second column of the same name; the sort keeps both, in insertion
                        // order.
                        cols.Add(new ImportColumnInfo() { Name = "(User Field)Example One", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "(User Field)Example Two", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "(User Field)Example Three", ColumnType = ImportColumnInfo.eColumnType.Normal });

                        foreach (var item in UserFieldImportColumnInfos(eClassificationTableName.Contact)) {//base
                            cols.Add(item);
                        }
                    } else if (ObjectType == "[PurchaseInvoice]") {
                        // Purchase invoice: PurchaseOrder and PIOurRef are the Link columns,
                        // TaxCode is the only drop-down, and there is no Duplicate column.
                        cols.Add(new ImportColumnInfo() { Name = "PurchaseOrder", ColumnType = ImportColumnInfo.eColumnType.Link });
                        cols.Add(new ImportColumnInfo() { Name = "PIRef", ColumnType = ImportColumnInfo.eColumnType.Normal }); 
                        cols.Add(new ImportColumnInfo() { Name = "PIOurRef", ColumnType = ImportColumnInfo.eColumnType.Link });
                        cols.Add(new ImportColumnInfo() { Name = "PIDate", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "SupplierCode", ColumnType = ImportColumnInfo.eColumnType.Normal }); 
                        cols.Add(new ImportColumnInfo() { Name = "PartRef", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Description", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Price", ColumnType = ImportColumnInfo.eColumnType.Normal }); 
                        cols.Add(new ImportColumnInfo() { Name = "TaxCode", ColumnType = ImportColumnInfo.eColumnType.Normal, DropDownName = "TAXCODE" });  
                        cols.Add(new ImportColumnInfo() { Name = "TaxRate", ColumnType = ImportColumnInfo.eColumnType.Normal }); 
                        cols.Add(new ImportColumnInfo() { Name = "TaxAmount", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "NominalCode", ColumnType = ImportColumnInfo.eColumnType.Normal }); 
                        cols.Add(new ImportColumnInfo() { Name = "Currency", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "ExchangeRate", ColumnType = ImportColumnInfo.eColumnType.Normal });

                        // User fields here come from the PurchaseInvoice classifications and are
                        // prefixed like Company's.
                        foreach (var item in UserFieldImportColumnInfos(eClassificationTableName.PurchaseInvoice)) {
                            cols.Add(item);
                        }
                    } else if (ObjectType == "[Address]") {
                        // Address, displayed as Site: Customer is the Link column and Description
                        // is the Duplicate one. Its user fields carry no prefix, as set in
                        // UserFieldImportColumnInfos.
                        cols.Add(new ImportColumnInfo() { Name = "Customer", ColumnType = ImportColumnInfo.eColumnType.Link });
                        cols.Add(new ImportColumnInfo() { Name = "Description", ColumnType = ImportColumnInfo.eColumnType.Duplicate });
                        cols.Add(new ImportColumnInfo() { Name = "Reference", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Line1", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Line2", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Line3", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Town", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "County", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Postcode", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Country", ColumnType = ImportColumnInfo.eColumnType.Normal, DropDownName = "COUNTRY" });
                        cols.Add(new ImportColumnInfo() { Name = "Tel", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Fax", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Email", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Website", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Notes", ColumnType = ImportColumnInfo.eColumnType.Normal });

                        foreach (var item in UserFieldImportColumnInfos(eClassificationTableName.Address)) {//base
                            cols.Add(item);
                        }
                    } else if (ObjectType == "[Product]") {
                        // Product: default supplier, location and pricing fields. Only Product
                        // Code is Duplicate and no column is Link.
                        cols.Add(new ImportColumnInfo() { Name = "Default Supplier", ColumnType = ImportColumnInfo.eColumnType.Normal, DropDownName = "SUPPLIER"  });
                        cols.Add(new ImportColumnInfo() { Name = "Default Supplier Base Price", ColumnType = ImportColumnInfo.eColumnType.Normal});
                        cols.Add(new ImportColumnInfo() { Name = "Default Supplier Discount", ColumnType = ImportColumnInfo.eColumnType.Normal});
                        cols.Add(new ImportColumnInfo() { Name = "Default Supplier Currency", ColumnType = ImportColumnInfo.eColumnType.Normal});
                        cols.Add(new ImportColumnInfo() { Name = "Default Supplier Part Ref", ColumnType = ImportColumnInfo.eColumnType.Normal});
                        cols.Add(new ImportColumnInfo() { Name = "Location", ColumnType = ImportColumnInfo.eColumnType.Normal } );
                        cols.Add(new ImportColumnInfo() { Name = "Location ReOrder Qty", ColumnType = ImportColumnInfo.eColumnType.Normal } );
                        cols.Add(new ImportColumnInfo() { Name = "Location ReOrder Level", ColumnType = ImportColumnInfo.eColumnType.Normal } );
                        cols.Add(new ImportColumnInfo() { Name = "Location BINRef", ColumnType = ImportColumnInfo.eColumnType.Normal } );
                        // Category, Type, Weight Unit, Tax Code and Default Supplier use fixed
                        // lists; the prices, quantities and codes have no drop-down.
                        cols.Add(new ImportColumnInfo() { Name = "Category", ColumnType = ImportColumnInfo.eColumnType.Normal, DropDownName = "PRODUCT_CATEGORY" });
                        cols.Add(new ImportColumnInfo() { Name = "Product Code", ColumnType = ImportColumnInfo.eColumnType.Duplicate });
                        cols.Add(new ImportColumnInfo() { Name = "Description", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Type", ColumnType = ImportColumnInfo.eColumnType.Normal, DropDownName = "PRODUCT_TYPE" });
                        cols.Add(new ImportColumnInfo() { Name = "Manufacturers Ref", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Weight", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Weight Unit", ColumnType = ImportColumnInfo.eColumnType.Normal, DropDownName = "PRODUCT_WEIGHT_UNIT" });
                        cols.Add(new ImportColumnInfo() { Name = "Tax Code", ColumnType = ImportColumnInfo.eColumnType.Normal, DropDownName = "TAXCODE" });
                        cols.Add(new ImportColumnInfo() { Name = "Base Price", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Markup", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Unit of Sale", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Sell Price", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Currency (ISO 4217)", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Sales Nominal Code", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Purchase Nominal Code", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Notes", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Stock Level", ColumnType = ImportColumnInfo.eColumnType.Normal });

                        foreach (var item in UserFieldImportColumnInfos(eClassificationTableName.Product)) {//base
                            cols.Add(item);
                        }
                    } else if (ObjectType == "[Equipment]") {
                        // Equipment: the two site columns are Link, and Serial and Reference are
                        // both Duplicate.
                        cols.Add(new ImportColumnInfo() { Name = "Site Description", ColumnType = ImportColumnInfo.eColumnType.Link });
                        cols.Add(new ImportColumnInfo() { Name = "Site Reference", ColumnType = ImportColumnInfo.eColumnType.Link });
                        cols.Add(new ImportColumnInfo() { Name = "Make", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Model", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Serial", ColumnType = ImportColumnInfo.eColumnType.Duplicate });
                        cols.Add(new ImportColumnInfo() { Name = "Reference", ColumnType = ImportColumnInfo.eColumnType.Duplicate });
                        cols.Add(new ImportColumnInfo() { Name = "Description", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        // Category is tied to the "Equipment Category" classification rather than
                        // a fixed list.
                        cols.Add(new ImportColumnInfo() { Name = "Category", ColumnType = ImportColumnInfo.eColumnType.Normal, ClassificationDropDownName = "Equipment Category" });
                        cols.Add(new ImportColumnInfo() { Name = "Install Date", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Warranty Date", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Next Service Due", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Decommissioned Date", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        // Decommissioned uses the true/false list, while Unknown Install Date has
                        // no drop-down.
                        cols.Add(new ImportColumnInfo() { Name = "Decommissioned", ColumnType = ImportColumnInfo.eColumnType.Normal, DropDownName = TrueFalseDropDown });
                        cols.Add(new ImportColumnInfo() { Name = "Unknown Install Date", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Notes", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Plant Location", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        
                        foreach (var item in UserFieldImportColumnInfos(eClassificationTableName.Equipment)) {//base
                            cols.Add(item);
                        }
                    } else if (ObjectType == "[Quote]") {
                        // Quote: header columns come first, then the LineItem columns. No user
                        // fields are appended for Quote. Customer and Account Code are Link, and
                        // Our Ref and Customer Ref are Duplicate.
                        cols.Add(new ImportColumnInfo() { Name = "Customer", ColumnType = ImportColumnInfo.eColumnType.Link });
                        cols.Add(new ImportColumnInfo() { Name = "Account Code", ColumnType = ImportColumnInfo.eColumnType.Link  });
                        cols.Add(new ImportColumnInfo() { Name = "Quote Date", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Prefix", ColumnType = ImportColumnInfo.eColumnType.Normal});
                        cols.Add(new ImportColumnInfo() { Name = "Title", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Due By", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Our Ref", ColumnType = ImportColumnInfo.eColumnType.Duplicate });
                        cols.Add(new ImportColumnInfo() { Name = "Customer Ref", ColumnType = ImportColumnInfo.eColumnType.Duplicate});
                        // Category and Status both use classification drop-downs keyed by their
                        // quote-specific descriptions.
                        cols.Add(new ImportColumnInfo() { Name = "Category", ColumnType = ImportColumnInfo.eColumnType.Normal, ClassificationDropDownName = "Quote Category" });
                        cols.Add(new ImportColumnInfo() { Name = "Status", ColumnType = ImportColumnInfo.eColumnType.Normal, ClassificationDropDownName = "Quote Status" });
                        cols.Add(new ImportColumnInfo() { Name = "Revision", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Responsible User", ColumnType = ImportColumnInfo.eColumnType.Normal, DropDownName = "RESPONSIBLE_USER" });
                        cols.Add(new ImportColumnInfo() { Name = "Quote Address Site Ref", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Location Address Site Ref", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Carriage", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Carriage Tax Code", ColumnType = ImportColumnInfo.eColumnType.Normal, DropDownName = "TAXCODE" });
                        cols.Add(new ImportColumnInfo() { Name = "Callout Charge", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Callout Tax Code", ColumnType = ImportColumnInfo.eColumnType.Normal, DropDownName = "TAXCODE" });
                        cols.Add(new ImportColumnInfo() { Name = "Prospect Percent", ColumnType = ImportColumnInfo.eColumnType.Normal });

                        // Every column from here to the end of the Quote branch is LineItem, so
                        // these are the names GetFieldsOfColumnType returns for that kind.
                        // Description and Tax Code exist only as LineItem columns for Quote.
                        cols.Add(new ImportColumnInfo() { Name = "Item Date", ColumnType = ImportColumnInfo.eColumnType.LineItem });
                        cols.Add(new ImportColumnInfo() { Name = "Item Type", ColumnType = ImportColumnInfo.eColumnType.LineItem });
                        cols.Add(new ImportColumnInfo() { Name = "Description", ColumnType = ImportColumnInfo.eColumnType.LineItem });
                        cols.Add(new ImportColumnInfo() { Name = "Tax Code", ColumnType = ImportColumnInfo.eColumnType.LineItem, DropDownName = "TAXCODE" }); 
                        cols.Add(new ImportColumnInfo() { Name = "Engineer", ColumnType = ImportColumnInfo.eColumnType.LineItem, DropDownName = "ENGINEER" });
                        cols.Add(new ImportColumnInfo() { Name = "Hours Duration Decimal", ColumnType = ImportColumnInfo.eColumnType.LineItem });
                        cols.Add(new ImportColumnInfo() { Name = "Cost Rate Decimal", ColumnType = ImportColumnInfo.eColumnType.LineItem });
                        cols.Add(new ImportColumnInfo() { Name = "Charge Rate Decimal", ColumnType = ImportColumnInfo.eColumnType.LineItem });
                        cols.Add(new ImportColumnInfo() { Name = "Travel Duration Decimal", ColumnType = ImportColumnInfo.eColumnType.LineItem });
                        cols.Add(new ImportColumnInfo() { Name = "Travel Cost Rate Decimal", ColumnType = ImportColumnInfo.eColumnType.LineItem });
                        cols.Add(new ImportColumnInfo() { Name = "Travel Charge Rate Decimal", ColumnType = ImportColumnInfo.eColumnType.LineItem });
                        cols.Add(new ImportColumnInfo() { Name = "Mileage", ColumnType = ImportColumnInfo.eColumnType.LineItem });
                        cols.Add(new ImportColumnInfo() { Name = "Mileage Cost Rate Decimal", ColumnType = ImportColumnInfo.eColumnType.LineItem });
                        cols.Add(new ImportColumnInfo() { Name = "Mileage Charg Rate Decimal", ColumnType = ImportColumnInfo.eColumnType.LineItem });
                        cols.Add(new ImportColumnInfo() { Name = "Quantity", ColumnType = ImportColumnInfo.eColumnType.LineItem });
                        cols.Add(new ImportColumnInfo() { Name = "Price Each", ColumnType = ImportColumnInfo.eColumnType.LineItem });
                        cols.Add(new ImportColumnInfo() { Name = "Cost Each", ColumnType = ImportColumnInfo.eColumnType.LineItem });
                        cols.Add(new ImportColumnInfo() { Name = "Markup Discount", ColumnType = ImportColumnInfo.eColumnType.LineItem });
                        cols.Add(new ImportColumnInfo() { Name = "Commission Rate", ColumnType = ImportColumnInfo.eColumnType.LineItem });
                        cols.Add(new ImportColumnInfo() { Name = "PartRef", ColumnType = ImportColumnInfo.eColumnType.LineItem });
                    } else if (ObjectType == "[Job]") {
                        // Job: Customer and Account Code are the Link columns, no column is
                        // Duplicate, and no user fields are appended.
                        cols.Add(new ImportColumnInfo() { Name = "Template", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Customer", ColumnType = ImportColumnInfo.eColumnType.Link  });
                        cols.Add(new ImportColumnInfo() { Name = "FirstName", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Surname", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Salutation", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Account Code", ColumnType = ImportColumnInfo.eColumnType.Link });
                        cols.Add(new ImportColumnInfo() { Name = "Invoice Company", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Invoice Account Code", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Location Company", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Location Account Code", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Location Site Ref", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Equipment Serial", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Equipment Reference", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Prefix", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Title", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Call Date", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Start Date", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "End Date", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        // Fault Code, Category and Status use classification drop-downs; Location
                        // Site Country is the only fixed list in this branch.
                        cols.Add(new ImportColumnInfo() { Name = "Fault Code", ColumnType = ImportColumnInfo.eColumnType.Normal, ClassificationDropDownName = "Job Fault Code" });
                        cols.Add(new ImportColumnInfo() { Name = "Category", ColumnType = ImportColumnInfo.eColumnType.Normal, ClassificationDropDownName = "Job Category" });
                        cols.Add(new ImportColumnInfo() { Name = "Status", ColumnType = ImportColumnInfo.eColumnType.Normal, ClassificationDropDownName = "Job Status" });
                        cols.Add(new ImportColumnInfo() { Name = "Our Ref", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Customer Ref", ColumnType = ImportColumnInfo.eColumnType.Normal});
                        cols.Add(new ImportColumnInfo() { Name = "Responsible Contact", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Site Contact Fullname", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Notes", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Work to be done", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Location Site Description", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Location Site Line 1", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Location Site Line 2", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Location Site Line 3", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Location Site Town/City", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Location Site Postcode", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Location Site County/State", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Location Site Country", ColumnType = ImportColumnInfo.eColumnType.Normal, DropDownName = "COUNTRY" });
                        cols.Add(new ImportColumnInfo() { Name = "Location Site Telephone", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Location Site Email", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Location Site Notes", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Site Contact First Name", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Site Contact Surname", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Site Contact Mobile", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Equipment Description", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Equipment Make", ColumnType = ImportColumnInfo.eColumnType.Normal });
                        cols.Add(new ImportColumnInfo() { Name = "Equipment Model", ColumnType = ImportColumnInfo.eColumnType.Normal });
                    } else if (ImportTypes.ContainsKey(this.ObjectType)) {
                        // GetProperties with no arguments returns public instance and static
                        // properties in no guaranteed order; the final sort makes that order
                        // irrelevant.
                        PropertyInfo[] properties = ImportTypes[this.ObjectType].GetProperties();
                        foreach (var prop in properties) {
                            // Passing true also returns attributes inherited from base
                            // declarations. Only the first ImportField on a property counts,
                            // because both paths break out of the inner loop: a property yields at
                            // most one column, and a hidden first ImportField hides the property
                            // even if another follows.
                            Attribute[] attrs = (Attribute[])prop.GetCustomAttributes(true);
                            foreach (var attr in attrs) {
                                if (attr is ImportField) {
                                    if (!((ImportField)attr).ShowInMappingSetup) break;
                                    // The column takes the attribute's Name, not the property
                                    // name, so two properties sharing an ImportField name give two
                                    // equal entries.
                                    cols.Add(new ImportColumnInfo() { Name = ((ImportField)attr).Name, ColumnType = ImportColumnInfo.eColumnType.Normal });
                                    break;
                                }
                            }
                        }
                    }
                }
                // Runs after every branch but applies only to purchase invoices, dropping each
                // column whose name equals "Notes" by ordinal, case-sensitive comparison.
                if (this.ObjectType == "[PurchaseInvoice]")
                    cols.RemoveAll(new Predicate<ImportColumnInfo>(o => o.Name == "Notes"));

                // OrderBy is stable and uses the default culture-aware string comparer, so columns
                // with equal names keep their insertion order. A new list is returned each time.
                return cols.OrderBy(o => o.Name).ToList();
            }
        }

        /// <summary>
        /// Builds one Mapping per live row, in row order. MappingColumns leaves out rows marked
        /// InMemoryDeleted. Each call builds a fresh mapper, so edits to it do not reach the rows.
        /// </summary>
        public Garrora.CSV.ImportColumnMapper GetImportColumnMapper() { 
            var importColumnMapper = new Garrora.CSV.ImportColumnMapper();
            foreach (var item in this.MappingColumns) {
                // The row's GarroraColumn becomes the mapping's original column name and its
                // UserColumn the user's column name; GetFieldsOfColumnType later looks fixed names
                // up by this pairing.
                var mapping = new Garrora.CSV.Mapping() { OriginalColumName = item.GarroraColumn, UserColumName = item.UserColumn };
                importColumnMapper.Mappings.Add(mapping);
                // The mapping is already in the list, but it is the same object, so assigning
                // Converters after Add still takes effect. Converters are copied as (From, To)
                // tuples in list order; for a null or empty converter list, Converters keeps
                // whatever value the new Mapping started with.
                if (item.ValueConverters != null && item.ValueConverters.Count>0)
                    mapping.Converters = item.ValueConverters.ConvertAll(new Converter<TImportMappingColumn.ValueConverter, Tuple<string,string>>(o => { return new Tuple<string,string>(o.From,o.To); }));
            }
            return importColumnMapper;
        }

        /// <summary>
        /// Passing -1 skips the database read, so the parameterless form creates a new, unsaved
        /// mapping.
        /// </summary>
        public TImportMapping() : this(-1, eReadOptions.none) { }
        public TImportMapping(int ItemID, eReadOptions opt) : base(ItemID, opt) {
            // Locking is switched off for every mapping, and the table name is handed to the base
            // before any read can need it.
            this.UseLockingForThisObject = false;
            base._databaseTableName = DatabaseTableName;
            // Only a positive ItemID triggers ReadDatabase; a zero or negative ID leaves the
            // fields at their defaults.
            if (ItemID > 0)
                ReadDatabase();
        }

        /// <summary>
        /// Loads every mapping the formatted query returns through TBase.GetList; Sql.Format fills
        /// the table name into the query text.
        /// </summary>
        public static List<TImportMapping> GetList() {
            return TBase.GetList<TImportMapping>(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
        }

        /// <summary>
        /// Every deletion of a mapping goes through TBase with the Archive method; this override
        /// has no other branch.
        /// </summary>
        protected override eDeleteMethod DeleteMethod() {
            return eDeleteMethod.Archive;
        }

        /// <summary>
        /// Cache of all child rows, including those marked deleted in memory; it is null until
        /// first read. The public flag marks the cache as valid, and setting it to false makes the
        /// next read replace the list from TImportMappingColumn.GetList, dropping any unsaved edits
        /// held in the old row objects.
        /// </summary>
        private List<TImportMappingColumn> _MappingColumns_IncludingDeleted;
        [GarroraCacheFlag]public bool MappingColumnsIncludingDeleted_CACHED = false;

        /// <summary>
        /// Reports a change on the mapping itself or on any loaded child row; an unloaded cache is
        /// skipped, since rows can only be reached for editing through the loading properties.
        /// </summary>
        public override bool SomethingChangedDeep {
            get {
                if (SomethingChanged) return true;
                if (_MappingColumns_IncludingDeleted != null) if (_MappingColumns_IncludingDeleted.Exists(o => o.SomethingChanged)) return true;
                return false;
            }
        }
        /// <summary>
        /// FindAll returns a new list on each read, so adding to or removing from it does not
        /// affect the cache. New rows must go into MappingColumnsIncludingDeleted to be saved by
        /// UpdateSpecific, and a row drops out of this view, and is deleted on save, once
        /// InMemoryDeleted is set.
        /// </summary>
        public List<TImportMappingColumn> MappingColumns { get { return MappingColumnsIncludingDeleted.FindAll(o => !o.InMemoryDeleted); } }
        /// <summary>
        /// Loads lazily on first read, using whatever ID the mapping has at that moment, and this
        /// parent is passed along with it. The cached list then stays until the flag is cleared,
        /// even if ID changes later.
        /// </summary>
        public List<TImportMappingColumn> MappingColumnsIncludingDeleted {
            get {
                if (!MappingColumnsIncludingDeleted_CACHED) {
                    _MappingColumns_IncludingDeleted = TImportMappingColumn.GetList(ID, this);
                    MappingColumnsIncludingDeleted_CACHED = true;
                }
                return _MappingColumns_IncludingDeleted;
            }
        }
        /// <summary>
        /// Reads the three columns into the backing fields through AssignValue. A DbDataReader's
        /// string indexer throws IndexOutOfRangeException for a column the result set lacks; that
        /// is passed to MissingColumnError with the table name, and every field after the missing
        /// one keeps its previous value. For example, if MappingName is missing, ObjectType is set
        /// but MappingName and Category are unchanged.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr) {
            try {
            _ObjectType = AssignValue(_ObjectType, dr["ObjectType"]);
            _MappingName = AssignValue(_MappingName, dr["MappingName"]);
            _Category = AssignValue(_Category, dr["Category"]);
            } catch (IndexOutOfRangeException e) { MissingColumnError(DatabaseTableName, e.Message); }
        }

        /// <summary>
        /// Child rows are cancelled first, and only those that report a change; then the base
        /// cancels the mapping's own fields. Rows that were never loaded are not touched.
        /// </summary>
        public override void Cancel() {
            if (_MappingColumns_IncludingDeleted != null) foreach (TImportMappingColumn o in _MappingColumns_IncludingDeleted) if (o.SomethingChanged) o.Cancel();
            base.Cancel();
        }

        /// <summary>
        /// The mapping row is saved first so that ID holds the database ID before any child needs
        /// it as ImportMappingID. rowVersion goes in by ref, and the value DoUpdate leaves there
        /// becomes the new VersionNumber.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID) {
            ArrayList cols = new ArrayList();
            int rowVersion = VersionNumber;
            cols.Add(new columnInfo("ObjectType", ObjectType));
            cols.Add(new columnInfo("MappingName", MappingName));
            cols.Add(new columnInfo("Category", Category));
            ID = DoUpdate(cols, ref rowVersion , isDraft);
            VersionNumber = rowVersion;
            // Only loaded children are visited; with no cache, nothing below runs and unloaded
            // rows stay as stored.
            if (_MappingColumns_IncludingDeleted != null) {
                foreach (TImportMappingColumn item in _MappingColumns_IncludingDeleted) {
                    // A changed, undeleted row with no ID yet is added first, then stamped with
                    // this mapping's ID and updated. A row that is both changed and deleted skips
                    // this block and takes only the delete path below.
                    if (item.SomethingChangedDeep && !item.InMemoryDeleted) {
                        if (item.ID <= 0) item.Add(false);
                        // The stamp happens on every save of a changed row, so rows loaded under
                        // another ID are moved to this mapping.
                        item.ImportMappingID = this.ID;
                        item.Update();
                    }
                    // A deleted row is deleted only if it was saved before (ID > 0), so a row
                    // added and then marked deleted before any save is skipped.
                    if (item.ID > 0 && item.InMemoryDeleted) {
                        item.Delete();
                    }
                }
            }
        }

        /// <summary>
        /// Returns names rather than ImportColumnInfo objects. Reading GarroraColumnNames repeats
        /// its classification lookups, and the mapper is built fresh from the live rows, so unsaved
        /// row edits count.
        /// </summary>
        public List<string> GetFieldsOfColumnType(ImportColumnInfo.eColumnType colType) {
            List<string> distinctList = new List<string>();
            var c = this.GetImportColumnMapper();
            // Keeps the fixed field names of the requested kind that have a non-empty user column
            // in the current mapping. For example, with Quote and LineItem, if only "Quantity" and
            // "Price Each" are mapped, the result is those two names, in the sorted order of
            // GarroraColumnNames. Distinct keeps a name that appears twice in the field list from
            // being returned twice.
            foreach (string z in GarroraColumnNames.Where(o => o.ColumnType == colType).Select(o => o.Name).ToList()) if (!string.IsNullOrEmpty(c.GetUserColumn(z))) { distinctList.Add(z); distinctList = distinctList.Distinct().ToList(); }

            // The list is empty when ObjectType is unknown or when no column of the requested kind
            // has a non-empty user column.
            return distinctList;
        }
    }
}
