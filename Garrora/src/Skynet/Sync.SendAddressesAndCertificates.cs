/*
 * Pushes address, company, contact, equipment, certificate, classification, auxiliary-data,
 * lookup, tool and user-privilege rows to Skynet by building one SQL query per table and handing
 * each to ToSkynet with the row type and an eAdditionalData tag that matches the extra iSpare1
 * column the query selects. The *ByID methods take an ID list, return true at once when it is
 * empty, and then send the root rows followed by rows joined from them. SendCertificateAuxData,
 * SendCertificateTools and SendCertificateTestEquipment first query the qualifying IDs and then
 * delegate to their *ByID counterpart. Every send is ANDed into a success flag, so one failure
 * does not stop the rest, and CancelRequested is checked after each send and makes the method
 * return false at once. SyncVersion chooses between query shapes, with version 2 and later joining
 * ContactSync to tag rows with a contact ID.
 */
using System.Collections.Generic;

namespace Garrora.Skynet
{
    public partial class Sync
    {
		/// <summary>
		/// Sends the given addresses and the rows reached from them by Grouping or ForeignID: first
		/// the addresses, then their companies, then either contact links, contacts and contact
		/// items (includeContacts) or, for an ELLATRA certificate sync, contact items, company
		/// classification links and the classification tree, and finally equipment. Every query is
		/// limited to the same idList and skips queued addresses.
		/// </summary>
		bool SendAddressesByID(List<int> addressIDs, bool includeContacts, bool useLastSyncDate)
		{
			string sql;
			bool success = true;

			// An empty list returns true before any query is built, so it counts as success and
			// nothing is sent.
			if (addressIDs.Count == 0)
				return true;

			string idList = buildInStringList(addressIDs, true);

			// The version 2+ queries below select ContactSync.ContactID as iSpare1, and this tag
			// is passed with them; the older queries select the table alone and pass NotIncluded.
			eAdditionalData additionalData;
            if (SyncVersion > 1)
                additionalData = eAdditionalData.ContactID;
            else
                additionalData = eAdditionalData.NotIncluded;

			//Send Addresses
			if (SyncVersion > 1)
			{
				// This is an inner join on ContactSync by Grouping, so an address yields one row
				// per matching ContactSync row with ForeignTable '[Address]', and an address with
				// no such row is not sent at all in this query shape.
				sql = "select ContactSync.ContactID as iSpare1, Address.* from Address, ContactSync where 1=1 ";
				sql += "and contactSync.ForeignGrouping = Address.Grouping ";
				sql += "and contactSync.ForeignTable = '[Address]' ";
			}
			else
			{
				sql = "select Address.* from Address where 1=1 ";
			}
            sql += $"and Address.ID in  {idList} ";
			sql += "and ([Address].[Queued] = {false} or [Address].Queued is null)  ";
			sql += "[%%SENT_TO_CLOUD%%]";	// remove this marker before sending

			// The &= keeps going after a false result, so later tables are still sent, but the
			// method then returns false.
			success &= ToSkynet(typeof(Garrora.Data.TAddress), sql, useLastSyncDate, true, additionalData);

			// A cancel returns false at once and skips every later table, even if all sends so far
			// succeeded.
			if (CancelRequested)
				return false;

			//Get concerned companies
			if (SyncVersion > 1)
			{
				// The distinct collapses a company shared by several listed addresses into one
				// row, or one row per ContactSync contact in version 2+.
				sql = "select distinct ContactSync.ContactID as iSpare1, Company.* from Address, Company, ContactSync where 1=1";
				sql += "and contactSync.ForeignGrouping = Address.Grouping ";
				sql += "and contactSync.ForeignTable = '[Address]' ";
			}
			else
			{
				sql = "select distinct Company.* from Address, Company where 1=1";
			}
			// Only addresses owned by a company (ForeignTable '[Company]') lead to a company row;
			// addresses with any other owner add nothing here.
			sql += "and Company.ID = Address.ForeignID ";
			sql += "and Address.ForeignTable = '[Company]' ";
            sql += $"and Address.ID in {idList} ";
			sql += "and ([Address].[Queued] = {false} or [Address].Queued is null)  ";
			sql += "[%%SENT_TO_CLOUD%%]";	// remove this marker before sending

			success &= ToSkynet(typeof(Garrora.Data.TCompany), sql, useLastSyncDate, true, additionalData);

			if (CancelRequested)
				return false;

			//Get concerned contacts etc.
			if (includeContacts)
			{
				//send address links
				if (SyncVersion > 1)
				{
					// Contact links are matched through the address's Grouping rather than its ID.
					sql = "select ContactSync.ContactID as iSpare1, ContactLink.* from Address, ContactLink, ContactSync where 1=1 ";
					sql += "and contactSync.ForeignGrouping = Address.Grouping ";
					sql += "and contactSync.ForeignTable = '[Address]' ";
				}
				else
				{
					sql = "select ContactLink.* from Address, ContactLink where 1=1 ";
				}
				sql += "and ContactLink.AddressGrouping = Address.Grouping ";
                sql += $"and Address.ID in {idList} ";
				sql += "and ([Address].[Queued] = {false} or [Address].Queued is null)   ";
				sql += "[%%SENT_TO_CLOUD%%]";	// remove this marker before sending

				success &= ToSkynet(typeof(Garrora.Data.TContactLink), sql, useLastSyncDate, true, additionalData);

				if (CancelRequested)
					return false;

				//Get concerned contacts etc.
				if (SyncVersion > 1)
				{
					// Contacts are two joins away from the address, via ContactLink. This query
					// has no distinct, so a contact linked to several listed addresses comes back
					// once per address, and once per ContactSync row in version 2+.
					sql = "select ContactSync.ContactID as iSpare1, Contact.* from Address, ContactLink, Contact, ContactSync  where 1=1 ";
					sql += "and contactSync.ForeignGrouping = Address.Grouping ";
					sql += "and contactSync.ForeignTable = '[Address]' ";
				}
				else
				{
					sql = "select Contact.* from Address, ContactLink, Contact where 1=1 ";
				}
				sql += "and ContactLink.AddressGrouping = Address.Grouping ";
				sql += "and ContactLink.ContactID = Contact.ID ";
                sql += $"and Address.ID in {idList} ";
				sql += "and ([Address].[Queued] = {false} or [Address].Queued is null)   ";
				sql += "[%%SENT_TO_CLOUD%%]";	// remove this marker before sending

				success &= ToSkynet(typeof(Garrora.Data.TContact), sql, useLastSyncDate, true, additionalData);

				if (CancelRequested)
					return false;

				//Get concerned contact Items
				if (SyncVersion > 1)
				{
					sql = "select ContactSync.ContactID as iSpare1, ContactItem.* from Address, ContactItem, ContactSync where 1=1 ";
					sql += "and contactSync.ForeignGrouping = Address.Grouping ";
					sql += "and contactSync.ForeignTable = '[Address]' ";
				}
				else
				{
					sql = "select ContactItem.* from Address, ContactItem where 1=1 ";
				}
				sql += "and ContactItem.ForeignGrouping = Address.Grouping ";
				sql += "and ContactItem.ForeignTable = '[Address]' ";
                sql += $"and Address.ID in {idList} ";
				sql += "and ([Address].[Queued] = {false} or [Address].Queued is null)   ";
				sql += "[%%SENT_TO_CLOUD%%]";	// remove this marker before sending
				success &= ToSkynet(typeof(Garrora.Data.TContactItem), sql, useLastSyncDate, true, additionalData);

				if (CancelRequested)
					return false;
			}
			else if (_Sync == eSync.ELLATRACertificates)
			{
				//send contact items
				sql = "Select ContactSync.ContactID As iSpare1, ContactItem.* From ContactSync, Address, ContactItem Where 1=1 ";
				// This branch runs only when includeContacts is false and the sync is
				// ELLATRACertificates. The query joins ContactSync whatever SyncVersion is, and
				// keeps only Telephone, Email or Mobile items that are neither archived nor
				// deleted.
				sql += "And ContactSync.ForeignGrouping = Address.Grouping ";
				sql += "And ContactSync.ForeignTable = '[Address]' ";
				sql += "And ContactItem.ForeignGrouping = Address.Grouping ";
                sql += $"and Address.ID in {idList} ";
				sql += "and ([Address].[Queued] = {false} or [Address].Queued is null)  ";
				sql += "and (ContactType = 'Telephone' Or ContactType = 'Email' or ContactType = 'Mobile') ";
				sql += "and [ContactItem].Archived = {false} And [ContactItem].Deleted = {false} ";
				sql += "[%%SENT_TO_CLOUD%%]";	// remove this marker before sending
				sql = Garrora.Data.Sql.Format(sql);
				success &= ToSkynet(typeof(Garrora.Data.TContactItem), sql, useLastSyncDate, true, additionalData);

				if (CancelRequested)
					return false;

				//Send relationships 
				sql = "select ContactSync.ContactID As iSpare1, ClassificationLink.* from Address, Company, ClassificationLink, ContactSync where 1=1 " +
					  "and Address.ForeignTable = '[Company]' and Address.ForeignID = Company.ID " +
					  "And ContactSync.ForeignGrouping = Address.Grouping " +
					  "And ContactSync.ForeignTable = '[Address]' " +
					  "and ([Address].[Queued] = 0 or" +
					  "[Address].Queued is null) " +
					  "And ClassificationLink.ForeignID = Company.ID " +
					  "And ClassificationLink.ForeignTable = 'Company' " +
					  "And ClassificationLink.Archived = {false} And ([ClassificationLink].[Queued] = {false} or [ClassificationLink].Queued is null) " +
					  "And Address.CurrentVersion = {true} ";
                // Classification links come from the company that owns each listed address,
                // limited to current address versions and to links that are not archived or
                // queued.
                sql += $"and Address.ID in {idList} ";
				sql = Garrora.Data.Sql.Format(sql);
				sql += "[%%SENT_TO_CLOUD%%]";	// remove this marker before sending

				success &= ToSkynet(typeof(Garrora.Data.TClassificationLink), sql, useLastSyncDate, false, additionalData);

				if (CancelRequested)
					return false;

				//send classifications
				sql = "select ID from Classification ";
				sql += "where [Description] = 'ELLATRA Enrolment Number' ";
				sql += "or [Description] = 'ELLATRA Account Number' ";
				sql += "or [Description] = 'ELLATRA Branch Number' ";
				sql += "or [Description] = 'ELLATRA Registration Number' ";
				sql += "or [Description] = 'Installer' ";
				sql += "or [Description] = 'Subcontractor' ";
				sql += "or [Description] = 'Designer' ";
				// These named classifications are the roots of the tree sent below. They do not
				// depend on the addresses, so any non-empty address list sends the same tree.
				List<int> classificationIds = Garrora.Data.Sql.ExecuteSQLGetIntList(sql, false);

				int passed = 0;
				List<int> allLevels = new List<int>();
				allLevels.AddRange(classificationIds);

				List<int> subIds = new List<int>();
				subIds.AddRange(allLevels);
				if (subIds.Count > 0)
				{
					// Walks the tree one level per pass: subIds holds the level just found and is
					// replaced by its children. For example, roots [3, 7] give children [12], then
					// [20, 21], then none, so allLevels ends as [3, 7, 12, 20, 21] after three
					// passes.
					do
					{
						sql = "select ID from Classification where parentID in {0} ";
						sql = string.Format(sql, buildInStringList(subIds, true));

						subIds = Garrora.Data.Sql.ExecuteSQLGetIntList(sql, false);

						if (subIds.Count > 0)
							allLevels.AddRange(subIds);

						// The passed counter caps the walk at five levels below the roots. Deeper
						// descendants are not collected, and the cap also bounds the number of
						// queries if parent links repeat.
						passed++;
					} while (subIds.Count > 0 && passed < 5);

					// Reached only when at least one root matched; allLevels includes the roots
					// themselves.
					success &= SendClassificationsByID(allLevels, useLastSyncDate);

					if (CancelRequested)
						return false;
				}

			}

			//send selected equipment
			if (SyncVersion > 1)
			{
				// Equipment is sent on every call, whatever includeContacts or the sync kind, and
				// is matched by AddressGrouping.
				sql = "select ContactSync.ContactID as iSpare1, Equipment.* from equipment, address, ContactSync  where 1=1 ";
				sql += "and contactSync.ForeignGrouping = Address.Grouping ";
				sql += "and contactSync.ForeignTable = '[Address]' ";
			}
			else
			{
				sql = "select Equipment.* from equipment, address where 1=1 ";
			}
			sql += "and Equipment.AddressGrouping = Address.Grouping ";
            sql += $"and Address.ID in {idList} ";
			sql += "and ([Address].[Queued] = {false} or [Address].Queued is null)   ";
			sql += "[%%SENT_TO_CLOUD%%]";	// remove this marker before sending

			success &= ToSkynet(typeof(Garrora.Data.TEquipment), sql, useLastSyncDate, true, additionalData);

			if (CancelRequested)
				return false;


			// True only when every send above succeeded and no cancel was seen.
			return success;
		}

