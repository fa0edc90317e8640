/*
 * Adds to the invoice an accounting check result type, lazily cached calls, and checks for remote
 * access. An AccountingCheckInfo starts with OK true; assigning any ErrorCode sets OK false, and
 * ErrorText turns the code plus AdditionalInfo into a message. Calls is loaded once through
 * TCall.GetList, using this table name and the invoice ID, and then served from _Calls.
 * ClearCallCachedFlag or CreateCall clears the flag so the next read queries again. The two
 * isolation methods decide whether a given company, or a set of site groupings, may see this
 * invoice.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;

using Garrora.Accounting.Interfaces;
using Garrora.Printing;
using Garrora.Interfaces;
using static Garrora.Accounting.Interfaces.IAccountingObject;

namespace Garrora.Data
{
    public partial class TInvoice :
        TBase,
        IAccountingInvoiceObject,
        IAccountingObject,
        INumberedAccountingObject,
        IHasItems,
        IHasMaterialItems,
        IHasNotes,
        INetworkNotifyOnDelete,
        IHasCredits,
        IHasCompany,
        IHasJobSheets,
        IPrintable,
        IHasContact,
        IHasUserDeliveryAddress,
        IObjectLinkDescription,
        IHasProjects,
        IHasClassifications,
        IHasSalesOrders,
        IHasQuotes,
        IHasPurchaseOrders,
        IHasCurrency,
        IIsGenericSearchable,
        ISalesInvoiceOrCredit,
        IHasGroupedItems,
        IHasUserInvoiceAddress,
        IHasContracts,
        IHasCalls,
        IIsLinkable,
        IRemoteCustomerIsolation,
        IRemoteSiteIsolation,
        IHasDocuments,
        ISupportsPropertyChangeNotificationsV2,
        IHasItemsWithStockAllocation, //1.3.39.0
        IHasTemplates,
        ISupportsOldPCN,
        IHasItemNumber
    {

        /// <summary>
        /// OK and ErrorCode are linked only through the ErrorCode setter; setting OK directly
        /// leaves ErrorCode unchanged.
        /// </summary>
        public class AccountingCheckInfo
        {
            /// <summary>
            /// ErrorText tests codes one at a time in an if/else chain. A code with no branch
            /// there, including one added here later, gets the generic text with the member name.
            /// </summary>
            public enum eErrorCode
            {
                unknown,
                integrationNotEnabled,
                unknownProvider,
                blankAccountRef,
                accountDoesntExist,
                zeroValue,
                missingCarriageNominal,
                missingItemNominal,
                carriageNominalNotFound,
                nominalNotFound,
                garroraInvoiceAlreadyExists,
                GarroraCreditAlreadyExists,
                vatCodeNotFound,
                vatCodeMissing,
                missingCarriageVatCode,
                carriageVatCodeNotFound,
                accountCreationFailed,
                garroraPOAlreadyExists,
                transactionDoesntMatchAccountCurrency,//1.2.9
                companyLocked,
                accountRefTooLong,
                overallCustomTaxNotAllowed,
                qboTaxSingleItem,
                qboPartRefDescSingleItem,
                qboTaxCodeMissingFromGarrora,
                qboTaxCodeSetupBlank,
                qboTaxCodeSetupNotFoundInQBO,
                qboProductServiceNotFound,
                qboExpenseProductServiceNotFound,
                qboCannotFindMatchingDRCPurchaseRate,
                missingCurrency,
                systemBaseCurrenciesMismatch, //1.3.50.0
                xeroInvoiceTaxTotalDifferentToItems,
                xeroCreditTaxTotalDifferentToItems,
                xeroPOTaxTotalDifferentToItems
                , xeroDelayedContactExistenceCheck

                , missingCustomer //1.3.53.0
                , missingSupplier
                
                , invalidProjectID       // 1.3.55
                , invalidCostCode
                , missingProjectID
                , missingCostCode

                , sage200accountCodeLength //1.3.58.0
                , itemTextLength //1.3.59.0
            }

            /// <summary>
            /// Starts as unknown, so a new instance reports OK true with ErrorCode unknown.
            /// </summary>
            private eErrorCode _ErrorCode = eErrorCode.unknown;

            public bool OK { get; set; }
            public eErrorCode ErrorCode
            {
                get { return _ErrorCode; }
                // Any assignment, even of unknown, marks the check as failed; only setting OK to
                // true again turns it back.
                set { _ErrorCode = value; OK = false; }
            }
            /// <summary>
            /// Inserted into most messages. In C#, concatenating a null adds an empty string, so
            /// accountDoesntExist with null AdditionalInfo reads "Account  not found" with two
            /// spaces.
            /// </summary>
            public string AdditionalInfo { get; set; }
            public string ErrorText
            {
                get
                {
                    // Used for codes that no branch below handles; for example, unknown gives
                    // "Unknown error code unknown".
                    string ret = "Unknown error code " + ErrorCode.ToString();
                    if(ErrorCode==eErrorCode.integrationNotEnabled)
                    {
                        ret = "Accounts integration is not enabled";
                    }
                    else if(ErrorCode==eErrorCode.unknownProvider)
                    {
                        ret = "Accounts provider is not specified";
                    }
                    else if(ErrorCode==eErrorCode.blankAccountRef)
                    {
                        ret = "Blank account reference";
                    }
                    else if(ErrorCode==eErrorCode.accountRefTooLong)
                    {
                        // The eight-character limit appears only in this text; this class does no
                        // length check itself.
                        ret = "Account code is longer than 8 characters";
                    }
                    else if(ErrorCode==eErrorCode.accountDoesntExist)
                    {
                        // AdditionalInfo C001 gives "Account C001 not found".
                        ret = "Account " + AdditionalInfo + " not found";
                    }
                    else if(ErrorCode==eErrorCode.zeroValue)
                    {
                        ret = "Zero value invoices cannot be posted";
                    }
                    else if(ErrorCode==eErrorCode.nominalNotFound)
                    {
                        // The code named in AdditionalInfo sits between fixed words, for example
                        // "Item nominal code 4000 not found in Accounts".
                        ret = "Item nominal code " + AdditionalInfo + " not found in Accounts";
                    }
                    else if(ErrorCode==eErrorCode.carriageNominalNotFound)
                    {
                        ret = "Carriage nominal code " + AdditionalInfo + " not found in Accounts";
                    }
                    else if(ErrorCode==eErrorCode.missingItemNominal)
                    {
                        ret = "Item nominal code is blank";
                    }
                    else if(ErrorCode==eErrorCode.missingCarriageNominal)
                    {
                        ret = "Carriage nominal code is blank";
                    }
                    else if(ErrorCode==eErrorCode.garroraInvoiceAlreadyExists)
                    {
                        // The three "already in use" messages differ only in document kind;
                        // AdditionalInfo 1042 gives "Accounts invoice number 1042 is already in
                        // use by an invoice in Garrora".
                        ret = "Accounts invoice number " + AdditionalInfo + " is already in use by an invoice in Garrora";
                    }
                    else if(ErrorCode==eErrorCode.GarroraCreditAlreadyExists)
                    {
                        ret = "Accounts credit number " + AdditionalInfo + " is already in use by a credit in Garrora";
                    }
                    else if(ErrorCode==eErrorCode.garroraPOAlreadyExists)
                    {
                        ret = "Accounts PO number " + AdditionalInfo + " is already in use by a PO in Garrora";
                    }
                    else if(ErrorCode==eErrorCode.vatCodeNotFound)
                    {
                        ret = "VAT code " + AdditionalInfo + " not found in Accounts";
                    }
                    else if(ErrorCode==eErrorCode.vatCodeMissing)
                    {
                        ret = "VAT code missing";
                    }
                    else if(ErrorCode==eErrorCode.carriageVatCodeNotFound)
                    {
                        ret = "Carriage VAT code " + AdditionalInfo + " not found in Accounts";
                    }
                    else if(ErrorCode==eErrorCode.missingCarriageVatCode)
                    {
                        ret = "Carriage VAT code is blank";
                    }
                    else if(ErrorCode==eErrorCode.accountCreationFailed)
                    {
                        // The cause follows a spaced colon, for example "Failed to auto-create new
                        // account : timeout".
                        ret = "Failed to auto-create new account : " + AdditionalInfo;
                    }
                    else if(ErrorCode==eErrorCode.transactionDoesntMatchAccountCurrency)
                    {
                        ret = "Currency does not match the account : " + AdditionalInfo;
                    }
                    else if(ErrorCode==eErrorCode.companyLocked)
                    {
                        // The lock holder follows after a single space, with no separator.
                        ret = "Customer is locked by another user " + AdditionalInfo;
                    }
                    else if(ErrorCode==eErrorCode.overallCustomTaxNotAllowed)
                    {
                        ret = "Custom tax value not compatible with Sage 50/200.  Specify custom tax values per item instead";
                    }
                    else if(ErrorCode==eErrorCode.missingCurrency)
                    {
                        ret = "Invoice has no currency";
                    }
                    else if(ErrorCode==eErrorCode.systemBaseCurrenciesMismatch)
                    {
                        // The message is AdditionalInfo as given, so a null AdditionalInfo makes
                        // ErrorText null; the same holds for missingCustomer and missingSupplier.
                        ret = AdditionalInfo;
                    }
                    else if(ErrorCode==eErrorCode.xeroInvoiceTaxTotalDifferentToItems)
                    {
                        // The "\n\n" puts AdditionalInfo in its own paragraph below the advice;
                        // the credit and PO messages below use the same layout.
                        ret = "It is not possible to create a Xero Invoice from Garrora with ambiguous tax details (Try ticking \"Round tax per item\").\n\n" + AdditionalInfo;
                    }
                    else if(ErrorCode==eErrorCode.xeroCreditTaxTotalDifferentToItems)
                    {
                        ret = "It is not possible to create a Xero Credit from Garrora with ambiguous tax details (Try ticking \"Round tax per item\").\n\n" + AdditionalInfo;
                    }
                    else if(ErrorCode==eErrorCode.xeroPOTaxTotalDifferentToItems)
                    {
                        ret = "It is not possible to create a Xero PO from Garrora with ambiguous tax details (Try ticking \"Round tax per item\").\n\n" + AdditionalInfo;
                    }
                    else if (ErrorCode == eErrorCode.qboTaxSingleItem)
                    {
                        // Unlike most messages, this one and the next ignore AdditionalInfo.
                        ret = "When posting as a single item, all items must have the same tax code";
                    }
                    else if (ErrorCode == eErrorCode.qboPartRefDescSingleItem )
                    {
                        ret = "When posting as a single item, all items must link to the same QuickBooks product/service";
                    }
                    else if(ErrorCode==eErrorCode.qboTaxCodeMissingFromGarrora)
                    {
                        // The three tax-code messages put AdditionalInfo straight after "Tax code
                        // ", so T1 gives "Tax code T1 not found in Garrora (possible invalid or
                        // deleted tax code)".
                        ret = "Tax code " + AdditionalInfo + " not found in Garrora (possible invalid or deleted tax code)";
                    }
                    else if(ErrorCode==eErrorCode.qboTaxCodeSetupBlank)
                    {
                        ret = "Tax code " + AdditionalInfo + " is not linked to QuickBooks tax codes and/or rates, please check tax code setup in settings";
                    }
                    else if(ErrorCode==eErrorCode.qboTaxCodeSetupNotFoundInQBO)
                    {
                        ret = "Tax code " + AdditionalInfo + " is not linked to a valid code/rate combination in QuickBooks, please check tax code setup in settings";
                    }
                    else if(ErrorCode==eErrorCode.qboProductServiceNotFound)
                    {
                        // AdditionalInfo goes inside the parentheses, and a null leaves "()".
                        ret = "Product was not found in QuickBooks (" + AdditionalInfo + ")";
                    }
                    else if(ErrorCode==eErrorCode.qboExpenseProductServiceNotFound)
                    {
                        ret = "Product/Account was not found in QuickBooks (" + AdditionalInfo + ")";
                    }
                    else if(ErrorCode==eErrorCode.qboCannotFindMatchingDRCPurchaseRate)
                    {
                        ret = "Cannot find matching negative DRC tax rate for " + AdditionalInfo;
                    }
                    else if(ErrorCode==eErrorCode.missingCustomer)
                    {
                        ret = AdditionalInfo;
                    }
                    else if(ErrorCode==eErrorCode.missingSupplier)
                    {
                        ret = AdditionalInfo;
                    }
                    else if(ErrorCode==eErrorCode.invalidProjectID)
                    {
                        // The four project and cost-code messages all end with AdditionalInfo in
                        // parentheses.
                        ret = "Sage50 Project not found (" + AdditionalInfo + ")";
                    }
                    else if(ErrorCode==eErrorCode.invalidCostCode)
                    {                        
                        ret = "Sage50 Project Cost Code not found (" + AdditionalInfo + ")";
                    }
                    else if(ErrorCode==eErrorCode.missingProjectID)
                    {
                        // Reported when a cost code is given without a project; the next branch
                        // covers the reverse case.
                        ret = "PI/PC cost codes can only be used if a project is also specified (" + AdditionalInfo + ")";
                    }
                    else if(ErrorCode==eErrorCode.missingCostCode)
                    {
                        ret = "PI/PC projects can only be used if a cost code is also specified (" + AdditionalInfo + ")";
                    }
                    else if(ErrorCode==eErrorCode.sage200accountCodeLength)
                    {
                        // AdditionalInfo sits inside single quotes, so ABCDEFGHI gives "Account
                        // code 'ABCDEFGHI' is too long...".
                        ret = "Account code '" + AdditionalInfo + "' is too long.  Sage200 account codes must be 8 characters or less";
                    }
                    else if (ErrorCode == eErrorCode.itemTextLength) //1.3.59.0
                    {
                        // There is no space after "Part Ref:", so AdditionalInfo X1 ends the
                        // message with "Part Ref:X1".
                        ret = "One of the invoice items text length is too long, maximum length is 4000 characters. Part Ref:" +AdditionalInfo;
                    }
                    return ret;
                }
            }

            /// <summary>
            /// A check counts as passed until an ErrorCode is assigned.
            /// </summary>
            public AccountingCheckInfo()
            {
                OK = true;
            }
        }

        /// <summary>
        /// Read once from the shared metadata; Calls and CreateCall both use this name as the
        /// foreign table key.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TInvoice)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TInvoice)].FriendlyName;

        public List<TCall> Calls
        {
            get
            {
                // The first read queries; later reads return the same _Calls list until the flag
                // is cleared.
                if (!Calls_CACHED)
                {
                    // Calls are found by table name plus invoice ID, the same pair CreateCall
                    // stamps on new calls.
                    _Calls = TCall.GetList(TInvoice.DatabaseTableName, this.ID);
                    Calls_CACHED = true;
                }
                return _Calls;
            }
        }

        public void ClearCallCachedFlag()
        {
            // Only resets the flag; _Calls keeps the old list until the next read of Calls
            // replaces it.
            this.Calls_CACHED = false;
        }

        /// <summary>Creates a call of this kind stamped now, for this invoice and its company, and adds it.</summary>
        public TCall CreateCall(TCall.eCallType callType)
        {
            // Cleared first so the next read of Calls queries again and picks up the call added
            // below.
            Calls_CACHED = false;
            var call = new TCall(callType);
            // DateTime.Now is local machine time.
            call.CallDateAndTime = DateTime.Now;
            call.CompanyID = CompanyID;
            call.ForeignID = ID;
            // ForeignTable and ForeignID are the keys that Calls queries by, which is how the new
            // call shows up on the next read.
            call.ForeignTable = DatabaseTableName;
            call.Add();
            return call;
        }

        /// <summary>
        /// Invoice number 1042 gives "Invoice 1042".
        /// </summary>
        public string FriendlyDescription { get { return "Invoice " + this.InvoiceNumber.ToString(); } }
        #region Data Isolation
        public bool RemoteCustomerIsolationAllow(int companyID)
        {
            // Plain equality: only this invoice's own company passes, and any other companyID is
            // refused.
            return companyID == CompanyID;
        }

        public bool RemoteSiteIsolationAllow( IEnumerable<int> siteGroupings )
        {
            // A null grouping set, or an invoice with no invoice address, refuses access rather
            // than allowing it.
            if(siteGroupings==null || InvoiceAddress==null)
            {
                return false;
            }

            // A membership test on the invoice address grouping; groupings {3, 5} allow Grouping 5
            // and refuse Grouping 4.
            return siteGroupings.Contains( InvoiceAddress.Grouping );
        }

        #endregion
    }
}
