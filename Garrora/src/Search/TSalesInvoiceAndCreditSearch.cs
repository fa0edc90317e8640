/*
 * Runs one search criteria tree against sales invoices and sales credits separately and returns
 * both result sets as a single list of ISalesInvoiceOrCredit. GetList makes two independent passes
 * over the caller's tree. Each pass uses MapSearchCriteria to rebuild the tree with real invoice
 * or credit field strings, then hands the rebuilt tree to TInvoiceSearch or TCreditSearch. A
 * SearchCriteraException in one pass leaves that side empty while the other pass still runs. The
 * TSearch overrides supply a blank primary table, no VBase type and no joins, because the query
 * building is done by the two concrete searches.
 */
using System;
using Garrora;
using Garrora.Interfaces;
using Garrora.Data;
using System.Collections.Generic;
using System.Linq;
using Garrora.Search;
using System.Data.SqlClient;
using System.Data;
using Core.Exceptions;


namespace Garrora.Search
{
    /// <summary>
    /// This is a virtual search class that allows combined searches over both sales invoices and sales credits and returns a list of ISalesInvoiceOrCredit items
    /// </summary>
    public class TSalesInvoiceAndCreditSearch : TSearch
    {

        /// <summary>
        /// Selects which set of real field strings MapSearchCriteria produces, and which criteria
        /// it drops for that document type.
        /// </summary>
        private enum eSearchCriteriaType
        {
            SalesInvoice,
            SalesCredit
        }

        /// <summary>
        /// This virtual search method wraps a single criteria item in an AND logic grouping
        /// </summary>
        /// <param name="searchCriteriaItem"></param>
        /// <returns></returns>
        public List<ISalesInvoiceOrCredit> GetList(TSearchCriteriaItem searchCriteriaItem)
        {
            // A single item is placed in an AND group so the tree overload can handle it. The
            // group has only one child, so the AND joins nothing else to it.
            TSearchCriteriaGroup searchCriteriaGroup = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
            searchCriteriaGroup.Items.Add(searchCriteriaItem);
            return GetList(searchCriteriaGroup);

        }

        /// <summary>
        /// This virtual search method takes a search criteria tree and returns a combined list of the matching sales invoices and sales credits.
        /// </summary>
        /// <param name="searchCriteriaGroup"></param>
        /// <returns></returns>
        public List<ISalesInvoiceOrCredit> GetList(TSearchCriteriaGroup searchCriteriaGroup)
        {

            // Both lists start empty rather than null, so a caught exception leaves that side
            // contributing zero documents. The null checks further down still guard against a
            // concrete search returning null.
            List<TInvoice> invoicesList = new List<TInvoice>();
            List<TCredit> creditsList = new List<TCredit>();


            try
            {
                // Each pass builds its own top-level group and copies only the root's logic
                // operator. MapSearchCriteria is called with firstCall true, so the root's
                // children go straight into this group instead of into a second nested group.
                TSearchCriteriaGroup mappedSearchCriteriaGroup = new TSearchCriteriaGroup();
                mappedSearchCriteriaGroup.LogicOperator = searchCriteriaGroup.LogicOperator;

                // For example, "Invoice/Credit Date|(datetime)||InvoiceDate" with a between
                // operator becomes "Invoice Date|(datetime)|Invoice|InvoiceDate" with the same
                // operator and both values.
                MapSearchCriteria(searchCriteriaGroup, mappedSearchCriteriaGroup, eSearchCriteriaType.SalesInvoice, true);

                TInvoiceSearch invoiceSearch = new TInvoiceSearch();
                invoicesList = invoiceSearch.GetList(mappedSearchCriteriaGroup);


            }
            catch (Core.Exceptions.SearchCriteraException)
            {
                //this happens if we applied a search criteria from credits that we couldn't map to an invoice criteria
            }

            // This block is separate from the invoice block, so an exception caught while
            // searching invoices does not stop credits from being searched.
            try
            {
                TSearchCriteriaGroup mappedSearchCriteriaGroup = new TSearchCriteriaGroup();
                mappedSearchCriteriaGroup.LogicOperator = searchCriteriaGroup.LogicOperator;

                // The credit mapping drops invoice classification criteria and the Paid criterion
                // altogether. The credit tree can therefore hold fewer conditions than the invoice
                // tree built from the same input.
                MapSearchCriteria(searchCriteriaGroup, mappedSearchCriteriaGroup, eSearchCriteriaType.SalesCredit, true);

                TCreditSearch creditSearch = new TCreditSearch();
                creditsList = creditSearch.GetList(mappedSearchCriteriaGroup);


            }
            catch (Core.Exceptions.SearchCriteraException)
            {
                //this happens if we applied a search criteria from invoicers that we couldn't map to an credit criteria
            }

            // The result holds every matching invoice followed by every matching credit. Nothing
            // here sorts, interleaves or removes duplicates.
            List<ISalesInvoiceOrCredit> tradeDocuments = new List<ISalesInvoiceOrCredit>();

            // Each concrete list is cast element by element to the shared interface before being
            // appended.
            if (invoicesList != null) tradeDocuments.AddRange(invoicesList.Cast<ISalesInvoiceOrCredit>().ToList());
            if (creditsList != null) tradeDocuments.AddRange(creditsList.Cast<ISalesInvoiceOrCredit>().ToList());

            return tradeDocuments;

        }