		/// <summary>
		/// Sends staff users, their groups, user and group privileges and the CLIKJOBS user
		/// settings, each row tagged with a user ID in iSpare1 under eAdditionalData.UserID. When
		/// Settings.Skynet.Privileges is off, or no staff list is built, nothing is sent and true
		/// is returned.
		/// </summary>
		bool SendPrivileges(bool useLastSyncDate)
		{
			bool success = true;
			bool success2 = true;
			string sql = "";

			if (!Settings.Skynet.Privileges)
				return success;     //no need to send users

			string sIdList = "";
			// Version 4+ limits staff to users linked to the contacts in SendToAllContactIds; when
			// that array is empty, sIdList stays empty and the block below is skipped. Older
			// versions take every contact that appears in a ContactSync row that is neither
			// deleted nor archived.
			if (SyncVersion >= 4)
			{
				//Get staff concerned
				if (this.SendToAllContactIds.Length > 0)
				{
					sql = "select ID from [user] where ForeignTable = '[Contact]' and ForeignID in " + buildInStringList(this.SendToAllContactIds, false);
					sql += " and deleted = {false} and Archived = {false}";
					sIdList = buildInStringList(Garrora.Data.Sql.ExecuteSQLGetIntList(Garrora.Data.Sql.Format(sql), false), false);
				}
			}
			else
			{
				//Get staff concerned
				sql = "select ID from [user] where ForeignTable = '[Contact]' and ForeignID in ";
				sql += "(select distinct ContactID from contactSync where deleted = {false} and Archived = {false}) ";
				sql += "and deleted = {false} and Archived = {false}";
				sIdList = buildInStringList(Garrora.Data.Sql.ExecuteSQLGetIntList(Garrora.Data.Sql.Format(sql), false), false);
			}

			if (!string.IsNullOrEmpty(sIdList))
			{
				//Send User Data
				sql = Garrora.Data.Sql.Format("select ID as iSpare1, * from [User] where id in {0} ", sIdList);
				sql += "[%%SENT_TO_CLOUD%%]";	// remove this marker before sending

				success2 &= ToSkynet(typeof(Garrora.Data.TUser), sql, useLastSyncDate, true, eAdditionalData.UserID);

				if (CancelRequested)
					return false;

				//Send Group
				sql = Garrora.Data.Sql.Format("select u.ID as iSpare1, [Group].* from [Group], [User] u where u.GroupID = [Group].ID and u.ID in {0} ", sIdList);
				sql += "[%%SENT_TO_CLOUD%%]";	// remove this marker before sending

				success2 &= ToSkynet(typeof(Garrora.Data.TGroup), sql, useLastSyncDate, true, eAdditionalData.UserID);

				if (CancelRequested)
					return false;
				
				//Send userPrivs
				sql = Garrora.Data.Sql.Format("select UserID as iSpare1, * from userPriv where UserID in {0} ", sIdList);
				sql += "[%%SENT_TO_CLOUD%%]";	// remove this marker before sending

				success2 &= ToSkynet(typeof(Garrora.Data.TUserPriv), sql, useLastSyncDate, true, eAdditionalData.UserID);

				if (CancelRequested)
					return false;

				//Send groupPrivs
				sql = Garrora.Data.Sql.Format("select u.ID as iSpare1, groupPriv.* from groupPriv, [Group] g, [User] u where u.GroupID = g.ID and groupPriv.GroupID = g.iD and u.ID in {0} ", sIdList);
				sql += "[%%SENT_TO_CLOUD%%]";	// remove this marker before sending

				success2 &= ToSkynet(typeof(Garrora.Data.TGroupPriv), sql, useLastSyncDate, true, eAdditionalData.UserID);

				if (CancelRequested)
					return false;

				//Jobs menu setting
				sql = Garrora.Data.Sql.Format("select userid as iSpare1, * from UserSetting where [section] = 'CLIKJOBS' ");
				sql += "[%%SENT_TO_CLOUD%%]";	// remove this marker before sending

				success2 &= ToSkynet(typeof(Garrora.Data.TUserSetting), sql, useLastSyncDate, true, eAdditionalData.UserID);

				if (CancelRequested)
					return false;
			}

			// Only success2 collects the send results here; success stays at its initial true.
			return success && success2;
		}

