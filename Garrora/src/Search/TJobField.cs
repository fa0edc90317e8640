/*
 * Each searchable job field is one compile-time constant string that joins a label with its data
 * type in brackets, a table alias, a column name and, when present, a picker control name or a
 * plain-text marker, with a Seperators value before each part. A GarroraCanFilter attribute on a
 * constant makes it a filter, and its arguments set the filter's options. Nested classes hold the
 * fields whose column lives on a related table rather than on the job row. The remote search
 * members return some of these strings so a search can be scoped to a customer, an engineer, a
 * salesperson or a site. Because these are const, C# compiles their values into every assembly
 * that reads them, so a change here reaches a caller only once that caller is rebuilt.
 */
using Garrora.Data;
using Garrora.Search;
using Core;
using System;
using System.Linq;

namespace Garrora.Search
{
    /// <summary>
    /// Searchable fields for jobs. The nested classes group fields by the related table, whose
    /// alias the job search uses to pick joins.
    /// </summary>
    public class TJobField : TSearchableFieldClass
    {
        /* Tables used by this class*/
        public const string jobTable = "Job";

        /// <summary>
        /// Private aliases are used only within this class to build field strings.
        /// </summary>
        private const string jobContactTable = "_STAFF_" + "Contact";
        /// <summary>
        /// Unlike most of the aliases below, the prefix is written here as a literal rather than
        /// taken from a shared base constant, so renaming the prefix means editing this string by
        /// hand.
        /// </summary>
        private const string SLATable = "_ServiceLevelAgreement_" + "ServiceLevelAgreementInstance";
        /// <summary>
        /// Each alias is a shared prefix plus a table name. A field works only when the search that
        /// runs it joins a table under exactly this alias, because the string names the alias
        /// directly.
        /// </summary>
        private const string jobCompanyTable = COMPANY + "Company";
        /// <summary>
        /// The equipment link alias is used by JobEquipment.EquipmentID, and the equipment alias on
        /// the next line by the Equipment fields. They are two aliases, so filters on the link and
        /// on the equipment record refer to different joined tables.
        /// </summary>
        private const string jobEquipmentTable = JOBEQUIPMENT + "EquipmentLink";
        private const string equipmentTable = EQUIPMENT + "Equipment";
        private const string jobEngineerTable = ENGINEERPLANNING + "EngineerPlanning";
        private const string companyAddressTable = COMPANYADDRESS + "Address";
        private const string jobItemsTable = JOBITEM + "JobItem";
        /// <summary>
        /// Used by the LocationAddress fields and by GetSiteRemoteSearchField, so both build
        /// strings that point at this one alias.
        /// </summary>
        private const string locationAddressTable = LOCATIONADDRESS + "Address";
        /// <summary>
        /// Public aliases can be referred to from outside this class.
        /// </summary>
        public const string jobClassificationTable = JOB_CLASSIFICATION_SHORTNAME + "Classification";
        /// <summary>
        /// Public so that other classes can build fields that point at the same link alias. The
        /// link rows hold the free values read by the four ClassificationLinkValue fields.
        /// </summary>
        public const string jobClassificationLinkTable = JOBCLASSIFICATIONLINK + "ClassificationLink";
        /// <summary>
        /// Private and used only by Notes.NotesText.
        /// </summary>
        private const string NoteTable = NOTE_SHORTNAME + "Note";
        /// <summary>
        /// Uses the same Classification table as jobClassificationTable but under a different
        /// prefix. Status filters and job classification filters therefore refer to separate
        /// aliases and do not share one joined row.
        /// </summary>
        public const string statusClassificationTable = STATUS_SHORTNAME + "Classification";
        /// <summary>
        /// Customer classifications get their own prefixes for the table and its link, so they stay
        /// apart from the job sheet classification aliases above.
        /// </summary>
        public const string customerClassificationTable = COMPANY_CLASSIFICATION_SHORTNAME + "Classification";
        public const string customerClassificationLinkTable = COMPANY_CLASSIFICATIONLINK_SHORTNAME + "ClassificationLink";

        /// <summary>
        /// Read only by the Invoice nested class.
        /// </summary>
        public const string invoiceTable = INVOICE + "Invoice";

        /* VIRTUALS - Allow for read only field placed on search grids */
        public const string VIRTUAL_INVOICED = "***VIRTUAL_INVOICED";

