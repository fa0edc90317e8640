/*
 * Defines filter descriptors for purchase credit items. Each is a constant pipe-separated string
 * of label, type in parentheses, table and column, with an optional fifth part naming a selector,
 * such as PRODUCT_SELECT_BUTTON on ProductID. Item columns point at the item table, while the
 * nested PurchaseCredit class points at the parent credit through the _PURCHASECREDIT_ table
 * alias.
 */
using Garrora.Data;

namespace Garrora.Search
{
    public class TPurchaseCreditItemField : TSearchableFieldClass
    {
        /// <summary>
        /// pcItemTable and purchaseCreditItemTable hold the same value, and the fields below use
        /// pcItemTable.
        /// </summary>
        public const string pcItemTable = TSearchableFieldClass.TPurchaseCreditItemTableName;
        public const string purchaseCreditItemTable = TSearchableFieldClass.TPurchaseCreditItemTableName;
        public const string partReferenceField = "PartReference";
        #region tables
        /// <summary>
        /// The alias is the prefix plus the credit table name, so parent-credit fields name the
        /// joined credit rather than the item table.
        /// </summary>
        public const string pcTable = "_PURCHASECREDIT_" + TPurchaseCreditField.purchaseCreditTable;
        #endregion

        #region PurchaseCreditItem

        /// <summary>
        /// Example: ID becomes 'Item ID|(' + stringType + ')|' + pcItemTable + '|' + idField, which
        /// has four parts and no selector.
        /// </summary>
        [GarroraCanFilter(false, true)]
        public const string ID = "Item ID" +
          "|(" + TSearchableFieldClass.stringType + ")" +
          "|" + pcItemTable + "|" + TSearchableFieldClass.idField;

        [GarroraCanFilter]
        public const string Description = "Description" +
          "|(" + TSearchableFieldClass.textType + ")" +
          "|" + pcItemTable + "|" + TSearchableFieldClass.descriptionFieldPlainText;

        [GarroraCanFilter]
        public const string ProductID = "Product" +
          "|(" + TSearchableFieldClass.intType + ")" +
          "|" + pcItemTable + "|" + TSearchableFieldClass.productIDField + "|" + TSearchableFieldClass.PRODUCT_SELECT_BUTTON;

        [GarroraCanFilter]
        public const string PartReference = "Part Ref" +
          "|(" + TSearchableFieldClass.stringType + ")" +
          "|" + pcItemTable + "|" + TPurchaseCreditItemField.partReferenceField;
        #endregion

        /// <summary>
        /// Fields on the parent credit are grouped in a nested class. Supplier and Category carry a
        /// fifth selector part; Credit Ref and Date do not.
        /// </summary>
        public class PurchaseCredit
        {
            #region PurchaseCredit

            [GarroraCanFilter]
            public const string CompanyID = "Supplier" +
              "|(" + TSearchableFieldClass.intType + ")" +
              "|" + pcTable + "|" + TSearchableFieldClass.companyIDField + "|" + TSearchableFieldClass.SUPPLIER_SELECT_BUTTON;
            [GarroraCanFilter]
            public const string CreditRef = "Credit Ref" +
              "|(" + TSearchableFieldClass.stringType + ")" +
              "|" + pcTable + "|" + TPurchaseCreditField.creditRefField;
            [GarroraCanFilter]
            public const string CategoryClassificationID = "Category" +
              "|(" + TSearchableFieldClass.intType + ")" +
              "|" + pcTable + "|" + TPurchaseCreditField.categoryClassificationIDField + "|" + TSearchableFieldClass.PURCHASEINVOICE_CATEGORY_DROPDOWN;

            [GarroraCanFilter]
            public const string Date = "Date" +
              "|(" + TSearchableFieldClass.dateTimeType + ")" +
              "|" + pcTable + "|" + TPurchaseCreditField.creditDateField;
            #endregion
        }
    }
}