		/// <summary>
		/// Sends the AuxiliaryData rows with the given IDs, skipping queued ones. In version 2+ the
		/// ContactSync join yields one row per link with ForeignTable '[AuxiliaryData]', each
		/// carrying that ContactID in iSpare1. The tag passed to ToSkynet is switched by the same
		/// version test.
		/// </summary>
		bool SendCertificateAuxDataByID(List<int> productIDs, bool useLastSyncDate)
		{
			string sql;
			bool success = true;

			if (productIDs.Count == 0)
				return true;

			string idList = buildInStringList(productIDs, true);


			if (SyncVersion >= 2)
			{
				sql = "select ContactSync.ContactID as iSpare1, [AuxiliaryData].* from [AuxiliaryData], ContactSync where 1=1 ";
				sql += "and contactSync.ForeignID = AuxiliaryData.ID ";
				sql += "and contactSync.ForeignTable = '[AuxiliaryData]' ";
			}
			else
			{
				sql = "select [AuxiliaryData].* from [AuxiliaryData] where 1=1 ";
			}
			sql += $"and [AuxiliaryData].ID in {idList} ";
			sql += "and ([AuxiliaryData].[Queued] = {false} or [AuxiliaryData].Queued is null)  ";

			sql = Garrora.Data.Sql.Format(sql);

			success &= ToSkynet(typeof(Garrora.Data.TAuxiliaryData), sql, useLastSyncDate, true, SyncVersion >= 2 ? eAdditionalData.ContactID : eAdditionalData.NotIncluded);

			if (CancelRequested)
				return false;

			return success;
		}