        /// <summary>
        /// Takes a :TSearchCriteriaItem and resulting equivalent :TSearchCriteriaGroup in which all child TSearchCriteriaItem's have been altered to equivalent criteria items that
        /// have the correct real tables to search over (previously it was virtualised to allow the UI to be called once for both invoices and credits)
        /// </summary>
        /// <param name="virtualCriteria"></param>
        /// <param name="actualGroup">The logic group in which to add the mapped criteria items</param>
        /// <param name="criteriaType"></param>
        private void MapSearchCriteria(TSearchItem virtualCriteria, TSearchCriteriaGroup actualGroup, eSearchCriteriaType criteriaType, bool firstCall)
        {
            // A single criteria item is translated into at most one real item in actualGroup. A
            // group is reproduced and each of its children is mapped by recursion. Any other
            // TSearchItem subtype matches neither branch and adds nothing.
            if (virtualCriteria is TSearchCriteriaItem)
            {
                TSearchCriteriaItem searchCriteriaItem = (TSearchCriteriaItem)virtualCriteria;

                // MAGIC_ALL is copied through with a blank field and a null value for both
                // document types. This happens before any field lookup, so this operator never
                // reaches the unmapped-field exception.
                if(searchCriteriaItem.Operator == eSearchOperator.MAGIC_ALL)
                {
                    TSearchCriteriaItem magicAllSearchCriteriaItem = new TSearchCriteriaItem("", eSearchOperator.MAGIC_ALL, null);
                    actualGroup.Items.Add(magicAllSearchCriteriaItem);
                    return;
                }

                // The classification values stay at 0 and "" unless an invoice classification
                // field sets them. Every mapped item copies these values, so ordinary criteria
                // carry the defaults.
                bool skipCriteriaInLineWithFreeType = false;
                string mappedSearchCriteriaField = null;
                int freeClassificationID = 0;
                int classificationValueID = 0;
                string classificationTable = "";


                // Field strings are split by pipes into label, (type), table and column, with an
                // optional control name after them. The virtual strings leave the table part
                // empty, and each case below supplies the real table alias, such as Invoice or
                // _INVOICEADDRESS_Address.
                switch (criteriaType)
                {
                    case eSearchCriteriaType.SalesInvoice:

                        //any free invoice classification search criteria need handling slightly differnetly - at the search stage need to do 
                        //search of TInvoice specific property rather than jsut the "Field" property of TSearchCriteriaItem that maps to generic TBase search field
                        if (searchCriteriaItem.Field.Contains("_INVOICE_CLASSIFICATIONLINK_ClassificationLink") || searchCriteriaItem.Field.Contains("_INVOICE_CLASSIFICATION_Classification"))
                        {
                            // The field is kept as it is, and the classification IDs and table are
                            // copied, so the mapped item keeps the data the invoice search works
                            // from.
                            mappedSearchCriteriaField = searchCriteriaItem.Field; //doesn't matter what it is as it's not actually part of the generated SQL - will be handled differently
                            freeClassificationID = searchCriteriaItem.FreeClassificationID;
                            classificationValueID = searchCriteriaItem.ClassificationValueID;
                            classificationTable = searchCriteriaItem.ClassificationTable;
                        }
                        else
                        {

                            // Matching is an exact string comparison against the whole field
                            // string. A virtual field whose label, type or control name differs by
                            // even one character matches no case and reaches the exception further
                            // down.
                            switch (searchCriteriaItem.Field)
                            {
                                case "Invoice/Credit Date|(datetime)||InvoiceDate":
                                    // The label is also changed, in this case from "Invoice/Credit
                                    // Date" to "Invoice Date".
                                    mappedSearchCriteriaField = "Invoice Date|(datetime)|Invoice|InvoiceDate";
                                    break;

                                case "Category|(int)||InvoiceCategoryClassificationID|INVOICE_CATEGORY_DROPDOWN":
                                    mappedSearchCriteriaField = "Category|(int)|Invoice|InvoiceCategoryClassificationID|INVOICE_CATEGORY_DROPDOWN";
                                    break;

                                case "Invoice/Credit No|(int)||InvoiceNumber":
                                    mappedSearchCriteriaField = "Invoice No|(int)|Invoice|InvoiceNumber";
                                    break;

                                case "Prefix|(string)||Prefix":
                                    mappedSearchCriteriaField = "Prefix|(string)|Invoice|Prefix";
                                    break;

                                case "Our Ref|(string)||OrderReference":
                                    mappedSearchCriteriaField = "Our Ref|(string)|Invoice|InvoiceReference";
                                    break;

                                case "Customer Ref|(string)||InvoiceReference":
                                    mappedSearchCriteriaField = "Customer Ref|(string)|Invoice|OrderReference";
                                    break;

                                case "Paid|(bool)||Paid|BOOLEAN_YESNO_DROPDOWN":
                                    mappedSearchCriteriaField = "Paid|(bool)|Invoice|Paid|BOOLEAN_YESNO_DROPDOWN";
                                    break;

                                case "Posted to accounts|(bool)||PostedAccounts|BOOLEAN_YESNO_DROPDOWN":
                                    mappedSearchCriteriaField = "Posted to accounts|(bool)|Invoice|PostedAccounts|BOOLEAN_YESNO_DROPDOWN";
                                    break;

                                case "Created By|(int)||AddedUserID|USER_DROPDOWN":
                                    mappedSearchCriteriaField = "Created By|(int)|Invoice|AddedUserID|USER_DROPDOWN";
                                    break;

                                case "Invoice/Credit Address Line 1|(string)||Line1":
                                    mappedSearchCriteriaField = "Invoice Address Line 1|(string)|_INVOICEADDRESS_Address|Line1";
                                    break;

                                case "Invoice/Credit Address Line 2|(string)||Line2":
                                    mappedSearchCriteriaField = "Invoice Address Line 2|(string)|_INVOICEADDRESS_Address|Line2";
                                    break;

                                case "Invoice/Credit Address Postcode|(string)||Postcode":
                                    mappedSearchCriteriaField = "Invoice Address Postcode|(string)|_INVOICEADDRESS_Address|Postcode";
                                    break;

                                case "Delivery Address Line 1|(string)||Line1":
                                    mappedSearchCriteriaField = "Delivery Address Line 1|(string)|_DELIVERYADDRESS_Address|Line1";
                                    break;

                                case "Delivery Address Line 2|(string)||Line2":
                                    mappedSearchCriteriaField = "Delivery Address Line 2|(string)|_DELIVERYADDRESS_Address|Line2";
                                    break;

                                case "Delivery Address Postcode|(string)||Postcode":
                                    mappedSearchCriteriaField = "Delivery Address Postcode|(string)|_DELIVERYADDRESS_Address|Postcode";
                                    break;

                                case "Customer|(int)||CompanyID|CUSTOMER_SELECT_BUTTON":
                                    mappedSearchCriteriaField = "Customer|(int)|Invoice|CompanyID|CUSTOMER_SELECT_BUTTON";
                                    break;

                                case "Item Description|(string)||Description_PlainText":
                                    // The virtual (string) type becomes (text) in the real field.
                                    // The same change is made on the credit side.
                                    mappedSearchCriteriaField = "Item Description|(text)|_INVOICEITEM_InvoiceItem|Description_PlainText";
                                    break;

                                case "Item Date|(datetime)||ItemDate":
                                    mappedSearchCriteriaField = "Item Date|(datetime)|_INVOICEITEM_InvoiceItem|ItemDate";
                                    break;

                                case "Item Part Ref|(string)||PartReference":
                                    mappedSearchCriteriaField = "Item Part Ref|(string)|_INVOICEITEM_InvoiceItem|PartReference";
                                    break;

                                case "Notes|(text)||Notes_PlainText":
                                    // Notes map to the same _NOTE_Note alias for invoices and
                                    // credits.
                                    mappedSearchCriteriaField = "Notes|(text)|_NOTE_Note|Notes_PlainText";
                                    break;

                            }

                        }

                        break;


                    // Apart from skipped criteria, this branch mirrors the invoice branch with
                    // Credit or _CREDIT... aliases. Delivery address and notes fields keep the
                    // same aliases as on the invoice side.
                    case eSearchCriteriaType.SalesCredit:

                        //any free invoice classification search criteria need handling slightly differnetly - at the search stage need to do 
                        //search of TInvoice specific property rather than jsut the "Field" property of TSearchCriteriaItem that maps to generic TBase search field
                        if (searchCriteriaItem.Field.Contains("_INVOICE_CLASSIFICATIONLINK_ClassificationLink") || searchCriteriaItem.Field.Contains("_INVOICE_CLASSIFICATION_Classification"))
                        {
                            // Invoice classification criteria are dropped for credits rather than
                            // mapped. For example, AND(classification value, Customer=5) is
                            // searched on credits as AND(Customer=5).
                            skipCriteriaInLineWithFreeType = true;
                        }
                        else
                        {

                            switch (searchCriteriaItem.Field)
                            {
                                case "Invoice/Credit Date|(datetime)||InvoiceDate":
                                    // The column changes as well as the table: InvoiceDate becomes
                                    // CreditDate here, and InvoiceNumber becomes CreditNumber in
                                    // the next case.
                                    mappedSearchCriteriaField = "Credit Date|(datetime)|Credit|CreditDate";
                                    break;

                                case "Invoice/Credit No|(int)||InvoiceNumber":
                                    mappedSearchCriteriaField = "Credit No|(int)|Credit|CreditNumber";
                                    break;

                                case "Category|(int)||InvoiceCategoryClassificationID|INVOICE_CATEGORY_DROPDOWN":
                                    mappedSearchCriteriaField = "Category|(int)|Credit|InvoiceCategoryClassificationID|INVOICE_CATEGORY_DROPDOWN";
                                    break;

                                case "Prefix|(string)||Prefix":
                                    mappedSearchCriteriaField = "Prefix|(string)|Credit|Prefix";
                                    break;

                                case "Our Ref|(string)||OrderReference":
                                    mappedSearchCriteriaField = "Our Ref|(string)|Credit|InvoiceReference";
                                    break;

                                case "Customer Ref|(string)||InvoiceReference":
                                    mappedSearchCriteriaField = "Customer Ref|(string)|Credit|OrderReference";
                                    break;

                                case "Paid|(bool)||Paid|BOOLEAN_YESNO_DROPDOWN":
                                    // Paid has no credit equivalent here, so the criterion is
                                    // dropped in the same way as a classification criterion.
                                    skipCriteriaInLineWithFreeType = true;
                                    break;

                                case "Posted to accounts|(bool)||PostedAccounts|BOOLEAN_YESNO_DROPDOWN":
                                    mappedSearchCriteriaField = "Posted to accounts|(bool)|Credit|PostedAccounts|BOOLEAN_YESNO_DROPDOWN";
                                    break;

                                case "Created By|(int)||AddedUserID|USER_DROPDOWN":
                                    mappedSearchCriteriaField = "Created By|(int)|Credit|AddedUserID|USER_DROPDOWN";
                                    break;

                                case "Invoice/Credit Address Line 1|(string)||Line1":
                                    mappedSearchCriteriaField = "Credit Address Line 1|(string)|_CREDITADDRESS_Address|Line1";
                                    break;

                                case "Invoice/Credit Address Line 2|(string)||Line2":
                                    mappedSearchCriteriaField = "Credit Address Line 2|(string)|_CREDITADDRESS_Address|Line2";
                                    break;

                                case "Invoice/Credit Address Postcode|(string)||Postcode":
                                    mappedSearchCriteriaField = "Credit Address Postcode|(string)|_CREDITADDRESS_Address|Postcode";
                                    break;

                                case "Delivery Address Line 1|(string)||Line1":
                                    mappedSearchCriteriaField = "Delivery Address Line 1|(string)|_DELIVERYADDRESS_Address|Line1";
                                    break;

                                case "Delivery Address Line 2|(string)||Line2":
                                    mappedSearchCriteriaField = "Delivery Address Line 2|(string)|_DELIVERYADDRESS_Address|Line2";
                                    break;

                                case "Delivery Address Postcode|(string)||Postcode":
                                    mappedSearchCriteriaField = "Delivery Postcode|(string)|_DELIVERYADDRESS_Address|Postcode";
                                    break;

                                case "Customer|(int)||CompanyID|CUSTOMER_SELECT_BUTTON":
                                    mappedSearchCriteriaField = "Customer|(int)|Credit|CompanyID|CUSTOMER_SELECT_BUTTON";
                                    break;

                                case "Item Description|(string)||Description_PlainText":
                                    mappedSearchCriteriaField = "Item Description|(text)|_CREDITITEM_CreditItem|Description_PlainText";
                                    break;

                                case "Item Date|(datetime)||ItemDate":
                                    mappedSearchCriteriaField = "Item Date|(datetime)|_CREDITITEM_CreditItem|ItemDate";
                                    break;

                                case "Item Part Ref|(string)||PartReference":
                                    mappedSearchCriteriaField = "Item Part Ref|(string)|_CREDITITEM_CreditItem|PartReference";
                                    break;

                                case "Notes|(text)||Notes_PlainText":
                                    mappedSearchCriteriaField = "Notes|(text)|_NOTE_Note|Notes_PlainText";
                                    break;

                            }

                        }

                        break;

                }

                // When the skip flag is set, nothing is added to actualGroup and the method ends
                // without an exception.
                if (skipCriteriaInLineWithFreeType == false)
                {
                    // A field that no case matched and that is not a classification field raises
                    // this exception rather than being dropped. A new virtual field therefore
                    // needs a case in both branches, or the skip flag in one of them.
                    if (mappedSearchCriteriaField == null)
                    {
                        throw new Core.Exceptions.GarroraDeveloperException("Unmapped virtual search field in SaleInvoiceInvoiceAndCreditSearch class");
                    }

                    // A new item is built rather than the original being altered, so the caller's
                    // tree stays unchanged and can be mapped a second time for the other document
                    // type.
                    TSearchCriteriaItem actualCriteria = new TSearchCriteriaItem(mappedSearchCriteriaField, searchCriteriaItem.Operator, searchCriteriaItem.Value);
                    // Value2 is the second bound of between operators and is copied whichever
                    // operator is used.
                    actualCriteria.Value2 = searchCriteriaItem.Value2; //used for between values
                    actualCriteria.FreeClassificationID = freeClassificationID;
                    actualCriteria.ClassificationValueID = classificationValueID;
                    actualCriteria.ClassificationTable = classificationTable;


                    actualGroup.Items.Add(actualCriteria);
                    return;
                }




            }
            else if (virtualCriteria is TSearchCriteriaGroup)
            {

                // On the first call, the root group's children are mapped straight into the group
                // that GetList created.
                TSearchCriteriaGroup targetGroup = actualGroup;

                //we must avoid creating duplicate groups for the first call where we are passing in the original actual group, else there will be 2 AND groups in their own ANDs, etc

                if (!firstCall)
                {
                    // A nested group gets a counterpart with the same logic operator, so the
                    // structure is kept. For example, AND(a, OR(b, c)) becomes AND(a', OR(b',
                    // c')).
                    TSearchCriteriaGroup newGroup = new TSearchCriteriaGroup();
                    newGroup.LogicOperator = ((TSearchCriteriaGroup)virtualCriteria).LogicOperator;
                    actualGroup.Items.Add(newGroup);
                    targetGroup = newGroup;
                }

                // An empty group produces an empty counterpart. A group whose children are all
                // skipped produces one too.
                foreach (TSearchItem item in ((TSearchCriteriaGroup)virtualCriteria).Items)
                {
                    MapSearchCriteria(item, targetGroup, criteriaType, false);
                }
            }
        }

        /// <summary>
        /// Names the Address and Contact tables to the base search through this override.
        /// </summary>
        protected override List<string> TablesShowingArchivedData()
        {
            return new List<string> { "Address", "Contact" };
        }

        /// <summary>
        /// Returns a blank primary table because no single real table stands behind this combined
        /// search.
        /// </summary>
        protected override string GetPrimaryTableName()
        {
            return "";
        }

        protected override Type GetTBaseType_For_GetList()
        {
            // The element type for GetList is the shared interface, not a concrete TBase subclass.
            return typeof(ISalesInvoiceOrCredit);
        }

        /// <summary>
        /// Returns the type of TBase subclass applicable for this search, or null if no applicable type
        /// </summary>
        /// <returns></returns>
        protected override Type GetVBaseType_For_GetList()
        {
            return null;
        }

        /// <summary>
        /// Adds no join tables or join clauses. Joins are left to the invoice and credit searches
        /// that GetList calls.
        /// </summary>
        protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {

        }


    }
}
