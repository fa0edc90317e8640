/*
 * Stores and reads history rows for certificates, where each row ties a certificate ID to a
 * history type, free-text data and the name of the machine that wrote it. The static Write creates
 * and saves a row in one call. LoadDataSpecific fills the fields from a reader row, and
 * UpdateSpecific sends the four columns to the base class's DoUpdate. The public GetList overloads
 * build a query filtered by certificate, and optionally by type, then pass it to the private
 * GetList, which loads each row into a new object. CertHistoryItem wraps any object, and
 * CertHistoryVoid holds a void or unvoid action with notes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using Garrora.Printing;
using System.Reflection;
using System.ComponentModel;

namespace Garrora.Data
{
	public class TCertificateHistory : TBase
	{
		/// <summary>
		/// The table name and friendly name come from the shared metadata lookup keyed by this
		/// type, and are read once when the class is first used; the overrides below hand them to
		/// the base class.
		/// </summary>
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TCertificateHistory)].DatabaseTable;
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TCertificateHistory)].FriendlyName;

		protected override string GetObjectFriendlyName { get { return FriendlyName; } }
		protected override string GetDatabaseTableName { get { return DatabaseTableName; } }

		/// <summary>
		/// The Description texts are display labels; the numeric values start at 1 and are the
		/// values stored in the HistoryType column, as the int cast in GetList shows.
		/// </summary>
		public enum eCertificateHistoryType
		{
			[Description("Unknown")]
			Unknown = 1,
			[Description("Void \\ Unvoid")]
			Void = 2,
			[Description("Changes not saved")]
			DidNotSave = 3,
			[Description("Removed board")]
			RemovedBoard = 4,
			[Description("Template applied")]
			TemplateApplied = 5,
			[Description("Sent to Engineer")]
			SentToEngineer = 6,
			[Description("Sent to cloud")]
			SyncedOut = 7,
			[Description("Received from cloud")]
			SyncedIn = 8,
			[Description("Accepted")]
			Accepted = 9,
			[Description("Removed list item")]
			RemoveHeaderRow = 10,
			[Description("Missing data")]
			MissingData = 11,
			[Description("Created")]
			CreateNew = 12,
			[Description("Created as a copy")]
			CreateCopy = 13,
			[Description("Marked as approved")]
			MarkedAsApproved = 14,
			[Description("Marked as complete")]
			MarkedAsComplete = 15,
			[Description("Marked to pass")]
			MarkedToPass = 16,
			[Description("Marked to fail")]
			MarkedToFail = 17,
			[Description("Error")]
			Error = 18,
		}

		private int _CertificateID;
		private string _HistoryData;
		private string _MachineName;
		private eCertificateHistoryType _HistoryType;

		public int CertificateID
		{
			get { return _CertificateID; }
			// Each setter stores the value and calls afterPropertyChanged only when
			// propertyChangeChecks returns true; the name it passes is the running accessor's
			// name, e.g. "set_CertificateID".
			set { if (propertyChangeChecks(this, _CertificateID, value)) { _CertificateID = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
		}
		public string HistoryData
		{
			get { return _HistoryData; }
			set { if (propertyChangeChecks(this, _HistoryData, value)) { _HistoryData = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
		}
		public string MachineName
		{
			get { return _MachineName; }
			set { if (propertyChangeChecks(this, _MachineName, value)) { _MachineName = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
		}
		public eCertificateHistoryType HistoryType
		{
			get { return _HistoryType; }
			set { if (propertyChangeChecks(this, _HistoryType, value)) { _HistoryType = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
		}



		/// <summary>
		/// Passes ID -1 with no read options to the base constructor.
		/// </summary>
		public TCertificateHistory() : this(-1, eReadOptions.none) { }

		public TCertificateHistory(int ItemID, eReadOptions opt) : base(ItemID, opt) { }

		/// <summary>
		/// Assigns the fields directly, skipping the setters' change checks, and stamps the current
		/// machine name; it does not save anything.
		/// </summary>
		public TCertificateHistory(int certificateID, string historyData, eCertificateHistoryType historyType)
		{
			_CertificateID = certificateID;
			_HistoryData = historyData;
			_HistoryType = historyType;
			_MachineName = System.Environment.MachineName;
		}

		/// <summary>
		/// Add is called before the fields are set, then Update writes them, and the object is
		/// disposed even if either call throws.
		/// </summary>
		public static void Write(int certificateID, string historyData, eCertificateHistoryType historyType)
		{
			TCertificateHistory currentHistory = new TCertificateHistory();
			try
			{
				currentHistory.Add();
				currentHistory._CertificateID = certificateID;
				currentHistory._HistoryData = historyData;
				currentHistory._HistoryType = historyType;
				currentHistory._MachineName = Environment.MachineName;
				currentHistory.Update();
			}
			finally
			{
				currentHistory.Dispose();
			}
		}

		/// <summary>
		/// Deletion uses the base class's Archive method.
		/// </summary>
		protected override eDeleteMethod DeleteMethod() { return eDeleteMethod.Archive; }

		protected override void LoadDataSpecific(DbDataReader dr)
		{
			try
			{
				// A column missing from the reader raises IndexOutOfRangeException, which is
				// reported through MissingColumnError with the table name instead of being
				// rethrown; HistoryType is given Unknown as its fallback.
				_CertificateID = AssignValue(_CertificateID, dr["CertificateID"]);
				_HistoryData = AssignValue(_HistoryData, dr["HistoryData"]);
				_MachineName = AssignValue(_MachineName, dr["MachineName"]);
				_HistoryType = AssignEnumValue<eCertificateHistoryType>(dr["HistoryType"], eCertificateHistoryType.Unknown);

			}
			catch (IndexOutOfRangeException iore) { MissingColumnError(DatabaseTableName, iore.Message); }
		}

		protected override void UpdateSpecific(bool isDraft, int previousID)
		{

			ArrayList columns = new ArrayList();
			// VersionNumber is passed by reference to DoUpdate and copied back afterwards; when
			// nothing changed and the save is not a draft, no columns are written.
			int newversionnumber = VersionNumber;
			if (SomethingChanged || isDraft)
			{
				columns.Add(new columnInfo("CertificateID", CertificateID));
				columns.Add(new columnInfo("HistoryData", HistoryData));
				columns.Add(new columnInfo("MachineName", MachineName));
				columns.Add(new columnInfo("HistoryType", HistoryType));

				// ID is replaced with the value DoUpdate returns.
				ID = DoUpdate(columns, ref newversionnumber, isDraft);
				VersionNumber = newversionnumber;
			}
		}

		public static List<TCertificateHistory> GetList(int certificateID)
		{
			// Both public overloads filter by certificate; the second also matches the type as its
			// integer value, e.g. MarkedToPass becomes 16.
			return GetList(Sql.Format("select * from {0} where CertificateID={1} {!dad}", DatabaseTableName, certificateID));
		}
		public static List<TCertificateHistory> GetList(int certificateID, eCertificateHistoryType historyType)
		{
			return GetList(Sql.Format("select * from {0} where CertificateID={1} and HistoryType={2} {!dad}", DatabaseTableName, certificateID, (int)historyType));
		}
		private static List<TCertificateHistory> GetList(string sqlText)
		{

			TCertificateHistory currentObject = new TCertificateHistory();
			List<TCertificateHistory> retval = new List<TCertificateHistory>();
			TSuperBase.DbContainer dbc = new TSuperBase.DbContainer();
			// With -1 the cap test below never passes, so every row is read.
			int maxRecordsToLoad = -1;
			try
			{
				dbc = GetListStart(sqlText);
				// If the query gives no reader, an empty list is returned; the finally block still
				// calls GetListEnd.
				if (dbc.dataReader == null) return retval;
				int recordCount = 0;
				while (dbc.dataReader.Read())
				{
					recordCount++;
					currentObject = new TCertificateHistory();
					currentObject.LoadData(dbc.dataReader);
					retval.Add(currentObject);
					if (maxRecordsToLoad >= 0 && recordCount >= maxRecordsToLoad)
						break;
				}
			}
			catch (Exception ex) { DBGCallback?.Invoke(ex.ToString()); }
			finally { GetListEnd(dbc); }
			// If an exception occurs, its text goes to DBGCallback when one is set, and the rows
			// loaded before the failure are still returned.
			return retval;
		}
	}

	/// <summary>
	/// Holds any object as a history payload; nothing here restricts its type.
	/// </summary>
	public class CertHistoryItem
	{
		public object HistoryObject { get; set; }


		public CertHistoryItem(object historyObject)
		{
			HistoryObject = historyObject;
		}
	}

	/// <summary>
	/// Describes one void or unvoid action with optional notes.
	/// </summary>
	public class CertHistoryVoid
	{
		public enum eVoidAction
		{
			Void = 1,
			Unvoid = 2
		};

		public eVoidAction VoidAction { get; set; }

		public string VoidNotes { get; set; }

		public CertHistoryVoid() { }

		public CertHistoryVoid(eVoidAction voidAction, string voidNotes)
		{
			VoidAction = voidAction;
			VoidNotes = voidNotes;
		}

		/// <summary>
		/// Returns the notes wrapped in double quotes, e.g. Wrong site becomes "Wrong site"; null
		/// or empty notes give an empty string.
		/// </summary>
		public override string ToString()
		{
			if (!string.IsNullOrEmpty(VoidNotes)) return $"\"{VoidNotes}\"";
			return string.Empty;
		}

	}
}