        /// <summary>
        /// The label is written inline and not taken from a shared description. Spelled out, the
        /// value is "Created By|(int)", the PRIMARYTABLE separator, "Job", the field-name
        /// separator, the AddedUserID column, the INPUTCONTROL separator and the user dropdown's
        /// name.
        /// </summary>
        [GarroraCanFilter]
        public const string AddedUserID = "Created By|(int)"
            + Seperators.PRIMARYTABLE + jobTable
            + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TJob.TableColumns.AddedUserID
            + Seperators.INPUTCONTROL + USER_DROPDOWN;

        /// <summary>
        /// The value is picked from the staff dropdown, whereas AddedUserID above is picked from
        /// the user dropdown, so the two filters take ids from different lists.
        /// </summary>
        [GarroraCanFilter]
        public const string ResponsibleContactID = Description_RESPONSIBLE_CONTACT
            + Seperators.PRIMARYTABLE + jobTable
            + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TJob.TableColumns.ResponsibleContactID
            + Seperators.INPUTCONTROL + STAFF_MEMBERS_DROPDOWN;

        /// <summary>
        /// Same shared ID label as the engineer booking ID below; the table differs.
        /// </summary>
        [GarroraCanFilter(false,true)]
        public const string ID = Description_ID
            + Seperators.PRIMARYTABLE + jobTable
            + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TJob.TableColumns.ID;

        /// <summary>
        /// No INPUTCONTROL part follows the column, so this field names no picker control.
        /// </summary>
        [GarroraCanFilter]
        public const string JobNo = Description_JOB_NUMBER
            + Seperators.PRIMARYTABLE + jobTable
            + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TJob.TableColumns.JobNumber;

        [GarroraCanFilter]
        public const string Prefix = Description_PREFIX
            + Seperators.PRIMARYTABLE + jobTable
            + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TJob.TableColumns.Prefix;

        /// <summary>
        /// The same OrderRef column is labelled with Description_CUSTOMER_REF here but with
        /// Description_ORDER_REF in TJobItemField.TJob, so the two classes show different labels
        /// for one column.
        /// </summary>
        [GarroraCanFilter]
        public const string OrderRef = Description_CUSTOMER_REF
            + Seperators.PRIMARYTABLE + jobTable
            + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TJob.TableColumns.OrderRef;

        /// <summary>
        /// Our own reference, kept apart from the customer's OrderRef above.
        /// </summary>
        [GarroraCanFilter]
        public const string JobRef = Description_OUR_REF
            + Seperators.PRIMARYTABLE + jobTable
            + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TJob.TableColumns.JobRef;

        [GarroraCanFilter]
        public const string Title = Description_TITLE
            + Seperators.PRIMARYTABLE + jobTable
            + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TJob.TableColumns.Title;

        /// <summary>
        /// Complete and Chargeable both use the yes/no dropdown, so each value chosen is a boolean.
        /// </summary>
        [GarroraCanFilter]
        public const string Complete = Description_COMPLETE
            + Seperators.PRIMARYTABLE + jobTable
            + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TJob.TableColumns.Complete
            + Seperators.INPUTCONTROL + BOOLEAN_YESNO_DROPDOWN;

        [GarroraCanFilter]
        public const string CompleteDate = Description_completedate
            + Seperators.PRIMARYTABLE + jobTable
            + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TJob.TableColumns.CompleteDate;

        /// <summary>
        /// These are the job's own start and end columns. JobEngineer.StartDate and EndDate read
        /// the dates on each booking row instead.
        /// </summary>
        [GarroraCanFilter]
        public const string StartDate = Description_STARTDATE
            + Seperators.PRIMARYTABLE + jobTable
            + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TJob.TableColumns.StartDate;

        [GarroraCanFilter]
        public const string EndDate = Description_ENDDATE
            + Seperators.PRIMARYTABLE + jobTable
            + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TJob.TableColumns.EndDate;

        /// <summary>
        /// The false, false arguments keep these classification id filters apart from the
        /// parent-classification ones.
        /// </summary>
        [GarroraCanFilter(false,false)]
        public const string CategoryID = Description_EngineerSiteCategory
           + Seperators.PRIMARYTABLE + jobTable
           + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TJob.TableColumns.CategoryClassificationID
           + Seperators.INPUTCONTROL + JOBSHEET_CATEGORY_DROPDOWN;

