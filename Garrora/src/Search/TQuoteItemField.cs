/*
 * Defines filter descriptors for quote items and their parent quote as constant pipe-separated
 * strings: label, type in parentheses, table or alias, column and, for some, a selector constant.
 * Item columns point at the quote item table. The nested Quote class points at aliases built from
 * a prefix plus a table name: _QUOTE_ for the quote itself, and _QUOTE_CLASSIFICATION_ and
 * _QUOTE_CLASSIFICATIONLINK_ for classifications. TQuoteItemSearch.GetJoins tests Field strings
 * for these prefixes to choose its joins, so the alias text here and the tests there must stay in
 * step.
 */
using Garrora.Data;
using System;
using System.Linq;

namespace Garrora.Search
{
    public class TQuoteItemField : TSearchableFieldClass
    {
        public const string quoteItemTable = TSearchableFieldClass.TQuoteItemTableName;
        /// <summary>
        /// This uses the same prefix and table constant as the forced inner join in
        /// TQuoteItemSearch. The Quote fields built on it get no branch in that search's GetJoins
        /// and rely on that join.
        /// </summary>
        public const string quoteTable = "_QUOTE_" + TQuoteField.quoteTable;

        /// <summary>
        /// A Field built on one of these aliases contains '_QUOTE_' plus a classification prefix,
        /// which is the pair of substrings the GetJoins tests compare against.
        /// </summary>
        public const string quoteClassificationTable = "_QUOTE_CLASSIFICATION_" + TClassificationField.classificationTable;
        public const string quoteClassificationLinkTable = "_QUOTE_CLASSIFICATIONLINK_" + TClassificationLinkField.classificationLinkTable;

        /// <summary>
        /// Example: ID becomes 'Item ID|(' + stringType + ')|' + quoteItemTable + '|' + idField,
        /// which has four parts and no selector.
        /// </summary>
        [GarroraCanFilter(false, true)]
        public const string ID = "Item ID" +
          "|(" + TSearchableFieldClass.stringType + ")" +
          "|" + quoteItemTable + "|" + TSearchableFieldClass.idField;

        [GarroraCanFilter]
        public const string Description = "Description" +
          "|(" + TSearchableFieldClass.textType + ")" +
          "|" + quoteItemTable + "|" + TSearchableFieldClass.descriptionFieldPlainText;

        [GarroraCanFilter]
        public const string ItemStartDate = "Item Date" +
            "|(" + TSearchableFieldClass.dateTimeType + ")" +
            "|" + quoteItemTable + "|" + TSearchableFieldClass.itemDateField;

        [GarroraCanFilter]
        public const string ContactID = "Engineer" +
          "|(" + TSearchableFieldClass.intType + ")" +
          "|" + quoteItemTable + "|" + TSearchableFieldClass.contactIDField + "|" + TSearchableFieldClass.ENGINEER_DROPDOWN;

        /// <summary>
        /// The fifth part, ITEM_TYPE_DROPDOWN, follows the column; fields without a selector stop
        /// at the column.
        /// </summary>
        [GarroraCanFilter]
        public const string ItemType = "Item Type" +
          "|(" + TSearchableFieldClass.stringType + ")" +
          "|" + quoteItemTable + "|" + TSearchableFieldClass.itemTypeField + "|" + TSearchableFieldClass.ITEM_TYPE_DROPDOWN;

        /// <summary>
        /// Fields on the parent quote and its classifications, grouped in a nested class so their
        /// names do not clash with the item fields.
        /// </summary>
        public class Quote
        {
            #region fields from Quote table
            [GarroraCanFilter]
            public const string CompanyID = "Customer" +
              "|(" + TSearchableFieldClass.intType + ")" +
              "|" + quoteTable + "|" + TSearchableFieldClass.companyIDField + "|" + TSearchableFieldClass.CUSTOMER_SELECT_BUTTON;

