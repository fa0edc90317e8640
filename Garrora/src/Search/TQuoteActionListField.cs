/*
 * Declares the searchable columns of the ActionList table and, in the nested Quote class, of
 * _QUOTE_Quote, which TQuoteActionListSearch always inner-joins. Each string has the form
 * label|type|table|column, optionally followed by a GUI render key.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Garrora.Search
{
    public class TQuoteActionListField : TSearchableFieldClass
    {
        public const string actionListTable = "ActionList";
        /// <summary>
        /// Holds the alias _QUOTE_Quote, used as the table segment of every nested Quote string and
        /// matching the name in TQuoteActionListSearch's ON clauses.
        /// </summary>
        private const string quoteQuoteable = "_QUOTE_Quote";


		/// <summary>
		/// This formats is as follows: Description in GUI | type | fieldValue in database | databaseFieldName in database table | GUIRenderMethodKey
		/// </summary>

		[GarroraCanFilter(false, true)]
		public const string ID = "ID|(int)|ActionList|ID";
		[GarroraCanFilter(false, true)]
		public const string ForeignID = "ForeignID|(int)|ActionList|ForeignID";
		[GarroraCanFilter(false, true)]
		public const string ForeignTable = "ForeignTable|(string)|ActionList|ForeignTable";
		[GarroraCanFilter(false, false)]
		public const string TemplateID = "Action List|(int)|ActionList|TemplateID|QUOTE_ACTION_LISTS_DROPDOWN";

		public class Quote
		{
			[GarroraCanFilter(false, false)]
			public const string CompanyID = "Quote Customer|(int)|" + quoteQuoteable + "|CompanyID|CUSTOMER_SELECT_BUTTON";
			/// <summary>
			/// StatusID and CategoryID read StatusClassificationID and
			/// QuoteCategoryClassificationID; only QuoteDate has no render key.
			/// </summary>
			[GarroraCanFilter(false, false)]
			public const string StatusID = "Quote Status|(int)|" + quoteQuoteable + "|StatusClassificationID|QUOTE_STATUS_DROPDOWN";
			[GarroraCanFilter(false, false)]
			public const string CategoryID = "Quote Category|(int)|" + quoteQuoteable + "|QuoteCategoryClassificationID|QUOTE_CATEGORY_DROPDOWN";
			[GarroraCanFilter]
			public const string QuoteDate = "Quote Date|(datetime)|" + quoteQuoteable + "|QuoteDate";
		}

        public TQuoteActionListField()
        {

        }

    }
}