        bool SendCertificateAuxData(bool useLastSyncDate)
        {
            bool success = true;

            // Picks auxiliary rows that have an unarchived ContactSync link and are not deleted,
            // archived, draft or queued. The distinct keeps each ID once even when it has several
            // links, and the ByID call then expands it again, once per ContactSync link.
            List<int> linkedIds = Garrora.Data.Sql.ExecuteSQLGetIntList(Garrora.Data.Sql.Format("select distinct AuxiliaryData.id from ContactSync, AuxiliaryData " +
                    "where ContactSync.ForeignID = AuxiliaryData.ID " +
                    "and ContactSync.ForeignTable = '[AuxiliaryData]' " +
                    "and ContactSync.Archived = {false} " +
                    "and [AuxiliaryData].[deleted] = {false} " +
                    "and [AuxiliaryData].[archived] = {false} " +
                    "and [AuxiliaryData].[__draft] = {false} " +
                    "and ([AuxiliaryData].[queued] = {false} or [AuxiliaryData].[queued] is null)  " +
                    ""), false);

            success &= SendCertificateAuxDataByID(linkedIds, useLastSyncDate);

            if (CancelRequested)
                return false;

            return success;
        }

		bool SendCertificateTools(bool useLastSyncDate) {

            bool success = true;

            // Selects every CertificateLookUp row that is not deleted, archived, draft or queued,
            // with no contact filter; the ByID call sends them tagged SendToAll.
            List<int> linkedIds = Garrora.Data.Sql.ExecuteSQLGetIntList(Garrora.Data.Sql.Format("Select distinct CertificateLookUp.ID From CertificateLookUp " +
                    "Where CertificateLookUp.[deleted] = {false} " +
                    "and CertificateLookUp.[archived] = {false} " +
                    "and CertificateLookUp.[__draft] = {false} " +
                    "and (CertificateLookUp.[queued] = {false} or CertificateLookUp.[queued] is null)"), false);

            success &= SendCertificateToolsByID(linkedIds, useLastSyncDate);

            if (CancelRequested)
                return false;

            return success;

        }

