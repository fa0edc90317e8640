/*
 * Supplies the building blocks of a searchable field and the option lists for its dropdowns. It
 * holds string constants: type tokens, column names, table names, join alias prefixes,
 * "Display|(type)" pairs and dropdown keys. GetDropDownValues maps a dropdown key to a list of
 * DropDownValue pairs. It does this by switching to a private builder that reads from the data
 * layer, an enum or a fixed list, and can put a null-valued entry first. Virtual members return
 * empty or null defaults that subclasses override to supply remote search fields and a default
 * search. BuildCriteriaItemWithFieldDescriptor attaches the matching field descriptor to a
 * criteria item.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Garrora.Data;
using Garrora.Data.X;

namespace Garrora.Search
{
    /// <summary>
    /// Abstract base for the searchable field classes; its static dropdown helpers can be called
    /// without a subclass instance.
    /// </summary>
    public abstract class TSearchableFieldClass
    {
        /// <summary>
        /// One entry of a dropdown: Desc is the text shown and Value is the string used as the
        /// selected value; Value is null only for the entry GetDropDownValues inserts when
        /// addNullOption is true.
        /// </summary>
        public class DropDownValue
        {
            /// <summary>
            /// Desc stays publicly settable after construction, while Value can only be set through
            /// the constructor.
            /// </summary>
            public string Desc { get; set; }
            public string Value { get; private set; }

            public DropDownValue(string desc, string value)
            {
                Desc = desc;
                Value = value;
            }

            /// <summary>
            /// Returning Desc lets a list control that is bound without a display member show the
            /// description rather than the type name.
            /// </summary>
            public override string ToString()
            {
                return Desc;
            }
        }

        /// <summary>
        /// Pairs an engineer contact with the subcontractor company it belongs to (null for the
        /// owner company's own engineers) so GetEngineers can build a label, an ID and a sort key
        /// from one object.
        /// </summary>
        private class EngineerContainer
        {
            private TCompany SubContractorCompany { get; set; }
            private TContact Engineer { get; set; }

            /// <summary>
            /// Gives 0 rather than throwing when no engineer was supplied, so the dropdown value
            /// becomes "0".
            /// </summary>
            public int ContactID
            {
                get { return Engineer != null ? Engineer.ID : 0; }
            }

            /// <summary>
            /// Builds the label shown in the engineer dropdown; a subcontractor engineer gets the
            /// company in brackets, e.g. "Name (Company)", while an owner engineer shows the
            /// display name alone.
            /// </summary>
            public string Description
            {
                get
                {
                    // Without an engineer the label is empty even if a company was given.
                    if (Engineer == null)
                        return "";
                    if (SubContractorCompany != null)
                        return Engineer.DisplayName + " (" + SubContractorCompany.DisplayName + ")";
                    return Engineer.DisplayName;
                }
            }

            /// <summary>
            /// Prefixes "A" for owner engineers and "B" for subcontractor engineers so an ordinal
            /// sort groups them; e.g. "AZed" sorts before "BAdam (Co)" although "Adam" comes first
            /// alphabetically.
            /// </summary>
            public string Sort
            {
                get { return (SubContractorCompany != null ? "B" : "A") + Description; }
            }

            /// <summary>
            /// Used for the owner company's own engineers; the company stays null, so Sort gets the
            /// "A" prefix.
            /// </summary>
            public EngineerContainer(TContact engineer)
            {
                Engineer = engineer;
            }

            /// <summary>
            /// Used for subcontractor engineers; a non-null company gives the "B" sort prefix and
            /// the bracketed company name in Description.
            /// </summary>
            public EngineerContainer(TContact engineer, TCompany subContractorCompany)
            {
                Engineer = engineer;
                SubContractorCompany = subContractorCompany;
            }
        }

        #region Field string parts
        /// <summary>
        /// Type tokens that go between the brackets of a field string's second cell.
        /// </summary>
        public const string intType = "int";
        /// <summary>
        /// The type tokens appear inside the brackets of the Description_ constants below, e.g.
        /// "(string)" and "(datetime)".
        /// </summary>
        public const string stringType = "string";
        public const string textType = "text";
        public const string boolType = "bool";
        public const string decimalType = "decimal";
        public const string dateTimeType = "datetime";

        /// <summary>
        /// Column names shared by many tables, for a field string's fourth cell.
        /// </summary>
        public const string idField = "ID";
        public const string foreignIDField = "ForeignID";
        public const string foreignTableField = "ForeignTable";
        public const string companyIDField = "CompanyID";
        public const string contactIDField = "ContactID";
        public const string productIDField = "ProductID";
        public const string classificationIDField = "ClassificationID";
        public const string schemaGUIDField = "SchemaGUID";
        public const string itemDateField = "ItemDate";
        public const string itemTypeField = "ItemType";
        public const string descriptionFieldPlainText = "Description_PlainText";
        public const string vParentClassifications = "ParentClassifications";
        /// <summary>
        /// The four UserValue column names share a prefix and differ only by the kind of value:
        /// number, text, date-time and yes/no.
        /// </summary>
        public const string UserValueNumber = "UserValueNumber";
        public const string UserValueText = "UserValueText";
        public const string UserValueDateTime = "UserValueDateTime";
        public const string UserValueYesNo = "UserValueYesNo";

        /// <summary>
        /// Table names (as TConst.ObjectMetadata gives them, without brackets) for a field
        /// string's third cell.
        /// </summary>
        public const string TActionListTableName = "ActionList";
        public const string TClassificationLinkTableName = "ClassificationLink";
        public const string TPurchaseCreditItemTableName = "PurchaseCreditItem";
        public const string TQuoteItemTableName = "QuoteItem";

        /// <summary>
        /// Prefixes that make a table alias for a joined table; the job searches join on these
        /// aliases (TJobSearch.GetJoins).
        /// </summary>
        public const string JOB = "_JOB_";
        /// <summary>
        /// Every alias prefix begins and ends with an underscore; a prefix constant's name does not
        /// always match its text, e.g. NOTE_SHORTNAME holds "_NOTE_" and JOBCLASSIFICATIONLINK
        /// holds "_JOB_CLASSIFICATIONLINK_".
        /// </summary>
        public const string JOBITEM = "_JOBITEM_";
        public const string COMPANY = "_COMPANY_";
        public const string COMPANYADDRESS = "_COMPANYADDRESS_";
        public const string LOCATIONADDRESS = "_LOCATIONADDRESS_";
        public const string JOBEQUIPMENT = "_JOBEQUIPMENT_";
        public const string EQUIPMENT = "_EQUIPMENT_";
        public const string ENGINEERPLANNING = "_ENGINEERPLANNING_";
        public const string INVOICE = "_INVOICE_";
        public const string NOTE_SHORTNAME = "_NOTE_";
        public const string STATUS_SHORTNAME = "_STATUS_";
        public const string JOB_CLASSIFICATION_SHORTNAME = "_JOB_CLASSIFICATION_";
        public const string JOBCLASSIFICATIONLINK = "_JOB_CLASSIFICATIONLINK_";
        public const string COMPANY_CLASSIFICATION_SHORTNAME = "_COMPANY_CLASSIFICATION_";
        public const string COMPANY_CLASSIFICATIONLINK_SHORTNAME = "_COMPANY_CLASSIFICATIONLINK_";

        /// <summary>
        /// The display name and type cells ("Display|(type)") of the job and job item fields.
        /// </summary>
        public const string Description_ID = "ID|(int)";
        /// <summary>
        /// Each value splits at the pipe into display text and a bracketed type token, e.g. "Job
        /// No|(int)" gives the label "Job No" with type int.
        /// </summary>
        public const string Description_RESPONSIBLE_CONTACT = "Responsible Staff|(int)";
        public const string Description_JOB_NUMBER = "Job No|(int)";
        public const string Description_PREFIX = "Prefix|(string)";
        public const string Description_CUSTOMER_REF = "Customer Ref|(string)";
        public const string Description_ORDER_REF = "Job Order Ref|(string)";
        public const string Description_OUR_REF = "Our Ref|(string)";
        public const string Description_TITLE = "Title|(string)";
        public const string Description_COMPLETE = "Complete|(bool)";
        public const string Description_completedate = "Complete Date|(datetime)";
        public const string Description_STARTDATE = "Start Date|(datetime)";
        public const string Description_ENDDATE = "End Date|(datetime)";
        public const string Description_JOB_START_DATE_TEMPLATE = "Job Start Date|(datetime)";
        public const string Description_JOB_END_DATE_TEMPLATE = "Job End Date|(datetime)";
        public const string Description_CALLDATE = "Call Date|(datetime)";
        public const string Description_ISTEMPLATE = "IsTemplate|(bool)";
        public const string Description_CHARGEABLE = "Chargeable|(bool)";
        public const string Description_EngineerSiteCategory = "Category|(int)";
        public const string Description_EngineerSiteStatus = "Status|(int)";
        public const string Description_EngineerSiteSupplier = "Supplier|(int)";
        public const string Description_FAULT_CODE = "Fault Code|(int)";
        public const string Description_CustomerIDText = "Customer|(int)";
        public const string Description_CustomerInvoiceID = "Invoice Customer|(int)";
        public const string Description_CustomerLocationID = "Location Customer|(int)";
        public const string Description_LocAdd = "Location Address|(int)";
        public const string Description_LocAddL1 = "Location Address Line 1|(string)";
        public const string Description_LocAddL2 = "Location Address Line 2|(string)";
        public const string Description_STATUS_ID = "Status ID|(int)";
        /// <summary>
        /// These two status entries use the flag name itself as their display text rather than a
        /// spaced label.
        /// </summary>
        public const string Description_STATUS_RemoteHideForEngineer = "RemoteHideForEngineer|(bool)";
        public const string Description_STATUS_RemoteHideForCustomer = "RemoteHideForCustomer|(bool)";
        public const string Description_STAFF_ID = "Staff|(int)";
        public const string Description_ACCOUNT_MANAGER = "Account Manager|(int)";
        public const string Description_CUST_CompanyName = "Company Name|(string)";
        public const string Description_FIRST_NAME = "Company First Name|(string)";
        public const string Description_SURNAME = "Company Surname|(string)";
        /// <summary>
        /// Description_ENGINEER and Description_ENGINEER_CONTROL hold the same text,
        /// "Engineer|(int)", so this part of a field string cannot tell the two apart.
        /// </summary>
        public const string Description_ENGINEER = "Engineer|(int)";
        public const string Description_en_StartDate = "Engineer Start Date|(datetime)";
        public const string Description_en_EndDate = "Engineer End Date|(datetime)";
        public const string Description_en_Allday = "Engineer All Day|(bool)";
        public const string Description_EQUIPMENT_SELECT_BUTTON = "Equipment|(int)";
        public const string Description_EQUIPMENT_DESC = "Equipment Desc|(string)";
        public const string Description_EQUIPMENT_MAKE = "Equipment Make|(string)";
        public const string Description_EQUIPMENT_MODEL = "Equipment Model|(string)";
        public const string Description_EQUIPMENT_SERIAL = "Equipment Serial No|(string)";
        public const string Description_EQUIPMENT_REF = "Equipment Ref|(string)";
        public const string Description_ITEM_ID_CONTROL = "Item ID|(int)";
        /// <summary>
        /// Item and job descriptions use the text type, while references and names use the string
        /// type.
        /// </summary>
        public const string Description_ITEM_Desc = "Item Description|(text)";
        public const string Description_DESCRIPTION_CONTROL = "Description|(text)";
        public const string Description_ITEM_DATE_CONTROL = "Item Date|(datetime)";
        public const string Description_ITEM_PART_REF = "Item Part Ref|(string)";
        public const string Description_PART_REF_CONTROL = "Part Ref|(string)";
        public const string Description_ENGINEER_CONTROL = "Engineer|(int)";
        public const string Description_ITEM_TYPE_CONTROL = "Item Type|(int)";
        public const string Description_PRODUCT_SELECT_BUTTON = "Product|(int)";
        public const string Description_CONTROLS_STOCK_YESNO = "Controls Stock|(bool)";
        public const string Description_Notes = "Notes|(text)";
        public const string Description_INVOICENO = "Invoice No|(int)";
        public const string Description_INVOICED = "Invoiced|(bool)";
        #endregion

        #region Dropdowns
        /// <summary>
        /// These values are the keys matched by the switch in GetDropDownValues; each value equals
        /// its constant name except TRUE_BOOLEAN_FORCE and SALES_INCIDENT_STATUS_DROPDOWN.
        /// </summary>
        public const string CERTIFICATE_USED_DROPDOWN = "CERTIFICATE_USED_DROPDOWN";
        public const string BOOLEAN_YESNO_DROPDOWN = "BOOLEAN_YESNO_DROPDOWN";
        /// <summary>
        /// The text differs from the constant name, and the key has no case in GetDropDownValues,
        /// so that method returns an empty list for it, or only the null entry when one is
        /// requested.
        /// </summary>
        public const string TRUE_BOOLEAN_FORCE = "FORCE_TRUE_BOOLEAN_FORCE";
        public const string ACCOUNT_MANAGER_DROPDOWN = "ACCOUNT_MANAGER_DROPDOWN";
        public const string CALL_TYPE_DROPDOWN = "CALL_TYPE_DROPDOWN";
        public const string COMMUNICATION_TYPE_DROPDOWN = "COMMUNICATION_TYPE_DROPDOWN";
        public const string COMMUNICATION_TYPE_CLASSIFICATION_DROPDOWN = "COMMUNICATION_TYPE_CLASSIFICATION_DROPDOWN";
        public const string STAFF_MEMBERS_DROPDOWN = "STAFF_MEMBERS_DROPDOWN";
        public const string PRODUCT_CATEGORY_DROPDOWN = "PRODUCT_CATEGORY_DROPDOWN";
        public const string PRODUCT_TYPE_DROPDOWN = "PRODUCT_TYPE_DROPDOWN";
        public const string INVOICE_CATEGORY_DROPDOWN = "INVOICE_CATEGORY_DROPDOWN";
        public const string JOBSHEET_CATEGORY_DROPDOWN = "JOBSHEET_CATEGORY_DROPDOWN";
        public const string PURCHASEORDER_CATEGORY_DROPDOWN = "PURCHASEORDER_CATEGORY_DROPDOWN";
        public const string PURCHASEINVOICE_CATEGORY_DROPDOWN = "PURCHASEINVOICE_CATEGORY_DROPDOWN";
        public const string JOBSHEET_STATUS_DROPDOWN = "JOBSHEET_STATUS_DROPDOWN";
        public const string JOBSHEET_ITEM_STATUS_DROPDOWN = "JOBSHEET_ITEM_STATUS_DROPDOWN";
        public const string QUOTE_STATUS_DROPDOWN = "QUOTE_STATUS_DROPDOWN";
        public const string QUOTE_CATEGORY_DROPDOWN = "QUOTE_CATEGORY_DROPDOWN";
        public const string EQUIPMENT_CATEGORY_DROPDOWN = "EQUIPMENT_CATEGORY_DROPDOWN";
        public const string PROJECT_STATUS_DROPDOWN = "PROJECT_STATUS_DROPDOWN";
        public const string PROJECT_TYPE_DROPDOWN = "PROJECT_TYPE_DROPDOWN";
        public const string JOBSHEET_FAULTCODE_DROPDOWN = "JOBSHEET_FAULTCODE_DROPDOWN";
        public const string INCIDENT_TYPE_DROPDOWN = "INCIDENT_TYPE_DROPDOWN";
        /// <summary>
        /// This key has no case in GetDropDownValues, so it falls to the default branch and yields
        /// an empty list.
        /// </summary>
        public const string INCIDENT_OPPERTUNITY_DROPDOWN = "INCIDENT_OPPERTUNITY_DROPDOWN";
        public const string INCIDENT_PRIORITY_DROPDOWN = "INCIDENT_PRIORITY_DROPDOWN";
        /// <summary>
        /// The value is "INCIDENT_STATUS_DROPDOWN" without the SALES_ prefix, so callers must pass
        /// this constant and not a string built from its name.
        /// </summary>
        public const string SALES_INCIDENT_STATUS_DROPDOWN = "INCIDENT_STATUS_DROPDOWN";
        public const string SALES_INCIDENT_TYPE_DROPDOWN = "SALES_INCIDENT_TYPE_DROPDOWN";
        public const string SALES_INCIDENT_CAMPAIGN_DROPDOWN = "SALES_INCIDENT_CAMPAIGN_DROPDOWN";
        public const string SALES_INCIDENT_SOURCE_DROPDOWN = "SALES_INCIDENT_SOURCE_DROPDOWN";
        public const string SALES_PROCESS_DROPDOWN = "SALES_PROCESS_DROPDOWN";
        public const string USER_DROPDOWN = "USER_DROPDOWN";
        public const string SO_CATEGORY_DROPDOWN = "SO_CATEGORY_DROPDOWN";
        public const string ENGINEER_DROPDOWN = "ENGINEER_DROPDOWN";
        public const string ITEM_TYPE_DROPDOWN = "ITEM_TYPE_DROPDOWN";
        public const string SERVICE_INCIDENT_STATUS_DROPDOWN = "SERVICE_INCIDENT_STATUS_DROPDOWN";
        public const string SERVICE_INCIDENT_PRIORITY_DROPDOWN = "SERVICE_INCIDENT_PRIORITY_DROPDOWN";
        public const string STOCK_DIRECTION_DROPDOWN = "STOCK_DIRECTION_DROPDOWN";
        public const string STOCK_ALLOCATION_REASON_DROPDOWN = "STOCK_ALLOCATION_REASON_DROPDOWN";
        /// <summary>
        /// None of the *_SELECT_BUTTON keys has a case in GetDropDownValues; passing one gives an
        /// empty list, or only the null entry when addNullOption is true.
        /// </summary>
        public const string PRODUCT_SELECT_BUTTON = "PRODUCT_SELECT_BUTTON";
        public const string CUSTOMER_SELECT_BUTTON = "CUSTOMER_SELECT_BUTTON";
        public const string SUPPLIER_SELECT_BUTTON = "SUPPLIER_SELECT_BUTTON";
        public const string PRODUCT_LOCATION_SELECT_BUTTON = "PRODUCT_LOCATION_SELECT_BUTTON";
        public const string COMPANY_ADDRESS_SELECT_BUTTON = "COMPANY_ADDRESS_SELECT_BUTTON";
        public const string EQUIPMENT_SELECT_BUTTON = "EQUIPMENT_SELECT_BUTTON";
        public const string JOB_SELECT_BUTTON = "JOB_SELECT_BUTTON";
        public const string FGAS_ACTION_TYPE_DROPDOWN = "FGAS_ACTION_TYPE_DROPDOWN";

        public const string TECH_CATEGORY_DROPDOWN = "TECH_CATEGORY_DROPDOWN";
        public const string TECH_STATUS_DROPDOWN = "TECH_STATUS_DROPDOWN";
        public const string TECH_GROUP_ASSIGNMENT_DROPDOWN = "TECH_GROUP_ASSIGNMENT_DROPDOWN";
        public const string TECH_FAULTCODE_DROPDOWN = "TECH_FAULTCODE_DROPDOWN";
        public const string TECH_FAULT_DROPDOWN = "TECH_FAULT_DROPDOWN";
        public const string TRADE_PRICELIST_DROPDOWN = "TRADE_PRICELIST_DROPDOWN";
        public const string FGAS_ORIGIN_TYPE_DROPDOWN = "FGAS_ORIGIN_TYPE_DROPDOWN";
        public const string FGAS_DESTINATION_TYPE_DROPDOWN = "FGAS_DESTINATION_TYPE_DROPDOWN";
        public const string CYLINDER_DROPDOWN = "CYLINDER_DROPDOWN";
        public const string FGAS_TRANSACTIONTYPE_DROPDOWN = "FGAS_TRANSACTIONTYPE_DROPDOWN";
        public const string FGAS_TRANSACTIONGROUPINGTYPE_DROPDOWN = "FGAS_TRANSACTIONGROUPINGTYPE_DROPDOWN";
        public const string VEHICLE_SELECT_BUTTON = "VEHICLE_SELECT_BUTTON";
        public const string CYLINDER_SELECT_BUTTON = "CYLINDER_SELECT_BUTTON";
        public const string REFRIGERANT_SYSTEM_SELECT_BUTTON = "REFRIGERANT_SYSTEM_SELECT_BUTTON";
        public const string FGAS_REFRIGERANT_DROPDOWN = "FGAS_REFRIGERANT_DROPDOWN";

        public const string VEHICLE_TYPE_DROPDOWN = "VEHICLE_TYPE_DROPDOWN";
        public const string VEHICLE_FUELTYPE_DROPDOWN = "VEHICLE_FUELTYPE_DROPDOWN";
        public const string VEHICLE_PURCHASETYPE_DROPDOWN = "VEHICLE_PURCHASETYPE_DROPDOWN";
        public const string STAFF_DEPT_DROPDOWN = "STAFF_DEPT_DROPDOWN";
        public const string STAFF_ABSENTTYPE_DROPDOWN = "STAFF_ABSENTTYPE_DROPDOWN";
        public const string QUALIFICATION_DROPDOWN = "QUALIFICATION_DROPDOWN";
        public const string RATE_LABEL_DROPDOWN = "RATE_LABEL_DROPDOWN";
        public const string QUALIFICATION_ITEM_TYPE_DROPDOWN = "QUALIFICATION_ITEM_TYPE_DROPDOWN";
        public const string QUALIFICATION_REGULATION_DROPDOWN = "QUALIFICATION_REGULATION_DROPDOWN";

        public const string CONTRACT_LEVEL_DROPDOWN = "CONTRACT_LEVEL_DROPDOWN";
        public const string CONTRACT_TYPE_DROPDOWN = "CONTRACT_TYPE_DROPDOWN";
        public const string VEHICLE_RECORD_ACTION_DROPDOWN = "VEHICLE_RECORD_ACTION_DROPDOWN";
        public const string JOB_ACTION_LISTS_DROPDOWN = "JOB_ACTION_LISTS_DROPDOWN";
        public const string EQUIPMENTACTIONLISTLINK_ACTION_LISTS_DROPDOWN = "EQUIPMENTACTIONLISTLINK_ACTION_LISTS_DROPDOWN";
        public const string QUOTE_ACTION_LISTS_DROPDOWN = "QUOTE_ACTION_LISTS_DROPDOWN";
        public const string PROJECT_ACTION_LISTS_DROPDOWN = "PROJECT_ACTION_LISTS_DROPDOWN";
        public const string CYLINDER_TYPE_DROPDOWN = "CYLINDER_TYPE_DROPDOWN";
        public const string SYSTEM_ACTION_LISTS_DROPDOWN = "SYSTEM_ACTION_LISTS_DROPDOWN";

        public const string TICKET_STATUS_DROPDOWN = "TICKET_STATUS_DROPDOWN";
        public const string TICKET_TYPE_DROPDOWN = "TICKET_TYPE_DROPDOWN";
        public const string TICKET_COMPONENT_DROPDOWN = "TICKET_COMPONENT_DROPDOWN";
        public const string TICKET_TEAM_DROPDOWN = "TICKET_TEAM_DROPDOWN";
        public const string TICKET_PRODUCT_DROPDOWN = "TICKET_PRODUCT_DROPDOWN";
        public const string TICKET_PRIORITY_DROPDOWN = "TICKET_PRIORITY_DROPDOWN";
        public const string TICKET_RESOLUTION_DROPDOWN = "TICKET_RESOLUTION_DROPDOWN";

        public const string COMPANY_RECORDTYPE_DROPDOWN = "COMPANY_RECORDTYPE_DROPDOWN";

        public const string SLA_SELECT_BUTTON = "SLA_SELECT_BUTTON";
        public const string CERTIFICATE_SHORTCODE_SELECT_BUTTON = "CERTIFICATE_SHORTCODE_SELECT_BUTTON";

        public const string CONTACT_TYPE_DROPDOWN = "CONTACT_TYPE_DROPDOWN";
        public const string COUNTRY_CODE_DROPDOWN = "COUNTRY_CODE_DROPDOWN";

        /// <summary>
        /// Tells a caller which kind of ID the remote search field column holds; NotSpecified is
        /// the first member and so the enum's default value.
        /// </summary>
        public enum eRemoteSearchFieldIDType
        {
            NotSpecified,
            UserID,
            ContactID
        }
        #endregion 
        /// <summary>
        /// Base default is the empty string, meaning no customer remote search field; subclasses
        /// override it to name one.
        /// </summary>
        public virtual string CustomerRemoteSearchField
        {
            get { return ""; }
        }

        /// <summary>
        /// Pairs a column name with the kind of ID it holds; the base returns null, so callers must
        /// check for null before reading Item1 or Item2.
        /// </summary>
        public virtual Tuple<string, eRemoteSearchFieldIDType> GetSalesRemoteSearchField()
        {
            return null;
        }

        /// <summary>
        /// Same contract as GetSalesRemoteSearchField but for the engineer column; null in the base
        /// means there is none.
        /// </summary>
        public virtual Tuple<string, eRemoteSearchFieldIDType> GetEngineerRemoteSearchField()
        {
            return null;
        }

        /// <summary>
        /// Unlike CustomerRemoteSearchField, which returns "", this base default is null, so
        /// callers test it differently.
        /// </summary>
        public virtual string GetSiteRemoteSearchField()
        {
            return null;
        }

        /// <summary>
        /// Sets UnprocessedFieldDescriptor to the first descriptor whose fieldSpec equals the
        /// item's Field and returns the same item so the call can be chained; List.Find gives null
        /// when nothing matches, which overwrites any earlier descriptor with null.
        /// </summary>
        protected TSearchCriteriaItem BuildCriteriaItemWithFieldDescriptor(
            TSearchCriteriaItem searchItem,
            List<TFieldDescriptor> fieldDescriptorList)
        {
            searchItem.UnprocessedFieldDescriptor =
                fieldDescriptorList.Find(o => o.fieldSpec == searchItem.Field);
            return searchItem;
        }

        /// <summary>
        /// Base default is null, meaning no predefined search; subclasses override it to return
        /// one.
        /// </summary>
        public virtual TSearchCriteriaGroup GetDefaultSearch()
        {
            return null;
        }

        /// <summary>
        /// Values come from bool.ToString(), so they are "True" and "False", which bool.Parse reads
        /// back.
        /// </summary>
        private static List<DropDownValue> GetBooleans()
        {
            return new List<DropDownValue>
                {
                    new DropDownValue("Yes", true.ToString()),
                    new DropDownValue("No", false.ToString())
                };
        }

        /// <summary>
        /// Value is the action list ID as text and Desc is its description, for the module group
        /// passed in; the order is whatever TActionList.GetList returns.
        /// </summary>
        private static List<DropDownValue> GetActionLists(eActionListGroups module)
        {
            return TActionList.GetList(module, true).ConvertAll(o => new DropDownValue(o.Description, o.ID.ToString()));
        }

        /// <summary>
        /// The values are upper-case words, "PERSON" and "COMPANY", not the displayed text.
        /// </summary>
        private static List<DropDownValue> GetCompanyRecordTypes()
        {
            return new List<DropDownValue>
            {
                new DropDownValue("Person", "PERSON"),
                new DropDownValue("Company", "COMPANY")
            };
        }

        /// <summary>
        /// Sorts the owner company's contacts in place by DisplayName with an ordinal comparison,
        /// so upper-case letters come before lower-case ones ("Zed" before "adam"), then maps each
        /// contact to name and ID.
        /// </summary>
        private static List<DropDownValue> GetStaffMembers()
        {
            var contacts = new TOwnerCompany().Contacts;
            contacts.Sort((a, b) => String.Compare(a.DisplayName, b.DisplayName, StringComparison.Ordinal));
            return contacts.Select(c => new DropDownValue(c.DisplayName, c.ID.ToString())).ToList();
        }

        /// <summary>
        /// The displayed "Not Used" maps to the value "NotUsed", without the space.
        /// </summary>
        private static List<DropDownValue> GetCertificateUsedTypes()
        {
            return new List<DropDownValue>
                {
                    new DropDownValue("All", "All"),
                    new DropDownValue("Used", "Used"),
                    new DropDownValue("Not Used", "NotUsed")
                };
        }

        /// <summary>
        /// Builds the same list as GetStaffMembers, but string.CompareTo sorts by the current
        /// culture, so names that differ in case can come out in a different order.
        /// </summary>
        private static List<DropDownValue> GetAccountManagers()
        {
            var contacts = new TOwnerCompany().Contacts;
            contacts.Sort((a, b) => a.DisplayName.CompareTo(b.DisplayName));
            return contacts.Select(c => new DropDownValue(c.DisplayName, c.ID.ToString())).ToList();
        }

        /// <summary>
        /// Inserts a space before each ASCII capital after the first character, e.g. "PhoneCall"
        /// becomes "Phone Call"; runs of capitals are split letter by letter ("ABc" becomes "A
        /// Bc"), which is why "URL" is returned unchanged instead of "U R L".
        /// </summary>
        private static string FormatEnum(string input)
        {
            if (input == "URL")
                return input;
            var result = "";
            var first = true;
            // The first character never gets a space even when it is a capital, so the result
            // never starts with a blank.
            foreach (var chr in input)
            {
                if (!first && chr >= 'A' && chr <= 'Z')
                {
                    result += " " + chr;
                }
                else
                {
                    result += chr;
                }
                first = false;
            }
            return result;
        }

        /// <summary>
        /// Builds call-type entries with a spaced enum name as Desc and the numeric enum value as
        /// Value.
        /// </summary>
        private static List<DropDownValue> GetCallTypes()
        {
            var callTypeValues = new List<DropDownValue>();
            var names = Enum.GetNames(typeof(TCall.eCallType));
            var values = Enum.GetValues(typeof(TCall.eCallType));
            // Enum.GetNames and Enum.GetValues return members in the same order, so index i pairs
            // each name with its own value.
            for (var i = names.GetLowerBound(0); i <= names.GetUpperBound(0); i++)
            {
                var desc = FormatEnum((string)names.GetValue(i));
                // The unboxing cast to int requires TCall.eCallType to have int as its underlying
                // type; another underlying type would throw InvalidCastException here.
                var value = (int)values.GetValue(i);
                var dropdown = new DropDownValue(desc, value.ToString());
                callTypeValues.Add(dropdown);
            }
            return callTypeValues;
        }

        /// <summary>
        /// Unlike GetCallTypes, the value is the raw enum name (e.g. "PhoneCall") rather than a
        /// number, while Desc is the spaced form.
        /// </summary>
        private static List<DropDownValue> GetCommsTypes()
        {
            var commsTypes = new List<DropDownValue>();
            var names = Enum.GetNames(typeof(eContactMethod));
            for (var i = names.GetLowerBound(0); i <= names.GetUpperBound(0); i++)
            {
                var desc = FormatEnum((string)names.GetValue(i));
                // The test runs on the formatted text, which for a single word like "Unknown"
                // equals the raw name, so that member is left out of the list.
                if (desc != "Unknown")
                {
                    var value = (string)names.GetValue(i);
                    var dropdown = new DropDownValue(desc, value);
                    commsTypes.Add(dropdown);
                }
            }
            return commsTypes;
        }

        /// <summary>
        /// Lists the children of the internal "Communication Type" classification, with each
        /// child's ID as the value.
        /// </summary>
        public static List<DropDownValue> GetCommsClassificationTypes()
        {
            var dropDownValues = new List<DropDownValue>();
            dropDownValues.AddRange(GetInternalClassifications("Communication Type"));
            return dropDownValues;
        }

        /// <summary>
        /// Sorts the categories in place by Description with a culture comparison before mapping
        /// them to description and ID pairs.
        /// </summary>
        private static List<DropDownValue> GetProductCategories()
        {
            var categories = TProductCategory.GetList();
            categories.Sort((a, b) => a.Description.CompareTo(b.Description));
            return categories.Select(c => new DropDownValue(c.Description, c.ID.ToString())).ToList();
        }

        /// <summary>
        /// Unlike GetStaffMembers, this sorts after mapping, on Desc, with an ordinal comparison.
        /// </summary>
        private static List<DropDownValue> GetUsers()
        {
            var dropDowns = TUser.GetList()
                .Select(user => new DropDownValue(user.DisplayName, user.ID.ToString())).ToList();
            dropDowns.Sort((a, b) => string.Compare(a.Desc, b.Desc, StringComparison.Ordinal));
            return dropDowns;
        }

        /// <summary>
        /// Each distinct reason string is used both as the text shown and as the value.
        /// </summary>
        private static List<DropDownValue> GetSAReasons()
        {
            return TStockAllocation.GetListOfUniqueReasons().Select(s => new DropDownValue(s, s)).ToList();
        }

        /// <summary>
        /// Fixed pair whose displayed text and value are the same, "IN" and "OUT".
        /// </summary>
        private static List<DropDownValue> GetSADirections()
        {
            return new List<DropDownValue>
                {
                    new DropDownValue("IN", "IN"),
                    new DropDownValue("OUT", "OUT")
                };
        }

        /// <summary>
        /// Displayed labels are plural words while values are upper-case singular codes, e.g.
        /// "Materials" maps to "MATERIAL".
        /// </summary>
        public static List<DropDownValue> GetJobItemTypes()
        {
            return new List<DropDownValue>
                {
                    new DropDownValue("Materials", "MATERIAL"),
                    new DropDownValue("Times", "TIME"),
                    new DropDownValue("Misc", "MISC")
                };
        }

        public static List<DropDownValue> GetQualificationRegulations()
        {
            var dropdowns = new List<DropDownValue>();
            var items = TQualificationRegulation
                .GetList()
                .FindAll(o => !o.ArchivedOrDeleted);
            items.Sort((a, b) => a.Description.CompareTo(b.Description));
            foreach (var item in items)
            {
                dropdowns.Add(new DropDownValue(((string.IsNullOrEmpty(item.URL))
                                                    ? item.Description
                                                    : item.Description + " (" + item.URL + ")"), item.ID.ToString()));
            }
            return dropdowns;
        }

        /// <summary>
        /// The values are the contact and company table names taken from DatabaseTableName, not
        /// numeric IDs.
        /// </summary>
        public static List<DropDownValue> GetQualificationItemTypes()
        {
            return new List<DropDownValue>
                {
                    new DropDownValue("Engineer", TContact.DatabaseTableName),
                    new DropDownValue("Supplier", TCompany.DatabaseTableName)
                };
        }

        /// <summary>
        /// Joins the children of four internal classifications in this fixed order without sorting;
        /// entries with the same description in different groups stay apart through their IDs.
        /// </summary>
        public static List<DropDownValue> GetRateLabels()
        {
            var dropDownValues = new List<DropDownValue>();
            dropDownValues.AddRange(GetInternalClassifications("Work Rate Classification 1e895787-77aa-4009-a388-2b898c57519f"));
            dropDownValues.AddRange(GetInternalClassifications("Travel Rate Classification d283c01a-1620-44c4-a43e-7768e7a49c57"));
            dropDownValues.AddRange(GetInternalClassifications("Mileage Rate Classification 031f2cea-bfab-4500-b1e9-ae006ccc9410"));
            dropDownValues.AddRange(GetInternalClassifications("Callout Classification 5155deef-ce22-48a6-9872-30637da3b690"));
            return dropDownValues;
        }

        /// <summary>
        /// The value is the country's Code rather than an ID.
        /// </summary>
        public static List<DropDownValue> GetCountrysDropDowns()
        {
            return TCountry.GetList().ConvertAll(o => new DropDownValue(o.Description, o.Code.ToString()));
        }

        /// <summary>
        /// Keeps the order the XQualification list query returns; the value is each qualification's
        /// ID and the text is its Title.
        /// </summary>
        public static List<DropDownValue> GetQualifications()
        {
            var dropdowns = new List<DropDownValue>();
            var items = new XQualification().GetList<XQualification>(new List<string> { "Title" }, null, "", null);
            foreach (var item in items)
            {
                dropdowns.Add(new DropDownValue(item.Title, item.ID.ToString()));
            }
            return dropdowns;
        }

        /// <summary>
        /// Desc is the raw enum member name with no spacing, and Value is its integer value as
        /// text.
        /// </summary>
        public static List<DropDownValue> GetFGasTransactionTypes()
        {
            var dropDowns = new List<DropDownValue>();

            var enumvals = (TRefrigerentAllocation.eTransactionType[])Enum.GetValues(typeof(TRefrigerentAllocation.eTransactionType));
            foreach (var type in enumvals)
            {
                dropDowns.Add(new DropDownValue(type.ToString(), ((int)type).ToString()));
            }
            return dropDowns;
        }

        public static List<DropDownValue> GetFGasRefrigerants()
        {
            return TRefrigerentType.GetList().ConvertAll(o => new DropDownValue(o.Description, o.ID.ToString()));
        }

        /// <summary>
        /// Same order and values as GetFGasTransactionTypes, but Desc gets spaces inserted before
        /// capitals, e.g. "AbcDef" becomes "Abc Def".
        /// </summary>
        public static List<DropDownValue> GetFGasTransactionGroupingTypes()
        {
            var dropDowns = new List<DropDownValue>();

            var enumvals = (TRefrigerentAllocation.eTransactionGroupingType[])Enum.GetValues(typeof(TRefrigerentAllocation.eTransactionGroupingType));
            foreach (var type in enumvals)
            {
                var description = new System.Text.StringBuilder();
                foreach (var ch in type.ToString())
                {
                    var chString = ch.ToString();
                    // The length check keeps a space off the front; unlike FormatEnum there is no
                    // "URL" exception, so a run of capitals is split letter by letter.
                    description.Append(((description.Length > 0) && (ch >= 'A' && ch <= 'Z'))
                        ? " " + chString
                        : chString);
                }
                dropDowns.Add(new DropDownValue(description.ToString(), ((int)type).ToString()));
            }
            return dropDowns;
        }

        /// <summary>
        /// Lists every cylinder in the order TCylinder.GetList returns, with no filter or sort.
        /// </summary>
        public static List<DropDownValue> GetCylinders()
        {
            var dropDowns = new List<DropDownValue>();

            var cylinders = TCylinder.GetList();
            foreach (var cylinder in cylinders)
            {
                dropDowns.Add(new DropDownValue(cylinder.Description, cylinder.ID.ToString()));
            }
            return dropDowns;
        }

        /// <summary>
        /// The values are table names, so a chosen origin names the table an origin record comes
        /// from.
        /// </summary>
        public static List<DropDownValue> GetFGasOrigin()
        {
            return new List<DropDownValue>
                {
                    new DropDownValue("Supplier", TCompany.DatabaseTableName),
                    new DropDownValue("Cylinder", TCylinder.DatabaseTableName),
                    new DropDownValue("System", TRefrigerentSystem.DatabaseTableName)
                };
        }

        /// <summary>
        /// Returns the same three choices as GetFGasOrigin, built as a separate list.
        /// </summary>
        public static List<DropDownValue> GetFGasDest()
        {
            return new List<DropDownValue>
                {
                    new DropDownValue("Supplier", TCompany.DatabaseTableName),
                    new DropDownValue("Cylinder", TCylinder.DatabaseTableName),
                    new DropDownValue("System", TRefrigerentSystem.DatabaseTableName)
                };
        }

        /// <summary>
        /// Drops archived or deleted trade price lists but keeps the order GetList returns.
        /// </summary>
        public static List<DropDownValue> GetTradePriceLists()
        {
            var dropDowns = new List<DropDownValue>();

            var lists = TProductPricesTradeDescription.GetList().FindAll(o => !o.ArchivedOrDeleted);
            foreach (var list in lists)
            {
                dropDowns.Add(new DropDownValue(list.Description, list.ID.ToString()));
            }

            return dropDowns;
        }

        // Returns the owner company's engineers followed by subcontractor engineers. Subcontractor engineer names
        // have their company name appended.
        private static List<DropDownValue> GetEngineers()
        {
            // The one owner company instance serves both for its contacts and for the ID used
            // below to keep it out of the subcontractor list.
            var ownerCo = new TOwnerCompany();
            var results = ownerCo.Contacts
                .FindAll(o => o.Engineer)
                .Select(contact => new EngineerContainer(contact))
                .ToList();

            // Skipping the owner company here stops its engineers appearing a second time with a
            // company suffix; each remaining company's engineer contacts are paired with that
            // company.
            var companyDetails = TCompany.GetSubContractorsWithEngineers();
            results.AddRange(companyDetails
                .Where(company => !(company.ID == ownerCo.ID))
                .SelectMany(company => company.Contacts, (company, contact) => new { company, contact })
                .Where(a => a.contact.Engineer)
                .Select(a => new EngineerContainer(a.contact, a.company)));
            // With the A/B prefix from Sort, "AZed" sorts before "BAdam (Co)", and within each
            // group names follow ordinal order; the value is the contact ID as text.
            results.Sort((a, b) => string.Compare(a.Sort, b.Sort, StringComparison.Ordinal));
            return results.Select(engineerContainer => new DropDownValue(engineerContainer.Description, engineerContainer.ContactID.ToString())).ToList();
        }

        /// <summary>
        /// Maps each sales process from TSalesProcess.GetList(true) to its description and ID, in
        /// the returned order.
        /// </summary>
        private static List<DropDownValue> GetSalesProcesses()
        {
            return TSalesProcess.GetList(true).Select(al => new DropDownValue(al.Description, al.ID.ToString())).ToList();
        }

        /// <summary>
        /// Uses each enum member name as both Desc and Value, so the stored value is the name, not
        /// the number.
        /// </summary>
        private static List<DropDownValue> GetEnumValues(Type enumType)
        {
            return Enum.GetNames(enumType).Select(o => new DropDownValue(o, o)).ToList();
        }

        /// <summary>
        /// Desc is the member name and Value its integer as text; the unboxing cast to int throws
        /// InvalidCastException if T's underlying type is not int.
        /// </summary>
        private static List<DropDownValue> GetEnumIntValues<T>()
        {
            return  Enum.GetValues(typeof(T)).Cast<object>().ToList().ConvertAll(o => new DropDownValue(o.ToString(), ((int)o).ToString()));
        }
        
        /// <summary>
        /// Lists the child classifications under the given internal classification name, with each
        /// child's ID as the value; the name must match the stored classification text exactly.
        /// </summary>
        private static List<DropDownValue> GetInternalClassifications(string internalClassificationName)
        {
            return TClassification.GetChildList(internalClassificationName).Select(classification => new DropDownValue(classification.Description, classification.ID.ToString())).ToList();
        }

        /// <summary>
        /// The values come from the enum member names, so they read "NonStock", "Stock" and
        /// "Service".
        /// </summary>
        private static List<DropDownValue> GetProductTypes()
        {
            return new List<DropDownValue>
                {
                    new DropDownValue("Non Stock", TProduct.eProductType.NonStock.ToString()),
                    new DropDownValue("Stock", TProduct.eProductType.Stock.ToString()),
                    new DropDownValue("Service", TProduct.eProductType.Service.ToString())
                };
        }

        /// <summary>
        /// Orders by product, then by component within it, and labels each entry "Product -&gt;
        /// Component" with the component ID as the value.
        /// </summary>
        private static List<DropDownValue> GetTicketComponents()
        {
            return TTicketProductComponent.GetList().OrderBy(o => o.ProductDescription).ThenBy(o => o.Description).
                                          ToList().ConvertAll(o => new DropDownValue(o.ProductDescription + " -> " + o.Description, o.ID.ToString()));
        }
        /// <summary>
        /// Ticket products are ordered by description, with the ID as the value.
        /// </summary>
        private static List<DropDownValue> GetTicketProducts()
        {
            return TTicketProduct.GetList().OrderBy(o => o.Description).ToList().ConvertAll(o => new DropDownValue(o.Description, o.ID.ToString()));
        }

        /// <summary>
        /// Shortcut that never adds the null entry.
        /// </summary>
        public static List<DropDownValue> GetDropDownValues(string dropDownSpec)
        {
            return GetDropDownValues(dropDownSpec, false);
        }

        /// <summary>
        /// Dispatches on the key to build a fresh option list and optionally puts a null-valued
        /// entry first; a key with no case gives an empty list rather than an error.
        /// </summary>
        public static List<DropDownValue> GetDropDownValues(string dropDownSpec, bool addNullOption)
        {
            var dropdowns = new List<DropDownValue>();
            // C# string switches compare ordinally and are case-sensitive, so the key must match a
            // constant's value exactly; a null key goes to the default branch.
            switch (dropDownSpec)
            {
                case CERTIFICATE_USED_DROPDOWN:
                    dropdowns = GetCertificateUsedTypes();
                    break;
                case BOOLEAN_YESNO_DROPDOWN:
                    dropdowns = GetBooleans();
                    break;
                case ACCOUNT_MANAGER_DROPDOWN:
                    dropdowns = GetAccountManagers();
                    break;
                case CALL_TYPE_DROPDOWN:
                    dropdowns = GetCallTypes();
                    break;
                case COMMUNICATION_TYPE_DROPDOWN:
                    dropdowns = GetCommsTypes();
                    break;
                case COMMUNICATION_TYPE_CLASSIFICATION_DROPDOWN:
                    dropdowns = GetCommsClassificationTypes();
                    break;
                case STAFF_MEMBERS_DROPDOWN:
                    dropdowns = GetStaffMembers();
                    break;
                case PRODUCT_CATEGORY_DROPDOWN:
                    dropdowns = GetProductCategories();
                    break;
                case PRODUCT_TYPE_DROPDOWN:
                    dropdowns = GetProductTypes();
                    break;
                case INVOICE_CATEGORY_DROPDOWN:
                    // The classification names in these cases are passed as given to GetChildList,
                    // so renaming a classification needs the text here changed to match.
                    dropdowns = GetInternalClassifications("Invoice Category");
                    break;
                case SO_CATEGORY_DROPDOWN:
                    dropdowns = GetInternalClassifications("Sales Order Category"); 
                    break;
                case JOBSHEET_CATEGORY_DROPDOWN:
                    dropdowns = GetInternalClassifications("Job Category");
                    break;
                case JOBSHEET_STATUS_DROPDOWN:
                    dropdowns = GetInternalClassifications("Job Status");
                    break;
                case JOBSHEET_ITEM_STATUS_DROPDOWN:
                    dropdowns = GetInternalClassifications("Job Item Status");
                    break;
                case JOBSHEET_FAULTCODE_DROPDOWN:
                    dropdowns = GetInternalClassifications("Job Fault Code");
                    break;
                case QUOTE_STATUS_DROPDOWN:
                    dropdowns = GetInternalClassifications("Quote Status");
                    break;
                case QUOTE_CATEGORY_DROPDOWN:
                    dropdowns = GetInternalClassifications("Quote Category");
                    break;

                case EQUIPMENT_CATEGORY_DROPDOWN:
                    dropdowns = GetInternalClassifications("Equipment Category");
                    break;
                
                case PROJECT_STATUS_DROPDOWN:
                    dropdowns = GetInternalClassifications("Project Status");
                    break;

                case PROJECT_TYPE_DROPDOWN:
                    dropdowns = GetInternalClassifications("Project Type");
                    break;

                // Incident types and priorities are enum names used as values, while the sales and
                // service ones are classification IDs.
                case INCIDENT_TYPE_DROPDOWN:
                    dropdowns = GetEnumValues(typeof(TIncidentItem.eIncidentType));
                    break;
                case SALES_INCIDENT_STATUS_DROPDOWN:
                    dropdowns = GetInternalClassifications("Sales Call Status");
                    break;
                case INCIDENT_PRIORITY_DROPDOWN:
                    dropdowns = GetEnumValues(typeof(TIncidentItem.ePriority));
                    break;
                case SALES_INCIDENT_TYPE_DROPDOWN:
                    dropdowns = GetInternalClassifications("Sales Call Type");
                    break;
                case SALES_INCIDENT_CAMPAIGN_DROPDOWN:
                    dropdowns = GetInternalClassifications("Sales Call Campaign");
                    break;
                case SALES_INCIDENT_SOURCE_DROPDOWN:
                    dropdowns = GetInternalClassifications("Sales Call Source");
                    break;
                
                case SALES_PROCESS_DROPDOWN: 
                    dropdowns = GetSalesProcesses();
                    break;

                case USER_DROPDOWN:
                    dropdowns = GetUsers();
                    break;

                case ENGINEER_DROPDOWN:
                    dropdowns = GetEngineers();
                    break;

                case STOCK_DIRECTION_DROPDOWN:
                    dropdowns = GetSADirections();
                    break;
                case STOCK_ALLOCATION_REASON_DROPDOWN:
                    dropdowns = GetSAReasons();
                    break;

                case PURCHASEORDER_CATEGORY_DROPDOWN:
                    dropdowns = GetInternalClassifications("PO Category");
                    break;

                case PURCHASEINVOICE_CATEGORY_DROPDOWN:
                    dropdowns = GetInternalClassifications("PI Category");
                    break;
                
                case FGAS_ACTION_TYPE_DROPDOWN:
                    dropdowns = GetInternalClassifications("F-Gas Action Type");
                    break;
                case ITEM_TYPE_DROPDOWN:
                    dropdowns = GetJobItemTypes();
                    break;
                case SERVICE_INCIDENT_STATUS_DROPDOWN:
                    dropdowns = GetInternalClassifications("Service Incident Status");
                    break;
                case SERVICE_INCIDENT_PRIORITY_DROPDOWN:
                    dropdowns = GetInternalClassifications("Service Incident Priority");
                    break;
                case TECH_CATEGORY_DROPDOWN:
                    dropdowns = GetInternalClassifications("TechIncident Category");
                    break;
                case TECH_STATUS_DROPDOWN:
                    dropdowns = GetInternalClassifications("Tech Incident Status");
                    break;
                case TECH_FAULTCODE_DROPDOWN:
                    dropdowns = GetInternalClassifications("Tech Incident Fault Code");
                    break;
                case TECH_FAULT_DROPDOWN:
                    dropdowns = GetInternalClassifications("Tech Incident Fault");
                    break;
                case TRADE_PRICELIST_DROPDOWN:
                    dropdowns = GetTradePriceLists();
                    break;
                case FGAS_ORIGIN_TYPE_DROPDOWN:
                    dropdowns = GetFGasOrigin();
                    break;
                case FGAS_DESTINATION_TYPE_DROPDOWN:
                    dropdowns = GetFGasDest();
                    break;
                case CYLINDER_DROPDOWN:
                    dropdowns = GetCylinders();
                    break;
                case FGAS_TRANSACTIONTYPE_DROPDOWN:
                    dropdowns = GetFGasTransactionTypes();
                    break;
                case FGAS_TRANSACTIONGROUPINGTYPE_DROPDOWN:
                    dropdowns = GetFGasTransactionGroupingTypes();
                    break;
                case FGAS_REFRIGERANT_DROPDOWN:
                    dropdowns = GetFGasRefrigerants();
                    break;
                case VEHICLE_TYPE_DROPDOWN:
                    dropdowns = GetInternalClassifications("Vehicle Category");
                    break;
                case VEHICLE_FUELTYPE_DROPDOWN:
                    dropdowns = GetInternalClassifications("Fuel Type");
                    break;
                case VEHICLE_PURCHASETYPE_DROPDOWN:
                    dropdowns = GetInternalClassifications("Vehicle Purchase Type");
                    break;
                case STAFF_DEPT_DROPDOWN:
                    dropdowns = GetInternalClassifications("Staff Department");
                    break;
                case STAFF_ABSENTTYPE_DROPDOWN:
                    dropdowns = GetEnumValues(typeof(TStaffAbsent.eAbsentType));
                    break;
                case QUALIFICATION_DROPDOWN:
                    dropdowns = GetQualifications();
                    break;
                case RATE_LABEL_DROPDOWN:
                    dropdowns = GetRateLabels();
                    break;
                case QUALIFICATION_ITEM_TYPE_DROPDOWN:
                    dropdowns = GetQualificationItemTypes();
                    break;
                case QUALIFICATION_REGULATION_DROPDOWN:
                    dropdowns = GetQualificationRegulations();
                    break;
                case CONTRACT_LEVEL_DROPDOWN:
                    dropdowns = GetInternalClassifications("Contract Level");
                    break;
                case CONTRACT_TYPE_DROPDOWN:
                    dropdowns = GetInternalClassifications("Contract Type");
                    break;
                case VEHICLE_RECORD_ACTION_DROPDOWN:
                    dropdowns = GetInternalClassifications("Vehicle record action type");
                    break;
                case TECH_GROUP_ASSIGNMENT_DROPDOWN:
                    dropdowns = GetInternalClassifications("Tech Incident Dept");
                    break;
                case COMPANY_RECORDTYPE_DROPDOWN:
                    dropdowns = GetCompanyRecordTypes();
                    break;
                case JOB_ACTION_LISTS_DROPDOWN:
                    dropdowns = GetActionLists(eActionListGroups.JobSheets);
                    break;
                case EQUIPMENTACTIONLISTLINK_ACTION_LISTS_DROPDOWN:
                    dropdowns = GetActionLists(eActionListGroups.EquipmentActionListLink);
                    break;
                case QUOTE_ACTION_LISTS_DROPDOWN:
                    dropdowns = GetActionLists(eActionListGroups.Quotes);
                    break;
                case PROJECT_ACTION_LISTS_DROPDOWN:
                    dropdowns = GetActionLists(eActionListGroups.Projects);
                    break;
                case CYLINDER_TYPE_DROPDOWN:
                    // Cylinder types use integer values, unlike INCIDENT_TYPE_DROPDOWN and
                    // STAFF_ABSENTTYPE_DROPDOWN, which use enum names.
                    dropdowns = GetEnumIntValues<TCylinder.eCylinderType>();
                    break;
                case SYSTEM_ACTION_LISTS_DROPDOWN:
                    dropdowns = GetActionLists(eActionListGroups.RefrigerantSystems);
                    break;
                case TICKET_STATUS_DROPDOWN:
                    dropdowns = GetInternalClassifications("Ticket Status");
                    break;
                case TICKET_TYPE_DROPDOWN:
                    dropdowns = GetInternalClassifications("Ticket Type");
                    break;
                case TICKET_TEAM_DROPDOWN:
                    dropdowns = GetInternalClassifications("Ticket Team");
                    break;
                case TICKET_COMPONENT_DROPDOWN:
                    dropdowns = GetTicketComponents();
                    break;
                case TICKET_PRODUCT_DROPDOWN:
                    dropdowns = GetTicketProducts();
                    break;
                case TICKET_PRIORITY_DROPDOWN:
                    dropdowns = GetInternalClassifications("Ticket Priority");
                    break;
                case TICKET_RESOLUTION_DROPDOWN:
                    dropdowns = GetInternalClassifications("Ticket Resolution");
                    break;
                case CONTACT_TYPE_DROPDOWN:
                    dropdowns = GetInternalClassifications("Contact Type");
                    break;
                case COUNTRY_CODE_DROPDOWN:
                    dropdowns = GetCountrysDropDowns();
                    break;
                // An unknown or null key falls through to an empty list.
                default:
                    dropdowns = new List<DropDownValue>();
                    break;
            }

            if (addNullOption)
            {
                if (dropDownSpec == BOOLEAN_YESNO_DROPDOWN)
                    dropdowns.Insert(0, new DropDownValue("<not set>", null));
                else
                    dropdowns.Insert(0, new DropDownValue("<none>", null));
            }

            return dropdowns;
        }
    }
}
