/*
 * Describes the fields a sales incident search can filter on, each written as a pipe-separated
 * string: label, value type in parentheses, table, column and, for some, an input widget constant.
 * Top-level constants are on the IncidentItem table. The nested classes group fields by the
 * aliased table they need, and TSalesIncidentItemSearch.GetJoins checks which nested class a field
 * belongs to so it can add the matching join. The class also supplies the criteria a new search
 * starts with, and the field that is paired with a contact ID for remote sales searches.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Search
{
    public class TSalesIncidentField : TSearchableFieldClass
    {
        /// <summary>
        /// incidentItemTable and incidentTable are public because TSalesIncidentItemSearch builds
        /// join ON clauses from them. The other constants are alias names whose text must equal the
        /// bracketed names in those ON clauses, such as [_COMPANY_Company].
        /// </summary>
        public const string incidentItemTable = "IncidentItem";
        public const string incidentTable = "_INCIDENT_Incident";
        const string incidentActionListTable = "_SALESPROCESS_ActionList";
        const string incidentCompanyTable = "_COMPANY_Company";
        const string companyAddressTable = "_COMPANYADDRESS_Address";
        const string siteAddressTable = "_SITEADDRESS_Address";
        const string locationAddressTable = "_LOCATIONADDRESS_Address";

        /// <summary>
        /// Company.Name uses this marker in place of a column name, so that field names no column
        /// of the company table.
        /// </summary>
        public const string VIRTUAL_SALESINCIDENT_CUSTOMER_NAME = "***VIRTUAL_SALESINCIDENT_CUSTOMER_NAME"; // not a real field

        #region PrimaryTable Fields
        
        /// <summary>
        /// Fields marked with GarroraCanFilter are offered as search filters. Fields whose second
        /// argument is true appear to be internal: GetDefaultSearch reads them through
        /// FieldDescriptorsIncludingInternal.
        /// </summary>
        [GarroraCanFilter]
        public const string DateCreated = "Created Date|(datetime)|" + incidentItemTable + "|DateCreated";
        [GarroraCanFilter(false, true)]
        public const string ID = "ID|(int)|" + incidentItemTable + "|ID";
        [GarroraCanFilter]
        public const string SalesArchived = "Archived|(bool)|" + incidentItemTable + "|SalesArchived|" + TSearchableFieldClass.BOOLEAN_YESNO_DROPDOWN;
        [GarroraCanFilter(false, true)]
        public const string Archived = "Archived|(bool)|" + incidentItemTable + "|Archived";
        [GarroraCanFilter]
        public const string OnHold = "On Hold|(bool)|" + incidentItemTable + "|OnHold|" + TSearchableFieldClass.BOOLEAN_YESNO_DROPDOWN;
        [GarroraCanFilter]
        public const string EnquiryNo = "Enquiry No|(int)|" + incidentItemTable + "|IncidentItemNumber";
        [GarroraCanFilter]
        public const string Probability = "Probability|(int)|" + incidentItemTable + "|Probability";
        [GarroraCanFilter]
        public const string SalesProcessCompletePersent = "Sales Process Complete %|(int)|" + incidentItemTable + "|SalesProcessCompleteStored";
        /// <summary>
        /// Priority is the only dropdown field typed as string; the other classification and
        /// contact fields store int IDs.
        /// </summary>
        [GarroraCanFilter]
        public const string Priority = "Priority|(string)|" + incidentItemTable + "|Priority|" + TSearchableFieldClass.INCIDENT_PRIORITY_DROPDOWN;
        [GarroraCanFilter]
        public const string StatusClassificationID = "Status|(int)|" + incidentItemTable + "|StatusClassificationID|" + TSearchableFieldClass.SALES_INCIDENT_STATUS_DROPDOWN;
        [GarroraCanFilter]
        public const string CallTypeClassificationID = "Call Type|(int)|" + incidentItemTable + "|TypeClassificationID|" + TSearchableFieldClass.SALES_INCIDENT_TYPE_DROPDOWN;
        [GarroraCanFilter]
        public const string CampaignClassificationID = "Campaign|(int)|" + incidentItemTable + "|CampaignClassificationID|" + TSearchableFieldClass.SALES_INCIDENT_CAMPAIGN_DROPDOWN;
        [GarroraCanFilter]
        public const string SourceClassificationID = "Source|(int)|" + incidentItemTable + "|SourceClassificationID|" + TSearchableFieldClass.SALES_INCIDENT_SOURCE_DROPDOWN;
        [GarroraCanFilter]
        public const string ResponsibleContactID = "Sales Person|(int)|" + incidentItemTable + "|ResponsibleContactID|" + TSearchableFieldClass.ACCOUNT_MANAGER_DROPDOWN;

        /// <summary>
        /// A new search starts with two criteria, SalesArchived equals false and OnHold equals
        /// false, so archived and on-hold items are left out until those criteria are changed.
        /// </summary>
        public override TSearchCriteriaGroup GetDefaultSearch()
        {
            var fields = new TFieldDescriptorList(typeof(TSalesIncidentField));

            var search = new TSearchCriteriaGroup
            {
                Items =
                {
                    BuildCriteriaItemWithFieldDescriptor(
                        new TSearchCriteriaItem(TSalesIncidentField.SalesArchived, eSearchOperator.EQUALS, false),
                        fields.FieldDescriptorsIncludingInternal),
                    BuildCriteriaItemWithFieldDescriptor(
                        new TSearchCriteriaItem(TSalesIncidentField.OnHold, eSearchOperator.EQUALS, false),
                        fields.FieldDescriptorsIncludingInternal) 
                }
            };

            return search;
        }

        /// <summary>
        /// Item1 is the ResponsibleContactID field string, and Item2 marks its value as a contact
        /// ID.
        /// </summary>
        public override Tuple<string, eRemoteSearchFieldIDType> GetSalesRemoteSearchField()
        {
            return new Tuple<string, eRemoteSearchFieldIDType>(ResponsibleContactID, eRemoteSearchFieldIDType.ContactID);
        }

        #endregion

        #region Action List
        /// <summary>
        /// Fields on the action list, which is joined through the item's SalesProcessID when a
        /// criterion uses a field from this class.
        /// </summary>
        public class SalesProcess
        {
            [GarroraCanFilter]
            public const string SalesProcessTemplateID = "Sales Process|(int)|" + incidentActionListTable + "|TemplateID|" + TSearchableFieldClass.SALES_PROCESS_DROPDOWN;
        }
        #endregion

        #region Location Address
        /// <summary>
        /// Location address fields are joined through the item's LocationAddressID under the
        /// _LOCATIONADDRESS_ alias, so they can be used alongside the site address without a name
        /// clash.
        /// </summary>
        public class LocationAddress
        {
            /// <summary>
            /// Grouping offers the company address select button rather than free text; both
            /// address classes have one.
            /// </summary>
            [GarroraCanFilter]
            public const string Grouping = "Location Address <use existing>|(int)|" + locationAddressTable + "|Grouping|" + TSearchableFieldClass.COMPANY_ADDRESS_SELECT_BUTTON;
            [GarroraCanFilter]
            public const string Line1 = "Location Address Line 1|(string)|" + locationAddressTable + "|Line1";
            [GarroraCanFilter]
            public const string Line2 = "Location Address Line 2|(string)|" + locationAddressTable + "|Line2";
            [GarroraCanFilter]
            public const string Postcode = "Location Address Postcode|(string)|" + locationAddressTable + "|Postcode";
        }
        #endregion

        #region Site Address
        /// <summary>
        /// These are the site address fields, joined through AddressLinkID under the _SITEADDRESS_
        /// alias.
        /// </summary>
        public class Address
        {
            [GarroraCanFilter]
            public const string Grouping = "Site Address <use existing>|(int)|" + siteAddressTable + "|Grouping|" + TSearchableFieldClass.COMPANY_ADDRESS_SELECT_BUTTON;
            [GarroraCanFilter]
            public const string Line1 = "Site Address Line 1|(string)|" + siteAddressTable + "|Line1";
            [GarroraCanFilter]
            public const string Line2 = "Site Address Line 2|(string)|" + siteAddressTable + "|Line2";
            [GarroraCanFilter]
            public const string Postcode = "Site Address Postcode|(string)|" + siteAddressTable + "|Postcode";
        }
        #endregion

        #region Incident
        /// <summary>
        /// The incident's own table, reached by joining IncidentItem.IncidentID to
        /// _INCIDENT_Incident.ID.
        /// </summary>
        public class Incident
        {
            [GarroraCanFilter]
            public const string CompanyID = "Company|(int)|" + incidentTable + "|CompanyID|" + TSearchableFieldClass.CUSTOMER_SELECT_BUTTON;            
        }
        #endregion

        #region Company
        /// <summary>
        /// Company fields need two joins, item to incident and then incident to company, under the
        /// _COMPANY_ prefix. They therefore get their own copy of the incident table, separate from
        /// the Incident class's alias.
        /// </summary>
        public class Company
        {
            [GarroraCanFilter]
            public const string AccountManagerID = "Account Manager|(int)|" + incidentCompanyTable + "|AccountManagerID|" + TSearchableFieldClass.ACCOUNT_MANAGER_DROPDOWN;
            /// <summary>
            /// Customer Name is the only company field here without the (false, true) flags; the
            /// name parts below all carry them.
            /// </summary>
            [GarroraCanFilter]
            public const string Name = "Customer Name|(string)|" + incidentCompanyTable + "|" + TSalesIncidentField.VIRTUAL_SALESINCIDENT_CUSTOMER_NAME;
            [GarroraCanFilter(false, true)]
            public const string CompanyName = "Company Name|(string)|" + incidentCompanyTable + "|CompanyName";
            [GarroraCanFilter(false, true)]
            public const string Salutation = "Company Salutation|(string)|" + incidentCompanyTable + "|Salutation";
            [GarroraCanFilter(false, true)]
            public const string FirstName = "Company First Name|(string)|" + incidentCompanyTable + "|FirstName";
            [GarroraCanFilter(false, true)]
            public const string Surname = "Company Surname|(string)|" + incidentCompanyTable + "|Surname";
            [GarroraCanFilter(false, true)]
            public const string RecordType = "RecordType|(bool)|" + incidentCompanyTable + "|RecordType";
        }
        #endregion
    }
}
