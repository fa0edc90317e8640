/*
 * Works out a project's estimated charge and cost from its time, material and misc costing items,
 * and keeps the stored TotalEstimatedCost column in step whenever a row carries the
 * invalidated-cost flag. The instance constructor and the list loader both spot that flag after
 * reading a row and write a recomputed cost back. The list queries build SQL text and pass it to
 * GetList(string), which reads rows one by one and delays any cost writes until the reader is
 * closed. UpdateSpecific refreshes item costs and writes the project row, retrying with a new
 * number for drafts. Only after the row has its ID does it save every child collection. CreateCopy
 * builds a new project from this one and saves it in a single Update.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Core.Exceptions;
using Garrora.Interfaces;
using Garrora.SLA;

namespace Garrora.Data
{
	public partial class TProject :
		TBase,
		IHasRates,
		IHasCostRates,
		IHasNotes,
		IIsLinkable,
		IHasTimeItems,
		IHasMaterialItems,
		IHasMiscItems,
		IHasCurrency,
		IHasDocuments,
		IHasEngineerPlanning,
		IHasUserObjectInterestLinks,
		IHasCompany,
		IHasUserLocationAddress,
		IObjectLinkDescription,
		IHasHistory,
		IIsGenericSearchable,
		IHasActionLists,
		IBase,
		IHasJobSheets,
		IHasInvoices,
		IHasSalesOrders,
		IHasPurchaseOrders,
		IHasGroupedItems,
		IPrintable,
		ISiteHistoryItem,
		IHasClassifications,
		IHasQuotes,
		IHasCalls,
		ICalculateReminders,
		IObjectWithSLA,
		IObjectWithSLAInstance,
		ISupportsPropertyChangeNotificationsV2,
		ISupportsOldPCN
	{

		/// <summary>
		/// Adds up Total over every time item; an empty list gives 0. The charge properties use
		/// Total, while the matching cost properties below use CostTotal. For example, two items
		/// with totals of 50 and 75 give 125.
		/// </summary>
		[GarroraReportOptions(true, false, "Estimated Labour Charge", GarroraReportOptions.eDisplayFormat.Money)]
		public decimal EstimatedLabourCharge
		{
			get
			{
				decimal totalCharge = 0;
				foreach (TJobCostingItem o in TimeItems)
				{
					totalCharge += o.Total;
				}
				return totalCharge;
			}
		}
		/// <summary>
		/// Uses the same summing rule as the labour charge, but over MaterialItems; the sum is not
		/// stored and is worked out again on every read.
		/// </summary>
		[GarroraReportOptions(true, false, "Estimated Material Charge", GarroraReportOptions.eDisplayFormat.Money)]
		public decimal EstimatedMaterialsCharge
		{
			get
			{
				decimal totalCharge = 0;
				foreach (TJobCostingItem o in MaterialItems)
				{
					totalCharge += o.Total;
				}
				return totalCharge;
			}
		}
		/// <summary>
		/// Uses the same summing rule, over MiscItems.
		/// </summary>
		[GarroraReportOptions(true, false, "Estimated Misc Charge", GarroraReportOptions.eDisplayFormat.Money)]
		public decimal EstimatedMiscCharge
		{
			get
			{
				decimal totalCharge = 0;
				foreach (TJobCostingItem o in MiscItems)
				{
					totalCharge += o.Total;
				}
				return totalCharge;
			}
		}
		/// <summary>
		/// Adds ContributionValue and MarkupValue on top of the plain item sum. For example, items
		/// summing to 1000 with a contribution of 50 and a markup of 100 give 1150. UpdateSpecific
		/// saves this value as TotalEstimatedCharge.
		/// </summary>
		[GarroraReportOptions(true, true, "Estimated Charge", GarroraReportOptions.eDisplayFormat.Money)]
		public decimal EstimatedTotalCharge
		{
			get
			{
				return this.EstimatedTotalChargeBeforeMarkup + this.ContributionValue + this.MarkupValue;
			}
		}
		/// <summary>
		/// This is the item sum with no contribution or markup, and it is the base that
		/// EstimatedTotalCharge adds them to.
		/// </summary>
		public decimal EstimatedTotalChargeBeforeMarkup
		{
			get
			{
				return this.EstimatedLabourCharge + this.EstimatedMaterialsCharge + this.EstimatedMiscCharge;
			}
		}
		/// <summary>
		/// Adds up the three cost totals. This same value is written to the TotalEstimatedCost
		/// column both on a normal save and by FixInvalidatedCost.
		/// </summary>
		[GarroraReportOptions(true, true, "Estimated Cost", GarroraReportOptions.eDisplayFormat.Money)]
		public decimal EstimatedTotalCost
		{
			get
			{
				return this.EstimatedLabourCost + this.EstimatedMaterialsCost + this.EstimatedMiscCost;
			}
		}

		/// <summary>
		/// Exposes the flag loaded with the row. While it is true, the stored TotalEstimatedCost is
		/// due to be recomputed from the items.
		/// </summary>
		public bool EstimatedTotalCost_INVALIDATED
		{
			get
			{
				return _EstimatedTotalCost_INVALIDATED;
			}
		}

		/// <summary>
		/// If the cost is flagged for auto invalidation, it will be recalculated. This should not be required if using PNCs.
		/// </summary>
		public void FixInvalidatedCost()
		{
			//do any pending invalidation of the Est Cost.  This had to be added in case invalidation occured not through PNC, becasue there can be no reciprocol cyclic calling going on with PNC after an object is in Persist.
			if (this._EstimatedTotalCost_INVALIDATED)
			{
				// The cost is worked out from the current items and written to the database before
				// the in-memory copy and the flag are updated. If Sql.Execute throws, the flag
				// stays set, so a later call tries again; once the write succeeds, further calls
				// do nothing.
				var newCost = this.EstimatedTotalCost;
				FixInvalidatedCost(ID, VersionNumber, newCost);
				_TotalEstimatedCostStored = newCost;
				this._EstimatedTotalCost_INVALIDATED = false;
			}
		}

		/// <summary>
		/// Sets the total and clears the flag in one statement. The row must match both ID and
		/// VersionNumber, so if the row's version has changed since it was read, no row is updated.
		/// </summary>
		public static void FixInvalidatedCost(int id, int version, decimal totalCost)
		{
			Sql.Execute(Sql.Format("update [Project] set [TotalEstimatedCost]={0}, [EstimatedTotalCost_INVALIDATED]={false} where [ID] = {1} AND [VersionNumber] = {2}", totalCost, id, version));
		}

		[GarroraReportOptions(true, false, "Estimated Labour Cost")]
		public decimal EstimatedLabourCost
		{
			get
			{
				decimal totalCost = 0;
				foreach (TJobCostingItem o in TimeItems)
				{
					totalCost += o.CostTotal;
				}
				return totalCost;
			}
		}
		[GarroraReportOptions(true, false, "Estimated Matrial Cost")]
		public decimal EstimatedMaterialsCost
		{
			get
			{
				decimal totalCost = 0;
				foreach (TJobCostingItem o in MaterialItems)
				{
					totalCost += o.CostTotal;
				}
				return totalCost;
			}
		}
		[GarroraReportOptions(true, false, "Estimated Misc Cost")]
		public decimal EstimatedMiscCost
		{
			get
			{
				decimal totalCost = 0;
				foreach (TJobCostingItem o in MiscItems)
				{
					totalCost += o.CostTotal;
				}
				return totalCost;
			}
		}

		/// <summary>
		/// Loads all costing items on the first read, deleted ones included, and after that returns
		/// the same list for as long as JobCostingItemsIncludingDeleted_CACHED stays true.
		/// </summary>
		public List<TJobCostingItem> JobCostingItemsIncludingDeleted
		{
			get
			{
				if (!JobCostingItemsIncludingDeleted_CACHED)
				{
					this._JobCostingItemsIncludingDeleted = TJobCostingItem.GetList(this);
					JobCostingItemsIncludingDeleted_CACHED = true;
				}
				return _JobCostingItemsIncludingDeleted;
			}
		}

		/// <summary>
		/// Passing -1 means the row-reading branch below is skipped, so no database read and no
		/// cost fix happen.
		/// </summary>
		public TProject() : this(-1, eReadOptions.none) { }
		public TProject(int ItemID, eReadOptions opt)
			: base(ItemID, opt)
		{
			_keepHistory = false;
			// Only positive IDs are read. A flagged cost is recomputed and written back straight
			// away, so a loaded project leaves the constructor with the flag cleared unless that
			// write throws.
			if (ItemID > 0)
			{
				this.ReadDatabase();

				if (this._EstimatedTotalCost_INVALIDATED)
				{
					this.FixInvalidatedCost();
				}
			}
		}

		/// <summary>
		/// Defaults are applied after base.Add has run.
		/// </summary>
		public override void Add()
		{
			base.Add();
			SetDefaultValues();
		}

		/// <summary>
		/// Has the same order as Add(): the base add first, then the defaults.
		/// </summary>
		public override void Add(bool CreateDraft)
		{
			base.Add(CreateDraft);
			SetDefaultValues();
		}

		/// <summary>
		/// A new project is active and takes its status, type, grouping view and cost mode from the
		/// current settings.
		/// </summary>
		private void SetDefaultValues()
		{
			this.ActiveProject = true;
			this.ProjectStatusClassificationID = Settings.Projects.Defaults.DefaultStatusID;
			this.ProjectTypeClassificationID = Settings.Projects.Defaults.DefaultTypeID;
			this.GroupedView = Settings.Grouping.Defaults.GroupingJobCosting;
			this.CostSetting = Settings.Projects.CostCalculationMode;
		}

		/// <summary>
		/// The range on ProjectDate includes both ends. The dates are formatted for the current
		/// database before they go into the query, and results come back with the highest project
		/// number first.
		/// </summary>
		public static List<TProject> GetList(DateTime from, DateTime to)
		{
			string From = (TContext.Current.DbConfig.CurrDb).FormatDateAndTime(from);
			string To = (TContext.Current.DbConfig.CurrDb).FormatDateAndTime(to);
			return GetList(Sql.Format("select * from {0} where [ProjectDate]>={1} AND [ProjectDate]<={2} {!dad} order by ProjectNumber desc", DatabaseTableName, From, To));
		}

		/// <summary>
		/// Each project is copied into a List&lt;TSuperBase&gt;, because a List&lt;TProject&gt;
		/// cannot be assigned to that type directly.
		/// </summary>
		public static List<TSuperBase> GetSearchListSQL(string SQL)
		{
			List<TSuperBase> result = new List<TSuperBase>();
			List<TProject> projects = TProject.GetList<TProject>(SQL, null, null, false, false);
			foreach (TProject obj in projects)
			{
				result.Add(obj);
			}

			return result;
		}

		/// <summary>
		/// A project matches if its start falls in the range, its end falls in the range, or it
		/// starts before and ends after the range. With a range of 1–31 March, 15 Feb–10 Mar
		/// matches on its end date and 1 Feb–30 Apr matches by spanning. The company filter is
		/// added after the bracketed OR group, so it applies to all three cases. Sql.Format runs
		/// only after the text is joined, with the table name as its single argument.
		/// </summary>
		public static List<TProject> GetListCompany(DateTime from, DateTime to, int? companyID = null)
		{
			string From = (TContext.Current.DbConfig.CurrDb).FormatDateAndTime(from);
			string To = (TContext.Current.DbConfig.CurrDb).FormatDateAndTime(to);
			
			var txt = ("select * from {0}");			
			txt += " WHERE (";
			txt += "(([StartDate] >= " + From + ") AND ([StartDate] <= " + To + ")) ";
			txt += " OR ";
			txt += "(([EndDate] >= " + From + ") AND ([EndDate] <= " + To + ")) ";
			txt += " OR ";
			txt += "(([StartDate] < " + From + ") AND ([EndDate] > " + To + ")) ";
			txt += ") {!dad}";
			if (companyID.HasValue)
			{
				txt += " and CompanyID = " + companyID.Value.ToString();
			}
			txt = Sql.Format(txt, DatabaseTableName);
			return GetList(txt);
		}

		/// <summary>
		/// Newest project number first, filtered on the grouping value.
		/// </summary>
		public static List<TProject> GetListAddressGrouping(int addressGrouping)
		{
			return GetList(Sql.Format("select * from {0} where [AddressGrouping]={1} {!dad} order by ProjectNumber desc", DatabaseTableName, addressGrouping));
		}

		/// <summary>
		/// Only eReadOptions.Active adds the {!dad} filter; every other option leaves it out.
		/// </summary>
		public static List<TProject> GetList(int companyID, eReadOptions readOptions = eReadOptions.Active)
		{
			string txt = Sql.Format("select * from {0} where [CompanyID]={1}", DatabaseTableName, companyID);
			if (readOptions == eReadOptions.Active)
			{
				txt += Sql.Format(" {!dad}");
			}
			txt += " order by ProjectNumber desc";

			return GetList(txt);
		}

		/// <summary>
		/// The date filter is added only when both dates are given; a single date is ignored.
		/// addressID must have a value, since .Value throws InvalidOperationException on null.
		/// </summary>
		public static List<TProject> GetList(int? addressID, DateTime? startDate, DateTime? endDate)
		{
			string x = "select * from {0} where [LocationAddressID]={1} ";
			if (startDate != null && endDate != null)
			{
				string From = (TContext.Current.DbConfig.CurrDb).FormatDateAndTime(startDate.Value);
				string To = (TContext.Current.DbConfig.CurrDb).FormatDateAndTime(endDate.Value);
				x += "and [ProjectDate]>=" + From + " AND [ProjectDate]<= " + To;
			}
			x += " {!dad} order by ProjectNumber desc";
			x = Sql.Format(x, DatabaseTableName, addressID.Value);
			return GetList(x);
		}

		public static List<TProject> GetList()
		{
			// The 1=1 gives the {!dad} text a WHERE clause to follow.
			return GetList(Sql.Format("select * from {0} where 1=1 {!dad} order by ProjectNumber desc", DatabaseTableName));
		}

		/// <summary>
		/// These rows go through GetList(string), which rewrites each flagged cost as part of
		/// loading.
		/// </summary>
		public static List<TProject> GetListInvalidCost()
		{
			return GetList(Sql.Format("select * from {0} where [Project].[EstimatedTotalCost_INVALIDATED] = {true} {!dad}", DatabaseTableName));
		}

		/// <summary>
		/// Reads rows directly rather than through the generic loader. Each row becomes a new
		/// TProject through LoadData. Flagged projects are noted by ID, and their cost writes run
		/// only after GetListEnd, so no update is sent while the reader is open. The in-memory
		/// flags on the returned objects are not cleared here.
		/// </summary>
		public static List<TProject> GetList(string sqlText)
		{
			TProject o = new TProject();
			List<TProject> l = new List<TProject>();
			//limit
			int limitCount = -1;

			//custom implementation for performance reasons
			TSuperBase.DbContainer params_dbcontainer = new TSuperBase.DbContainer();

			// Keyed by project ID; Dictionary.Add throws ArgumentException if the same ID comes
			// back twice in one result set.
			Dictionary<int, InvalidatedCostDetails> invalidatedCostObjects = new Dictionary<int, InvalidatedCostDetails>();

			try
			{
				// If no reader is returned, the loop is skipped and an empty list comes back.
				params_dbcontainer = GetListStart(sqlText, null, null, false);
				if (params_dbcontainer.dataReader != null)
				{
					int counter = 0;
					while (params_dbcontainer.dataReader.Read())
					{
						counter++;
						o = new TProject();
						o.LoadData(params_dbcontainer.dataReader, false);

						if (o._EstimatedTotalCost_INVALIDATED)
						{
							// ID, version and recomputed cost are captured here while the object
							// is loaded, because the writes are deferred until after the loop.
							invalidatedCostObjects.Add(o.ID, new InvalidatedCostDetails(o.ID, o.VersionNumber, o.EstimatedTotalCost));
						}

						l.Add(o);
						// A negative limit turns off the early stop; with limitCount at -1, every
						// row is read.
						if (limitCount >= 0) if (counter >= limitCount) break;
					}
				}
			}
			finally
			{
				// Runs even if LoadData throws, so the reader is always ended.
				GetListEnd(params_dbcontainer);
			}

			// Each flagged project is updated with the version it was read at.
			if (invalidatedCostObjects.Count > 0)
			{
				foreach (var kv in invalidatedCostObjects)
				{
					FixInvalidatedCost(kv.Key, kv.Value.VersionNumber, kv.Value.newTotalCost);
				}
			}

			return l;
		}

		/// <summary>
		/// No {!dad} filter is added, and the order is left to the database.
		/// </summary>
		public static List<TProject> GetArchivedAndDeleted()
		{
			return GetList(Sql.Format("select {0}.* FROM {0} WHERE [archived]={true} OR [deleted]={true}", DatabaseTableName));
		}

		/// <summary>
		/// Deleting a project archives it.
		/// </summary>
		protected override eDeleteMethod DeleteMethod()
		{
			return eDeleteMethod.Archive;
		}

		/// <summary>
		/// Saves in phases: decide whether reminders need work, save the location address, refresh
		/// item costs, write the project row, and then save the children. Children are saved last
		/// because they are given this.ID, which a new row only has after DoUpdate.
		/// </summary>
		protected override void UpdateSpecific(bool isDraft, int previousID)
		{
			// A reminder recalculation is needed if any live link has changed, or if an already
			// saved link is marked deleted. The loop stops at the first such link.
			if (_UserObjectInterestLinks != null)
			{
				foreach (var l in _UserObjectInterestLinks)
				{
					if (l.SomethingChangedDeep && (!l.InMemoryDeleted))
					{
						this.TriggerReminderCalc = true;
						break;
					}
					else if ((l.ID > 0) && l.InMemoryDeleted)
					{
						this.TriggerReminderCalc = true;
						break;
					}
				}
			}

			// The address is saved before the project row. This way a newly added address has its
			// ID before the row, which stores LocationAddress.ID, is written.
			if (this._LocationAddress != null && this.UseUserLocationAddress)
			{
				if (this._LocationAddress.SomethingChanged || this._LocationAddress.InMemoryDeleted)
				{
					if ((this._LocationAddress.SomethingChanged) && (!this._LocationAddress.InMemoryDeleted))
					{
						// An ID of zero or less means the address is not in the database yet, so
						// it is added first.
						if (this._LocationAddress.ID <= 0)
							this._LocationAddress.Add_WithoutSiteRef(false);
						this._LocationAddress.Update();
					}
					// Only an address already saved is deleted; an unsaved one marked deleted is
					// simply dropped.
					if ((this._LocationAddress.ID > 0) && this._LocationAddress.InMemoryDeleted)
					{
						this._LocationAddress.Delete();
					}
				}
			}
			// Each live item's cost is worked out again. If it differs, for example 200 becoming
			// 230 after its purchase order lines changed, both the item and the project are marked
			// changed. The row is then rewritten with the new total, and the item is saved further
			// down.
			if (_JobCostingItemsIncludingDeleted != null)
			{
				foreach (var l in _JobCostingItemsIncludingDeleted)
				{
					if (!l.InMemoryDeleted)
					{
						decimal oldCost = l.CostTotal;

						//invalidate the cache, so that the CostTotal is re-calculated.
						l.POItems_CACHED = false;

						var newCost = l.CostTotal;
						if (oldCost != newCost)
						{
							this.SomethingChanged = true;
							l.SomethingChanged = true;
						}

					}
				}
			}

			// The project row is written only when something changed or the save is a draft.
			if (this.SomethingChanged || isDraft)
			{
				// Zero means no number has been given yet.
				if (this.ProjectNumber == 0)
				{
					ProjectNumber = this.GetNextProjectNumber();
				}

				// Columns are rebuilt on each pass of the loop below, so a retry sends the newly
				// fetched ProjectNumber.
				var csv = new System.Collections.ArrayList();

				var newV = VersionNumber;
				var id = 0;
				// Saves the project row and keeps trying until DoUpdate returns a non-zero ID. For
				// a draft, a GarroraKeyViolation means the ProjectNumber is already taken, so a
				// fresh number is fetched and the insert is tried again. For a non-draft the
				// violation is rethrown and the loop is left.
				do
				{
					csv.Clear();

					csv.Add(new columnInfo("ProjectNumber", ProjectNumber));
					csv.Add(new columnInfo("Revision", this.Revision));
					csv.Add(new columnInfo("CompanyID", CompanyID));
					// AddressGrouping is written only when v3Address is empty, and
					// LocationAddressID only when v3LocationAddress is empty.
					if (string.IsNullOrEmpty(v3Address))
					{
						csv.Add(new columnInfo("AddressGrouping", this.AddressGrouping));
					}
					if (string.IsNullOrEmpty(v3LocationAddress))
					{
						if (this.LocationAddress == null)
							csv.Add(new columnInfo("LocationAddressID", 0));//Will not return null, return empty object
						else
							csv.Add(new columnInfo("LocationAddressID", LocationAddress.ID));
					}
					csv.Add(new columnInfo("Description", Description));
					csv.Add(new columnInfo("Ref", Ref));
					csv.Add(new columnInfo("CustomerRef", CustomerRef));
					csv.Add(new columnInfo("StartDate", StartDate));
					csv.Add(new columnInfo("EndDate", EndDate));
					csv.Add(new columnInfo("ProjectDate", ProjectDate));
					csv.Add(new columnInfo("TenderDate", TenderDate));
					csv.Add(new columnInfo("ActiveProject", ActiveProject));
					csv.Add(new columnInfo("Direct", Direct));
					csv.Add(new columnInfo("ProjectTypeClassificationID", ProjectTypeClassificationID));
					csv.Add(new columnInfo("ProjectStatusClassificationID", ProjectStatusClassificationID));
					csv.Add(new columnInfo("CurrencyID", Currency.ID));
					csv.Add(new columnInfo("ExchangeRate", ExchangeRate));
					csv.Add(new columnInfo("ExchangeRateDate", ExchangeRateDate));

					csv.Add(new columnInfo("TravelAtWorkRates", TravelAtWorkRates));

					csv.Add(new columnInfo("Contribution", this.Contribution));
					csv.Add(new columnInfo("DefaultLabourMarkup", this.DefaultLabourMarkup));
					csv.Add(new columnInfo("DefaultMaterialsMarkup", this.DefaultMaterialsMarkup));
					csv.Add(new columnInfo("DefaultMiscMarkup", this.DefaultMiscMarkup));
					// Both totals are computed at the moment of saving, after the cost refresh
					// above, so the stored values match the items as they now stand.
					csv.Add(new columnInfo("TotalEstimatedCharge", EstimatedTotalCharge));
					csv.Add(new columnInfo("TotalEstimatedCost", EstimatedTotalCost));
					csv.Add(new columnInfo("OverallMarkup", this._OverallMarkup));
					csv.Add(new columnInfo("EnableReminders", this._EnableReminders));
					csv.Add(new columnInfo("RemindAllUsers", this._RemindAllUsers));
					csv.Add(new columnInfo("ReminderDays", this._ReminderDays));
					csv.Add(new columnInfo("ReminderTime", this._ReminderTime));
					// If no reminder start is set, null is written to the column.
					if (this.ReminderStartDateTime != null)
					{
						csv.Add(new columnInfo("ReminderStart", this.ReminderStartDateTime));
					}
					else
					{
						csv.Add(new columnInfo("ReminderStart", null));
					}

					csv.Add(new columnInfo("v3Address", this.v3Address));
					csv.Add(new columnInfo("v3LocationAddress", this.v3LocationAddress));

					csv.Add(new columnInfo("GroupedView", this.GroupedView));
					csv.Add(new columnInfo("CostSetting", this.CostSetting));
					csv.Add(new columnInfo("ActionListsCompleteStored", ActionListsCompletePercent));

					csv.Add(new columnInfo("Complete", Complete));
					csv.Add(new columnInfo("ResponsibleUserID", ResponsibleUserID));
					csv.Add(new columnInfo("CompleteDate", CompleteDate));

					try
					{
						// DoUpdate returns the row ID and passes the new version back through
						// newV; both are kept on the object. A return of 0 without an exception
						// makes the loop run again.
						id = DoUpdate(csv, ref newV, isDraft);
						VersionNumber = newV;
						ID = id;
					}
					catch (GarroraKeyViolation e)
					{
						if (isDraft)
						{
							var existingNumber = ProjectNumber.ToString();
							ProjectNumber = GetNextProjectNumber();
							// Exception is not in a stored procedure this is the fall back
							TDebug.Write("Non-unique ProjectNumber Exception");
							TDebug.Write("   ProjectNumber was: [" + existingNumber + "], trying [" + ProjectNumber.ToString() + "].");
						}
						else
						{
							throw e;
						}
					}
				} while (id == 0);
			}

			// Each child collection below follows the same rule. A live changed child is added if
			// it is new, pointed at this project, then updated. A child marked deleted is removed
			// only if it has a database ID; unsaved deleted children are skipped.
			if (_UserObjectInterestLinks != null)
			{
				foreach (var l in _UserObjectInterestLinks)
				{
					if (l.SomethingChangedDeep && (!l.InMemoryDeleted))
					{
						if (l.ID <= 0)
							l.Add(false);
						l.OwnerID = this.ID;
						l.OwnerTable = DatabaseTableName;
						l.Update();
					}
					if (l.ID > 0 && l.InMemoryDeleted)
					{
						l.Delete();
					}
				}
			}
			if (_JobCostingItemsIncludingDeleted != null)
			{

				// Item order is normalised before the items are saved, so the new order values are
				// the ones stored.
				NormaliseItemOrder();
				foreach (var l in _JobCostingItemsIncludingDeleted)
				{
					if (l.SomethingChangedDeep && (!l.InMemoryDeleted))
					{
						if (l.ID <= 0)
							l.Add(false);
						l.ProjectID = this.ID;
						l.Update();
					}
					if (l.ID > 0 && l.InMemoryDeleted)
					{
						l.Delete();
					}
				}
			}
			// Planning entries are linked through ForeignID and ForeignTable instead of a project
			// column.
			if (_EngineerPlanningEntriesIncludingDeleted != null)
			{
				foreach (var l in _EngineerPlanningEntriesIncludingDeleted)
				{
					if (l.SomethingChangedDeep && (!l.InMemoryDeleted))
					{
						if (l.ID <= 0)
							l.Add(false);
						l.ForeignID = this.ID;
						l.ForeignTable = DatabaseTableName;
						l.Update();
					}
					if (l.ID > 0 && l.InMemoryDeleted)
					{
						l.Delete();
					}
				}
			}
			if (_RateLinks != null)
			{
				foreach (var l in _RateLinks)
				{
					if (l.SomethingChangedDeep && (!l.InMemoryDeleted))
					{
						// AddCalled also prevents Add from running twice on a link that has
						// already been added but not yet given an ID.
						if (!l.AddCalled && l.ID <= 0)
							l.Add(false);
						l.ForeignID = ID;
						l.ForeignTable = DatabaseTableName;
						l.Update();
					}
					if (l.ID > 0 && l.InMemoryDeleted)
					{
						l.Delete();
					}
				}
			}
			// Documents are linked by giving them this object as ForeignObject.
			if (_DocumentsIncludingDeleted != null)
			{
				foreach (var l in _DocumentsIncludingDeleted)
				{
					if (l.SomethingChangedDeep && (!l.InMemoryDeleted))
					{
						if (l.ID <= 0)
							l.Add(false);
						l.ForeignObject = this;
						l.Update();
					}

					if (l.ID > 0 && l.InMemoryDeleted)
					{
						l.Delete();
					}
				}
			}
			if (_DocumentsNoDataIncludingDeleted != null)
			{
				foreach (var l in _DocumentsNoDataIncludingDeleted)
				{
					if (l.SomethingChangedDeep && (!l.InMemoryDeleted))
					{
						if (l.ID <= 0)
							l.Add(false);
						l.ForeignObject = this;
						l.Update();
					}

					if (l.ID > 0 && l.InMemoryDeleted)
					{
						l.Delete();
					}
				}
			}
			// Reads through the ActionLists property rather than a field, so there is no null
			// test. Any live list that points at another table or ID is repointed to this project
			// before it is saved.
			foreach (var l in this.ActionLists)
			{
				if ((!l.InMemoryDeleted) && l.ForeignTable != DatabaseTableName) l.ForeignTable = DatabaseTableName;
				if ((!l.InMemoryDeleted) && l.ForeignID != ID) l.ForeignID = ID;

				if (l.SomethingChangedDeep && (!l.InMemoryDeleted))
				{
					if (l.ID <= 0)
						l.Add(false);
					l.Update();
				}

				if ((l.ID > 0) && l.InMemoryDeleted)
				{
					l.Delete();
				}
			}
			// Groups are renumbered first so that their saved Order values run 1, 2, 3 and so on.
			if (_ItemGroups_IncludingDeleted != null)
			{
				NormaliseGroupOrder();

				foreach (TItemGroup l in this._ItemGroups_IncludingDeleted)
				{
					if ((!l.InMemoryDeleted) && l.ForeignTable != DatabaseTableName) l.ForeignTable = DatabaseTableName;
					if ((!l.InMemoryDeleted) && l.ForeignID != ID) l.ForeignID = ID;

					if (l.SomethingChangedDeep && !l.InMemoryDeleted)
					{
						if (l.ID <= 0)
							l.Add(false);
						l.Update();
					}

					if ((l.ID > 0) && l.InMemoryDeleted)
					{
						l.Delete();
					}
				}
			}

			// Runs after all children are saved. It is skipped when
			// AvoidDoingAdditionalProcessingInUpdateSpecific is set, which leaves
			// TriggerReminderCalc true.
			if (this.TriggerReminderCalc && !this.AvoidDoingAdditionalProcessingInUpdateSpecific)
			{
				TriggerReminderCalc = false;
				((ICalculateReminders)this).RecalculateReminders();
			}

			// Both the plain classification list and the list including defaults are saved.
			if (this._ClassificationContainer != null)
			{
				TClassificationLink.SaveMethod(this.ClassificationContainer.Classifications);
				TClassificationLink.SaveMethod(this.ClassificationContainer.ClassificationsIncludingDefaults);
			}

			// The inner null test is what decides whether this runs. The SLA end is checked
			// against this project before the instance is saved.
			if (!IsDraft || this.ServiceLevelAgreementInstance != null)
			{
				if (this.ServiceLevelAgreementInstance != null)
				{
					SLAManager.GetInstance().CheckSLAEnd(this, this.ServiceLevelAgreementInstance);
					this.ServiceLevelAgreementInstance.Update();
				}
			}

			// The SLA link is saved last, using the same add, update and delete rule as the other
			// children.
			if (_SLALinker != null)
			{
				if (_SLALinker.SomethingChangedDeep && (!_SLALinker.InMemoryDeleted))
				{
					if (_SLALinker.ID <= 0)
						_SLALinker.Add(false);
					_SLALinker.ForeignID = ID;
					_SLALinker.ForeignTable = DatabaseTable;
					_SLALinker.Update();
				}
				if (_SLALinker.InMemoryDeleted && _SLALinker.ID > 0)
				{
					_SLALinker.Delete();
				}
			}
		}

		#region ICalculateReminders

		/// <summary>
		/// Recalculates reminders only for this project's ID, using the general popup interval
		/// setting.
		/// </summary>
		void ICalculateReminders.RecalculateReminders()
		{
			TReminder.CalculateProjectReminders(null, Settings.General.GeneralPopupRemindersInterval_Including_Buffer, this.ID, true);
		}

		#endregion

		/// <summary>
		/// Only saved, live groups are renumbered. They are sorted by Order and given 1, 2, 3:
		/// orders 5, 2 and 9 become 2, 1 and 3. List.Sort is not stable, so groups that share an
		/// Order may swap places.
		/// </summary>
		private void NormaliseGroupOrder()
		{
			var groups = this.ItemGroups_IncludingDeleted.FindAll(o => !o.InMemoryDeleted && o.ID > 0);
			groups.Sort((a, b) => a.Order.CompareTo(b.Order));
			decimal i = 1;

			foreach (var g in groups)
			{
				g.Order = i;
				i++;
			}
		}

		/// <summary>
		/// The copy is added and marked changed, and it is dated today. With a user location
		/// address, a new address is copied and saved at once so the copy owns its own address.
		/// Otherwise both projects share the same address ID.
		/// </summary>
		public TProject CreateCopy()
		{
			var proj = new TProject();
			proj.Add();
			proj.SomethingChanged = true;

			proj.ProjectDate = DateTime.Today;
			proj.CompanyID = this.CompanyID;
			if (this.UseUserLocationAddress)
			{
				var address = new TAddress();
				address.Add_WithoutSiteRef(true);
				address.Description = this.LocationAddress.Description;
				address.Line1 = this.LocationAddress.Line1;
				address.Line2 = this.LocationAddress.Line2;
				address.Line3 = this.LocationAddress.Line3;
				address.Town = this.LocationAddress.Town;
				address.Postcode = this.LocationAddress.Postcode;
				address.Notes = this.LocationAddress.Notes;
				address.CountryCode = this.LocationAddress.CountryCode;
				address.County = this.LocationAddress.County;

				address.Update();
				proj.LocationAddressID = address.ID;
			}
			else
			{
				proj.LocationAddressID = this.LocationAddressID;
			}
			proj.AddressGrouping = this.AddressGrouping;
			proj.Description = this.Description;
			proj.ActiveProject = this.ActiveProject;
			proj.Direct = this.Direct;
			proj.Revision = this.Revision;
			proj.CustomerRef = this.CustomerRef;
			proj.Currency = this.Currency;
			proj.ExchangeRate = this.Currency.ExchangeRate;
			proj.ExchangeRateDate = this.Currency.RateDate;
			proj.Ref = this.Ref;
			proj.ProjectTypeClassificationID = this.ProjectTypeClassificationID;
			proj.ProjectStatusClassificationID = this.ProjectStatusClassificationID;
			proj.Notes = this.Notes;
			proj.TenderDate = this.TenderDate;
			proj.EndDate = this.EndDate;
			proj.StartDate = this.StartDate;
			proj.DefaultLabourMarkup = this.DefaultLabourMarkup;
			proj.DefaultMaterialsMarkup = this.DefaultMaterialsMarkup;
			proj.DefaultMiscMarkup = this.DefaultMiscMarkup;
			proj.Contribution = this.Contribution;
			proj.OverallMarkup = this.OverallMarkup;
			proj.GroupedView = this.GroupedView;


			// Maps each source group ID to the ID of the group made on the copy, so copied items
			// can be placed in the matching group.
			Dictionary<int, int> groupIDs = new Dictionary<int, int>();
			foreach (var g in ItemGroups)
			{
				var grp = proj.AddItemGroup();
				grp.Qty = g.Qty;
				grp.Description = g.Description;
				groupIDs.Add(g.ID, grp.ID);
			}

			// Only live items are copied. If AddEstimateItem returns false, that item is skipped;
			// otherwise its fields are copied, with its date set to today and its times set to
			// now.
			foreach (var item in JobCostingItemsIncludingDeleted.FindAll(o => !o.InMemoryDeleted))
			{
				var itm = new TJobCostingItem();
				var result = proj.AddEstimateItem(itm, item.ItemType);

				if (result == true)
				{
					if (item.GroupID > 0 && groupIDs.ContainsKey(item.GroupID))
					{
						itm.GroupID = groupIDs[item.GroupID];
					}
					itm.ItemDate = DateTime.Today;
					itm.TaxCodeID = item.TaxCodeID;
					itm.ItemType = item.ItemType;
					itm.SupplierID = item.SupplierID;
					itm.ItemDate = DateTime.Today.Date;
					itm.Quantity = item.Quantity;
					itm.ContactID = item.ContactID;
					itm.ContactCompanyID = item.ContactCompanyID;
					itm.Price = item.Price;
					itm.CostEach = item.CostEach;
					itm.Markup = item.Markup;
					itm.PartRef = item.PartRef;
					itm.Mileage = item.Mileage;
					itm.MileageChargeOutRate_Description = item.MileageChargeOutRate_Description;
					itm.MileageChargeOutRate_FirstX = item.MileageChargeOutRate_FirstX;
					itm.MileageChargeOutRate_FirstXRate = item.MileageChargeOutRate_FirstXRate;
					itm.MileageChargeOutRate_Rate = item.MileageChargeOutRate_Rate;
					itm.MileageCostRate_Description = item.MileageCostRate_Description;
					itm.MileageCostRate_FirstX = item.MileageCostRate_FirstX;
					itm.MileageCostRate_FirstXRate = item.MileageCostRate_FirstXRate;
					itm.MileageCostRate_Rate = item.MileageCostRate_Rate;
					itm.ChargeOutRate_Description = item.ChargeOutRate_Description;
					itm.ChargeOutRate_FirstX = item.ChargeOutRate_FirstX;
					itm.ChargeOutRate_FirstXAsHours = item.ChargeOutRate_FirstXAsHours;
					itm.ChargeOutRate_FirstXRate = item.ChargeOutRate_FirstXRate;
					itm.ChargeOutRate_Rate = item.ChargeOutRate_Rate;
					itm.CostRate = item.CostRate;
					itm.CostRate_Description = item.CostRate_Description;
					itm.CostRate_FirstX = item.CostRate_FirstX;
					itm.CostRate_FirstXAsHours = item.CostRate_FirstXAsHours;
					itm.CostRate_FirstXRate = item.CostRate_FirstXRate;
					itm.CostRate_Rate = item.CostRate_Rate;
					itm.TravelAtWorkRates = item.TravelAtWorkRates;
					itm.TravelChargeOutRate_Description = item.TravelChargeOutRate_Description;
					itm.TravelChargeOutRate_FirstX = item.TravelChargeOutRate_FirstX;
					itm.TravelChargeOutRate_FirstXAsHours = item.TravelChargeOutRate_FirstXAsHours;
					itm.TravelChargeOutRate_FirstXRate = item.TravelChargeOutRate_FirstXRate;
					itm.TravelChargeOutRate_Rate = item.TravelChargeOutRate_Rate;
					itm.TravelCostRate_Description = item.TravelCostRate_Description;
					itm.TravelCostRate_FirstX = item.TravelCostRate_FirstX;
					itm.TravelCostRate_FirstXAsHours = item.TravelCostRate_FirstXAsHours;
					itm.TravelCostRate_FirstXRate = item.TravelCostRate_FirstXRate;
					itm.TravelCostRate_Rate = item.TravelCostRate_Rate;
					itm.HoursDurationDecimal = item.HoursDurationDecimal;
					itm.StartTime = DateTime.Now;
					itm.EndTime = DateTime.Now;
					itm.Description = item.Description;
					itm.UnitOfSale = item.UnitOfSale;
					itm.CostFromPOItems = item.CostFromPOItems;
					itm.ProductID = item.ProductID;
				}
			}
			// The copy and its new items and groups are written by this single Update; the address
			// was already saved above.
			proj.Update();
			return proj;
		}


		/// <summary>
		/// The cost mode is compared as the text of its integer value, and the count comes back as
		/// the first column of the first row.
		/// </summary>
		public static int? GetOriginalCostSettingUsageCount()
		{
			return Sql.ExecuteGetFirstValue(Sql.Format("select Count([ID]) FROM [Project] where [CostSetting] = '" + ((int)Settings.Projects.eProjectCostMode.Original).ToString() + "' {!dad}"));
		}

		/// <summary>
		/// The number is read without any lock. If another save takes the same number first, the
		/// GarroraKeyViolation retry in UpdateSpecific handles it for drafts only.
		/// </summary>
		public int GetNextProjectNumber()
		{
			int nextProjectNumber;
			try
			{
				// Deleted and archived rows are included, so a number used only by such a
				// project is not given out again.
				int? maxNumber = Sql.ExecuteGetFirstValue(Sql.Format("select max(projectNumber) from project where 1=1 "));
				if (maxNumber == null)
				{
					nextProjectNumber = 0;
				}
				else
				{
					nextProjectNumber = maxNumber.Value;
				}
			}
			catch (Exception)
			{
				nextProjectNumber = 0;
			}
			// The next number is the highest existing number plus one, including deleted and
			// archived projects. For example, a highest number of 120 gives 121. No projects, or a
			// failed query, gives 1.
			return ++nextProjectNumber;
		}

	}
}
