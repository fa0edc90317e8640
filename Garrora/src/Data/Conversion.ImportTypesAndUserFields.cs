/*
 * Copies rows from the legacy v3 database into the v4 schema: tax codes, the text message log,
 * simple type tables turned into classifications, and user field definitions with their values.
 * Each import points TContext.Current.DbConfig.CurrentConnectionSpec at the v3 connection to count
 * rows and open a reader. It then switches to the v4 connection before writing rows through
 * Builder, passing the v3 table and id to RunConversion. Progress goes to _callback whenever one
 * is set. ImportUserFields fills the instance lists finalDisplayFields and v4UsersFields, and
 * ProcessUserFields reads finalDisplayFields, so it only writes links after ImportUserFields has
 * run.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Garrora.Data;

namespace Garrora.Data
{
	public partial class Conversion
    {
		/// <summary>
		/// Finds the root classification (parent 0) with this description, or 0 when the query
		/// returns no value.
		/// </summary>
		public int GetV4FGasParentID
		{
			get
			{
				return Sql.ExecuteGetFirstValue(@"select ID from Classification where parentid = 0 and description = 'F-Gas Action Type'").GetValueOrDefault();
			}
		}

		#region Lookups

		/// <summary>
		/// Returns 0 for a null description without querying. Single quotes are doubled so the text
		/// fits inside the SQL literal, so "O'Brien" is sent as "O''Brien".
		/// </summary>
		private int GetV4ClassificationID(int parentID, string v3Description)
		{
			int result = 0;
			string sql;
			sql = @"select ID from Classification where parentid = {0} and description = '{1}'";
			if (v3Description == null)
			{
				return result;
			}
			v3Description = v3Description.Replace("'", "''");
			sql = Sql.Format(sql, parentID, v3Description, TClassification.DatabaseTableName);
			result = Sql.ExecuteGetFirstValue(sql).GetValueOrDefault();
			return result;

		}

        /// <summary>
        /// Each lookup below returns 0 when no matching row exists, so callers must treat 0 as "not
        /// converted".
        /// </summary>
        private int GetV4GroupIDFromV3StaffGroupID(int v3id)
        {
            return Sql.ExecuteGetFirstValue("select id from [group] where v3table='staffgroups' and v3id = " + v3id).GetValueOrDefault();
        }
        private int GetV4GroupIDFromV4UserID(int v4Userid)
        {
            return Sql.ExecuteGetFirstValue("select GroupID from [user] where id = " + v4Userid).GetValueOrDefault();
        }
        private string GetV4GroupNameFromV3ID(int v3id)
        {
            return Sql.ExecuteSQLGetFirstValueS("select name from [group] where v3table='staffgroups' and v3id = " + v3id);
        }
        /// <summary>
        /// dataConversionlookup maps an old id and old table name to the v4 id that the conversion
        /// created for it.
        /// </summary>
        private int GetV4DiaryIDFromV3DiaryID(int v3id)
        {
            return Sql.ExecuteGetFirstValue(string.Format("select v4ID from dataConversionlookup where oldid = {0} and oldtable = '{1}' and v4table = '{2}' ", v3id, "diaryitems", TDiary.DatabaseTableName)).GetValueOrDefault();
        }
		/// <summary>
		/// The mapped v4 user id is passed through Utils.GetContactIDFromUserID, so the result is
		/// whatever that call returns for it, not the user id itself.
		/// </summary>
		private int GetV4UserIDFromV3UserID(int v3id)
		{
			return Utils.GetContactIDFromUserID(Sql.ExecuteGetFirstValue(string.Format("select v4ID from dataConversionlookup where oldid = {0} and oldtable = '{1}' and v4table = '{2}' ", v3id, "staff", TUser.DatabaseTableName)).GetValueOrDefault());
		}
        private int GetV4UserIDFromV3RemoteAccessID(int v3id)
        {
            return Sql.ExecuteGetFirstValue(string.Format("select v4ID from dataConversionlookup where oldid = {0} and oldtable = '{1}' and v4table = '{2}' ", v3id, "remoteaccess", TUser.DatabaseTableName)).GetValueOrDefault();
        }
        private int GetV4UserIDFromV3RemoteUsersID(int v3id)
        {
            return Sql.ExecuteGetFirstValue(string.Format("select v4ID from dataConversionlookup where oldid = {0} and oldtable = '{1}' and v4table = '{2}' ", v3id, "remoteusers", TUser.DatabaseTableName)).GetValueOrDefault();
        }
        #endregion

        #region General Import Helpers

        /// <summary>
        /// A DBNull date becomes the current database's MinDate instead of throwing from
        /// Convert.ToDateTime.
        /// </summary>
        private DateTime GetValueDT(DbDataReader dr, string columnName)
		{
			if (!dr[columnName].Equals(System.DBNull.Value))
			{
				return (System.Convert.ToDateTime(dr[columnName]));
			}
			else
				return TContext.Current.DbConfig.CurrDb.MinDate();
		}
		/// <summary>
		/// The default passed here is false, so .Value on the result cannot throw.
		/// </summary>
		private bool GetValueB(DbDataReader dr, string columnName)
		{
			return GetValueB(dr, columnName, false).Value;
		}
		private bool? GetValueB(DbDataReader dr, string columnName, bool? defaultValue)
		{
			if (!dr[columnName].Equals(System.DBNull.Value))
			{
				return (System.Convert.ToBoolean(dr[columnName]));
			}
			else
				return defaultValue;
		}
		/// <summary>
		/// Keeps null distinct from false, unlike the two-argument GetValueB.
		/// </summary>
		private bool? GetValueBorNull(DbDataReader dr, string columnName)
		{
			if (dr[columnName].Equals(System.DBNull.Value))
			{
				return null;
			}
			else
			{
				return (System.Convert.ToBoolean(dr[columnName]));
			}
		}

		/// <summary>
		/// DBNull and a stored 0 both come back as 0; use GetValueINull when that difference
		/// matters.
		/// </summary>
		public static int GetValueI(DbDataReader dr, string columnName)
		{
			if (!dr[columnName].Equals(System.DBNull.Value))
				return (System.Convert.ToInt32(dr[columnName]));
			else
				return 0;
		}

		private int? GetValueINull(DbDataReader dr, string columnName)
		{
			if (dr[columnName].Equals(System.DBNull.Value))
			{
				return null;
			}
			else
			{
				return (System.Convert.ToInt32(dr[columnName]));
			}
		}
		private double GetValueD(DbDataReader dr, string columnName)
		{
			if (!dr[columnName].Equals(System.DBNull.Value))
				return (System.Convert.ToDouble(dr[columnName]));
			else
				return 0;
		}
		/// <summary>
		/// Gives 0 for DBNull, while GetValueF below gives null.
		/// </summary>
		private float GetValueFNN(DbDataReader dr, string columnName)
		{
			if (!dr[columnName].Equals(System.DBNull.Value))
				return (System.Convert.ToSingle(dr[columnName]));
			else
				return 0;
		}
		private static float? GetValueF(DbDataReader dr, string columnName)
		{
			if (dr[columnName].Equals(System.DBNull.Value))
				return null;
			else
				return (System.Convert.ToSingle(dr[columnName]));
		}

		private decimal GetValueDec(DbDataReader dr, string columnName)
		{
			if (!dr[columnName].Equals(System.DBNull.Value))
				return (System.Convert.ToDecimal(dr[columnName]));
			else
				return 0;
		}
		/// <summary>
		/// Returns the raw column value, including DBNull.Value, with no conversion.
		/// </summary>
		private object GetValueO(DbDataReader dr, string columnName)
		{
			return dr[columnName];
		}

		private static string GetValue(DbDataReader dr, string columnName)
		{
			return GetValue(dr, columnName, false);
		}
		/// <summary>
		/// A missing column is reported on the console and treated as empty. DBNull turns into ""
		/// through ToString, so both missing and null columns return null rather than "".
		/// </summary>
		private static string GetValue(DbDataReader dr, string columnName, bool processQuotes)
		{
			string str = "";
			try
			{
				str = dr[columnName].ToString();
			}
			catch (IndexOutOfRangeException)
			{
				Console.WriteLine("Cannot find column {0} in v3 database", columnName);
			}
			if (str == "")
				return null;
			else if (processQuotes)
				return str.Replace("'", "''"); // if the v4string is to be used an sql command then we need replace ' with '' - because ' is the end of a sql string
			else
				return str;
		}

		/// <summary>
		/// Splits on "\n" and skips lines that are only whitespace, but keeps each kept line
		/// untrimmed. So "0123\n \n 0456" gives two items, "0123" and " 0456". Null input gives an
		/// empty list.
		/// </summary>
		private List<TContactItem> SortTelephones(string s, int v3id, string v3table)
		{
			List<TContactItem> conlist = new List<TContactItem>();
			if (s != null)
			{
				string[] tels = s.Split(new string[] { "\n" }, System.StringSplitOptions.RemoveEmptyEntries);
				foreach (string tel in tels)
				{
					if (tel.Trim() != "")
					{
						TContactItem cont = new TContactItem(tel, "", eContactMethod.Telephone, v3id, v3table);
						// Each telephone item is created with locking turned off for that object.
						cont.UseLockingForThisObject = false;
						conlist.Add(cont);
					}
				}
			}
			return conlist;
		}
		#endregion

		/// <summary>
		/// Reads every VATCode row and writes one TaxCode row for each, mapping four columns by
		/// name.
		/// </summary>
		public void ImportTaxCodes()
		{
			string v3table = "VATCode";
			string v3TaxCodetable = "TaxCode";
			string v3CurencyTable = "Currency";

			string fromClause = @" from " + v3table;
			string conversionSelectStatement = "select * " + fromClause;
			// The count and the reader both run on the v3 connection. The switch to v4 happens
			// only after the reader is open, and the reader's connection stays open until the
			// finally block.
			TContext.Current.DbConfig.CurrentConnectionSpec = this._v3Connection;
			// run SQL Statement to bring back list of entries from V3.
			System.Data.Common.DbDataReader DR;
			int recordsDone = 0;
			int totalRecords = (int)Sql.ExecuteGetFirstValue("select count(*) " + fromClause);
			if (this._callback != null)
			{
				this._callback(recordsDone, totalRecords, v3table);
			}
			DbConnection conn = null;
			DR = Sql.ExecuteSQLGetDR(ref conn, conversionSelectStatement);
			try
			{
				TContext.Current.DbConfig.CurrentConnectionSpec = this._v4Connection;
				int v3id;
				while (DR.Read())
				{
					v3id = GetValueI(DR, "ID");
					// Progress is reported only once every ModCounter rows, to limit callback
					// traffic.
					if ((++recordsDone % ModCounter) == 0)
					{
						if (this._callback != null)
						{
                            this._callback(recordsDone, totalRecords, v3CurencyTable + ": " + v3id);
						}
					}

					var builder = new Builder(DR, v3TaxCodetable);
					builder.AddColumn("Code", "Code");
					builder.AddColumn("TaxRate", "Rate");
					builder.AddColumn("InUse", "InUse");
					builder.AddColumn("Description", "Description");
					builder.RunConversion(v3table, v3id);
				}
			}
			finally
			{
				if (conn != null)
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Copies each v3 TextMessageLog row into MessageQueue as an SMS message.
		/// </summary>
		public void ImportTextMessageLog()
		{
			var v3table = "TextMessageLog";

			var v4Table = "MessageQueue";
			var v4ClassificationTable = "Text Message Log";

			var fromClause = @" from " + v3table;
			var conversionSelectStatement = "select * " + fromClause;
			TContext.Current.DbConfig.CurrentConnectionSpec = this._v3Connection;
			// run SQL Statement to bring back list of entries from V3.
			System.Data.Common.DbDataReader DR;
			int recordsDone = 0;
			int totalRecords = (int)Sql.ExecuteGetFirstValue("select count(*) " + fromClause);
			if (this._callback != null)
			{
				this._callback(recordsDone, totalRecords, v3table);
			}
			DbConnection conn = null;
			DR = Sql.ExecuteSQLGetDR(ref conn, conversionSelectStatement);
			try
			{
				TContext.Current.DbConfig.CurrentConnectionSpec = this._v4Connection;
				var classification = new ClassificationBuilder(DR, v4Table, v3table);
				int v3id;
				while (DR.Read())
				{
					v3id = GetValueI(DR, "ID");
					if ((++recordsDone % ModCounter) == 0)
					{
						if (this._callback != null)
						{
                            this._callback(recordsDone, totalRecords, v4ClassificationTable + ": " + v3id);
						}
					}

					var builder = new Builder(DR, v4Table);
					// These fixed values mark each imported message as already sent and processed
					// after one attempt, with no internal message type.
					builder.AddValue("Sent", true);
					builder.AddValue("Attempts", 1);
					builder.AddValue("Processed", true);
					builder.AddValue("Transport", "SMS");
					builder.AddValue("InternalMessageType", "NONE");
					builder.AddColumn("To", "MobileNo");
					builder.AddColumn("Message", "TextMessage");
					builder.AddColumn("From", "fromNumber");
					builder.RunConversion(v3table, v3id);
				}
			}
			finally
			{
				if (conn != null)
				{
					conn.Close();
				}
			}
		}


		/// <summary>
		/// Each call fills one v4 root classification from one v3 type table. InvTypes and
		/// StaffDepts each appear twice, so the same source rows feed two classifications.
		/// </summary>
		public void ImportTypes()
		{
			#region  Imports

			ConvertToClassification(false, "AddressTypes", "Address Type");
			ConvertToClassification(false, "AddressTypes2", "Address Type 2");
			ConvertToClassification(false, "BusTypes", "Business Type");
			ConvertToClassification(true, "StaffDepts", "Department");
			ConvertToClassification(true, "CallTypes", "Sales Call Type");
			ConvertToClassification(true, "InvTypes", "Invoice Category");
			ConvertToClassification(true, "InvTypes", "Sales Order Category");
			ConvertToClassification(true, "JobCostTypes", "Project Type");
			ConvertToClassification(true, "JobSheetTypes", "Job Category");
			ConvertToClassification(true, "StaffRecordTypes", "Staff Record");
			ConvertToClassification(true, "StaffDepts", "Staff Department");
			ConvertToClassification(true, "TaskPrioritiesTypes", "Task Priority");
			ConvertToClassification(true, "TaskStatusTypes", "Task Status");
			ConvertToClassification(true, "VehiclePurchaseTypes", "Vehicle Purchase Type");
			ConvertToClassification(true, "VehicleCategories", "Vehicle Category");
			ConvertToClassification(true, "VehicleFuelTypes", "Fuel Type");
			ConvertToClassification(true, "EquipmentCategories", "Equipment Category");
			ConvertToClassification(true, "JobCostStatus", "Project Status");
			ConvertToClassification(true, "JobSheetFaultCodes", "Job Fault Code");
			ConvertToClassification(true, "JobSheetItemStatus", "Job Item Status");
			ConvertToClassification(true, "JobSheetStatus", "Job Status");
			// This is the only call with important false, so PaymentTypes is skipped when its
			// count comes back 0 or the count query fails.
			ConvertToClassification(true, "PaymentTypes", "Payment Type", false);
			ConvertToClassification(true, "ProductCats", "PO Category");
			ConvertToClassification(true, "SOItemStatus", "Sales Item Status");
			ConvertToClassification(true, "TechCategory", "TechIncident Category");
			ConvertToClassification(true, "TechFaultResponsibility", "Tech Incident Fault");
			ConvertToClassification(true, "TechStatus", "Tech Incident Status");
			#endregion
		}

		/// <summary>
		/// Treats the table as important, so it is processed even when empty.
		/// </summary>
		public void ConvertToClassification(bool readOnly, string tableName, string NewClassification)
        {
			ConvertToClassification(readOnly, tableName, NewClassification, true);
		}

		public void ConvertToClassification(bool readOnly, string tableName, string NewClassification, bool important)
		{
			System.Data.Common.DbDataReader DR;
			string v4ClassificationTable = NewClassification;
			TContext.Current.DbConfig.CurrentConnectionSpec = this._v3Connection;
			string fromClause = "";
			fromClause += string.Format(@"from [{0}]", tableName);
			int recordsDone = 0;
			int totalRecords = 0;
			// A failed count, for example when the table does not exist, is ignored and leaves
			// totalRecords at 0.
			try
			{
				totalRecords = (int)Sql.ExecuteGetFirstValue("select count(*) " + fromClause);
			}
			catch { }
			if (!important && totalRecords == 0)
				return;
			if (this._callback != null)
			{
				this._callback(recordsDone, totalRecords, "Types :" + tableName);
			}
			string conversionSelectStatement = "select * " + fromClause;
			DbConnection conn = null;
			DR = Sql.ExecuteSQLGetDR(ref conn, conversionSelectStatement);
			try
			{
				TContext.Current.DbConfig.CurrentConnectionSpec = this._v4Connection;
				//Add Information to TClassification
				int v3id;
				// Reuses an existing root with this description. Otherwise it creates one with
				// parent 0 and type "Single", taking readOnly from the caller.
				int parentID = TClassification.GetRootLevelDescriptionID(v4ClassificationTable);
				if (parentID <= 0)
				{
					parentID = CreateClassificationLine(0, v4ClassificationTable, "Single", tableName, 0, readOnly);
				}

				// These four table/classification pairs also link the root to the Company table,
				// shown by default.
				if (tableName == "AddressTypes" || tableName == "BusTypes" || tableName == "AddressTypes2" || (tableName == "StaffDepts" && NewClassification == "Department"))
				{ 
					var clt = new TClassificationTable(parentID, eClassificationTableName.Company, true);
					clt.ShowByDefault = true;
					clt.Update();
				}
				while (DR.Read())
				{
					v3id = GetValueI(DR, "ID");
					if (this._callback != null)
					{
                        this._callback(++recordsDone, totalRecords, "Types: " + v3id);
					}
					// populate data
					string description;
					// Most type tables keep their text in the "type" column, but the three Tech
					// tables use their own column names.
					if (tableName == "TechCategory") //these are TechIncident codes not Ticket Categories, different from Support Tickets
						description = GetValue(DR, "CategoryName");  
					else if (tableName == "TechFaultResponsibility")
						description = GetValue(DR, "Responsibility");  
					else if (tableName == "TechStatus")
						description = GetValue(DR, "StatusName");  
					else
						description = GetValue(DR, "type");

					bool found; // when there is a cleash with existing classification records
					int existsCounter = 1;
					do
					{
						found = false;
						try
						{
							string descriptionOveride = description;
							// From the second pass on, the counter is added to the text, so "Red"
							// with existsCounter 2 becomes "Red2".
							if (existsCounter > 1)
							{
								descriptionOveride = description + existsCounter.ToString();
							}
							try
							{
								CreateClassificationLine(parentID, descriptionOveride, "NA", tableName, v3id, false);
							}
							catch (Core.Exceptions.GarroraKeyViolation) { }

						}
						catch (Core.Exceptions.GarroraKeyViolation)
						{
							existsCounter++;
							found = true;
						}
					} while (found);
				}
			}
			finally
			{
				if (conn != null)
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Inserts one Classification row, then stores its path as "|id|parent|". For example, v4ID
		/// 57 under parent 12 gives "|57|12|", and a root gives "|57|0|". The update needs the id
		/// that RunConversion returns, so it has to come after the insert.
		/// </summary>
		private int CreateClassificationLine(int parentID, string description, string freeType, string v3Table, int v3ID, bool readOnly)
		{
			var builder = new Builder("Classification");
			builder.AddValue("parentid", parentID);
			builder.AddValue("description", description);
			builder.AddValue("classificationtype", freeType);
			builder.AddValue("readonly", readOnly);
			int v4ID = builder.RunConversion(v3Table, v3ID);
			string parentClassification = string.Format("|{0}|{1}|", v4ID, parentID);
			Sql.Execute(Sql.Format("update [Classification] set ParentClassifications = '{0}' where id = {1} ", parentClassification, v4ID));
			return v4ID;
		}

		/// <summary>
		/// Joins every digit in the string, wherever it appears, into one number. "FIELD12" gives
		/// 12, "A1B2" gives 12, and a string with no digits gives -1. Too many digits make
		/// int.Parse throw an overflow exception.
		/// </summary>
		int ExtractUserFieldNumber(string userField)
		{
			var result = "";
			for (int i = 0; i < userField.Length; i++)
			{
				if (char.IsDigit(userField[i]))
				{
					result += userField[i];
				}
			}

			if (result != "")
			{
				return int.Parse(result);
			}
			return -1;
		}

		#region UsersFields

		public void ImportUserFields()
		{
			#region V4 Section

			// v4 root classifications are read first, on the v4 connection, so v3 labels can be
			// checked against them before the switch to v3.
			TContext.Current.DbConfig.CurrentConnectionSpec = this._v4Connection;
			var classification = TClassification.GetRootList();

			TContext.Current.DbConfig.CurrentConnectionSpec = this._v3Connection;

			System.Data.Common.DbDataReader DR;
			int v3id;
			int recordsDone = 0;
			int totalRecords = (int)Sql.ExecuteGetFirstValue("select count(*) from clikdata");
			if (_callback != null)
			{
				this._callback(recordsDone, totalRecords, "Staff");
			}
			DbConnection conn = null;
			DR = Sql.ExecuteSQLGetDR(ref conn, "select * from clikdata");

			var v3Fields = new List<TUserFieldV3>();
			var v3FlagFields = new List<TUserFieldV3>();

			while (DR.Read())
			{
				v3id = GetValueI(DR, "ID");

				if (_callback != null)
				{
					this._callback(++recordsDone, totalRecords, "Processing V3 Data: " + v3id);
				}
				//module,userfield,value
				var DataDescription = GetValue(DR, "DataDescription");
				var DataValue = GetValue(DR, "DataValue") ?? "";
				var DataKey = GetValue(DR, "DataKey") ?? "";
				var userField = new TUserFieldV3(DataDescription, DataKey, DataValue);

				// clikdata rows are sorted into labels, which give display names, and flags, which
				// are matched to labels later and carry visibility.
				if (userField.IsLabel)
				{
					#region Label
					// A label whose display text already exists as a v4 root classification,
					// ignoring case, gets " (v3)" added to keep it apart from that root.
					if (classification.Find(o=> o.Description.ToLower() == userField.DisplayValue.ToLower()) != null)
					{
						userField.DisplayValue += " (v3)";
					}

					v3Fields.Add(userField);
					#endregion
				}
				else
				{
					#region Flags
					v3FlagFields.Add(userField);
					#endregion
				}
			}


			// A flag matches labels in the same module whose LabelValue contains its own. With one
			// match, that label is used if the flag is visible. With several matches, the digit
			// numbers decide: flag "FIELD1" contains-matches "FIELD1" and "FIELD10", and only the
			// one whose number is 1 is kept.
			foreach (var field in v3FlagFields)
			{
				var foundFields = v3Fields.FindAll(o => o.LabelValue.Contains(field.LabelValue) && o.ModuleType == field.ModuleType);
				if (foundFields.Count == 1)
				{
					if (field.IsVisible)
					{
						foundFields[0].LabelValue = field.LabelValue;
						finalDisplayFields.Add(foundFields[0]);
					}
				}
				else if (foundFields.Count > 1)
				{
					var i = ExtractUserFieldNumber(field.LabelValue);
					foreach (var fieldV3 in foundFields)
					{
						var v = ExtractUserFieldNumber(fieldV3.LabelValue);
						if (i == v && field.IsVisible)
						{
							fieldV3.LabelValue = field.LabelValue;
							finalDisplayFields.Add(fieldV3);

						}
					}
				}
			}

			// Labels with the same display text are merged into one v4 field that collects every
			// module it came from.
			foreach (var field in finalDisplayFields)
			{
				var globField = v4UsersFields.Find(o => o.Display == field.DisplayValue);
				if (globField != null)
				{
					globField.IncludeOnModules.Add(field.ModuleType);
				}
				else
				{
					var v = new v4UserField(field.DisplayValue);
					v.IncludeOnModules.Add(field.ModuleType);
					v4UsersFields.Add(v);
				}
			}
			#endregion

			TContext.Current.DbConfig.CurrentConnectionSpec = this._v4Connection;

			foreach (var f in v4UsersFields)
			{
				try
				{
					// One free-type classification is created per merged field. Any failure for a
					// field is swallowed, and the loop moves on to the next field.
					TClassification TCH = new TClassification();

					TCH.ClassificationType = eClassificationType.Free;
					TCH.Description = f.Display;
					TCH.Add();
					foreach (var m in f.IncludeOnModules)
					{
						// Each module becomes a classification table link shown by default, and it
						// is updated only when it has a positive ID.
						var table = new TClassificationTable(TCH.ID, GetClassificationFromUserField(m), true);
						table.ShowByDefault = true;
						if (table.ID > 0)
							table.Update();
					}
					TCH.Update();
				}
				catch { }
			}

			// Prints the number of label rows read from clikdata.
			System.Console.WriteLine(v3Fields.Count);
		}

		/// <summary>
		/// Converts a v3 module type to its v4 table. Site maps to Address, and any type not listed
		/// maps to UNKNOWN.
		/// </summary>
		private eClassificationTableName GetClassificationFromUserField(TUserFieldV3.eModeleType type)
		{
			switch (type)
			{
				case TUserFieldV3.eModeleType.Equip:
					return eClassificationTableName.Equipment;
				case TUserFieldV3.eModeleType.Job:
					return eClassificationTableName.JobSheet;
				case TUserFieldV3.eModeleType.Site:
					return eClassificationTableName.Address;
				default:
					return eClassificationTableName.UNKNOWN;
			}
		}
		#endregion
		/// <summary>
		/// For one v3 source row, writes a ClassificationLink for each display field of the given
		/// module that has a non-empty value. Both ForeignID and ForeignGrouping are set to v4ID.
		/// </summary>
		public void ProcessUserFields(DbDataReader v3DR, TUserFieldV3.eModeleType modType, Int32 v4ID, string V4Table)
		{
			#region libraries and queries
			var insertLink = @"insert into ClassificationLink (ForeignID,ForeignTable,ClassificationID,UserValueText,[Key], ForeignGrouping ,Deleted, Archived,CurrentVersion,__Draft) Values ({0},'{1}',{2},'{3}','{4}', {5},0,0,1,0)";
			#endregion

			foreach (var field in finalDisplayFields.FindAll(o => modType == o.ModuleType))
			{
				// The v3 column name is the label with every "FIELD" removed, so "UserFIELD3"
				// reads the column "User3".
				var labelV3 = field.LabelValue.Replace("FIELD", "");
				#region Check for existing classifications
				// Looks for a root classification by display text, including any " (v3)" suffix
				// added during ImportUserFields.
				int userFieldClassificationID = GetV4ClassificationID(0, field.DisplayValue);
				#endregion
				if (userFieldClassificationID > 0)
				{
					// Quotes are doubled because the value goes into a SQL literal. A missing or
					// empty column gives null and no link.
					var value = GetValue(v3DR, labelV3, true);
					#region Insert into ClassificationLink
					if (!string.IsNullOrEmpty(value))
					{
						// Each link gets a fresh GUID as its Key.
						var id = Guid.NewGuid();

						var sqlInsert = Sql.Format(insertLink,
											v4ID,
											V4Table,
											userFieldClassificationID,
											value, id.ToString(),
											v4ID);
						// Insert failures are ignored, so a bad value skips only that link.
						try
						{
							Sql.Execute(sqlInsert);
						}
						catch { }
					}
					#endregion
				}
			}
		}
		#region Helpers
		/// <summary>
		/// Adds nothing unless RateID is positive. The link is recorded against the v3 "cust" table
		/// and id, whatever the source row was.
		/// </summary>
		private void AddStaffRateLink(System.Data.Common.DbDataReader dr, int RateID, int CostRateID, int v3id, int v4ContactID, int classificationID)
		{
			if (RateID > 0)
			{
				var builder = new Builder(dr, "RateLink");
				builder.AddValue("ChargeOutRateID", RateID);
				builder.AddValue("CostRateID", CostRateID);
				builder.AddValue("ForeignID", v4ContactID);
				builder.AddValue("ForeignTable", TContact.DatabaseTableName);
				builder.AddValue("ClassificationID", classificationID);
                builder.RunConversion("cust", v3id);
			}
		}

		/// <summary>
		/// First looks in rateCache for a rate with the same amount, description and cost flag.
		/// Only on a miss does it create a predefined rate. Add(false) runs before the fields are
		/// set, and Update then stores them. The new rate goes into the cache, so later calls with
		/// the same three values reuse its ID.
		/// </summary>
		private int AddStaffRate(System.Data.Common.DbDataReader dr, decimal Rate, TRate.eRateType RateType, int v3id, int v4Contactid, string Description, List<TRate> rateCache, bool RateIsCost)
		{
			int RateID = 0;
			TRate rate = rateCache.Find(delegate (TRate values) { return values.Rate == Rate && values.Description == Description && values.IsCostRate == RateIsCost; });
			if (rate != null)
				RateID = rate.ID;
			if (RateID == 0)
			{
				var Rate1 = new TRate();
				Rate1.Add(false);
				Rate1.RateType = RateType;
				Rate1.Description = Description;
				Rate1.FirstX = 0;
				Rate1.FirstXRate = 0;
				Rate1.Rate = Rate;
				Rate1.CurrencyID = 0;
				Rate1.IsCostRate = RateIsCost;
				Rate1.IsPredefined = true;
				Rate1.Update();
				rateCache.Add(Rate1);
				RateID = Rate1.ID;
			}
			return RateID;
		}
		#endregion
	}
}