		bool SendCertificateTestEquipment(bool useLastSyncDate){

         bool success = true;

         // Same selection as in SendCertificateTools, but over the Tool table, passed to
         // SendCertificateTestEquipmentByID.
         List<int> linkedIds = Garrora.Data.Sql.ExecuteSQLGetIntList(Garrora.Data.Sql.Format("Select distinct Tool.ID From Tool " +
                 "Where Tool.[deleted] = {false} " +
                 "and Tool.[archived] = {false} " +
                 "and Tool.[__draft] = {false} " +
                 "and (Tool.[queued] = {false} or Tool.[queued] is null)"), false);

         success &= SendCertificateTestEquipmentByID(linkedIds, useLastSyncDate);

         if (CancelRequested)
             return false;

         return success;

        }

		/// <summary>
		/// Re-checks the queued flag on the given CertificateLookUp IDs and sends the rows without
		/// a per-contact column, tagged SendToAll.
		/// </summary>
		bool SendCertificateToolsByID(List<int> toolIDs, bool useLastSyncDate)
		{
			string sql;
			bool success = true;

			if (toolIDs.Count == 0)
				return true;

			string idList = buildInStringList(toolIDs, true);

            sql = "select [CertificateLookUp].* from [CertificateLookUp] where 1=1 ";
			sql += $"and [CertificateLookUp].ID in {idList} ";
			sql += "and ([CertificateLookUp].[Queued] = {false} or [CertificateLookUp].Queued is null)  ";
			sql += "[%%SENT_TO_CLOUD%%]";

			sql = Garrora.Data.Sql.Format(sql);

            success &= ToSkynet(typeof(Garrora.Data.TCertificateLookUp), sql, useLastSyncDate, true, eAdditionalData.SendToAll);

			if (CancelRequested)
				return false;



			return success;
		}

