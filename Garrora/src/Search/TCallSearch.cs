/*
 * Defines the searchable call fields as pipe-separated descriptor constants and a search class
 * that returns matching calls as TCall records. Each descriptor holds a label, a bracketed type, a
 * table, a column and sometimes a fifth editor hint. TCallSearch wraps a single criterion in an
 * AND group and hands the group to the base _GetList, whose overrides name the Call table and the
 * TCall type. GetJoins walks the criteria tree recursively and adds notes, contact, company or
 * contact-classification joins only for fields that point at those tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garrora.Data;

namespace Garrora.Search
{
	/// <summary>
	/// Fields in the nested Notes, Company and Contact classes are told apart by class membership
	/// in TCallSearch.GetJoins, so moving a constant between classes changes which join is added.
	/// </summary>
	public class TCallField:TSearchableFieldClass
	{
		#region Database table c# representative constant strings
		/// <summary>
		/// These names equal the join prefix plus table used in GetJoins; for example "_NOTES_" +
		/// "Note" gives "_NOTES_Note", the alias the notes ON clause refers to.
		/// </summary>
		public const string callTable					=@"Call";
		public const string notesTable					=@"_NOTES_Note";
		public const string contactTable				=@"_CONTACT_Contact";
		public const string companyTable				=@"_COMPANY_Company";
		/// <summary>
		/// {0} in these table names is filled with the field's display name, giving each
		/// classification its own set of aliased joins.
		/// </summary>
		public const string callClassificationTable		=@"_CALL_{0}_CLASSIFICATION_Classification";
		public const string callClassificationLinkTable	=@"_CALL_{0}_CLASSIFICATIONLINK_ClassificationLink";
        /// <summary>
        /// Private, yet the nested Contact class can use them because nested types see their
        /// container's private members.
        /// </summary>
        private const string contactClassificationTable = @"_CONTACT_{0}_CLASSIFICATION_Classification";
        private const string contactClassificationLinkTable = @"_CONTACT_{0}_CLASSIFICATIONLINK_ClassificationLink";
		#endregion
		#region Virtual columns that refer to more than one actual database column, compiled at runtime.
		/// <summary>
		/// Used as the column part of Contact.Name in place of a real column name.
		/// </summary>
		public const string VIRTUAL_CONTACT_NAME		=@"***VIRTUAL_CONTACT_NAME";
		#endregion
		#region Call important Filters
		/// <summary>
		/// The fifth part, BOOLEAN_YESNO_DROPDOWN, is an editor hint; ItemDate below has only four
		/// parts and so carries none.
		/// </summary>
		[GarroraCanFilter]
		public const string Complete="Complete"+"|(bool)|"+callTable			+"|Complete"		+"|BOOLEAN_YESNO_DROPDOWN";

		[GarroraCanFilter]
		public const string ItemDate="Call Date"+"|(datetime)|"+callTable		+"|CallDateAndTime";
		
		/// <summary>
		/// Filters on the InternalCallType integer column, with a call type dropdown as the editor.
		/// </summary>
		[GarroraCanFilter]
		public const string CallType="Call Type"+"|(int)|"+callTable			+"|InternalCallType"	+"|CALL_TYPE_DROPDOWN";
		
		[GarroraCanFilter]
		public const string CommsType="Comms Type"+"|(string)|"+callTable		+"|CommunicationType"	+"|COMMUNICATION_TYPE_DROPDOWN";
		
		[GarroraCanFilter]
		public const string ContactID="Staff Member"+"|(int)|"+callTable		+"|AssignedContactID"	+"|STAFF_MEMBERS_DROPDOWN";
		
		/// <summary>
		/// Also returned by CustomerRemoteSearchField, so customer-scoped searches filter on
		/// Call.CompanyID.
		/// </summary>
		[GarroraCanFilter]
		public const string CompanyID="Company"+"|(int)|"+callTable			+"|CompanyID"	+"|CUSTOMER_SELECT_BUTTON";
		#endregion
		#region Call classifications from table _CALL_Classification & class extensions from _CONTACT_Contact & _COMPANY_Company
		/// <summary>
		/// Here the first part is the Call table name in the label position, and the table part
		/// keeps its {0} placeholder.
		/// </summary>
		[GarroraCanFilter(isClassificationField:true)]
		public const string ClassificationID=callTable+"|(int)|"+callClassificationTable+"|ParentClassifications";

		/// <summary>
		/// Hidden and not required, and tied to the Number free type, so it is paired with a
		/// classification rather than shown as its own filter.
		/// </summary>
		[GarroraCanFilter(hidden:true, required:false, isClassificationField:true, eClassificationFreeType.Number)]
		public const string ClassificationLinkValueNumber=callTable+"|(decimal)|"+callClassificationLinkTable+"|UserValueNumber";

		[GarroraCanFilter(hidden:true, required:false, isClassificationField:true, eClassificationFreeType.Text)]
		public const string ClassificationLinkValueText=callTable+"|(string)|"+callClassificationLinkTable+"|UserValueText";
		
		[GarroraCanFilter(hidden:true, required:false, isClassificationField:true, eClassificationFreeType.DateTime)]
		public const string ClassificationLinkValueDateTime=callTable+"|(datetime)|"+callClassificationLinkTable+"|UserValueDateTime";
		
		[GarroraCanFilter(hidden:true, required:false, isClassificationField:true, eClassificationFreeType.YesNo)]
		public const string ClassificationLinkValueYesNo=callTable+"|(bool)|"+callClassificationLinkTable+"|UserValueYesNo";
		#endregion

		/// <summary>
		/// Shown but read-only, like ForeignTable below.
		/// </summary>
		[GarroraCanFilter(hidden:false, readOnly:true)]
		public const string ForeignID="ForeignID" + "|(int)|" + callTable + "|ForeignID";

		[GarroraCanFilter(hidden: false, readOnly: true)]
		public const string ForeignTable = "ForeignTable" + "|(string)|" + callTable + "|ForeignTable";


        /// <summary>
        /// Sales-scoped searches filter on the assigned staff member, and the ID type tells the
        /// caller it is a contact ID.
        /// </summary>
        public override Tuple<string, eRemoteSearchFieldIDType> GetSalesRemoteSearchField() { return new Tuple<string, eRemoteSearchFieldIDType>(ContactID,eRemoteSearchFieldIDType.ContactID); }
		public override string CustomerRemoteSearchField { get { return CompanyID; } }



		/// <summary>
		/// Any field declared here makes GetJoins add the notes join.
		/// </summary>
		public class Notes{
			[GarroraCanFilter]
			public const string Description		="Notes"		+"|(text)|"+notesTable			+"|Notes_PlainText";
		}

		/// <summary>
		/// Fields here are joined through Call.CompanyID.
		/// </summary>
		public class Company
		{
			[GarroraCanFilter]
			public const string AccountManagerID		="Company Account Manager"		+"|(int)|"+companyTable			+"|AccountManagerID"    + "|ACCOUNT_MANAGER_DROPDOWN";
		}

		public class Contact{
			[GarroraCanFilter]
			public const string Salutation			="Contact Salutation"	+"|(string)|"+contactTable		+"|Salutation";
			[GarroraCanFilter]
			public const string Surname				="Contact Surname"		+"|(string)|"+contactTable		+"|Surname";
			[GarroraCanFilter]
			public const string FirstName			="Contact First Name"	+"|(string)|"+contactTable		+"|FirstName";
			[GarroraCanFilter]
			public const string Position			="Contact Position"		+"|(string)|"+contactTable		+"|Position";
			/// <summary>
			/// The column part is VIRTUAL_CONTACT_NAME rather than a real column.
			/// </summary>
			[GarroraCanFilter]
			public const string Name				="Contact Name"			+"|(string)|"+contactTable		+"|"+ VIRTUAL_CONTACT_NAME;


			/// <summary>
			/// For contact classifications the first part is "Contact", and this is the DisplayName
			/// that GetJoins splices into the alias.
			/// </summary>
			[GarroraCanFilter(isClassificationField:true)]
			public const string ClassificationID        ="Contact"+"|(int)|"+contactClassificationTable+"|ParentClassifications";

			/// <summary>
			/// The table part contains both _CONTACT_ and _CLASSIFICATIONLINK_ClassificationLink,
			/// which is what sends this field to the link-table branch of GetJoins.
			/// </summary>
			[GarroraCanFilter(hidden:true, required:false, isClassificationField:true, eClassificationFreeType.Number)]
			public const string ClassificationLinkValueNumber ="Contact"+"|(decimal)|"+contactClassificationLinkTable+"|UserValueNumber";

			[GarroraCanFilter(hidden:true, required:false, isClassificationField:true, eClassificationFreeType.Text)]
			public const string ClassificationLinkValueText="Contact"+"|(string)|"+contactClassificationLinkTable+"|UserValueText";
		
			[GarroraCanFilter(hidden:true, required:false, isClassificationField:true, eClassificationFreeType.DateTime)]
			public const string ClassificationLinkValueDateTime="Contact"+"|(datetime)|"+contactClassificationLinkTable+"|UserValueDateTime";
		
			[GarroraCanFilter(hidden:true, required:false, isClassificationField:true, eClassificationFreeType.YesNo)]
			public const string ClassificationLinkValueYesNo="Contact"+"|(bool)|"+contactClassificationLinkTable+"|UserValueYesNo";
		}

	}

	/// <summary>
	/// Searches calls and returns them as TCall records; joins are added only for tables the
	/// criteria refer to.
	/// </summary>
	public class TCallSearch:TSearch{
		#region MAIN FUNCTIONS
		/// <summary>
		/// Wrapping in an AND group lets both overloads share one query path.
		/// </summary>
		public List<Garrora.Data.TCall> GetList(TSearchCriteriaItem searchCriteriaItem){
			TSearchCriteriaGroup searchCriteriaGroup=new TSearchCriteriaGroup(eSearchLogicOperator.AND);
			searchCriteriaGroup.Items.Add(searchCriteriaItem);
			return GetList(searchCriteriaGroup);
		}

		/// <summary>
		/// Cast throws if the base returns any object that is not a TCall.
		/// </summary>
		public List<Garrora.Data.TCall> GetList(TSearchCriteriaGroup searchCriteriaGroup){
		    return _GetList(searchCriteriaGroup).Cast<Garrora.Data.TCall>().ToList();
		}
		#endregion

		#region HELPER FUNCTIONS
		#region provide list of tables showing archived data
		/// <summary>
		/// Returns an empty list, so no table is named for archived rows.
		/// </summary>
		protected override List<string> TablesShowingArchivedData(){
			return new List<string>(){
				//NO TABLES REQUIRE ARCHIVED DATA be written
			};
		}
		#endregion

		#region Primary table defined for task.
		protected override string GetPrimaryTableName(){return Garrora.Data.TCall.DatabaseTableName;}
		#endregion
		
		#region class that is the primary table for call
		protected override Type GetTBaseType_For_GetList(){return typeof(Garrora.Data.TCall);}
		#endregion
		/// <summary>
		/// Returns null, so no second base type is supplied for this search.
		/// </summary>
		protected override Type GetVBaseType_For_GetList(){return null;}


		protected override void GetJoins(TSearchItem item,  List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses){
			// AddJoinItem returning false on a repeat keeps each alias joined once, however many
			// criteria name it.
			if(item is TSearchCriteriaGroup) foreach(TSearchItem internalItem in ((TSearchCriteriaGroup)item).Items) GetJoins(internalItem, joinTables, joinOnClauses);
		else if(item is TSearchCriteriaItem){
				TSearchCriteriaItem sci=(TSearchCriteriaItem)item;

				//JOIN TO NOTES
				if(IsFieldInClass(typeof(TCallField.Notes), sci.Field)){
					// The ON clause limits notes to those owned by the Call table and this call's
					// ID; a call can match more than one note row.
					if (AddJoinItem(joinTables, "_NOTES_", "Note", true))
                        AddOnClauses(joinOnClauses, new string[] { "[_NOTES_Note].[ForeignTable]='" + Garrora.Data.TCall.DatabaseTableName + "' AND [_NOTES_Note].[ForeignID]=[Call].[ID]" });
				//JOINING To CLIENT
				}else if(IsFieldInClass(typeof(TCallField.Contact), sci.Field)){
					// Call fields use ContactID for the contact join but AssignedContactID for the
					// staff filter; these are different columns.
					if (AddJoinItem(joinTables, "_CONTACT_", "Contact", true))
                        AddOnClauses(joinOnClauses, new string[] { "[_CONTACT_Contact].[ID]=[Call].[ContactID]" });
				}else if(IsFieldInClass(typeof(TCallField.Company), sci.Field)){
					// Company fields join on Call.CompanyID.
					if (AddJoinItem(joinTables, "_COMPANY_", "Company", true))
                        AddOnClauses(joinOnClauses, new string[] { "[_COMPANY_Company].[ID]=[Call].[CompanyID]" });
				}

				//JOINING To CONTACT CLASSIFICATIONS
				else if(sci.Field.Contains("_CONTACT_") && sci.Field.Contains("_CLASSIFICATIONLINK_ClassificationLink")){
					// DisplayName becomes part of a SQL alias, so it must contain nothing but
					// characters valid inside square brackets.
					Garrora.Search.TFieldDescriptor descriptor = GetFieldDescriptor(sci.Field);
					// With a DisplayName of Contact the alias becomes
					// _CONTACT_Contact_CLASSIFICATIONLINK_ClassificationLink, so each DisplayName
					// gets its own link join.
					if(AddJoinItem(joinTables, "_CONTACT_" + descriptor.DisplayName + "_CLASSIFICATIONLINK_", "ClassificationLink", true)){
						// Both conditions are needed: ForeignTable limits links to contacts and
						// ForeignID ties them to the call's contact.
						AddOnClauses(joinOnClauses, new string[]{"[_CONTACT_" + descriptor.DisplayName + "_CLASSIFICATIONLINK_ClassificationLink].[ForeignTable]='Contact'","[_CONTACT_" + descriptor.DisplayName + "_CLASSIFICATIONLINK_ClassificationLink].[ForeignID]=[Call].[ContactID]"});
					}
				}else if(sci.Field.Contains("_CONTACT_") && sci.Field.Contains("_CLASSIFICATION_Classification")){
					Garrora.Search.TFieldDescriptor descriptor = GetFieldDescriptor(sci.Field);
					// The link alias uses the _CLASSIFICATION_ prefix, which keeps it separate
					// from the value-filter link join above.
					if(AddJoinItem(joinTables, "_CONTACT_" + descriptor.DisplayName + "_CLASSIFICATION_", "ClassificationLink", true)){
						// The ON clauses match those of the value link above but use the
						// _CLASSIFICATION_ alias.
						AddOnClauses(joinOnClauses, new string[]{
							"[_CONTACT_" + descriptor.DisplayName + "_CLASSIFICATION_ClassificationLink].[ForeignTable]='Contact'",
							"[_CONTACT_" + descriptor.DisplayName + "_CLASSIFICATION_ClassificationLink].[ForeignID]=[Call].[ContactID]"
						});
						// Added only when the link join was new, so the pair is added once
						// together; it follows the link because its ON clause refers to the link
						// alias.
						AddJoinItem(joinTables, "_CONTACT_" + descriptor.DisplayName + "_CLASSIFICATION_", "Classification");
						AddOnClauses(joinOnClauses, new string[]{"[_CONTACT_" + descriptor.DisplayName + "_CLASSIFICATION_Classification].[ID]=[_CONTACT_" + descriptor.DisplayName + "_CLASSIFICATION_ClassificationLink].[ClassificationID]"});
					}
				}
			}
		}
        #endregion
	}
}//END OF NAMESPACE Garrora.Search
