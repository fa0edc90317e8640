/*
 * Holds one recorded change to a certificate: the property that changed, its old and new values,
 * the reason, and the certificate it belongs to. Rows are read through the private GetList loop,
 * which builds one object per reader row via LoadData. UpdateSpecific saves a row only when
 * something changed or a draft is written. The constructor switches history keeping off, and
 * deletion archives the row instead of removing it.
 */
namespace Garrora.Data
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
	using System.Linq;
    using System.Windows.Forms;
    using System.Xml.Serialization;
    using System.Reflection;

    using Garrora.Components;
	using System.Data.Common;

	/// <summary>
	/// Records changes that were made to a certificate
	/// </summary>
	public class TCertificateChangeLog : TBase
    {
		#region Constants
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TCertificateChangeLog)].DatabaseTable;
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TCertificateChangeLog)].FriendlyName;
		#endregion Constants


		#region Properties & Fields
		protected override string GetObjectFriendlyName { get { return FriendlyName; } }
		
		protected override string GetDatabaseTableName { get { return DatabaseTableName; } }

		private string _OriginalValue = "";
		/// <summary>
		/// The original value for the property
		/// </summary>
		public string OriginalValue { get { return _OriginalValue; } set { if (propertyChangeChecks(this, _OriginalValue, value, "OriginalValue")) { _OriginalValue = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } } }

		private string _NewValue = "";
		/// <summary>
		/// The new value for the property
		/// </summary>
		public string NewValue { get { return _NewValue; } set { if (propertyChangeChecks(this, _NewValue, value, "NewValue")) { _NewValue = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } } }

		private string _Reason = "";
		/// <summary>
		/// Reason the changes were made
		/// </summary>
		public string Reason { get { return _Reason; } set { if (propertyChangeChecks(this, _Reason, value, "Reason")) { _Reason = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } } }

		private string _PropertyName = "";
		/// <summary>
		/// Name of the property that was changed
		/// </summary>
		public string PropertyName { get { return _PropertyName; } set { if (propertyChangeChecks(this, _PropertyName, value, "PropertyName")) { _PropertyName = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } } }

		private int _CertificateID = -1;
		/// <summary>
		/// The FK for the certificate
		/// </summary>
		public int CertificateID { get { return _CertificateID; } set { if (propertyChangeChecks(this, _CertificateID, value, "CertificateID")) { _CertificateID = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } } }
		#endregion Properties & Fields

		#region Constructors & Destructors


		public TCertificateChangeLog() : this(-1, eReadOptions.none) { }

		public TCertificateChangeLog(int ItemID, eReadOptions opt) : base(ItemID, opt)
		{
			// History keeping is switched off before any read, so it holds for every instance,
			// blank or loaded.
			_keepHistory = false;
			if(ItemID > 0)
			{
				ReadDatabase();
			}
		}

		#endregion Constructors & Destructors

		#region Methods

		public static List<TCertificateChangeLog> GetList()
		{
			return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
		}

		public static List<TCertificateChangeLog> GetList(int CertDataID)
		{
			// CertDataID is formatted into the SQL as a number and matched against the
			// CertificateID column.
			return GetList(Sql.Format("select * from {0} where CertificateID={1} {!dad}", DatabaseTableName, CertDataID));
		}

		public static List<TCertificateChangeLog> GetList(bool includeDeleted)
		{
			string SQL = Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName);
			// With includeDeleted true the {!dad} suffix is dropped, so the query has no Where
			// clause at all; with false the query is the same as GetList().
			if (includeDeleted)
				SQL = Sql.Format("select * from {0}", DatabaseTableName);

			return GetList(SQL);
		}

		private static List<TCertificateChangeLog> GetList(string sqlText)
		{
			TCertificateChangeLog aRow = new TCertificateChangeLog();
			List<TCertificateChangeLog> retList = new List<TCertificateChangeLog>();
			TSuperBase.DbContainer dbCon = new TSuperBase.DbContainer();
			// With -1 the row cap checked in the loop never fires; a value of zero or more would
			// stop after that many rows.
			int maxRows = -1;//dont impose a limit
			int count;

			try
			{


				dbCon = GetListStart(sqlText);

				// A missing reader gives an empty list; the finally block still calls GetListEnd.
				if (dbCon.dataReader == null)
					return retList;

				count = 0;
				while (dbCon.dataReader.Read())
				{
					count += 1;
					// A fresh object is made for each row, and LoadData fills it from the reader's
					// current row.
					aRow = new TCertificateChangeLog();
					aRow.LoadData(dbCon.dataReader, false);
					retList.Add(aRow);
					if (maxRows >= 0 && count >= maxRows)
						break;
				}
			}
			catch(Exception e)
			{
				// Any failure in the query or while loading is passed as text to the debug
				// callback when one is set. The rows read so far are still returned, and the
				// caller sees no exception.
				TSuperBase.DBGCallback?.Invoke(e.ToString());
			}
			finally
			{
				// Runs on every path, including the early return, to release what GetListStart
				// opened.
				GetListEnd(dbCon);
			}

			return retList;
		}


		protected override eDeleteMethod DeleteMethod()
		{
			return eDeleteMethod.Archive;
		} 

		protected override void UpdateSpecific(bool isDraft, int previousID)
		{
			ArrayList updateColumns = new ArrayList();
			int SR_VersionNumber_toUse = VersionNumber;

			// An unchanged object that is not a draft skips the write, so ID and VersionNumber
			// stay as they were.
			if(SomethingChanged || isDraft)
			{
                updateColumns.Add(new columnInfo("OriginalValue", OriginalValue));
                updateColumns.Add(new columnInfo("NewValue", NewValue));
                updateColumns.Add(new columnInfo("Reason", Reason));
                updateColumns.Add(new columnInfo("PropertyName", PropertyName));
                updateColumns.Add(new columnInfo("CertificateID", CertificateID));
				// DoUpdate returns the row ID and passes the new version back through the ref
				// variable.
				ID = DoUpdate(updateColumns, ref SR_VersionNumber_toUse, isDraft);
				VersionNumber = SR_VersionNumber_toUse;
			}
		}

		protected override void LoadDataSpecific(DbDataReader dr)
		{
			try
			{
                // Values go into the backing fields directly, so loading does not trigger change
                // tracking. A missing column stops loading at that column and is reported through
                // MissingColumnError.
                _OriginalValue = AssignValue(_OriginalValue, dr["OriginalValue"]);
                _NewValue = AssignValue(_NewValue, dr["NewValue"]);
                _Reason = AssignValue(_Reason, dr["Reason"]);
                _PropertyName = AssignValue(_PropertyName, dr["PropertyName"]);
                _CertificateID = AssignValue(_CertificateID, dr["CertificateID"]);
			}
			catch(IndexOutOfRangeException e)
			{
				MissingColumnError(DatabaseTableName, e.Message);
			}
		}
		#endregion Methods
	}
}
