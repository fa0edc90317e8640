/*
 * Describes the searchable fields of company addresses and builds the address search that uses
 * them. TCompanyAddressField holds pipe-separated descriptor strings (label, type, table, column).
 * TCompanyAddressSearch turns those descriptors into table joins. A search always inner-joins the
 * owning company and preloads a few company columns. For each criteria item it adds only the
 * classification or contact joins that item's field needs. Results are read from the Address table
 * and returned as TAddress objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garrora.Data;

namespace Garrora.Search
{
	public class TCompanyAddressField:TSearchableFieldClass
	{
		#region Database table c# representative constant strings
		/// <summary>
		/// The table names below are reused inside the field descriptors, so a rename here changes
		/// every descriptor string and every join alias built from it.
		/// </summary>
		public const string addressTable				= @"Address";
		public const string companyTable				= @"_COMPANY_Company";
		public const string contactTable				= @"_CONTACT_Contact";
		public const string VIRTUAL_COMPANYADDRESS_CONTACT_NAME = @"***VIRTUAL_COMPANYADDRESS_CONTACT_NAME";
		public const string addressClassificationTable = @"_ADDRESS_CLASSIFICATION_Classification";
		public const string addressClassificationLinkTable = @"_ADDRESS_CLASSIFICATIONLINK_ClassificationLink";
		#endregion
		#region Virtual columns that refer to more than one actual database column, compiled at runtime.
        /// <summary>
        /// These values begin with "***" and are used as the column segment, so they stand in for a
        /// column name rather than naming a real column.
        /// </summary>
        public const string VIRTUAL_WHOLEADDRESS		= @"***VIRTUAL_WHOLEADDRESS";
        public const string VIRTUAL_ADDRESS_COMPANYID   = @"***VIRTUAL_ADDRESS_COMPANYID";
		#endregion
        #region Basic table 'Address' fields
		[GarroraCanFilter]
		public const string WholeAddress=addressTable			+"|(string)|"+addressTable		+"|"+VIRTUAL_WHOLEADDRESS;

		[GarroraCanFilter]
		public const string Line1="Line 1"						+"|(string)|"+addressTable		+"|Line1";
		
		[GarroraCanFilter]
		public const string Line2="Line 2"						+"|(string)|"+addressTable		+"|Line2";
		
		[GarroraCanFilter]
		public const string Line3="Line 3"						+"|(string)|"+addressTable		+"|Line3";

		[GarroraCanFilter]
		public const string Town="Town"							+"|(string)|"+addressTable		+"|Town";

		[GarroraCanFilter]
		public const string PostCode="PostCode"					+"|(string)|"+addressTable		+"|PostCode";

		[GarroraCanFilter]
		public const string County="County"						+"|(string)|"+addressTable		+"|County";

		[GarroraCanFilter]
		public const string CountryCode="Country Code"			+"|(string)|"+addressTable		+"|CountryCode";
		
		[GarroraCanFilter]
		public const string Reference="Reference"				+"|(string)|"+addressTable		+"|Reference";

		[GarroraCanFilter]
		public const string Description="Description"			+"|(string)|"+addressTable		+"|Description";

		[GarroraCanFilter(hidden:false, readOnly:true)]
		public const string CurrentVersion="CurrentVersion"		+"|(bool)|"+addressTable		+"|CurrentVersion";

		/// <summary>
		/// This field has no GarroraCanFilter attribute, yet Grouping is the key that the
		/// classification and contact joins match on.
		/// </summary>
		public const string Grouping			="Grouping"			+"|(int)|"+addressTable			+"|Grouping";
		
		[GarroraCanFilter]
		public const string CompanyID="Company"					+"|(int)|"+addressTable			+"|"+VIRTUAL_ADDRESS_COMPANYID	+"|CUSTOMER_SELECT_BUTTON";
		
		[GarroraCanFilter(hidden:false, readOnly:true)]
		public const string ForeignTable		="ForeignTable"		+"|(string)|"+addressTable		+"|ForeignTable";
		
		[GarroraCanFilter(hidden:false, readOnly:true)]
		public const string ForeignID			="ForeignID"		+"|(int)|"+addressTable			+"|ForeignID";
		#endregion
		#region Address classifications from table _ADDRESS_Classification & class extensions from _CONTACT_Contact & _COMPANY_Company
		[GarroraCanFilter(isClassificationField:true)]
		public const string ClassificationID	=addressTable			+"|(int)|"+addressClassificationTable		+"|ParentClassifications";

		[GarroraCanFilter(hidden:true, required:false, isClassificationField:true, eClassificationFreeType.Number)]
		public const string ClassificationLinkValueNumber	=addressTable+"|(decimal)|"+addressClassificationLinkTable		+"|UserValueNumber";

		[GarroraCanFilter(hidden:true, required:false, isClassificationField:true, eClassificationFreeType.Text)]
		public const string ClassificationLinkValueText		=addressTable+"|(string)|"+addressClassificationLinkTable		+"|UserValueText";
		
		[GarroraCanFilter(hidden:true, required:false, isClassificationField:true, eClassificationFreeType.DateTime)]
		public const string ClassificationLinkValueDateTime	=addressTable+"|(datetime)|"+addressClassificationLinkTable		+"|UserValueDateTime";
		
		[GarroraCanFilter(hidden:true, required:false, isClassificationField:true, eClassificationFreeType.YesNo)]
		public const string ClassificationLinkValueYesNo	=addressTable+"|(bool)|"+addressClassificationLinkTable		+"|UserValueYesNo";
		#endregion

		/// <summary>
		/// Returns the full CompanyID descriptor string, not just the column name.
		/// </summary>
		public override string CustomerRemoteSearchField { get { return CompanyID; } }

		/// <summary>
		/// Returns the Grouping descriptor, which has no GarroraCanFilter attribute.
		/// </summary>
		public override string GetSiteRemoteSearchField() { return Grouping; }


		public class Company{
		}

		public class Contact{
			/// <summary>
			/// Every Contact field names the _CONTACT_Contact table, and GetJoins uses
			/// IsFieldInClass on this nested class to decide when the contact joins are needed.
			/// </summary>
			[GarroraCanFilter]
			public const string Salutation			="Contact Salutation"	+"|(string)|"+contactTable		+"|Salutation";
			[GarroraCanFilter]
			public const string Surname				="Contact Surname"		+"|(string)|"+contactTable		+"|Surname";
			[GarroraCanFilter]
			public const string FirstName			="Contact First Name"	+"|(string)|"+contactTable		+"|FirstName";
			[GarroraCanFilter]
			public const string Position			="Contact Position"		+"|(string)|"+contactTable		+"|Position";
			[GarroraCanFilter]
            public const string Name                ="Contact Name"         +"|(string)|"+contactTable      +"|"+ VIRTUAL_COMPANYADDRESS_CONTACT_NAME;
		}

	}//END OF CLASS TCompanyAddressField



	public class TCompanyAddressSearch : TSearch
	{
		#region MAIN FUNCTIONS
		#region For specialised calls back into the data layer.
		#region Pre-loading of data for quicker data access
		#region Pre-loading Select statement function that can be overridden and used in derived class
		protected override string GetPreloadSelect()
		{
			// Each column reads from the alias formed by the "COMPANYADDRESS_SEARCH_PRELOAD_"
			// prefix plus "Company", so it depends on the join that AddPreloadJoin adds.
			return
			", [COMPANYADDRESS_SEARCH_PRELOAD_Company].[CompanyName] AS [PRELOAD_COMPANY_CompanyName]" +
			", [COMPANYADDRESS_SEARCH_PRELOAD_Company].[FirstName] AS [PRELOAD_COMPANY_FirstName]" +
			", [COMPANYADDRESS_SEARCH_PRELOAD_Company].[Surname] AS [PRELOAD_COMPANY_Surname]" +
			", [COMPANYADDRESS_SEARCH_PRELOAD_Company].[Salutation] AS [PRELOAD_COMPANY_Salutation]" +
			", [COMPANYADDRESS_SEARCH_PRELOAD_Company].[RecordType] AS [PRELOAD_COMPANY_RecordType]"
			;
		}        
		#endregion
		#region Pre-loading Join statement function that can be overridden and used in derived class

		protected override void AddPreloadJoin(List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
		{
			AddJoinItem(joinTables, "COMPANYADDRESS_SEARCH_PRELOAD_", "Company");
			// A company matches only when the address's ForeignTable names the company table and
			// the company is neither archived nor deleted; {false} is a placeholder written into
			// the SQL text.
			AddOnClauses(joinOnClauses, new string[] {
				@"[COMPANYADDRESS_SEARCH_PRELOAD_Company].[ID]=[ADDRESS].[ForeignID]" +
						" AND [ADDRESS].[ForeignTable]='" + Garrora.Data.TCompany.DatabaseTableName +"' " +
						" AND [COMPANYADDRESS_SEARCH_PRELOAD_Company].[Archived] = {false} " +
						" AND [COMPANYADDRESS_SEARCH_PRELOAD_Company].[Deleted] = {false}"
			});
		}
		#endregion
		#endregion
        
		#region TItem search, allowing specific filter to also be applied 
        public List<Garrora.Data.TAddress> GetList(TSearchCriteriaItem searchCriteriaItem)
		{
			// Wraps the single item in an AND group so it goes through the same path as a group
			// search.
			TSearchCriteriaGroup searchCriteriaGroup=new TSearchCriteriaGroup(eSearchLogicOperator.AND);
			searchCriteriaGroup.Items.Add(searchCriteriaItem);
			return GetList(searchCriteriaGroup);
		}
		#endregion

		#region Normal TList search.
        public List<Garrora.Data.TAddress> GetList(TSearchCriteriaGroup searchCriteriaGroup)
        {
            // Cast<TAddress> throws if _GetList returns an element that is not a TAddress.
            return _GetList(searchCriteriaGroup).Cast<Garrora.Data.TAddress>().ToList();
		}
		#endregion
        #endregion
		#endregion

		#region HELPER FUNCTIONS
		#region for searching specific content
		#region provide list of tables showing archived data
		protected override List<string> TablesShowingArchivedData()
		{
			// The list is empty, so no table is marked as showing archived data.
			return new List<string>(){
				//NO TABLES REQUIRE ARCHIVED DATA be written
			};
		}
		#endregion

		#region Primary table defined for task.
		protected override string GetPrimaryTableName(){return Garrora.Data.TAddress.DatabaseTableName;}
		#endregion
		
		#region class that is the primary table for call
		protected override Type GetTBaseType_For_GetList(){return typeof(Garrora.Data.TAddress);}
		#endregion
		protected override Type GetVBaseType_For_GetList(){return null;}
		#endregion

		#region Force company to be joined
		/// <summary>
		/// This is an inner join, so addresses without a matching company never appear. Like the
		/// preload join, it checks ForeignTable.
		/// </summary>
		protected override void GetForcedJoins(List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
            // The ON clauses are added only when AddINNERJoinItem returns true. Both conditions
            // are needed, because ForeignID alone could match an address whose ForeignTable points
            // at some other table.
            if (AddINNERJoinItem(joinTables, "_COMPANY_", "Company", true))
                AddOnClauses(joinOnClauses, new string[] { "[_COMPANY_Company].[ID]=[Address].[ForeignID]", "[Address].[ForeignTable]='" + Garrora.Data.TCompany.DatabaseTableName + "'" });
        }
        #endregion

		#region GetJoins - Calculate joinr statement parts required to support data filter
		protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
			// Groups are walked recursively, so a field nested at any depth of criteria still adds
			// its joins.
			if(item is TSearchCriteriaGroup) foreach(TSearchItem internalItem in ((TSearchCriteriaGroup)item).Items) GetJoins(internalItem, joinTables, joinOnClauses);
			else if(item is TSearchCriteriaItem)
			{
                TSearchCriteriaItem sci = (TSearchCriteriaItem)item;

				//JOINING To CLASSIFICATIONS & CONTACT NAME
				if (sci.Field.Contains("_ADDRESS_") && sci.Field.Contains("_CLASSIFICATIONLINK_ClassificationLink"))
				{
					// This alias (_ADDRESS_CLASSIFICATIONLINK_) is separate from the link alias
					// used in the next branch, so a search that filters on both a classification
					// and a free value joins the link table twice.
					if (AddJoinItem(joinTables, "_ADDRESS_CLASSIFICATIONLINK_", "ClassificationLink", true))
                    {
                        AddOnClauses(joinOnClauses, new string[] { "[_ADDRESS_CLASSIFICATIONLINK_ClassificationLink].[ForeignTable]='Address'", "[_ADDRESS_CLASSIFICATIONLINK_ClassificationLink].[ForeignGrouping]=[Address].[Grouping]" });
                    }
				}
				else if (sci.Field.Contains("_ADDRESS_") && sci.Field.Contains("_CLASSIFICATION_Classification"))
				{
					// When this returns true, both the link join and the Classification join are
					// added under the same _ADDRESS_CLASSIFICATION_ prefix. The Classification ON
					// clause refers to the link alias, so the link join must come first.
					if (AddJoinItem(joinTables, "_ADDRESS_CLASSIFICATION_", "ClassificationLink", true))
					{
                        AddOnClauses(joinOnClauses, new string[] {"[_ADDRESS_CLASSIFICATION_ClassificationLink].[ForeignTable]='Address'", "[_ADDRESS_CLASSIFICATION_ClassificationLink].[ForeignGrouping]=[Address].[Grouping]" });
                        AddJoinItem(joinTables, "_ADDRESS_CLASSIFICATION_", "Classification");
                        AddOnClauses(joinOnClauses, new string[] { "[_ADDRESS_CLASSIFICATION_Classification].[ID]=[_ADDRESS_CLASSIFICATION_ClassificationLink].[ClassificationID]" });
                    }
				} 
				else if (IsFieldInClass(typeof(TCompanyAddressField.Contact), sci.Field))
                {
					// Contacts are reached through ContactLink on the address Grouping, then
					// Contact on ContactID. An address with several linked contacts can therefore
					// match through more than one row.
					if (AddJoinItem(joinTables, "_CONTACT_", "ContactLink", true))
					{
                        AddOnClauses(joinOnClauses, new string[] { "[_CONTACT_ContactLink].[AddressGrouping]=[Address].[Grouping]" });
                        AddJoinItem(joinTables, "_CONTACT_", "Contact");
                        AddOnClauses(joinOnClauses, new string[] { "[_CONTACT_Contact].[ID]=[_CONTACT_ContactLink].[ContactID]" });
                    }
				}
			}
		}
        #endregion
		#endregion
	}
}//END OF NAMESPACE Garrora.Search
