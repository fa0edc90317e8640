/*
 * Fetches contact-sync records through XContactSync.GetList, filtered by foreign table and
 * optionally by contact id. The public shortcuts each pass one table's name to a
 * GetXContactSyncsForExsists overload, which builds a search criteria group and hands it, with the
 * fixed property list, to GetXContactSyncs.
 */
using System.Collections.Generic;
using Garrora.Search;


namespace Garrora.Data.X.XGetters
{
	public class XContactSyncGetters
	{
		/// <summary>
		/// Builds the property names from lambdas on a throwaway instance, so renaming a property
		/// also updates this list.
		/// </summary>
		private static List<string> RequredProperties()
		{
			var pAddress = new XContactSync();
			return new List<string>
			{
				XBase.GetPropertyName(() => pAddress.ForeignTable),
				XBase.GetPropertyName(() => pAddress.ForeignGrouping),
				XBase.GetPropertyName(() => pAddress.ForeignID),
				XBase.GetPropertyName(() => pAddress.Archived),
				XBase.GetPropertyName(() => pAddress.Deleted),
				XBase.GetPropertyName(() => pAddress.ContactID),
				XBase.GetPropertyName(() => pAddress.ForeignID)
			};
		}

		public static List<XContactSync> GetXContactSyncForAddresses(int contactID)
		{
			return GetXContactSyncsForExsists(contactID, TAddress.DatabaseTableName);
		}

		public static List<XContactSync> GetXContactSyncForCompanys(int contactID)
		{
			return GetXContactSyncsForExsists(contactID, TCompany.DatabaseTableName);
		}

		/// <summary>
		/// Without a contact id, this returns certificate syncs for every contact.
		/// </summary>
		public static List<XContactSync> GetXContactSyncForCertificates()
		{
			return GetXContactSyncsForExsists(TCertificateData.DatabaseTableName);
		}

		public static List<XContactSync> GetXContactSyncForCertificates(int contactID)
		{
			return GetXContactSyncsForExsists(contactID, TCertificateData.DatabaseTableName);
		}

		public static List<XContactSync> GetXContactSyncsForExsists(string foreignTable)
		{
			var criteria = new TSearchCriteriaGroup();
			criteria.Items.Add(new TSearchCriteriaItem("ContactSync|(string)|ContactSync|ForeignTable", eSearchOperator.EQUALS, foreignTable));
			return GetXContactSyncs(RequredProperties(), criteria);
		}

		public static List<XContactSync> GetXContactSyncsForExsists(int contactID, string foreignTable)
		{
			var criteria = new TSearchCriteriaGroup();
			// Both the contact filter and the table filter go into the same criteria group.
			criteria.Items.Add(new TSearchCriteriaItem("Contact|(int)|ContactSync|ContactID|STAFF_MEMBERS_DROPDOWN", eSearchOperator.EQUALS, contactID));
			criteria.Items.Add(new TSearchCriteriaItem("ContactSync|(string)|ContactSync|ForeignTable", eSearchOperator.EQUALS, foreignTable));

			// RequredProperties builds a new list on each call.
			return GetXContactSyncs(RequredProperties(), criteria);
		}

		/// <summary>
		/// Any caller can pass its own property list and criteria; the helpers above all pass
		/// RequredProperties.
		/// </summary>
		public static List<XContactSync> GetXContactSyncs(List<string> requiredProperties, TSearchCriteriaGroup criteria)
		{
			var contactSync = new XContactSync();
			return contactSync.GetList<XContactSync>(requiredProperties, criteria, "", null);
		}
	}
}