        /// <summary>
        /// Filters the status id stored on the job row itself. StatusClassification.ID reads the
        /// same id from the joined status alias.
        /// </summary>
        [GarroraCanFilter(false, false)]
        public const string StatusID = Description_EngineerSiteStatus
           + Seperators.PRIMARYTABLE + jobTable
           + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TJob.TableColumns.StatusClassificationID
           + Seperators.INPUTCONTROL + JOBSHEET_STATUS_DROPDOWN;

        /// <summary>
        /// The fault code is also a classification id on the job row, picked from its own dropdown.
        /// </summary>
        [GarroraCanFilter(false,false)]
        public const string FaultCodeID = Description_FAULT_CODE
          + Seperators.PRIMARYTABLE + jobTable
          + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TJob.TableColumns.FaultCodeClassificationID
          + Seperators.INPUTCONTROL + JOBSHEET_FAULTCODE_DROPDOWN;

        /// <summary>
        /// INPUTCONTROL comes last with no control name after it, so the control part is empty.
        /// </summary>
        [GarroraCanFilter]
        public const string CallDate = Description_CALLDATE
           + Seperators.PRIMARYTABLE + jobTable
           + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TJob.TableColumns.CallDate + Seperators.INPUTCONTROL;

        /// <summary>
        /// Carries no GarroraCanFilter attribute, so it is not among the filterable fields.
        /// </summary>
        public const string Template = Description_ISTEMPLATE
           + Seperators.PRIMARYTABLE + jobTable
           + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TJob.TableColumns.IsTemplate;

        /// <summary>
        /// Labelled Chargeable but reads the IsChargeable column.
        /// </summary>
        [GarroraCanFilter]
        public const string Chargeable = Description_CHARGEABLE
           + Seperators.PRIMARYTABLE + jobTable
           + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TJob.TableColumns.IsChargeable
           + Seperators.INPUTCONTROL + BOOLEAN_YESNO_DROPDOWN;

        /// <summary>
        /// The Description column holds the work to be done, which is why the label differs from
        /// the column name.
        /// </summary>
        [GarroraCanFilter]
        public const string WorkToBeDone = "Work to be done|(text)"
           + Seperators.PRIMARYTABLE + jobTable
           + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TJob.TableColumns.Description + Seperators.PLAINTEXT;

        /// <summary>
        /// The PLAINTEXT marker follows the column, as it does for WorkToBeDone.
        /// </summary>
        [GarroraCanFilter]
        public const string ActualWorkDonw = "Actual work done|(text)"
            + Seperators.PRIMARYTABLE + jobTable
            + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TJob.TableColumns.ActualWorkDone + Seperators.PLAINTEXT;

        /// <summary>
        /// The label "JobSheet" is shared with the four free-value fields below. They are told
        /// apart by the type in brackets, the alias and the column. This one filters
        /// ParentClassifications on the classification alias, not on the link.
        /// </summary>
        [GarroraCanFilter(true)]
        public const string ClassificationID = "JobSheet|(int)"
           + Seperators.PRIMARYTABLE + jobClassificationTable
           + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TClassification.TableColumns.ParentClassifications;

        /// <summary>
        /// The free type given to the attribute and the UserValue column named in the string go
        /// together. Each of the four fields keeps Number, Text, DateTime and YesNo paired with the
        /// matching UserValue column.
        /// </summary>
        [GarroraCanFilter(true, false, true, Garrora.Data.eClassificationFreeType.Number)]
        public const string ClassificationLinkValueNumber = "JobSheet|(decimal)"
            + Seperators.PRIMARYTABLE + jobClassificationLinkTable
            + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TClassificationLink.TableColumns.UserValueNumber;

        /// <summary>
        /// Text free values, read from the UserValueText column.
        /// </summary>
        [GarroraCanFilter(true, false, true, Garrora.Data.eClassificationFreeType.Text)]
        public const string ClassificationLinkValueText = "JobSheet|(string)"
            + Seperators.PRIMARYTABLE + jobClassificationLinkTable
            + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TClassificationLink.TableColumns.UserValueText;

        /// <summary>
        /// Date and time free values, read from the UserValueDateTime column.
        /// </summary>
        [GarroraCanFilter(true, false, true, Garrora.Data.eClassificationFreeType.DateTime)]
        public const string ClassificationLinkValueDateTime = "JobSheet|(datetime)"
            + Seperators.PRIMARYTABLE + jobClassificationLinkTable
            + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TClassificationLink.TableColumns.UserValueDateTime;