        /// <summary>
        /// Re-checks the queued flag on the given Tool IDs and sends the rows tagged SendToAll, the
        /// same way SendCertificateToolsByID sends lookups.
        /// </summary>
        bool SendCertificateTestEquipmentByID(List<int> toolIDs, bool useLastSyncDate) {

            string sql;
            bool success = true;

            if (toolIDs.Count == 0)
                return true;

            string idList = buildInStringList(toolIDs, true);

            sql = "select [Tool].* from [Tool] where 1=1 ";
            sql += $"and [Tool].ID in {idList} ";
            sql += "and ([Tool].[Queued] = {false} or [Tool].Queued is null)  ";
            sql += "[%%SENT_TO_CLOUD%%]";

            sql = Garrora.Data.Sql.Format(sql);

            success &= ToSkynet(typeof(Garrora.Data.TTool), sql, useLastSyncDate, true, eAdditionalData.SendToAll);

            if (CancelRequested)
                return false;



            return success;

        }

		/// <summary>
		/// Sends non-template certificates and, tagged with their certificate ID, their company,
		/// the company's classification links, the classification tree, the certificate's address,
		/// and that address's phone, email and mobile items. Every related query joins back to
		/// CertificateData through idList and skips queued certificates, so a queued certificate
		/// contributes no related rows.
		/// </summary>
		bool SendCertificatesByID(List<int> certIDs, bool useLastSyncDate)
        {
			string sql;
			bool success = true;
            string idList = "";

			if (certIDs.Count == 0)
				return true;

            idList = buildInStringList(certIDs, false);

            // ID is selected twice, once as iSpare1, so each certificate row carries its own ID as
            // the tag; Sql.Format below is given idList for {0}.
            sql = "select ID as iSpare1, ID, * from [CertificateData] where id in {0} and ([Queued] = {false} or Queued is null) and IsTemplate = 0 ";
            sql += "[%%SENT_TO_CLOUD%%]";

            sql = Garrora.Data.Sql.Format(sql, idList);
			success &= ToSkynet(typeof(Garrora.Data.TCertificateData), sql, useLastSyncDate, true, eAdditionalData.CertificateID);

			if (CancelRequested)
				return false;

            //Get concerned companies
            sql = "select distinct CertificateData.id as iSpare1, [Company].* from [Company], [CertificateData] ";
            sql += $"where CertificateData.ID in  {idList} ";
			sql += "and CertificateData.CompanyID  = Company.ID ";
			sql += "and ([CertificateData].[Queued] = {false} or [CertificateData].Queued is null) ";
			sql += "[%%SENT_TO_CLOUD%%]";	// remove this marker before sending


			success &= ToSkynet(typeof(Garrora.Data.TCompany), sql, useLastSyncDate, true, eAdditionalData.CertificateID);

			if (CancelRequested)
				return false;

            //send relationships
            sql = "select CertificateData.id as iSpare1, ClassificationLink.* from ClassificationLink, CertificateData where 1=1 " +
                  "and ([CertificateData].[Queued] = 0 or " +
                  "[CertificateData].Queued is null) " +
                  "And ClassificationLink.ForeignID = [CertificateData].CompanyID " +
                  "And ClassificationLink.ForeignTable = 'Company' " +
                  "And ClassificationLink.Archived = {false} And ([ClassificationLink].[Queued] = {false} or [ClassificationLink].Queued is null) ";
            // Links are read straight from CertificateData.CompanyID with ForeignTable 'Company',
            // so neither the Company nor the Address table is joined here.
            sql += $"and CertificateData.ID in {idList} ";
			sql = Garrora.Data.Sql.Format(sql);
			sql += "[%%SENT_TO_CLOUD%%]";	// remove this marker before sending


			success &= ToSkynet(typeof(Garrora.Data.TClassificationLink), sql, useLastSyncDate, false, eAdditionalData.CertificateID);

			if (CancelRequested)
				return false;

			//send classifications
			sql = "select ID from Classification ";
			sql += "where [Description] = 'ELLATRA Enrolment Number' ";
			sql += "or [Description] = 'ELLATRA Account Number' ";
			sql += "or [Description] = 'ELLATRA Branch Number' ";
			sql += "or [Description] = 'ELLATRA Registration Number' ";
			sql += "or [Description] = 'Installer' ";
			sql += "or [Description] = 'Subcontractor' ";
			sql += "or [Description] = 'Designer' ";

			// The classification roots depend only on their descriptions, not on the certificates;
			// the walk below matches the one in SendAddressesByID, including the cap of five
			// levels.
			List<int> classificationIds = Garrora.Data.Sql.ExecuteSQLGetIntList(sql, false);

			int passed = 0;
			List<int> allLevels = new List<int>();
			allLevels.AddRange(classificationIds);

			List<int> subIds = new List<int>();
			subIds.AddRange(allLevels);
			if (subIds.Count > 0)
			{
				do
				{
					sql = "select ID from Classification where parentID in {0} ";
					sql = string.Format(sql, buildInStringList(subIds, true));

					subIds = Garrora.Data.Sql.ExecuteSQLGetIntList(sql, false);

					if (subIds.Count > 0)
						allLevels.AddRange(subIds);

					passed++;
				} while (subIds.Count > 0 && passed < 5);

				success &= SendClassificationsByID(allLevels, useLastSyncDate);

				if (CancelRequested)
					return false;
			}
			//send selected address
			sql = "select distinct CertificateData.id as iSpare1, Address.* from address, CertificateData ";
           sql += $"where CertificateData.ID in  {idList} ";
			// Only the one address named by CertificateData.AddressID is sent, not other addresses
			// sharing its Grouping.
			sql += "and [Address].ID = [CertificateData].AddressID ";
			sql += "and ([CertificateData].[Queued] = {false} or [CertificateData].Queued is null)  ";
			sql += "[%%SENT_TO_CLOUD%%]";	// remove this marker before sending

            success &= ToSkynet(typeof(Garrora.Data.TAddress), sql, useLastSyncDate, true, eAdditionalData.CertificateID);

			if (CancelRequested)
				return false;

			//send contact items
			sql = "select distinct CertificateData.id as iSpare1, contactItem.* from contactItem, Address, CertificateData ";
            sql += $"where CertificateData.ID in  {idList} ";
			sql += "and contactItem.ForeignTable = '[Address]' ";
			sql += "and ContactItem.ForeignGrouping = Address.Grouping ";
			sql += "and (ContactType = 'Telephone' Or ContactType = 'Email' or ContactType = 'Mobile') ";
			sql += "and [Address].ID = [CertificateData].AddressID ";
			sql += "and ([CertificateData].[Queued] = {false} or [CertificateData].Queued is null) ";
			// A contact item is sent only when the certificate's address belongs to the
			// certificate's company (Address.ForeignID equals CompanyID). Items are matched by the
			// address Grouping and limited to Telephone, Email and Mobile entries that are neither
			// archived nor deleted.
			sql += "and [Address].ForeignID = [CertificateData].CompanyID ";
			sql += "And [ContactItem].Archived = {false} And [ContactItem].Deleted = {false} ";
			sql += "[%%SENT_TO_CLOUD%%]";	// remove this marker before sending

			success &= ToSkynet(typeof(Garrora.Data.TContactItem), sql, useLastSyncDate, true, eAdditionalData.CertificateID);

			if (CancelRequested)
				return false;

			return success;
		}


