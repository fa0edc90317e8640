using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using Garrora.Utilities;
using Garrora.Attributes;
using System.Reflection;

namespace Garrora.Data
{
	/// <summary>
	/// This class holds information about a Service Level Agreement (SLA).
	/// </summary>
	public class TSLA : TBase
	{
		/// <summary>String containing the name of the database table that this class is based on.</summary>
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TSLA)].DatabaseTable;
		/// <summary>The friendly name of this class.</summary>
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TSLA)].FriendlyName;

		/// <summary>Core data value relating to ID of the contract.</summary>
		private int _ContractID;
		/// <summary>The title of the SLA</summary>
		private string _Title;
		/// <summary>Connects the SLA to a type of Data (i.e. Job)</summary>
		private string _ForeignTable;
		/// <summary>Connects the SLA to a Property of the Data (i.e. AssignedToEngineer)</summary>
		private string _ForeignProperty;
		/// <summary>The value of the Property that will determine if the SLA is applicable (formerly known as foreignPropertyValue)</summary>
		private string _ForeignPropertyValue;
		/// <summary>Determines how the SLA will calculate the response time. i.e Job SLA will use Date and Time of Job, Incident will use DateCreated and Time</summary>
		private eSLAInternalType _SLAType;

		/// <summary>The value of the actual SLA eg: Free text: see UI helper objects for loading specific and pre-filled values.</summary>
		private string _SLAValue;

		/// <summary>
		/// The trigger for when the SLA will create the event. (See UI helper objects for loading specific and pre-filled values)
		/// </summary>
		private string _TriggerValue;

		private int _ResponseHours;

		private int _ResponseMins;

		/// <summary>The object of the base class.</summary>
		protected override string GetObjectFriendlyName => FriendlyName;

		/// <summary>The table of the database this object is based on.</summary>
		protected override string GetDatabaseTableName => DatabaseTableName;

		/// <summary>ID of the contract.</summary>
		public int ContractID
		{
			get { return _ContractID; }
			set { if (propertyChangeChecks(this, _ContractID, value, nameof(ContractID))) { _ContractID = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } }
		}

		/// <summary>The title of the SLA</summary>
		[DatabaseFieldName("Title")]
		public string Title
		{
			get { return _Title; }
			set { if (propertyChangeChecks(this, _Title, value, nameof(Title))) { _Title = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } }
		}
		/// <summary>The table of the database this SLA is based on.</summary>
		[DatabaseFieldName("ForignTable")]
		public string ForeignTable
		{
			get { return _ForeignTable; }
			set { if (propertyChangeChecks(this, _ForeignTable, value, nameof(ForeignTable))) { _ForeignTable = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } }
		}

		/// <summary>The property the SLA will be based on.</summary>
		[DatabaseFieldName("ForignProperty")]
		public string ForeignProperty
		{
			get { return _ForeignProperty; }
			set { if (propertyChangeChecks(this, _ForeignProperty, value, nameof(ForeignProperty))) { _ForeignProperty = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } }
		}

		/// <summary>The value to match the property against. If they match the SLA is applicable.</summary>
		[DatabaseFieldName("ForeignPropertyValue")]
		public string ForeignPropertyValue
		{
			get { return _ForeignPropertyValue; }
			set { if (propertyChangeChecks(this, _ForeignPropertyValue, value, nameof(ForeignPropertyValue))) { _ForeignPropertyValue = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } }
		}

		/// <summary>The type of response time i.e. it uses JobTime or Incident DateCreated or other.</summary>
		public eSLAInternalType SLAType
		{
			get { return _SLAType; }
			set { if (propertyChangeChecks(this, _SLAType, value, nameof(SLAType))) { _SLAType = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } }
		}

		/// <summary>The actual SLA value</summary>
		[DatabaseFieldName("SLAValue")]
		public string SLAValue
		{
			get { return _SLAValue; }
			set { if (propertyChangeChecks(this, _SLAValue, value, nameof(SLAValue))) { _SLAValue = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } }
		}

		/// <summary>The Trigger Value of the SLA</summary>
		[DatabaseFieldName("TriggerValue")]
		public string TriggerValue
		{
			get { return _TriggerValue; }
			set { if (propertyChangeChecks(this, _TriggerValue, value, nameof(TriggerValue))) { _TriggerValue = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } }
		}

		/// <summary>A string version of the SLAValue. (e.g. "2h 30m")</summary>
		public string FreindlySLAValue
		{
			get
			{
				// Units that are zero are left out, so "0|2|0" shows "2h " with a trailing space,
				// and a zero response time gives an empty string.
				string val = "";
				if (ResponseTime.Days > 0)
				{
					val += ResponseTime.Days.ToString() + "d ";
				}
				if (ResponseTime.Hours > 0)
				{
					val += ResponseTime.Hours.ToString() + "h ";
				}
				if (ResponseTime.Minutes > 0)
				{
					val += ResponseTime.Minutes.ToString() + "m";
				}

				return val;
			}
		}

		/// <summary>A enitrely friendly string which summarises the SLA</summary>
		public string FriendlyDisplayText
		{
			get
			{
				// A null ForeignProperty or ForeignPropertyValue concatenates as an empty string,
				// so this never throws on unset fields.
				return Title + " of " + DurationFormatted + " for " + ForeignProperty + " of '" + ForeignPropertyValue + "'";
			}
		}

		public string DurationFormatted
		{
			get
			{
				// Unlike FreindlySLAValue, minutes are always shown, so a zero response time gives
				// "0m" and "1|0|0" gives "1d 0m".
				TimeSpan ts = ResponseTime;
				string val = "";
				if (ts.Days == 0)
				{
					if (ts.Hours == 0)
					{
						val = ts.Minutes.ToString() + "m";
					}
					else
					{
						val = ts.Hours.ToString() + "h " + ts.Minutes.ToString() + "m";
					}
				}
				else
				{
					if (ts.Hours == 0)
					{
						val = ts.Days.ToString() + "d " + ts.Minutes.ToString() + "m";
					}
					else
					{
						val = ts.Days.ToString() + "d " + ts.Hours.ToString() + "h " + ts.Minutes.ToString() + "m";
					}
				}
				return val;
			}
		}


		/// <summary>The TimeSpan representing the Response Time of the SLA, this is calculated from the string version i.e. SLAValue.</summary>
		public TimeSpan ResponseTime
		{
			get
			{
				int hours = 0;
				int min = 0;
				int days = 0;
				// SLAValue is stored as "days|hours|minutes", e.g. "1|2|30" gives 1 day 2 hours 30
				// minutes. Missing or unparsable parts stay 0, and parts after the third are
				// ignored.
				if (!string.IsNullOrEmpty(_SLAValue))
				{
					string[] vals = _SLAValue.Split('|');
					for (int i = 0; i < vals.Length; i++)
					{
						if (i == 0)
						{
							// TryParse writes 0 into the out variable on failure, so a bad segment
							// zeroes that unit rather than keeping a previous value.
							int.TryParse(vals[0], out days);
						}

						if (i == 1)
						{
							int.TryParse(vals[1], out hours);
						}

						if (i == 2)
						{
							int.TryParse(vals[2], out min);
						}
					}
				}

				// TimeSpan normalises overflow, so "0|25|90" becomes 1 day 2 hours 30 minutes, and
				// both display properties then show the normalised parts.
				return new TimeSpan(days, hours, min, 0);
			}
		}

		/// <summary>The TimeSpan representing the Trigger Time of the SLA, this is calculated from the string version i.e. TriggerValue.</summary>
		public TimeSpan TriggerResponseTime
		{
			get
			{
				int hours = 0;
				int min = 0;
				int days = 0;
				// TriggerValue uses the same "days|hours|minutes" format and parsing rules as
				// SLAValue.
				if (!string.IsNullOrEmpty(_TriggerValue))
				{
					string[] vals = _TriggerValue.Split('|');
					for (int i = 0; i < vals.Length; i++)
					{
						if (i == 0)
						{
							int.TryParse(vals[0], out days);
						}

						if (i == 1)
						{
							int.TryParse(vals[1], out hours);
						}

						if (i == 2)
						{
							int.TryParse(vals[2], out min);
						}
					}
				}

				return new TimeSpan(days, hours, min, 0);
			}
		}

		//Constructor for new TSLA object (as opposed to one from the database)
		public TSLA() : this(-1, TBase.eReadOptions.none) { }

		//Constructor that takes an ID and reads an existing TSLA object from the database
		public TSLA(int ItemID, TBase.eReadOptions opt) : base(ItemID, opt)
		{
			_keepHistory = false;
			if (ItemID > 0) { ReadDatabase(); }
		}

		/// <summary>Returns a list of SLA objects</summary>

		public static List<TSLA> GetList()
		{
			return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
		}

		/// <summary>Tests if the given object is still within the response time of the SLA.</summary>
		/// <param name="baseObject">A Data object (i.e Incident, Job etc.).</param>
		public bool Test(TBase baseObject)
		{
			// Only open incidents and incomplete jobs can pass. A closed or completed item, or any
			// other type, always returns false.
			bool returnValue = false;
			if (baseObject is TIncidentItem)
			{
				TIncidentItem thisItem = (TIncidentItem)baseObject;
				// The property is looked up by name through reflection, so renaming CreatedDate on
				// the incident type makes this branch return false without any error.
				var dateTimePropertyInfo = baseObject.GetType().GetProperty("CreatedDate");
				if (dateTimePropertyInfo != null)
				{
					var dateTimeValue = dateTimePropertyInfo.GetValue(baseObject, null);
					if ((dateTimeValue != null) && (thisItem.Open))
					{
						// DateTime.Now is local time, so the stored date has to be local too for
						// the difference to be correct. The cast throws if the property is not a
						// DateTime.
						var diff = DateTime.Now.Subtract((DateTime)dateTimeValue);
						// This is a strict comparison. An item exactly at the response time fails,
						// and a zero response time fails everything.
						returnValue = (diff.Ticks < ResponseTime.Ticks) ? true : false;
					}
				}
			}
			else if (baseObject is TJob)
			{
				TJob thisItem = (TJob)baseObject;
				// The job clock starts from CallDate, looked up by name like the incident's
				// CreatedDate.
				var dateTimePropertyInfo = baseObject.GetType().GetProperty("CallDate");
				if (dateTimePropertyInfo != null)
				{
					var dateTimeValue = dateTimePropertyInfo.GetValue(baseObject, null);
					if ((dateTimeValue != null) && (!thisItem.Complete))
					{
						var diff = DateTime.Now.Subtract((DateTime)dateTimeValue);
						returnValue = (diff.Ticks < ResponseTime.Ticks) ? true : false;
					}
				}
			}

			return returnValue;
		}

		/// <summary>Tests if the SLA included the given object.</summary>
		/// <param name="baseObject">A Data object (i.e Incident, Job etc.).</param>
		public bool Include(TBase baseObject)
		{
			bool returnValue = false;

			if (baseObject is TIncidentItem)
			{
				TIncidentItem thisItem = (TIncidentItem)baseObject;

				if (this.ForeignProperty == null) { return false; }

				// The SLA's ForeignProperty names a public property on the item. An unknown name
				// leaves the result false.
				var propInfo = baseObject.GetType().GetProperty(this.ForeignProperty);
				if (propInfo != null)
				{
					var propValue = propInfo.GetValue(baseObject, null);
					// The match is an ordinal, case-sensitive comparison of ToString() output, so
					// numbers, enums and booleans must be stored exactly as they format, e.g.
					// "True" and not "true".
					if ((propValue != null) && (propValue.ToString() == this.ForeignPropertyValue))
					{
						returnValue = true;
					}
				}
			}
			else if (baseObject is TJob)
			{
				TJob thisItem = (TJob)baseObject;

				if (this.ForeignProperty == null) { return false; }

				var propInfo = baseObject.GetType().GetProperty(this.ForeignProperty);

				if (propInfo != null)
				{
					var propValue = propInfo.GetValue(baseObject, null);
					if ((propValue != null) && (propValue.ToString() == this.ForeignPropertyValue))
					{
						returnValue = true;
					}
				}
			}

			return returnValue;
		}

		public static List<TSLA> GetList(int contractID)
		{
			return GetList(Sql.Format("select * from {0} where ContractID={1} {!dad}", DatabaseTableName, contractID));
		}

		public static List<TSLA> GetList(int CompanyID, TBase baseObject, int locationGrouping)
		{
			// The deleted/archived/draft filter is applied to both SLA and Contract so that
			// retired rows from either table drop out of the join.
			string getaddressfilter = Sql.Format(" {!dad} ", true, TSLA.DatabaseTableName);
			string getcontractfilter = Sql.Format(" {!dad}", true, TContract.DatabaseTableName);

			// ContractAddressLink is left-joined, but the AddressGrouping condition in the WHERE
			// discards rows with no link, so contracts without an address link never match.
			return GetList(Sql.Format("select * from ("
										+ "([SLA] inner join [Contract] on [SLA].[ContractID] = [Contract].[ID] )"
										+ " left  join ContractAddressLink on [ContractAddressLink].[ContractID]= [Contract].ID) "
										+ "where [Contract].[CompanyID] = {0} "
										+ "and [Contract].[SuspendContract] = 0 and [Contract].[IsTemplate] = {false} "
										+ " and ContractAddressLink.AddressGrouping = {2} " +
										"and [SLA].[ForignTable] ='{1}'" + getaddressfilter + getcontractfilter, CompanyID, baseObject._databaseTableName, locationGrouping));
		}

		/// <summary>
		/// Does not check if ExpirationDate is set / Expired!!! Stale data might get inadvertently used.
		/// </summary>
		public static int? GetListForConversion(int CompanyID, TBase baseObject, int locationGrouping)
		{
			string getaddressfilter = Sql.Format(" {!dad} ", true, TSLA.DatabaseTableName);
			string getcontractfilter = Sql.Format(" {!dad}", true, TContract.DatabaseTableName);

			List<int> ids = Sql.ExecuteSQLGetIntList(Sql.Format("select SLA.ID from ("
										+ "([SLA] inner join [Contract] on [SLA].[ContractID] = [Contract].[ID] )"
										+ " left  join ContractAddressLink on [ContractAddressLink].[ContractID]= [Contract].ID) "
										+ "where [Contract].[CompanyID] = {0} "
										+ "and [Contract].[SuspendContract] = 0 and [Contract].[IsTemplate] = {false} "
										+ " and ContractAddressLink.AddressGrouping = {2} " +
										"and [SLA].[ForignTable] ='{1}'" + getaddressfilter + getcontractfilter, CompanyID, baseObject._databaseTableName, locationGrouping), false);

			// With several matches only the first ID returned by the database is used, and no
			// order is given.
			if (ids.Count == 0) return null;

			return ids[0];
		}

		/// <summary>Returns a list of objects created from an SQL query.</summary>
		/// <param name="sqlText">The SQL query.</param>
		/// 
		private static List<TSLA> GetList(string sqlText)
		{
			// The reader is always handed to GetListEnd in the finally block, even when LoadData
			// throws.
			TSLA thisClass = new TSLA();
			List<TSLA> returnList = new List<TSLA>();

			TSuperBase.DbContainer thisDbContainer = new TSuperBase.DbContainer();
			// RowLimit is -1, which means no limit, so the break below never fires.
			int RowLimit = -1;
			try
			{
				thisDbContainer = TSuperBase.GetListStart(sqlText, (TSuperBase.BeginGetListHandler)null, (List<string>)null);
				if (thisDbContainer.dataReader == null) { return returnList; }

				int tempcounter = 0;
				while (thisDbContainer.dataReader.Read())
				{
					tempcounter++;
					thisClass = new TSLA();
					thisClass.LoadData(thisDbContainer.dataReader, false);
					returnList.Add(thisClass);
					if ((RowLimit >= 0) && (tempcounter >= RowLimit)) { break; }
				}
			}
			finally
			{
				TSuperBase.GetListEnd(thisDbContainer);
			}

			return returnList;
		}

		// How should these database rows be created/deleted
		protected override TBase.eDeleteMethod DeleteMethod() { return TBase.eDeleteMethod.Archive; }

		// Update data specific to this class to the database row that has been identified from above
		protected override void UpdateSpecific(bool isDraft, int previousID)
		{
			ArrayList values = new ArrayList();
			int TempRecVersion = VersionNumber;
			// A draft save always writes every column, even if nothing changed.
			if (SomethingChanged | (isDraft))
			{
				values.Add(new columnInfo("ContractID", ContractID));
				values.Add(new columnInfo("Title", Title));
				values.Add(new columnInfo("ForignTable", ForeignTable));
				values.Add(new columnInfo("ForignProperty", ForeignProperty));
				// SLAType is written as the enum and read back as its int, so the order of the
				// eSLAInternalType members must not change.
				values.Add(new columnInfo("SLAType", SLAType));
				values.Add(new columnInfo("SLAValue", SLAValue));
				values.Add(new columnInfo("ForeignPropertyValue", ForeignPropertyValue));
				values.Add(new columnInfo("TriggerValue", TriggerValue));
				// DoUpdate may return a new ID and version, and both are copied back so later
				// saves target the right row.
				ID = DoUpdate(values, ref TempRecVersion, isDraft);
				VersionNumber = TempRecVersion;
			}
		}

		//Read in data from a database row to this object which wasn't in the core Base table
		protected override void LoadDataSpecific(DbDataReader dr)
		{
			try {
				_ContractID = AssignValue(_ContractID, dr["ContractID"]);
				_Title = AssignValue(_Title, dr["Title"]);
				_ForeignTable = AssignValue(_ForeignTable, dr["ForignTable"]);
				_ForeignProperty = AssignValue(_ForeignProperty, dr["ForignProperty"]);
				// The enum value round-trips through int, so a stored number outside the defined
				// members still loads as an undefined enum value.
				_SLAType = (eSLAInternalType)AssignValue((int)_SLAType, dr["SLAType"]);
				_SLAValue = AssignValue(_SLAValue, dr["SLAValue"]);
				_ForeignPropertyValue = AssignValue(_ForeignPropertyValue, dr["ForeignPropertyValue"]);
				_TriggerValue = AssignValue(_TriggerValue, dr["TriggerValue"]);
			} catch (IndexOutOfRangeException e) { MissingColumnError(DatabaseTableName, e.Message); }
		}

		/// <summary>An enum for the internal SLA types - these are pre defined SLA's that the user can set.</summary>
		/// <remarks>e.g. 0 equals "Job Response" this SLA will create an event when a job is due.</remarks>
		public enum eSLAInternalType
		{
			JobResponse, IncidentResponse
		}

		/// <summary>An enum for the units of an SLA response span.</summary>
		public enum eSLAResponseSpan
		{
			Min, Hour, Day
		}
	}

	/// <summary>
	/// The constructor sets Title, ForeignProperty and ForeignTable through their setters, so
	/// change tracking sees them as edits.
	/// </summary>
	public class TSLAJobCompleteTimeSpan : TSLA
	{
		public string StartDate { get { return _StartDate; } }
		private string _StartDate = "StartDate";

		public TSLAJobCompleteTimeSpan()
		{
			Title = "Response Time";
			// On this SLA, ForeignProperty holds a completion-date property name rather than a
			// value to match against.
			ForeignProperty = "CompleteDate";
			ForeignTable = "[Job]";
		}

		public bool EvaluateSLA()
		{
			return false;
		}
	}

	public class TSLAIncidentCompleteTimeSpan : TSLA
	{
		public string StartDate { get { return _StartDate; } }
		private string _StartDate = "DateCreated";

		/// <summary>
		/// Same pattern as the job variant, but for the incident table with DateCreated as the
		/// start field.
		/// </summary>
		public TSLAIncidentCompleteTimeSpan()
		{
			Title = "Response Time";
			ForeignProperty = "ClosedDate";
			ForeignTable = "[IncidentItem]";
		}

		public bool EvaluateSLA()
		{
			return false;
		}
	}
}