        /// <summary>
        /// Yes/no free values, read from the UserValueYesNo column.
        /// </summary>
        [GarroraCanFilter(true, false, true, Garrora.Data.eClassificationFreeType.YesNo)]
        public const string ClassificationLinkValueYesNo = "JobSheet|(bool)"
            + Seperators.PRIMARYTABLE + jobClassificationLinkTable
            + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TClassificationLink.TableColumns.UserValueYesNo;

        /// <summary>
        /// The job has three customer links: the main customer, the invoice customer and the
        /// location customer, each picked with the customer select button.
        /// </summary>
        [GarroraCanFilter]
        public const string CompanyID = Description_CustomerIDText
            + Seperators.PRIMARYTABLE + jobTable
            + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TJob.TableColumns.CompanyID
            + Seperators.INPUTCONTROL + CUSTOMER_SELECT_BUTTON;

        /// <summary>
        /// Uses the same customer select button as CompanyID and differs only in the column, so a
        /// chosen customer is matched against the invoice customer.
        /// </summary>
        [GarroraCanFilter]
        public const string InvoiceCompanyID = Description_CustomerInvoiceID
            + Seperators.PRIMARYTABLE + jobTable
            + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TJob.TableColumns.InvoiceCompanyID
            + Seperators.INPUTCONTROL + CUSTOMER_SELECT_BUTTON;

        /// <summary>
        /// Matched against the location customer column on the job row.
        /// </summary>
        [GarroraCanFilter]
        public const string LocationCompanyID = Description_CustomerLocationID
            + Seperators.PRIMARYTABLE + jobTable
            + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TJob.TableColumns.LocationCompanyID
            + Seperators.INPUTCONTROL + CUSTOMER_SELECT_BUTTON;


        // return CompanyID as the field to be used for a remote search
        public override string CustomerRemoteSearchField
        {
            // Customer scoping uses a column on the job row itself, so it needs no related table.
            get
            {
                return TJobField.CompanyID;
            }
        }

        
        /// <summary>
        /// Engineer scoping goes through the booking's ContactID, so it needs the engineer booking
        /// join.
        /// </summary>
        public override Tuple<string, eRemoteSearchFieldIDType> GetEngineerRemoteSearchField()
        {
            // JobEngineer here is the nested class below, not TJobEngineerField. The second item
            // of the tuple marks the scoping value as a contact id.
            return new Tuple<string, eRemoteSearchFieldIDType>(JobEngineer.EngineerID, eRemoteSearchFieldIDType.ContactID);
        }
        /// <summary>
        /// Sales scoping uses the customer's account manager, a contact id that needs the company
        /// join.
        /// </summary>
        public override Tuple<string, eRemoteSearchFieldIDType> GetSalesRemoteSearchField()
        {
            // Company here is the nested class below. The account manager column lives on the
            // customer alias, not on the job.
            return new Tuple<string, eRemoteSearchFieldIDType>(TJobField.Company.AccountManagerID, eRemoteSearchFieldIDType.ContactID);
        }
        
        /// <summary>
        /// Builds the same string as LocationAddress.Grouping; the two must stay in step if either
        /// changes.
        /// </summary>
        public override string GetSiteRemoteSearchField()
        {
            // All parts are constants, so the method returns the same value on every call:
            // Description_LocAdd, the PRIMARYTABLE separator, the location address alias, the
            // Grouping column, the INPUTCONTROL separator and the address select button.
            return Description_LocAdd
            + Seperators.PRIMARYTABLE + locationAddressTable
            + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TAddress.TableColumns.Grouping
            + Seperators.INPUTCONTROL + COMPANY_ADDRESS_SELECT_BUTTON;
        }


        // Nested fields are fields of the Status Classification of the TJob
        public class StatusClassification
        {
            /// <summary>
            /// These fields read the classification joined under the status alias, so a job matches
            /// by the values stored on its status record.
            /// </summary>
            [GarroraCanFilter(false,true)]
            public const string ID = Description_STATUS_ID
                + Seperators.PRIMARYTABLE + statusClassificationTable
                + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TClassification.TableColumns.ID;

            /// <summary>
            /// Filters on the status record's RemoteHideForEngineer column, not on a column of the
            /// job.
            /// </summary>
            [GarroraCanFilter(false, true)]
            public const string RemoteHideForEngineer = Description_STATUS_RemoteHideForEngineer
                + Seperators.PRIMARYTABLE + statusClassificationTable
                + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TClassification.TableColumns.RemoteHideForEngineer;

