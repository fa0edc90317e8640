/*
 * Maps a task record to a database table. Each setter passes the old and new value through
 * propertyChangeChecks, and only when it passes does it store the value and call
 * afterPropertyChanged. The related contact and classification objects are loaded lazily from
 * their IDs and held behind public _CACHED flags, which the matching ID setters clear.
 * LoadDataSpecific fills the fields straight from a data reader, UpdateSpecific sends the columns
 * back through DoUpdate, and the static GetList overloads build SQL and turn each returned row
 * into a new instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Reflection;
using Garrora.Data;
using Garrora.HTMLParser;

namespace Garrora.Data
{
	public class TTask : TBase, IHasNotes
	{
		/// <summary>
		/// Backing ID for Contact; the Contact getter only rereads the record while Contact_CACHED
		/// is false.
		/// </summary>
		private int _ContactID;
		public bool Contact_CACHED = false;
		private TContact _Contact;

		private string _Subject;
		private DateTime _StartDate;
		private DateTime _DueDate;

		private int _StatusClassificationID;
		public bool StatusClassification_CACHED = false;
		private TClassification _StatusClassification;

		private int _PriorityClassificationID;
		public bool PriorityClassification_CACHED = false;
		private TClassification _PriorityClassification;

		private bool _Complete;
		private int _OwnerID;
		private string _Description;

		private bool _Private;
		private DateTime _DateCompleted;


		/// <summary>
		/// Both values are read once, when the type is first used, from metadata keyed by
		/// typeof(TTask).
		/// </summary>
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TTask)].DatabaseTable;
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TTask)].FriendlyName;


		protected override string GetObjectFriendlyName =>TTask.FriendlyName;

		protected override string GetDatabaseTableName => TTask.DatabaseTableName;


		public int ContactID
		{
			set
			{
				// An accepted change clears Contact_CACHED so the next Contact read loads the new
				// contact. Inside a setter, MethodBase.GetCurrentMethod().Name gives the accessor
				// name, here "set_ContactID", so that is the string afterPropertyChanged receives.
				if (propertyChangeChecks(this, this._ContactID, value, "ContactID"))
				{
					this._ContactID = value;
					this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
					this.Contact_CACHED = false;
				}
			}
			get
			{
				return this._ContactID;
			}
		}

		[DatabaseFieldName("Subject")]
		public string Subject
		{
			set
			{
				if (propertyChangeChecks(this,this._Subject, value, "Subject"))
				{
					this._Subject = value;
					this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
			get
			{
				return this._Subject;
			}
		}

		public DateTime StartDate
		{
			set
			{
				if (propertyChangeChecks(this, this._StartDate, value, "StartDate"))
				{
					this._StartDate = value;
					this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
			get
			{
				return this._StartDate;
			}
		}

		public DateTime DueDate
		{
			set
			{
				if (propertyChangeChecks(this, this._DueDate, value, "DueDate"))
				{
					this._DueDate = value;
					this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
			get
			{
				return this._DueDate;
			}
		}

		public int StatusClassificationID
		{
			set
			{
				if (propertyChangeChecks(this, this._StatusClassificationID, value, "StatusClassificationID"))
				{
					this._StatusClassificationID = value;
					this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
					this.StatusClassification_CACHED = false;
				}
			}
			get
			{
				return this._StatusClassificationID;
			}
		}

		public int PriorityClassificationID
		{
			set
			{
				if (propertyChangeChecks(this, this._PriorityClassificationID, value, "PriorityClassificationID"))
				{
					this._PriorityClassificationID = value;
					this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
					this.PriorityClassification_CACHED = false;
				}
			}
			get
			{
				return this._PriorityClassificationID;
			}
		}

		public bool Complete
		{
			set
			{
				if (propertyChangeChecks(this, this._Complete, value, "Complete"))
				{
					this._Complete = value;
					this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
			get
			{
				return this._Complete;
			}
		}

		public int OwnerID
		{
			set
			{
				if (propertyChangeChecks(this, this._OwnerID, value, "OwnerID"))
				{
					this._OwnerID = value;
					this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
			get
			{
				return this._OwnerID;
			}
		}

		public bool Private
		{
			set
			{
				if (propertyChangeChecks(this, this._Private, value, "Private"))
				{
					this._Private = value;
					this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
			get
			{
				return this._Private;
			}
		}

		public DateTime DateCompleted
		{
			set
			{
				if (propertyChangeChecks(this, this._DateCompleted, value, "DateCompleted"))
				{
					this._DateCompleted = value;
					this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
			get
			{
				return this._DateCompleted;
			}
		}


		/// <summary>
		/// On a cache miss the getter first resets to null and only loads for a positive ID, so an
		/// ID of 0 or -1 yields null. A RecordNotFoundException is swallowed and also leaves null.
		/// In every case the flag is then set, so a missing record is not queried again until
		/// ContactID changes.
		/// </summary>
		public TContact Contact
		{
			get
			{
				if (!this.Contact_CACHED)
				{
					this._Contact = (TContact)null;
					try
					{
						if (this._ContactID > 0)
							this._Contact = new TContact(this._ContactID, TBase.eReadOptions.Archived);
					}
					catch (Core.Exceptions.RecordNotFoundException)
					{
					}
					this.Contact_CACHED = true;
				}
				return this._Contact;
			}
		}

		/// <summary>
		/// Follows the same load-once rule as Contact, keyed on StatusClassificationID and reading
		/// archived records too.
		/// </summary>
		public TClassification StatusClassification
		{
			get
			{
				if (!this.StatusClassification_CACHED)
				{
					this._StatusClassification = (TClassification)null;
					try
					{
						if (this._StatusClassificationID > 0)
							this._StatusClassification = new TClassification(this._StatusClassificationID, TBase.eReadOptions.Archived);
					}
					catch (Core.Exceptions.RecordNotFoundException)
					{
					}
					this.StatusClassification_CACHED = true;
				}
				return this._StatusClassification;
			}
		}

		/// <summary>
		/// Follows the same load-once rule as Contact, keyed on PriorityClassificationID.
		/// </summary>
		public TClassification PriorityClassification
		{
			get
			{
				if (!this.PriorityClassification_CACHED)
				{
					this._PriorityClassification = (TClassification)null;
					try
					{
						if (this._PriorityClassificationID > 0)
							this._PriorityClassification = new TClassification(this._PriorityClassificationID, TBase.eReadOptions.Archived);
					}
					catch (Core.Exceptions.RecordNotFoundException)
					{
					}
					this.PriorityClassification_CACHED = true;
				}
				return this._PriorityClassification;
			}
		}


		[GarroraReportOptions(true, true, "Description")]
		public string Description
		{
			get
			{
				return this._Description;
			}
			// When propertyChangeChecks rejects the value, the field is left unchanged and
			// OnDescriptionSetFailed is raised instead. The plain-text cache is cleared on both
			// paths.
			set
			{
				if (this.propertyChangeChecks(this, this._Description, value, "Description"))
				{
					this._Description = value;
					this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
				else if (this._OnDescriptionSetFailed != null)
					this._OnDescriptionSetFailed(this, new EventArgs());
				this.Description_PlainText_CACHED = false;
			}
		}

		/// <summary>
		/// The Description setter clears this flag, which makes Description_PlainText rebuild its
		/// text on the next read.
		/// </summary>
		[GarroraCacheFlag]
		private bool Description_PlainText_CACHED = false;
		private string _Description_PlainText;
		[GarroraReportOptions(true, true, "Description (Plain Text)")]
		public string Description_PlainText
		{
			get
			{
				if (!this.Description_PlainText_CACHED)
				{
					// Rebuilt from the current Description with formatting preserved, and then
					// reused until Description is set again.
					this._Description_PlainText = TParseFunctions.GetPlainText(this.Description, TParseFunctions.ePlainTextFormatting.PreserveFormatting);
					this.Description_PlainText_CACHED = true;
				}
				return _Description_PlainText;
			}
		}


		public delegate void HTMLSetFailedHandler(TTask sender, EventArgs e);

		protected TTask.HTMLSetFailedHandler _OnDescriptionSetFailed;

		/// <summary>
		/// The add accessor only attaches a handler while none is attached, so only the first
		/// subscriber is kept and later ones are ignored until it is removed.
		/// </summary>
		public event TTask.HTMLSetFailedHandler OnDescriptionSetFailed
		{
			add
			{
				if (this._OnDescriptionSetFailed == null)
				{
					this._OnDescriptionSetFailed += value;
				}
			}
			remove
			{
				this._OnDescriptionSetFailed -= value;
			}
		}



		/// <summary>
		/// An ID of -1 creates an empty, unsaved task without touching the database.
		/// </summary>
		public TTask() : this(-1, TBase.eReadOptions.none)
		{

		}

		/// <summary>
		/// History keeping is turned off for tasks. Only a positive ID triggers ReadDatabase, so
		/// the ID 0 or below gives an empty object.
		/// </summary>
		public TTask(int ItemID, TBase.eReadOptions opt) : base(ItemID, opt)
		{
			_keepHistory = false;

			if (ItemID > 0)
				this.ReadDatabase(); 
		}

		public static List<TTask> GetList(int ContactID)
		{
			// Every query ends with the {!dad} token, which Sql.Format processes together with the
			// table name.
			return  GetList(Sql.Format("select * from {0} where ContactID={1} {!dad}", DatabaseTableName, ContactID));
		}

		/// <summary>
		/// The date filter only applies when both dates are given, and one date alone is ignored.
		/// useStartDate picks the StartDate or DueDate column, and both bounds are inclusive. For
		/// example, given both dates, useStartDate false and contactID 5, the text becomes "select
		/// * from {0}  where DueDate &gt;= X and DueDate &lt;= Y and  ContactID=5 {!dad}" before
		/// Sql.Format fills in the table name.
		/// </summary>
		public static List<TTask> GetList(DateTime? StartDate, DateTime? EndDate, int? contactID, bool useStartDate)
		{
			string SQL = "";
			string _StartDate = StartDate.HasValue ? TContext.Current.DbConfig.CurrDb.FormatDateAndTime(StartDate.Value) : "";
			string _EndDate = EndDate.HasValue ? TContext.Current.DbConfig.CurrDb.FormatDateAndTime(EndDate.Value) : "";
			bool whereSet = false;

			SQL = "select * from {0} " ;

			if (StartDate.HasValue && EndDate.HasValue)
			{
				whereSet = true;
				if (useStartDate)
				{
					SQL += " where StartDate >= " + _StartDate + " and StartDate <= " + _EndDate;
				}
				else
				{
					SQL += " where DueDate >= "+ _StartDate + " and DueDate <= " + _EndDate;
				}
			}

			if (contactID != null)
			{
				// whereSet decides whether the contact filter joins an existing clause with "and"
				// or starts one with "where".
				if(whereSet)
				{
					SQL += " and ";
				}
				else
				{
					SQL += " where ";
				}
				SQL += " ContactID=" + contactID.Value.ToString();
			}

			SQL += " {!dad}";
			SQL = Sql.Format(SQL, DatabaseTableName);

			return GetList(SQL);
		}

		public static List<TTask> GetList()
		{
			return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
		}


		/// <summary>
		/// Runs the query and builds one TTask per row through LoadData. A null dataReader returns
		/// an empty list. The finally block passes the reader to GetListEnd on every path,
		/// including the early return and exceptions.
		/// </summary>
		private static List<TTask> GetList(string sqlText)
		{
			TTask instance = new TTask();

			List<TTask> items = new List<TTask>();

			TSuperBase.DbContainer reader = new TSuperBase.DbContainer();

			// A value of -1 means no cap. Any value of 0 or more stops the read after that many
			// rows.
			int MaximumRecords = -1;

			try
			{
				reader = TSuperBase.GetListStart(sqlText);

				if (reader.dataReader == null)
				{
					return items;
				}

				int i = 0;

				while (reader.dataReader.Read())
				{
					++i;
					instance = new TTask();
					instance.LoadData(reader.dataReader, false);
					items.Add(instance);
					// With MaximumRecords at -1 this test never breaks, so all rows are read. A
					// cap of 3 would stop once i reaches 3.
					if (MaximumRecords >= 0 && i >= MaximumRecords)
						break;
				}
			}
			finally
			{
				TSuperBase.GetListEnd(reader);
			}

			return items;
		}

		/// <summary>
		/// Tells the base class to use the Archive delete method for tasks.
		/// </summary>
		protected override TBase.eDeleteMethod DeleteMethod()
		{
			return TBase.eDeleteMethod.Archive;
		}

		/// <summary>
		/// Nothing is written unless a property changed or the save is a draft. The columns listed
		/// are the ones this method sends to DoUpdate.
		/// </summary>
		protected override void UpdateSpecific(bool isDraft, int previousID)
		{
			ArrayList updateList = new ArrayList();

			int newVersionNumber = this.VersionNumber;

			if (SomethingChanged || isDraft)
			{

				updateList.Add(new TBase.columnInfo("ContactID", this.ContactID));
				updateList.Add(new TBase.columnInfo("Subject", this.Subject));
				updateList.Add(new TBase.columnInfo("StartDate", this.StartDate));
				updateList.Add(new TBase.columnInfo("DueDate", this.DueDate));
				updateList.Add(new TBase.columnInfo("StatusClassificationID", this.StatusClassificationID));
				updateList.Add(new TBase.columnInfo("PriorityClassificationID", this.PriorityClassificationID));
				updateList.Add(new TBase.columnInfo("Complete", this.Complete));
				updateList.Add(new TBase.columnInfo("OwnerID", this.OwnerID));
				updateList.Add(new TBase.columnInfo("Private", this.Private));
				updateList.Add(new TBase.columnInfo("DateCompleted", this.DateCompleted));

				// DoUpdate returns the record's ID, which is stored back on the object, and
				// updates the version number through the ref argument.
				this.ID = DoUpdate(updateList, ref newVersionNumber, isDraft);

				this.VersionNumber = newVersionNumber;
			}
		}

		/// <summary>
		/// Assigns the private fields directly, so the setters' change checks, afterPropertyChanged
		/// and the cache-flag resets are all skipped. If the reader lacks a column, its indexer
		/// throws IndexOutOfRangeException, which goes to MissingColumnError. Fields read before
		/// that column keep their new values, and the fields after it keep their old ones.
		/// </summary>
		protected override void LoadDataSpecific(DbDataReader dr)
		{
			try
			{
				this._ContactID = TBase.AssignValue(this._ContactID, dr["ContactID"]);
				this._Subject = TBase.AssignValue(this._Subject, dr["Subject"]);
				this._StartDate = TBase.AssignValue(this._StartDate, dr["StartDate"]);
				this._DueDate = TBase.AssignValue(this._DueDate, dr["DueDate"]);
				this._StatusClassificationID = TBase.AssignValue(this._StatusClassificationID, dr["StatusClassificationID"]);
				this._PriorityClassificationID = TBase.AssignValue(this._PriorityClassificationID, dr["PriorityClassificationID"]);
				this._Complete = TBase.AssignValue(this._Complete, dr["Complete"]);
				this._OwnerID = TBase.AssignValue(this._OwnerID, dr["OwnerID"]);
				this._Private = TBase.AssignValue(this._Private, dr["Private"]);
				this._DateCompleted = TBase.AssignValue(this._DateCompleted, dr["DateCompleted"]);
			}
			catch (IndexOutOfRangeException ex)
			{
				TBase.MissingColumnError(DatabaseTableName, ex.Message);
			}
		}
	}
}
