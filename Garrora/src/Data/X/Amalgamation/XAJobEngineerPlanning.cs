/*
 * Presents job sheets and engineer planning records as one kind of row, so that a single list,
 * report or search can hold both. Each row wraps an AmalgamatorItem. RowType works out its kind
 * once, and every other property branches on that kind to read the matching source property by
 * name, falling back to a default when the kind is Unknown. Many getters keep what they read in a
 * private field guarded by a matching _CACHED flag. BuildSearchEngines turns one criteria group
 * into a search per requested source type, and BuildDateRangeSearchCriteriaGroup builds criteria
 * that keep rows whose start-to-end span overlaps a date range.
 */
using Garrora.Search;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Garrora.Data.X.Amalgamation
{
	/// <summary>
	/// Registers XClassificationTypeDescriptionProvider, with this class as its type argument, as
	/// the source of the component-model description for this type.
	/// </summary>
	[TypeDescriptionProvider(typeof(XClassificationTypeDescriptionProvider<XAJobEngineerPlanning>))]
	public class XAJobEngineerPlanning : XABase
	{
		// Properties
		#region Properties

		#region override int ID

		private Int32 _ID;
		/// <summary>
		/// Flag that lets ID be worked out once; every cached property below pairs a backing field
		/// with a flag like this one.
		/// </summary>
		private Boolean ID_CACHED = false;
		/// <summary>
		/// Both row kinds read their own "ID", so this is the wrapped record's own key rather than
		/// the job's; an Unknown row yields 0.
		/// </summary>
		public override Int32 ID
		{
			get
			{
				if (!ID_CACHED)
				{
					// Reset before branching so that an Unknown row caches 0 rather than leaving
					// the field at whatever it held.
					_ID = 0;
					if (RowType == eRowType.Jobsheet)
					{
						_ID = AmalgamatorItem.GetValue<Int32>("ID");
					}
					else if (RowType == eRowType.EngineerPlanning)
					{
						_ID = AmalgamatorItem.GetValue<Int32>("ID");
					}

					ID_CACHED = true;
				}

				return _ID;
			}
		}
		#endregion

		#region Int32 JobID

		private Int32 _JobID;
		private Boolean JobID_CACHED = false;
		/// <summary>
		/// Gives the job a row belongs to. A job sheet is its own job, so its ID is used, while a
		/// planning row reads JobJobID. A job with ID 42 and a planning row whose JobJobID is 42
		/// both report 42, which lets rows of the two kinds be matched by job. Unknown rows give 0.
		/// </summary>
		public Int32 JobID
		{
			get
			{
				if (!JobID_CACHED)
				{
					_JobID = 0;
					if (RowType == eRowType.Jobsheet)
					{
						_JobID = AmalgamatorItem.GetValue<Int32>("ID");
					}
					else if (RowType == eRowType.EngineerPlanning)
					{
						_JobID = AmalgamatorItem.GetValue<Int32>("JobJobID");
					}

					JobID_CACHED = true;
				}

				return _JobID;
			}
		}
		#endregion

		#region eRowType RowType

		private eRowType _RowType;
		private Boolean RowType_CACHED = false;
		/// <summary>
		/// Decides the kind that every other getter branches on. The answer is cached on first
		/// read, so if RowType is read while AmalgamatorItem is still null, Unknown is kept for the
		/// life of the object.
		/// </summary>
		public eRowType RowType
		{
			get
			{
				if (!RowType_CACHED)
				{
					_RowType = eRowType.Unknown;
					// Without this guard, IsType would be called on a null reference; an item-less
					// row stays Unknown instead.
					if (AmalgamatorItem != null)
					{
						// XJob is tested before XEngineerPlanning, so an item that matched both
						// would be treated as a job sheet.
						if (AmalgamatorItem.IsType(typeof(XJob))) _RowType = eRowType.Jobsheet;
						else if (AmalgamatorItem.IsType(typeof(XEngineerPlanning))) _RowType = eRowType.EngineerPlanning;
					}

					RowType_CACHED = true;
				}

				return _RowType;
			}
		}
		#endregion
		
		#region string RowTypeAsString

		private String _RowType_AsString;
		private Boolean RowTypeAsString_CACHED = false;
		/// <summary>
		/// Label for the row kind: "Job", "Engineer", or an empty string for Unknown, worked out
		/// once.
		/// </summary>
		public String RowTypeAsString
		{
			get
			{
				if (!RowTypeAsString_CACHED)
				{
					_RowType_AsString = "";
					if (RowType == eRowType.Jobsheet)
					{
						_RowType_AsString = "Job";
					}
					else if (RowType == eRowType.EngineerPlanning)
					{
						_RowType_AsString = "Engineer";
					}

					RowTypeAsString_CACHED = true;
				}

				return _RowType_AsString;
			}
		}
		#endregion

		#region Nullable<Int32> JobNumber

		private Nullable<Int32> _JobNumber;
		private Boolean JobNumber_CACHED = false;
		/// <summary>
		/// Each dependency attribute names, for each source type, the property that the getter
		/// reads for it. Job sheets supply a non-nullable Int32, so a job row always has a number,
		/// while planning rows may give null. An Unknown row never assigns the field and returns
		/// its default of null.
		/// </summary>
		[GarroraReportOptions(true, true, "Job No")]
		[XAmalgamationDependency(typeof(XJob), "JobNumber")]
		[XAmalgamationDependency(typeof(XEngineerPlanning), "JobNumber")]
		public Nullable<Int32> JobNumber
		{
			get
			{
				if (!JobNumber_CACHED)
				{
					if (RowType == eRowType.Jobsheet)
					{
						// The plain Int32 is lifted into the nullable field here.
						_JobNumber = AmalgamatorItem.GetValue<Int32>("JobNumber");
					}
					else if (RowType == eRowType.EngineerPlanning)
					{
						_JobNumber = AmalgamatorItem.GetValue<Nullable<Int32>>("JobNumber");
					}

					JobNumber_CACHED = true;
				}

				return _JobNumber;
			}
		}
		#endregion

		#region string JobTitle

		private String _JobTitle;
		private Boolean JobTitle_CACHED = false;
		/// <summary>
		/// Job sheets keep the title under Title and planning rows under JobTitle; an Unknown row
		/// returns null because the field is never assigned.
		/// </summary>
		[GarroraReportOptions(true, true, "Title")]
		[XAmalgamationDependency(typeof(XJob), "Title")]
		[XAmalgamationDependency(typeof(XEngineerPlanning), "JobTitle")]
		public String JobTitle
		{
			get
			{
				if (!JobTitle_CACHED)
				{
					if (RowType == eRowType.Jobsheet)
					{
						_JobTitle = AmalgamatorItem.GetValue<String>("Title");
					}
					else if (RowType == eRowType.EngineerPlanning)
					{
						_JobTitle = AmalgamatorItem.GetValue<String>("JobTitle");
					}

					JobTitle_CACHED = false;
				}

				return _JobTitle;
			}
		}
		#endregion

		#region Nullable<DateTime> StartDate

		private Nullable<DateTime> _StartDate;
		private Boolean StartDate_CACHED = false;
		/// <summary>
		/// Job sheets supply a nullable date, while planning rows supply a plain DateTime that is
		/// widened here, so a planning row always has a start date and a job row may not.
		/// </summary>
		[GarroraReportOptions(true, true, "Start Date")]
		[XAmalgamationDependency(typeof(XJob), "StartDate")]
		[XAmalgamationDependency(typeof(XEngineerPlanning), "StartDate")]
		public Nullable<DateTime> StartDate
		{
			get
			{
				if (!StartDate_CACHED)
				{
					if (RowType == eRowType.Jobsheet)
					{
						_StartDate = AmalgamatorItem.GetValue<Nullable<DateTime>>("StartDate");
					}
					else if (RowType == eRowType.EngineerPlanning)
					{
						// Reads the non-nullable form; the assignment converts it to
						// Nullable<DateTime>.
						_StartDate = AmalgamatorItem.GetValue<DateTime>("StartDate");
					}

					StartDate_CACHED = false;
				}

				return _StartDate;
			}
		}
		#endregion

		#region Nullable<DateTime> EndDate

		private Nullable<DateTime> _EndDate;
		private Boolean EndDate_CACHED = false;
		/// <summary>
		/// Same split as StartDate: nullable from job sheets, always present from planning rows.
		/// </summary>
		[GarroraReportOptions(true, true, "End Date")]
		[XAmalgamationDependency(typeof(XJob), "EndDate")]
		[XAmalgamationDependency(typeof(XEngineerPlanning), "EndDate")]
		public Nullable<DateTime> EndDate
		{
			get
			{
				if (!EndDate_CACHED)
				{
					if (RowType == eRowType.Jobsheet)
					{
						_EndDate = AmalgamatorItem.GetValue<Nullable<DateTime>>("EndDate");
					}
					else if (RowType == eRowType.EngineerPlanning)
					{
						_EndDate = AmalgamatorItem.GetValue<DateTime>("EndDate");
					}

					EndDate_CACHED = false;
				}

				return _EndDate;
			}
		}
		#endregion

		#region Nullable<DateTime> StartDate_Time

		private Nullable<DateTime> _StartDate_Time;
		private Boolean StartDate_Time_CACHED = false;
		/// <summary>
		/// Job sheets have a separate StartDate_Time source, but planning rows read the same
		/// "StartDate" as the StartDate property, so for a planning row both properties return one
		/// value.
		/// </summary>
		[GarroraReportOptions(true, true, "Start Time")]
		[XAmalgamationDependency(typeof(XJob), "StartDate_Time")]
		[XAmalgamationDependency(typeof(XEngineerPlanning), "StartDate")]
		public Nullable<DateTime> StartDate_Time
		{
			get
			{
				if (!StartDate_Time_CACHED)
				{
					if (RowType == eRowType.Jobsheet)
					{
						_StartDate_Time = AmalgamatorItem.GetValue<Nullable<DateTime>>("StartDate_Time");
					}
					else if (RowType == eRowType.EngineerPlanning)
					{
						_StartDate_Time = AmalgamatorItem.GetValue<DateTime>("StartDate");
					}

					StartDate_Time_CACHED = false;
				}

				return _StartDate_Time;
			}
		}
		#endregion

		#region Nullable<DateTime> EndDate_Time

		private Nullable<DateTime> _EndDate_Time;
		private Boolean EndDate_Time_CACHED = false;
		/// <summary>
		/// Mirrors StartDate_Time: planning rows reuse "EndDate", so EndDate and EndDate_Time agree
		/// for them.
		/// </summary>
		[GarroraReportOptions(true, true, "End Time")]
		[XAmalgamationDependency(typeof(XJob), "EndDate_Time")]
		[XAmalgamationDependency(typeof(XEngineerPlanning), "EndDate")]
		public Nullable<DateTime> EndDate_Time
		{
			get
			{
				if (!EndDate_Time_CACHED)
				{
					if (RowType == eRowType.Jobsheet)
					{
						_EndDate_Time = AmalgamatorItem.GetValue<Nullable<DateTime>>("EndDate_Time");
					}
					else if (RowType == eRowType.EngineerPlanning)
					{
						_EndDate_Time = AmalgamatorItem.GetValue<DateTime>("EndDate");
					}

					EndDate_Time_CACHED = false;
				}

				return _EndDate_Time;
			}
		}
		#endregion

		#region string Company

		private String _CompanyName;
		private Boolean Company_CACHED = false;
		/// <summary>
		/// Planning rows reach the job's company through JobCompanyName; an Unknown row gives null.
		/// </summary>
		[GarroraReportOptions(true, true, "Company")]
		[XAmalgamationDependency(typeof(XJob), "CompanyName")]
		[XAmalgamationDependency(typeof(XEngineerPlanning), "JobCompanyName")]
		public String Company
		{
			get
			{
				if (!Company_CACHED)
				{
					if (RowType == eRowType.Jobsheet)
					{
						_CompanyName = AmalgamatorItem.GetValue<String>("CompanyName");
					}
					else if (RowType == eRowType.EngineerPlanning)
					{
						_CompanyName = AmalgamatorItem.GetValue<String>("JobCompanyName");
					}

					Company_CACHED = false;
				}

				return _CompanyName;
			}
		}
		#endregion

		#region string StatusClassification

		private String _StatusClassification;
		private Boolean StatusClassification_CACHED = false;
		/// <summary>
		/// Read once and cached; an Unknown row caches null, because the field starts unassigned
		/// and neither branch runs.
		/// </summary>
		[GarroraReportOptions(true, true, "Status")]
		[XAmalgamationDependency(typeof(XJob), "StatusDescription")]
		[XAmalgamationDependency(typeof(XEngineerPlanning), "JobStatus")]
		public String StatusClassification
		{
			get
			{
				if (!StatusClassification_CACHED)
				{
					if (RowType == eRowType.Jobsheet)
					{
						_StatusClassification = AmalgamatorItem.GetValue<String>("StatusDescription");
					}
					else if (RowType == eRowType.EngineerPlanning)
					{
						_StatusClassification = AmalgamatorItem.GetValue<String>("JobStatus");
					}

					StatusClassification_CACHED = true;
				}

				return _StatusClassification;
			}
		}
		#endregion

		#region string CategoryClassification

		private String _CategoryClassification;
		private Boolean CategoryClassification_CACHED = false;
		/// <summary>
		/// Same pattern as StatusClassification, with the job side read from CategoryString.
		/// </summary>
		[GarroraReportOptions(true, true, "Category")]
		[XAmalgamationDependency(typeof(XJob), "CategoryString")]
		[XAmalgamationDependency(typeof(XEngineerPlanning), "JobCategory")]
		public String CategoryClassification
		{
			get
			{
				if (!CategoryClassification_CACHED)
				{
					if (RowType == eRowType.Jobsheet)
					{
						_CategoryClassification = AmalgamatorItem.GetValue<String>("CategoryString");

					}
					else if (RowType == eRowType.EngineerPlanning)
					{
						_CategoryClassification = AmalgamatorItem.GetValue<String>("JobCategory");
					}

					CategoryClassification_CACHED = true;
				}

				return _CategoryClassification;
			}
		}
		#endregion

		#region string FaultCodeClassification

		private String _FaultCodeClassification;
		private Boolean FaultCodeClassification_CACHED = false;
		/// <summary>
		/// Same pattern again; an Unknown row caches null.
		/// </summary>
		[GarroraReportOptions(true, true, "Fault Code")]
		[XAmalgamationDependency(typeof(XJob), "FaultCodeClassificationDescription")]
		[XAmalgamationDependency(typeof(XEngineerPlanning), "JobFaultCode")]
		public String FaultCodeClassification
		{
			get
			{
				if (!FaultCodeClassification_CACHED)
				{
					if (RowType == eRowType.Jobsheet)
					{
						_FaultCodeClassification = AmalgamatorItem.GetValue<String>("FaultCodeClassificationDescription");
					}
					else if (RowType == eRowType.EngineerPlanning)
					{
						_FaultCodeClassification = AmalgamatorItem.GetValue<String>("JobFaultCode");
					}

					FaultCodeClassification_CACHED = true;
				}

				return _FaultCodeClassification;
			}
		}
		#endregion

		#region string LocationAddress

		private String _LocationAddress;
		private Boolean LocationAddress_CACHED = false;
		/// <summary>
		/// Cached after the first read; an Unknown row gives null here, unlike the Equipment
		/// properties further down, which give String.Empty.
		/// </summary>
		[GarroraReportOptions(true, true, "Site Address")]
		[XAmalgamationDependency(typeof(XJob), "LocationAddressOneLine")]
		[XAmalgamationDependency(typeof(XEngineerPlanning), "JobLocationAddress")]
		public String LocationAddress
		{
			get
			{
				if (!LocationAddress_CACHED)
				{
					if (RowType == eRowType.Jobsheet)
					{
						_LocationAddress = AmalgamatorItem.GetValue<String>("LocationAddressOneLine");
					}
					else if (RowType == eRowType.EngineerPlanning)
					{
						_LocationAddress = AmalgamatorItem.GetValue<String>("JobLocationAddress");
					}

					LocationAddress_CACHED = true;
				}

				return _LocationAddress;
			}
		}
		#endregion

		#region string LocationPostcode

		private String _LocationPostcode;
		private Boolean LocationPostcode_CACHED = false;
		/// <summary>
		/// Cached like LocationAddress; an Unknown row gives null.
		/// </summary>
		[GarroraReportOptions(true, true, "Site Postcode")]
		[XAmalgamationDependency(typeof(XJob), "LocationAddressPostcode")]
		[XAmalgamationDependency(typeof(XEngineerPlanning), "JobLocationAddressPostcode")]
		public String LocationPostcode
		{
			get
			{
				if (!LocationPostcode_CACHED)
				{
					if (RowType == eRowType.Jobsheet)
					{
						_LocationPostcode = AmalgamatorItem.GetValue<String>("LocationAddressPostcode");
					}
					else if (RowType == eRowType.EngineerPlanning)
					{
						_LocationPostcode = AmalgamatorItem.GetValue<String>("JobLocationAddressPostcode");
					}

					LocationPostcode_CACHED = true;
				}

				return _LocationPostcode;
			}
		}

		#endregion

		#region string LocationAddressDescription

		private String _LocationAddress_Description;
		private Boolean LocationAddressDescription_CACHED = false;
		[GarroraReportOptions(true, true, "Site Description")]
		[XAmalgamationDependency(typeof(XJob), "LocationAddressDescription")]
		[XAmalgamationDependency(typeof(XEngineerPlanning), "JobLocationAddressDescription")]
		public String LocationAddressDescription
		{
			get
			{
				if (!LocationAddressDescription_CACHED)
				{
					if (RowType == eRowType.Jobsheet)
					{
						_LocationAddress_Description = AmalgamatorItem.GetValue<String>("LocationAddressDescription");
					}
					else if (RowType == eRowType.EngineerPlanning)
					{
						_LocationAddress_Description = AmalgamatorItem.GetValue<String>("JobLocationAddressDescription");
					}

					LocationAddressDescription_CACHED = true;
				}

				return _LocationAddress_Description;
			}
		}
		#endregion

		#region int LocationGrouping

		private Int32 _LocationGrouping;
		private Boolean LocationGrouping_CACHED = false;
		/// <summary>
		/// An Int32 with no null form, so an Unknown row reports 0, which cannot be told apart from
		/// a real grouping value of 0.
		/// </summary>
		[GarroraReportOptions(true, true, "Site Grouping")]
		[XAmalgamationDependency(typeof(XJob), "LocationAddressGrouping")]
		[XAmalgamationDependency(typeof(XEngineerPlanning), "JobLocationAddressGrouping")]
		public Int32 LocationGrouping
		{
			get
			{
				if (!LocationGrouping_CACHED)
				{
					if (RowType == eRowType.Jobsheet)
					{
						_LocationGrouping = AmalgamatorItem.GetValue<Int32>("LocationAddressGrouping");
					}
					else if (RowType == eRowType.EngineerPlanning)
					{
						_LocationGrouping = AmalgamatorItem.GetValue<Int32>("JobLocationAddressGrouping");
					}

					LocationGrouping_CACHED = true;
				}

				return _LocationGrouping;
			}
		}
		#endregion

		#region Boolean Complete

		private Boolean _Complete;
		private Boolean Complete_CACHED = false;
		/// <summary>
		/// An Unknown row reports false, the same value an incomplete job reports.
		/// </summary>
		[GarroraReportOptions(true, true, "Complete")]
		[XAmalgamationDependency(typeof(XJob), "Complete")]
		[XAmalgamationDependency(typeof(XEngineerPlanning), "JobComplete")]
		public Boolean Complete
		{
			get
			{
				if (!Complete_CACHED)
				{
					if (RowType == eRowType.Jobsheet)
					{
						_Complete = AmalgamatorItem.GetValue<Boolean>("Complete");
					}
					else if (RowType == eRowType.EngineerPlanning)
					{
						_Complete = AmalgamatorItem.GetValue<Boolean>("JobComplete");
					}

					Complete_CACHED = true;
				}

				return _Complete;
			}
		}
		#endregion

		#region string EngineerName

		private String _EngineerName;
		private Boolean Engineername_CACHED = false;
		/// <summary>
		/// Job sheets read EngineerPlanningNames, and the report label allows for more than one
		/// name; a planning row gives its own EngineerName.
		/// </summary>
		[GarroraReportOptions(true, true, "Engineer Name(s)")]
		[XAmalgamationDependency(typeof(XJob), "EngineerPlanningNames")]
		[XAmalgamationDependency(typeof(XEngineerPlanning), "EngineerName")]
		public String EngineerName
		{
			get
			{
				if (!Engineername_CACHED)
				{

					if (RowType == eRowType.Jobsheet)
					{
						_EngineerName = AmalgamatorItem.GetValue<String>("EngineerPlanningNames");
					}
					else if (RowType == eRowType.EngineerPlanning)
					{
						_EngineerName = AmalgamatorItem.GetValue<String>("EngineerName");
					}

					Engineername_CACHED = true;
				}

				return _EngineerName;
			}
		}
		#endregion

		#region string EquipmentMake

		/// <summary>
		/// Not cached: the source is read on every call. Both kinds use the same property name, and
		/// an Unknown row returns String.Empty rather than null.
		/// </summary>
		[XGroupable]
		[GarroraReportOptions(true, false, "Equipment Make")]
		[XAmalgamationDependency(typeof(XEngineerPlanning), "EquipmentMake")]
		[XAmalgamationDependency(typeof(XJob), "EquipmentMake")]
		public String EquipmentMake
		{
			get
			{
				if (RowType == eRowType.EngineerPlanning)
				{
					return AmalgamatorItem.GetValue<String>("EquipmentMake");

				}
				else if (RowType == eRowType.Jobsheet)
				{
					return AmalgamatorItem.GetValue<String>("EquipmentMake");
				}

				return String.Empty;
			}
		}
		#endregion

		#region string EquipmentModel

		/// <summary>
		/// Same pattern as EquipmentMake: read on every call, with String.Empty for Unknown.
		/// </summary>
		[XGroupable]
		[GarroraReportOptions(true, false, "Equipment Model")]
		[XAmalgamationDependency(typeof(XEngineerPlanning), "EquipmentModel")]
		[XAmalgamationDependency(typeof(XJob), "EquipmentModel")]
		public String EquipmentModel
		{
			get
			{
				if (RowType == eRowType.EngineerPlanning)
				{
					return AmalgamatorItem.GetValue<String>("EquipmentModel");

				}
				else if (RowType == eRowType.Jobsheet)
				{
					return AmalgamatorItem.GetValue<String>("EquipmentModel");
				}

				return String.Empty;
			}
		}
		#endregion

		#region string EquipmentDescription

		/// <summary>
		/// Same uncached pattern as EquipmentMake.
		/// </summary>
		[XGroupable]
		[GarroraReportOptions(true, false, "Equipment Description")]
		[XAmalgamationDependency(typeof(XEngineerPlanning), "EquipmentDescription")]
		[XAmalgamationDependency(typeof(XJob), "EquipmentDescription")]
		public String EquipmentDescription
		{
			get
			{
				if (RowType == eRowType.EngineerPlanning)
				{
					return AmalgamatorItem.GetValue<String>("EquipmentDescription");

				}
				else if (RowType == eRowType.Jobsheet)
				{
					return AmalgamatorItem.GetValue<String>("EquipmentDescription");
				}

				return String.Empty;
			}
		}
		#endregion

		#region string EquipmentSerial

		/// <summary>
		/// Same uncached pattern as EquipmentMake.
		/// </summary>
		[XGroupable]
		[GarroraReportOptions(true, false, "Equipment Serial")]
		[XAmalgamationDependency(typeof(XEngineerPlanning), "EquipmentSerial")]
		[XAmalgamationDependency(typeof(XJob), "EquipmentSerial")]
		public String EquipmentSerial
		{
			get
			{
				if (RowType == eRowType.EngineerPlanning)
				{
					return AmalgamatorItem.GetValue<String>("EquipmentSerial");

				}
				else if (RowType == eRowType.Jobsheet)
				{
					return AmalgamatorItem.GetValue<String>("EquipmentSerial");
				}

				return String.Empty;
			}
		}
		#endregion

		#region string EquipmentReference

		/// <summary>
		/// Same uncached pattern as EquipmentMake.
		/// </summary>
		[XGroupable]
		[GarroraReportOptions(true, false, "Equipment Reference")]
		[XAmalgamationDependency(typeof(XEngineerPlanning), "EquipmentReference")]
		[XAmalgamationDependency(typeof(XJob), "EquipmentReference")]
		public String EquipmentReference
		{
			get
			{
				if (RowType == eRowType.EngineerPlanning)
				{
					return AmalgamatorItem.GetValue<String>("EquipmentReference");

				}
				else if (RowType == eRowType.Jobsheet)
				{
					return AmalgamatorItem.GetValue<String>("EquipmentReference");
				}

				return String.Empty;
			}
		}
		#endregion

		#region TClassificationContainer JobClassificationContainer

		private TClassificationContainer _JobClassificationContainer;
		private Boolean JobClassificationContainer_CACHED = false;
		/// <summary>
		/// Starts from null, so an Unknown row caches null. The second branch tests the backing
		/// field _RowType, which the RowType read in the first condition has already filled, so
		/// both tests see the same kind.
		/// </summary>
		[XFoxyClassificationContainer(eClassificationTableName.JobSheet, "Job")]
		[XAmalgamationDependency(typeof(XJob), "ClassificationContainer")]
		[XAmalgamationDependency(typeof(XEngineerPlanning), "JobClassificationContainer")]
		public TClassificationContainer JobClassificationContainer
		{
			get
			{
				if (!JobClassificationContainer_CACHED)
				{
					_JobClassificationContainer = null;
					if (RowType == eRowType.Jobsheet)
					{
						_JobClassificationContainer = AmalgamatorItem.GetValue<TClassificationContainer>("ClassificationContainer");
					}
					else if (_RowType == eRowType.EngineerPlanning)
					{
						_JobClassificationContainer = AmalgamatorItem.GetValue <TClassificationContainer>("JobClassificationContainer");
					}
					JobClassificationContainer_CACHED = true;
				}
				return _JobClassificationContainer;
			}
		}
		#endregion

		#endregion

		// Construction
		///////////////////////////////////////////////////////

		#region Construction

		#endregion

		// Methods
		///////////////////////////////////////////////////////

		#region Method - public override int GetHashCode()
		public override int GetHashCode()
		{
			// Returns XABase's hash unchanged.
			return base.GetHashCode();
		}
		


		#endregion

		#region Method - public override List<XASearchItem_Base> BuildSearchEngines(List<XASearchEngineBase.eObjectTypes> objectTypes, List<string> requiredProperties, TSearchCriteriaGroup searchCriteria)

		/// <summary>
		/// Builds one search item per requested source kind, jobs first and then engineer
		/// plannings. An objectTypes list that names neither gives an empty list. For each kind,
		/// the requested row properties are turned into that source type's property list, and the
		/// criteria are remapped from XAJobEngineerPlanningField to the source's own field type, so
		/// one criteria group drives both searches.
		/// </summary>
		public override List<Search.XASearchItem_Base> BuildSearchEngines(List<Search.XASearchEngineBase.eObjectTypes> objectTypes, List<string> requiredProperties, TSearchCriteriaGroup searchCriteria)
		{
			List<Search.XASearchItem_Base> _SearchItems = new List<Search.XASearchItem_Base>();

			if (objectTypes.Contains(Garrora.Data.X.Amalgamation.Search.XASearchEngineBase.eObjectTypes.Jobsheets))
			{
				// Maps this class's property names in requiredProperties onto the XJob properties
				// they depend on.
				List<string> _Dependencies = XAmalgamationItemBase.GetSubObjectProperties<XJob, XAJobEngineerPlanning>(requiredProperties);
				// The criteria are written against the combined field set; this rewrites them
				// against TJobField for the job search.
				TSearchCriteriaGroup _SearchCriteria = BuildMappedSearchCriteriaGroup(typeof(Search.XAJobEngineerPlanningField), typeof(TJobField), searchCriteria);
				_SearchItems.Add(new Data.X.Amalgamation.Search.XASearchItem<XJob>(_SearchCriteria, _Dependencies));
			}

			if (objectTypes.Contains(Garrora.Data.X.Amalgamation.Search.XASearchEngineBase.eObjectTypes.EngineerPlannings))
			{
				// Same mapping as for jobs, this time onto XEngineerPlanning properties.
				List<string> _Dependencies = XAmalgamationItemBase.GetSubObjectProperties<XEngineerPlanning, XAJobEngineerPlanning>(requiredProperties);
				// Rewrites the same caller criteria against TEngineerPlanningField; the caller's
				// group is passed in again rather than the job version.
				TSearchCriteriaGroup _SearchCriteria = BuildMappedSearchCriteriaGroup(typeof(Search.XAJobEngineerPlanningField), typeof(TEngineerPlanningField), searchCriteria);
				_SearchItems.Add(new Data.X.Amalgamation.Search.XASearchItem<XEngineerPlanning>(_SearchCriteria, _Dependencies));
			}

			return _SearchItems;
		}
		#endregion

		#region Enum - public enum eRowType
		/// <summary>
		/// Unknown is the first member, so it is also the enum's default value, matching the value
		/// RowType starts from.
		/// </summary>
		public enum eRowType
		{
			Unknown,
			Jobsheet,
			EngineerPlanning
		}
		#endregion

		#region Static Method - public static TSearchCriteriaGroup BuildDateRangeSearchCriteriaGroup(DateTime? fromDate, DateTime? toDate)

		/// <summary>
		/// Returns an AND group that keeps rows overlapping the range. With a range of days 5 to
		/// 10, a row starting on day 7 passes the first BETWEEN, a row ending on day 6 passes the
		/// second, and a row running from day 3 to day 12 passes only the inner AND group.
		/// </summary>
		public static TSearchCriteriaGroup BuildDateRangeSearchCriteriaGroup(DateTime? fromDate, DateTime? toDate)
		{
			TSearchCriteriaGroup _SearchGrp = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
			// Both bounds are required; if either is null, no date filter is added and the group
			// falls through to the catch-all below.
			if (fromDate.HasValue && toDate.HasValue)
			{
				TSearchCriteriaGroup _OrGrp = new TSearchCriteriaGroup(eSearchLogicOperator.OR);
				// A start or an end inside the range is enough on its own, which is why these sit
				// in an OR group.
				_OrGrp.Items.Add(new Garrora.Search.TSearchCriteriaItem("StartDate|(datetime)|JobEngineerPlanning|StartDate", eSearchOperator.BETWEEN, fromDate, toDate));
				_OrGrp.Items.Add(new Garrora.Search.TSearchCriteriaItem("EndDate|(datetime)|JobEngineerPlanning|EndDate", eSearchOperator.BETWEEN, fromDate, toDate));
				TSearchCriteriaGroup _AndGrp = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
				// Covers a span that encloses the whole range, where neither end lies inside it:
				// the start is before fromDate and the end is after toDate.
				_AndGrp.Items.Add(new Garrora.Search.TSearchCriteriaItem("StartDate|(datetime)|JobEngineerPlanning|StartDate", eSearchOperator.LESS_THAN, fromDate));
				_AndGrp.Items.Add(new Garrora.Search.TSearchCriteriaItem("EndDate|(datetime)|JobEngineerPlanning|EndDate", eSearchOperator.MORE_THAN, toDate));
				_OrGrp.Items.Add(_AndGrp);
				_SearchGrp.Items.Add(_OrGrp);
			}
			// An empty group gets a single MAGIC_ALL item so it is never returned with no items;
			// this happens only when a bound was missing.
			if (_SearchGrp.Items.Count == 0) _SearchGrp.Items.Add(new Garrora.Search.TSearchCriteriaItem("" , eSearchOperator.MAGIC_ALL, null));

			return _SearchGrp;
		}
		#endregion
		
	}
}