            /// <summary>
            /// Filters on the status record's RemoteHideForCustomer column.
            /// </summary>
            [GarroraCanFilter(false, true)]
            public const string RemoteHideForCustomer = Description_STATUS_RemoteHideForCustomer
                + Seperators.PRIMARYTABLE + statusClassificationTable
                + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TClassification.TableColumns.RemoteHideForCustomer;
        }

        // Nested fields are fields of the Location Address of the TJob
        public class LocationAddress
        {
            /// <summary>
            /// Grouping is picked with the company address select button. GetSiteRemoteSearchField
            /// builds the same string.
            /// </summary>
            [GarroraCanFilter]
            public const string Grouping = Description_LocAdd
                 + Seperators.PRIMARYTABLE + locationAddressTable
                 + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TAddress.TableColumns.Grouping
                 + Seperators.INPUTCONTROL + COMPANY_ADDRESS_SELECT_BUTTON;

            [GarroraCanFilter(false,true)]
            public const string ID = "Location Address ID|(int)"
                + Seperators.PRIMARYTABLE + locationAddressTable
                + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TAddress.TableColumns.ID;

            /// <summary>
            /// The label is written inline, as are those for ID and Postcode in this class, while
            /// Line1 and Line2 take shared descriptions.
            /// </summary>
            [GarroraCanFilter]
            public const string Description = "Location Address Description|(string)"
                + Seperators.PRIMARYTABLE + locationAddressTable
                + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TAddress.TableColumns.Description;

            [GarroraCanFilter]
            public const string Line1 = Description_LocAddL1
                + Seperators.PRIMARYTABLE + locationAddressTable
                + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TAddress.TableColumns.Line1;

            [GarroraCanFilter]
            public const string Line2 = Description_LocAddL2
                + Seperators.PRIMARYTABLE + locationAddressTable
                + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TAddress.TableColumns.Line2; 

            [GarroraCanFilter]
            public const string Postcode = "Location Address Postcode|(string)"
                + Seperators.PRIMARYTABLE + locationAddressTable
                + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TAddress.TableColumns.Postcode;
        }

        /// <summary>
        /// Contact fields under the alias built from the literal "_STAFF_" prefix.
        /// </summary>
        public class Staff
        {
            /// <summary>
            /// Matches the contact joined as staff, not the engineer on a booking, which
            /// JobEngineer.EngineerID covers.
            /// </summary>
            [GarroraCanFilter(false, true)]
            public const string ID = Description_STAFF_ID
                + Seperators.PRIMARYTABLE + jobContactTable
                + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TContact.TableColumns.ID;
        }

        public class ServiceLevelAgreement
        {
            /// <summary>
            /// Reads the instance table under SLATable, so the alias's literal prefix has to match
            /// the join that search adds.
            /// </summary>
            [GarroraCanFilter(false, true)]
            public const string ID = "Service Level Agreement ID|(string)"
                + Seperators.PRIMARYTABLE + SLATable
                + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TServiceLevelAgreementInstance.TableColumns.ID;
        }

        /// <summary>
        /// Linked to the job through CompanyID, the current customer; the invoice and location
        /// customers are separate.
        /// </summary>
        public class Company
        {
            //Company fields - this is the current linked customer

            [GarroraCanFilter]
            public const string AccountManagerID = Description_ACCOUNT_MANAGER
                 + Seperators.PRIMARYTABLE + jobCompanyTable
                 + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TCompany.TableColumns.AccountManagerID
                 + Seperators.INPUTCONTROL + ACCOUNT_MANAGER_DROPDOWN;

            /// <summary>
            /// The name fields carry the same (false, true) arguments as the ID fields and not the
            /// plain attribute that AccountManagerID uses.
            /// </summary>
            [GarroraCanFilter(false, true)]
            public const string CompanyName = Description_CUST_CompanyName
                + Seperators.PRIMARYTABLE + jobCompanyTable
                + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TCompany.TableColumns.CompanyName;

            [GarroraCanFilter(false, true)]
            public const string FirstName = Description_FIRST_NAME
                + Seperators.PRIMARYTABLE + jobCompanyTable
                + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TCompany.TableColumns.FirstName;