            [GarroraCanFilter]
            public const string QuoteNo = "Quote No" +
              "|(" + TSearchableFieldClass.intType + ")" +
              "|" + quoteTable + "|" + TQuoteField.quoteNumberField;

            [GarroraCanFilter]
            public const string OrderRef = "Order Ref" +
              "|(" + TSearchableFieldClass.stringType + ")" +
              "|" + quoteTable + "|" + TQuoteField.orderRefField;

            [GarroraCanFilter]
            public const string Title = "Title" +
              "|(" + TSearchableFieldClass.stringType + ")" +
              "|" + quoteTable + "|" + TQuoteField.titleField;

            [GarroraCanFilter]
            public const string Active = "Active" +
                "|(" + TSearchableFieldClass.boolType + ")" +
                "|" + quoteTable + "|" + TQuoteField.activeField + "|" + TSearchableFieldClass.BOOLEAN_YESNO_DROPDOWN;

            [GarroraCanFilter]
            public const string QuoteDate = "Quote Date" +
              "|(" + TSearchableFieldClass.dateTimeType + ")" +
              "|" + quoteTable + "|" + TQuoteField.quoteDateField;

            [GarroraCanFilter]
            public const string StatusID = "Quote Status" +
              "|(" + TSearchableFieldClass.intType + ")" +
              "|" + quoteTable + "|" + TQuoteField.statusClassificationIDField + "|" + TSearchableFieldClass.QUOTE_STATUS_DROPDOWN;

            /// <summary>
            /// Unlike the fields around it, this one writes the column name
            /// QuoteCategoryClassificationID literally instead of taking it from a TQuoteField
            /// constant.
            /// </summary>
            [GarroraCanFilter]
            public const string CategoryID = "Quote Category" +
              "|(" + TSearchableFieldClass.intType + ")" +
              "|" + quoteTable + "|QuoteCategoryClassificationID" + "|" + TSearchableFieldClass.QUOTE_CATEGORY_DROPDOWN;
            #endregion

            #region fields from classification tables
            /// <summary>
            /// Filters on the vParentClassifications column through the classification alias, and
            /// its attribute takes a single true argument.
            /// </summary>
            [GarroraCanFilter(true)]
            public const string QuoteClassificationID = "Quote" +
              "|(" + TSearchableFieldClass.intType + ")" +
              "|" + quoteClassificationTable + "|" + TSearchableFieldClass.vParentClassifications;

            /// <summary>
            /// The four link-value fields share the label 'Quote' and differ in type, link column
            /// and the eClassificationFreeType passed to GarroraCanFilter: Number with decimalType,
            /// Text with stringType, DateTime with dateTimeType and YesNo with boolType.
            /// </summary>
            [GarroraCanFilter(true, false, true, eClassificationFreeType.Number)]
            public const string QuoteClassificationLinkValueNumber = "Quote" +
              "|(" + TSearchableFieldClass.decimalType + ")" +
              "|" + quoteClassificationLinkTable + "|" + TSearchableFieldClass.UserValueNumber;

            [GarroraCanFilter(true, false, true, eClassificationFreeType.Text)]
            public const string QuoteClassificationLinkValueText = "Quote" +
              "|(" + TSearchableFieldClass.stringType + ")" +
              "|" + quoteClassificationLinkTable + "|" + TSearchableFieldClass.UserValueText;

            [GarroraCanFilter(true, false, true, eClassificationFreeType.DateTime)]
            public const string QuoteClassificationLinkValueDateTime = "Quote" +
              "|(" + TSearchableFieldClass.dateTimeType + ")" +
              "|" + quoteClassificationLinkTable + "|" + TSearchableFieldClass.UserValueDateTime;

            [GarroraCanFilter(true, false, true, eClassificationFreeType.YesNo)]
            public const string QuoteClassificationLinkValueYesNo = "Quote" +
              "|(" + TSearchableFieldClass.boolType + ")" +
              "|" + quoteClassificationLinkTable + "|" + TSearchableFieldClass.UserValueYesNo;
            #endregion
        }
    }
}
