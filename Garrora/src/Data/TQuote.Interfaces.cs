/*
 * Fills a quote from a database row and implements the interfaces that let shared code treat the
 * quote generically: link descriptions, search fields, default dates, printing, remote-access
 * checks and call tracking. LoadDataSpecific copies each named column into its backing field
 * through AssignValue, and a column the query did not return is reported through
 * MissingColumnError instead of being thrown. Calls are loaded from the database on first read and
 * reused until Calls_CACHED is cleared. CreateCall and ClearCallCachedFlag both clear that flag,
 * so the next read reloads. The table and friendly names are looked up once from
 * TConst.ObjectMetadata by the TQuote type.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Xml.Serialization;
using Garrora.Interfaces;
using System.Security.Claims;
using System.Collections;
using System.Drawing.Design;

namespace Garrora.Data
{
    public partial class TQuote : TBase, IHasNotes, IHasDocuments, IHasClassifications, IIsLinkable, IHasActionLists, IBase , IHasSalesProcess , IHasRates , IHasCostRates  , 
        IHasItems , IHasMaterialItems , IHasTimeItems , IHasMiscItems , IHasCurrency , IHasCompany , 
        IHasUserLocationAddress , IHasSalesOrders , IHasJobSheets , IHasInvoices   , IObjectLinkDescription , IHasProjects ,
        IHasCalloutCharge , IHasDefaultDate , IHasPurchaseOrders , IHasGroupedItems , IIsGenericSearchable 
        , IPrintable , IHasSalesEnquiries , IHasCalls, IRemoteCustomerIsolation, IRemoteSiteIsolation, IHasItemNumber, IHasEquipmentLinks, IHasEquipment, IHasHistory, ISupportsPropertyChangeNotificationsV2, IHasPCNCalculatedFields, IHasTemplates
    {
        /// <summary>
        /// Options naming where quote notes can go: the job notes, job description or job work-done
        /// field, or Ignore.
        /// </summary>
        public enum eQuoteNotesTarget
        {
            Ignore ,
            JobNotes ,
            JobDescription ,
            JobWorkDone 
        }
        
        /// <summary>
        /// Grouping choices for creating jobs from the quote: each item separately, all as a single
        /// item, or no items. The first member, unknown, is the value of an unset field of this
        /// type.
        /// </summary>
        public enum eCreateJobGrouping
        {
            unknown ,
            seperately ,
            singleItem ,
            noItems 
        }

        /// <summary>
        /// The same grouping choices as for jobs, used when creating sales orders.
        /// </summary>
        public enum eCreateSOGrouping
        {
            unknown ,
            seperately ,
            singleItem ,
            noItems 
        }          
        
        /// <summary>
        /// Invoice grouping adds two options to the job and sales-order choices: split by time,
        /// materials and misc, or materials only.
        /// </summary>
        public enum eCreateInvoiceGrouping
        {
            unknown ,
            seperately ,
            singleItem ,
            TimeMaterialsMisc ,
            materialsOnly ,
            noItems
        }

        #region load

        /// <summary>
        /// Columns are read by name, so the query must return every one of them. DbDataReader
        /// throws IndexOutOfRangeException for an absent name. The catch reports it against the
        /// table, and every assignment after the missing column is skipped, so those fields keep
        /// their earlier values.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                _CompanyID = AssignValue(_CompanyID, dr["CompanyID"]);
                _QuoteAddressID = AssignValue(_QuoteAddressID, dr["QuoteAddressID"]);
                _LocationAddressID = AssignValue(_LocationAddressID, dr["LocationAddressID"]);
                _QuoteNumber = AssignValue(_QuoteNumber, dr["QuoteNumber"]);
                _Title = AssignValue(_Title, dr["Title"]);
                _Prefix = AssignValue(_Prefix, dr["Prefix"]);
                _QuoteDate = AssignValue(_QuoteDate, dr["QuoteDate"]);
                _CustRef = AssignValue(_CustRef, dr["CustRef"]);
                _OurRef = AssignValue(_OurRef, dr["OurRef"]);
                _CurrencyID = AssignValue(_CurrencyID, dr["CurrencyID"]);
                _ExchangeRate = AssignValue(_ExchangeRate, dr["ExchangeRate"]);

                _ExchangeRateDate = AssignValue(_ExchangeRateDate, dr["ExchangeRateDate"]);
                _Prospect = AssignValue(_Prospect, dr["Prospect"]);
                // The Total column goes into _TotalStored, which is separate from the
                // TotalNettCalculated value that ObjectTotal shows.
                _TotalStored = AssignValue(_TotalStored, dr["Total"]);
                _Revision = AssignValue(_Revision, dr["Revision"]);
                _SalesProcessID = AssignValue(_SalesProcessID, dr["SalesProcessID"]);

                _Callout = AssignValue(_Callout, dr["Callout"]);
                _CalloutTaxCodeID = AssignValue(_CalloutTaxCodeID, dr["CalloutTaxCodeID"]);
                _CalloutTaxRate = AssignValue(_CalloutTaxRate, dr["CalloutTaxRate"]);
                _CalloutTaxAmount = AssignValue(_CalloutTaxAmount, dr["CalloutTaxAmount"]);
                _CalloutTaxAmountNotRounded = AssignValue(_CalloutTaxAmountNotRounded, dr["CalloutTaxAmountNotRounded"]);

                _Carriage = AssignValue(_Carriage, dr["Carriage"]);
                _CarriageTaxCodeID = AssignValue(_CarriageTaxCodeID, dr["CarriageTaxCodeID"]);
                _CarriageTaxRate = AssignValue(_CarriageTaxRate, dr["CarriageTaxRate"]);
                _CarriageTaxAmount = AssignValue(_CarriageTaxAmount, dr["CarriageTaxAmount"]);
                _CarriageTaxAmountNotRounded = AssignValue(_CarriageTaxAmountNotRounded, dr["CarriageTaxAmountNotRounded"]);

                _TravelAtWorkRates = AssignValue(_TravelAtWorkRates, dr["TravelAtWorkRates"]);
                _Commissioned = AssignValue(_Commissioned, dr["Commissioned"]);
                _ResponsibleUserID = AssignValue(_ResponsibleUserID, dr["ResponsibleUserID"]);

                _QuoteCategoryClassificationID = AssignValue(_QuoteCategoryClassificationID, dr["QuoteCategoryClassificationID"]);
                _Active = AssignValue(_Active, dr["Active"]);
                _RoundItemTax = AssignValue(_RoundItemTax, dr["RoundItemTax"]);
                _NettMonthly = AssignValue(_NettMonthly, dr["NettMonthly"]);
                _Terms = AssignValue(_Terms, dr["Terms"]);
               
                _RequiredDate = AssignValue(_RequiredDate, dr["RequiredDate"]);
                _IncidentItemID = AssignValue(_IncidentItemID, dr["IncidentItemID"]);
                // The column name differs from the field: StatusClassificationID feeds
                // _QuoteStatusClassificationID.
                _QuoteStatusClassificationID = AssignValue(_QuoteStatusClassificationID, dr["StatusClassificationID"]);

                _v3Address = AssignValue(_v3Address, dr["v3Address"]);
                _v3LocationAddress = AssignValue(_v3LocationAddress, dr["v3LocationAddress"]);
                
                _GroupedView = AssignValue(_GroupedView, dr["GroupedView"]);
                _ActionListsCompleteStored = AssignValue(_ActionListsCompleteStored, dr["ActionListsCompleteStored"]);
                _IsTemplate = AssignValue(_IsTemplate, dr["IsTemplate"]);
                _TemplateGUID = AssignValue(_TemplateGUID, dr["TemplateGUID"]);
                _TemplateDescription = AssignValue(_TemplateDescription, dr["TemplateDescription"]);
                
                
                _CustomerRemoteAcceptReject_Accepted = AssignValue(_CustomerRemoteAcceptReject_Accepted, dr["CustomerRemoteAcceptReject_Accepted"]);
                _CustomerRemoteAcceptReject_Name = AssignValue(_CustomerRemoteAcceptReject_Name, dr["CustomerRemoteAcceptReject_Name"]);
                _CustomerRemoteAcceptReject_AcceptRejectTime = AssignValue(_CustomerRemoteAcceptReject_AcceptRejectTime, dr["CustomerRemoteAcceptReject_AcceptRejectTime"]);
                _CustomerRemoteAcceptReject_Status = AssignValue(_CustomerRemoteAcceptReject_Status, dr["CustomerRemoteAcceptReject_Status"]);
                _CustomerRemoteAcceptReject_CompanyID = AssignValue(_CustomerRemoteAcceptReject_CompanyID, dr["CustomerRemoteAcceptReject_CompanyID"]);
                _CustomerRemoteAcceptReject_Notes = AssignValue(_CustomerRemoteAcceptReject_Notes, dr["CustomerRemoteAcceptReject_Notes"]);
            }
            catch (IndexOutOfRangeException ex) { MissingColumnError(DatabaseTableName, ex.Message); }
        }

        #endregion
        

        #region Interfaces

        #region IObjectLinkDescripton)

        /// <summary>
        /// The quote is its own link target.
        /// </summary>
        public TBase ObjectLinkItem { get { return this; } }

        public string LinkTitle
        {
            // QuoteNumber 42 gives "Quote 42".
            get { return "Quote " + QuoteNumber.ToString(); }
        }

        public DateTime? StartDate
        {
            get { return QuoteDate; }
        }

        public int Number
        {
            get { return QuoteNumber; }
        }

        public DateTime? EndDate
        {
            get { return RequiredDate; }
        }

        public string Reference
        {
            // Built from OurRef rather than the quote number, so it can differ from LinkTitle.
            get { return "Quote " + OurRef; }
        }

        public DateTime LinkDate
        {
            get { return DateAdded; }
        }

        public string ObjectType
        {
            get { return _objectFriendlyName; }
        }

        public string ObjectTotal
        {
            // Shows the calculated nett total, not the stored Total loaded from the row.
            get { return TotalNettCalculated.ToString(); }
        }

        #endregion

        #region IHasDefaultDate


        /// <summary>
        /// Compares calendar days only, so the time of day never counts. A quote dated two days
        /// ahead returns that day at midnight. A quote dated today or earlier returns today at
        /// midnight.
        /// </summary>
        public DateTime GetDefaultDate(DateTime now)
        {
            return (QuoteDate.Date > now.Date) ? QuoteDate.Date : now.Date;
        }

        #endregion


        #region IIsGenericSearchable

        public string SearchTitle
        {
            get { return Title; }
        }

        public DateTime? SearchDateCreated
        {
            get { return QuoteDate; }
        }

        public string SearchRef
        {
            // Search results show the full quote number, not the plain integer used by Number.
            get { return FullQuoteNumber; }
        }
        #endregion

        #region IHasCalls

        /// <summary>
        /// The list is fetched by this table name and ID only once, then the same instance is
        /// returned. Calls added through other paths are not seen until the flag is cleared.
        /// </summary>
        public List<TCall> Calls
        {
            get
            {
                if (!Calls_CACHED)
                {
                    _Calls = TCall.GetList(DatabaseTableName, ID);
                    Calls_CACHED = true;
                }
                return _Calls;
            }
        }

        /// <summary>
        /// Makes the next read of Calls query the database again.
        /// </summary>
        public void ClearCallCachedFlag()
        {
            Calls_CACHED = false;
        }

        /// <summary>Creates a call of this kind stamped now, for this record and its company, and adds it.</summary>
        public TCall CreateCall(TCall.eCallType callType)
        {
            // Cleared first so that the next read of Calls reloads and includes the new call.
            Calls_CACHED = false;
            var call = new TCall(callType);
            call.CallDateAndTime = DateTime.Now;
            call.CompanyID = CompanyID;
            // ForeignID and ForeignTable tie the call to this quote. This is the same table-and-ID
            // pair that Calls passes to TCall.GetList.
            call.ForeignID = ID;
            call.ForeignTable = DatabaseTableName;
            // Add runs before the return, so callers receive a call that has already been added.
            call.Add();
            return call;
        }
        #endregion

        #region IPrintable

        public string FriendlyDescription
        {
            get { return "Quote " + QuoteNumber.ToString(); }
        }
        #endregion

        #region IHasItemNumber
        public int ItemNumber { get { return QuoteNumber; } }
        #endregion
        #region IRemoteCustomerIsolation  
        /// <summary>
        /// A remote customer is allowed only when its company ID equals the quote's CompanyID.
        /// </summary>
        public bool RemoteCustomerIsolationAllow(int companyID)
        {
            return companyID == CompanyID;
        }
        #endregion
        #region IRemoteSiteIsolation 
        public bool RemoteSiteIsolationAllow(IEnumerable<int> siteGroupings)
        {
            // Refuses access when no groupings are given or the quote has no location address.
            if (siteGroupings == null || LocationAddress == null) return false;
            // With groupings {3, 7} and a location Grouping of 7, this returns true; with a
            // Grouping of 5, it returns false.
            return siteGroupings.Contains(LocationAddress.Grouping);
        }
        #endregion

        #region IHasEquipment
        /// <summary>
        /// Clears Equipment_CACHED, the flag that marks equipment as already loaded.
        /// </summary>
        public void ClearEquipmentCahcedFlag()
        {
            Equipment_CACHED = false;
        }
        #endregion
        #endregion

        #region DBTablename, Friendly name

        /// <summary>
        /// Static, so every quote shares it. The Calls lookup, CreateCall and the missing-column
        /// report all use this value.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TQuote)].DatabaseTable;
        
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TQuote)].FriendlyName;
        #endregion

        #region Helper Objects 

        /// <summary>
        /// Carries the material, time and misc tax codes as one argument. The constructor only
        /// stores them, and each can be replaced later through its setter.
        /// </summary>
        public class TQuoteInvoiceCreationTaxWrapper
        {
            public TTaxCode MatCode { get; set; }
            public TTaxCode TimeCode { get; set; }
            public TTaxCode MiscCode { get; set; }

            public TQuoteInvoiceCreationTaxWrapper(
                TTaxCode matCode, TTaxCode timeCode, TTaxCode miscCode)
            {
                MatCode = matCode;
                TimeCode = timeCode;
                MiscCode = miscCode;

            }

        }

        #endregion

    }

}