            [GarroraCanFilter(false, true)]
            public const string Surname = Description_SURNAME
                + Seperators.PRIMARYTABLE + jobCompanyTable
                + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TCompany.TableColumns.Surname;

            /// <summary>
            /// Uses the customer classification aliases and the label "Customer", so it stays apart
            /// from the JobSheet classification fields on the job.
            /// </summary>
            [GarroraCanFilter(true)]
            public const string CustomerClassificationID = "Customer|(int)"
                + Seperators.PRIMARYTABLE + customerClassificationTable
                + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TClassification.TableColumns.ParentClassifications;

            /// <summary>
            /// As with the job sheet free values, each free type is paired with its matching
            /// UserValue column on the customer link alias.
            /// </summary>
            [GarroraCanFilter(true, false, true, Garrora.Data.eClassificationFreeType.Number)]
            public const string CustomerClassificationLinkValueNumber = "Customer|(decimal)"
                + Seperators.PRIMARYTABLE + customerClassificationLinkTable
                + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TClassificationLink.TableColumns.UserValueNumber;

            [GarroraCanFilter(true, false, true, Garrora.Data.eClassificationFreeType.Text)]
            public const string CustomerClassificationLinkValueText = "Customer|(string)"
                + Seperators.PRIMARYTABLE + customerClassificationLinkTable
                + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TClassificationLink.TableColumns.UserValueText;

            [GarroraCanFilter(true, false, true, Garrora.Data.eClassificationFreeType.DateTime)]
            public const string CustomerClassificationLinkValueDateTime = "Customer|(datetime)"
                + Seperators.PRIMARYTABLE + customerClassificationLinkTable
                + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TClassificationLink.TableColumns.UserValueDateTime;

            [GarroraCanFilter(true, false, true, Garrora.Data.eClassificationFreeType.YesNo)]
            public const string CustomerClassificationLinkValueYesNo = "Customer|(bool)"
                + Seperators.PRIMARYTABLE + customerClassificationLinkTable
                + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TClassificationLink.TableColumns.UserValueYesNo;
        }

        // Nested classes are fields on the engineers set to an Engineer Planning record that's linked to the Job Sheet
        public class JobEngineer
        {
            /// <summary>
            /// Reads the booking row's own ID under the engineer planning alias.
            /// </summary>
            [GarroraCanFilter(false, true)]
            public const string ID = Description_ID
               + Seperators.PRIMARYTABLE + jobEngineerTable
               + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TEngineerPlanning.TableColumns.ID;

            /// <summary>
            /// Filters the booking's ContactID through the engineer dropdown.
            /// GetEngineerRemoteSearchField returns this field.
            /// </summary>
            [GarroraCanFilter(false, false)]
            public const string EngineerID = Description_ENGINEER
               + Seperators.PRIMARYTABLE + jobEngineerTable
               + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TEngineerPlanning.TableColumns.ContactID
               + Seperators.INPUTCONTROL + ENGINEER_DROPDOWN;

            /// <summary>
            /// The dates and the all-day flag come from each booking, so they can differ from the
            /// job's StartDate and EndDate.
            /// </summary>
            [GarroraCanFilter]
            public const string StartDate = Description_en_StartDate
               + Seperators.PRIMARYTABLE + jobEngineerTable
               + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TEngineerPlanning.TableColumns.StartDate;

            [GarroraCanFilter]
            public const string EndDate = Description_en_EndDate
               + Seperators.PRIMARYTABLE + jobEngineerTable
               + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TEngineerPlanning.TableColumns.EndDate;

            [GarroraCanFilter]
            public const string AllDay = Description_en_Allday
               + Seperators.PRIMARYTABLE + jobEngineerTable
               + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TEngineerPlanning.TableColumns.AllDay;
        }

        // Nested classes are fields on the linked JOB EQUIPMENT records of the Job Sheet
        public class JobEquipment
        {
            /// <summary>
            /// The column name is the literal "EquipmentID" and not a TableColumns member, so
            /// renaming that column does not update this string.
            /// </summary>
            [GarroraCanFilter(false, false)]
            public const string EquipmentID = Description_EQUIPMENT_SELECT_BUTTON
               + Seperators.PRIMARYTABLE + jobEquipmentTable
               + Seperators.PRIMARYTABLEFIELDNAME + "EquipmentID"
               + Seperators.INPUTCONTROL + EQUIPMENT_SELECT_BUTTON;
        }