        /// <summary>
        /// Sends certificate templates (IsTemplate true) with their company, their address, and
        /// that address's phone, email and mobile items, each tagged with the certificate ID.
        /// Unlike SendCertificatesByID, it sends no classification links or classifications.
        /// </summary>
        bool SendCertificateTemplatesByID(List<int> certIDs, bool useLastSyncDate)
        {
            string sql;
            bool success = true;
            string idList = "";

            if (certIDs.Count == 0)
                return true;

            idList = buildInStringList(certIDs, false);

            sql = "select ID as iSpare1, ID, * from [CertificateData] where id in {0} and ([Queued] = {false} or Queued is null) and IsTemplate = {true} ";
            sql = Garrora.Data.Sql.Format(sql, idList);

            success &= ToSkynet(typeof(Garrora.Data.TCertificateData), sql, useLastSyncDate, true, eAdditionalData.CertificateID);

            if (CancelRequested)
                return false;

            //Get concerned companies
            sql = "select distinct CertificateData.id as iSpare1, [Company].* from [Company], [CertificateData] ";
            sql += $"where CertificateData.ID in  {idList} ";
            sql += "and CertificateData.CompanyID  = Company.ID ";
            sql += "and ([CertificateData].[Queued] = {false} or [CertificateData].Queued is null) ";

            success &= ToSkynet(typeof(Garrora.Data.TCompany), sql, useLastSyncDate, true, eAdditionalData.CertificateID);

            if (CancelRequested)
                return false;

            //send selected address
            sql = "select distinct CertificateData.id as iSpare1, Address.* from address, CertificateData ";
            sql += $"where CertificateData.ID in  {idList} ";
            sql += "and [Address].ID = [CertificateData].AddressID ";
            sql += "and ([CertificateData].[Queued] = {false} or [CertificateData].Queued is null)  ";

            success &= ToSkynet(typeof(Garrora.Data.TAddress), sql, useLastSyncDate, true, eAdditionalData.CertificateID);

            if (CancelRequested)
                return false;

            //send contact items
            sql = "select distinct CertificateData.id as iSpare1, contactItem.* from contactItem, Address, CertificateData ";
            sql += $"where CertificateData.ID in  {idList} ";
            sql += "and contactItem.ForeignTable = '[Address]' ";
            sql += "and ContactItem.ForeignGrouping = Address.Grouping ";
            sql += "and (ContactType = 'Telephone' Or ContactType = 'Email' or ContactType = 'Mobile') ";
            sql += "and [Address].ID = [CertificateData].AddressID ";
            sql += "and ([CertificateData].[Queued] = {false} or [CertificateData].Queued is null) ";
            // As in SendCertificatesByID, an address item is sent only when the address belongs to
            // the template's company.
            sql += "and [Address].ForeignID = [CertificateData].CompanyID ";
            sql += "And [ContactItem].Archived = {false} And [ContactItem].Deleted = {false} ";

            success &= ToSkynet(typeof(Garrora.Data.TContactItem), sql, useLastSyncDate, true, eAdditionalData.CertificateID);

            if (CancelRequested)
                return false;

            return success;
        }
    }
}
