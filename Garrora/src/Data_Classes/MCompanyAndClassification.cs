/*
 * Searches customer companies by the text of one classification link and returns up to 50 rows,
 * each with a display name, the current main address and the matching link. DisplayName is the
 * trimmed first name plus surname for 'Person' records, otherwise the company name. Databases
 * other than SQL Server get null rather than a list.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Data_Classes
{
	public class MCompanyAndClassification : MBase
	{
		public int ID {get; set;}
		public string DisplayName {get; set;}
		public string Line1 {get; set;}
		public string Line2 {get; set;}
		public string Line3 {get; set;}
		public string Town {get; set;}
		public string Postcode {get; set;}

		/// <summary>
		/// Joins the non-empty address parts with commas: Line1 '1 High St' and Town 'Leeds', with
		/// the rest empty, give '1 High St, Leeds, ', which Trim and TrimEnd(',') turn into '1 High
		/// St, Leeds'. NonDBProperty keeps it out of row mapping.
		/// </summary>
		[NonDBProperty()]
		public string AddressOneLine
		{
			get
			{
				string newValue = "";
				if (!string.IsNullOrEmpty(Line1))
				{
					newValue = newValue + Line1 + ", ";
				}
				if (!string.IsNullOrEmpty(Line2))
				{
					newValue = newValue + Line2 + ", ";
				}
				if (!string.IsNullOrEmpty(Line3))
				{
					newValue = newValue + Line3 + ", ";
				}
				if (!string.IsNullOrEmpty(Town))
				{
					newValue = newValue + Town + ", ";
				}
				if (!string.IsNullOrEmpty(Postcode))
				{
					newValue = newValue + Postcode + ", ";
				}
				newValue = newValue.Trim();
				newValue = newValue.TrimEnd(new char[] { ',' });
				return newValue;
			}
		}
		public int ClassificationID {get; set;}
		public int ClassificationLinkID {get; set;}
		public string ClassificationLinkValue {get; set;}

		public static List<MCompanyAndClassification> GetClassificationSearchResultsByELLATRAAccountNumber(string searchValue, int classificaitonID)
		{
			if (TContext.Current.DbConfig.DatabaseType == Core.eDatabaseType.SQLServer)
			{
				string sqlText = Sql.Format("Select Top 50 C.ID, CASE WHEN C.RecordType = 'Person' THEN Ltrim(IsNull(FirstName, '') + ' ' + isNull(Surname, '')) ELSE CompanyName END DisplayName, A.ID, A.Line1, A.Line2, A.Line3, A.Town, A.Postcode, CL.ID as ClassificationLinkID, CL.ClassificationID, CL.UserValueText as ClassificationLinkValue "
					+ "from Company as C inner join (Select * From Address Where CurrentVersion = 1 and ForeignTable = '[Company]' and MainAddress = 1 and Archived = 0 and Deleted = 0 and __Draft = 0) as A on A.ForeignID = C.ID "
					+ "inner join (Select * From ClassificationLink Where ForeignTable = 'Company' and ClassificationID = '{0}') as CL on CL.ForeignID = C.ID ", classificaitonID);

				// The search text is matched anywhere in the link value, and deleted, archived and
				// draft links and companies are excluded.
				string where = "";

				where = Sql.Format("Where (CL.UserValueText like '%{0}%') and C.Customer = 1 and CL.Deleted = {false} and CL.Archived = {false} and CL.__Draft = {false} and C.Deleted = {false} and C.Archived = {false} and C.__Draft = {false}", searchValue);

				// Now add "where" clause if where is not blank
				if (!string.IsNullOrEmpty(where))
				{
					sqlText += where;
				}

				sqlText += "order by DisplayName";
				var getter = new MDBGetter<MCompanyAndClassification>();
				return getter.GetList(sqlText);
			}
			else
			{
				// Callers must handle null here, not an empty list.
				return null;
			}
		}
	}
}