        /// <summary>
        /// These fields read the equipment record itself under its own alias, not the job's link
        /// rows.
        /// </summary>
        public class Equipment
        {
            /// <summary>
            /// Description, Make, Model, Serial and RefNo all use (false, false), the same
            /// arguments as the job's classification id filters.
            /// </summary>
            [GarroraCanFilter(false, false)]
            public const string Description = Description_EQUIPMENT_DESC
               + Seperators.PRIMARYTABLE + equipmentTable
               + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TEquipment.TableColumns.Description;

            [GarroraCanFilter(false, false)]
            public const string Make = Description_EQUIPMENT_MAKE
               + Seperators.PRIMARYTABLE + equipmentTable
               + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TEquipment.TableColumns.Make;

            [GarroraCanFilter(false, false)]
            public const string Model = Description_EQUIPMENT_MODEL
               + Seperators.PRIMARYTABLE + equipmentTable
               + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TEquipment.TableColumns.Model;

            [GarroraCanFilter(false, false)]
            public const string Serial = Description_EQUIPMENT_SERIAL
                + Seperators.PRIMARYTABLE + equipmentTable
                + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TEquipment.TableColumns.Serial;

            [GarroraCanFilter(false, false)]
            public const string RefNo = Description_EQUIPMENT_REF
                + Seperators.PRIMARYTABLE + equipmentTable
                + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TEquipment.TableColumns.RefNo;
        }

        // Nested classes are job items that are linked to the job sheet
        public class Items
        {
            /// <summary>
            /// Job line fields under the job item alias. The line's ID uses the same (false, true)
            /// arguments as the other ID fields.
            /// </summary>
            [GarroraCanFilter(false, true)]
            public const string ID = Description_ITEM_ID_CONTROL
                + Seperators.PRIMARYTABLE + jobItemsTable
                + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TJobItem.TableColumns.ID;

            /// <summary>
            /// The PLAINTEXT marker follows the column, so the line description is searched as
            /// plain text.
            /// </summary>
            [GarroraCanFilter]
            public const string Description = Description_ITEM_Desc
                + Seperators.PRIMARYTABLE + jobItemsTable
                + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TJobItem.TableColumns.Description + Seperators.PLAINTEXT;

            /// <summary>
            /// Reads the line's ItemDate column, which is not a job date.
            /// </summary>
            [GarroraCanFilter]
            public const string ItemStartDate = Description_ITEM_DATE_CONTROL
               + Seperators.PRIMARYTABLE + jobItemsTable
               + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TJobItem.TableColumns.ItemDate;

            /// <summary>
            /// Part reference on the line, with no picker control.
            /// </summary>
            [GarroraCanFilter]
            public const string PartReference = Description_ITEM_PART_REF
                + Seperators.PRIMARYTABLE + jobItemsTable
                + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TJobItem.TableColumns.PartRef;
        }

        // Nested classes are notes (from _NOTE_Note) table and are used to find job notes
        public class Notes
        {
            /// <summary>
            /// The PLAINTEXT marker follows the Notes column, so note text is searched as plain
            /// text.
            /// </summary>
            [GarroraCanFilter]
            public const string NotesText = Description_Notes
                + Seperators.PRIMARYTABLE + NoteTable
                + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TNote.TableColumns.Notes + Seperators.PLAINTEXT;

        }

        // Nested classes are Invoice (from _INVOICE_Invoice) table and are used to find if the job has been invoiced
        public class Invoice
        {
            /// <summary>
            /// These invoice filters join the VInvoiceLinker view, so they are limited to SQL Server.
            /// </summary>
            [GarroraCanFilter(false, false, eDatabaseType.SQLServer)]
            public const string InvoiceNumber = Description_INVOICENO
               + Seperators.PRIMARYTABLE + invoiceTable
               + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TInvoice.TableColumns.InvoiceNumber;

            /// <summary>
            /// Invoiced filters on the virtual column, not a stored one, and is answered with a yes
            /// or no dropdown.
            /// </summary>
            [GarroraCanFilter(false, false, eDatabaseType.SQLServer)]
            public const string Invoiced = Description_INVOICED
               + Seperators.PRIMARYTABLE + invoiceTable
               + Seperators.PRIMARYTABLEFIELDNAME + VIRTUAL_INVOICED
               + Seperators.INPUTCONTROL + BOOLEAN_YESNO_DROPDOWN;
        }
    }
}
