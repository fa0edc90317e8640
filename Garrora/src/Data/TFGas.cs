/*
 * Holds one refrigerant log entry for a piece of equipment: amounts added, removed and leaked,
 * test pressures, and links to a job, engineer, subcontractor company, classifications and
 * cylinders. LoadDataSpecific fills the private fields from a data reader. UpdateSpecific writes
 * those fields back as columns, saves or deletes the changed cylinder link rows, and then copies
 * the recomputed NewCharge onto the equipment. Related records load lazily behind public *_CACHED
 * flags, and the ID setters clear the matching flag so the next read fetches again. AddCylinder
 * and CheckPrivilgesOnPropertyChange apply the same three privilege checks, which depend on
 * whether the parent job is a template or was complete at load.
 */
using Core.Exceptions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Garrora.Data
{
	public class TFGas : TBase, IHasNotes, Garrora.Interfaces.IHasHistory
	{
		private int _EquipID;
		private int _JobID;
		private int _AddressID;
		private int _ActionTypeClassificationID;
		private int _CompanyID;
		private int _CylinderID;
		private DateTime _Date;
		private int _EngineerID;
		private decimal _RefrigerantAdded;
		private decimal _RefrigerantRemoved;
		private bool _FirstTimeInstallation;
		private bool _Disposal;
		private string _CylinderNo;
		private string _TransferNoteRef;
		private bool _UseJobWorkDoneNotes;
		/// <summary>
		/// This value is loaded and saved as its own column, but NewCharge does not read it.
		/// </summary>
		private decimal _LastSystemCharge;
		private decimal _LeakageAmount;
		private decimal _SuctionTestPressure;
		private decimal _DischargeTestPressure;
		private int _PressureTypeClassificationID;
		private TCompany _SubContractorCompany;
		/// <summary>
		/// When this is false, the SubContractorCompany getter reloads from _CompanyID. The
		/// CompanyID setter resets it, and the SubContractorCompany setter sets it.
		/// </summary>
		[GarroraCacheFlag]
		public bool SubContractorCompany_CACHED = false;
		private TJob _Job;
		[GarroraCacheFlag]
		public bool Job_CACHED = false;
		private TContact _Engineer;
		[GarroraCacheFlag]
		public bool Engineer_CACHED = false;
		private List<TCylinder> _Cylinders;
		[GarroraCacheFlag]
		public bool Cylinders_CACHED = false;
		/// <summary>
		/// Stays null until FGasCylinders_IncludingDeleted is first read. It keeps rows flagged
		/// InMemoryDeleted so that UpdateSpecific can still delete their saved copies.
		/// </summary>
		private List<TFGasCylinder> _FGasCylinders_IncludingDeleted;
		[GarroraCacheFlag]
		public bool FGasCylinders_CACHED = false;
		/// <summary>
		/// A plain holder, reached only through LogEnteryCharge. LoadDataSpecific and
		/// UpdateSpecific neither read nor write it.
		/// </summary>
		private decimal _LogEnteryCharge;
		/// <summary>
		/// Holds the last value NewCharge produced. The getter overwrites it on every read.
		/// </summary>
		private decimal _newCharge;
		private TClassification _ActionTypeClassification;
		[GarroraCacheFlag]
		public bool ActionTypeClassification_CACHED = false;
		private TClassification _PressureTypeClassification;
		[GarroraCacheFlag]
		public bool PressureTypeClassification_CACHED = false;
		private TEquipment _Equipment;
		[GarroraCacheFlag]
		public bool Equipment_CACHED = false;

		#region Properties
		protected override string GetObjectFriendlyName
		{
			get { return TFGas.FriendlyName; }
		}

		protected override string GetDatabaseTableName
		{
			get { return TFGas.DatabaseTableName; }
		}
  
		/// <summary>
		/// Reads the classification fresh on every call rather than through the cached
		/// ActionTypeClassification. An ID of 0 or less, or a RecordNotFoundException, gives an
		/// empty string.
		/// </summary>
		public string ActionType
		{
			get
			{
				string returnValue = "";
				if (_ActionTypeClassificationID > 0)
				{
					try
					{
						returnValue = (new TClassification(_ActionTypeClassificationID, eReadOptions.Archived)).Description;
					}
					catch (RecordNotFoundException)
					{
					}
				}
				return returnValue;
			}
		}
		/// <summary>
		/// Works like ActionType but uses the pressure type ID, with the same empty-string result
		/// for a missing or unset classification.
		/// </summary>
		public string PressureUnit
		{
			get
			{
				string returnValue = "";
				if (_PressureTypeClassificationID > 0)
				{
					try
					{
						returnValue = (new TClassification(_PressureTypeClassificationID, eReadOptions.Archived)).Description;
					}
					catch (RecordNotFoundException)
					{
					}
				}
				return returnValue;
			}
		}
		/// <summary>
		/// A CompanyID of 0 or less, or a RecordNotFoundException, leaves null. The flag is still
		/// set, so a missing company is not looked up again until CompanyID changes. A value
		/// assigned through the setter stands until that same change.
		/// </summary>
		public TCompany SubContractorCompany
		{
			get
			{
				if (!this.SubContractorCompany_CACHED)
				{
					_SubContractorCompany = null;
					try
					{
                        if(_CompanyID > 0) {
                            _SubContractorCompany = new TCompany(_CompanyID, eReadOptions.Archived);
                        }
					}
					catch (RecordNotFoundException)
					{ }
					this.SubContractorCompany_CACHED = true;
				}
				return _SubContractorCompany;
			}
			set
			{
				_SubContractorCompany = value;
				this.SubContractorCompany_CACHED = true;
			}
		}
		public string DispolsalYesNo
		{
			get
			{
				if (!this.Disposal)
				{
					return "No";
				}
				return "Yes";
			}
		}
		/// <summary>
		/// Goes through Cylinders, so the first call loads the link rows and each cylinder. The
		/// first entry follows the order of FGasCylinders.
		/// </summary>
		[GarroraReportOptions(true, false, "First Cylinder Serial")]
		public string FirstCylinderSerial
		{
			get
			{
				if (this.Cylinders.Count > 0)
				{
					return this.Cylinders[0].SerialNumber;
				}
				return "";
			}
		}

		/// <summary>
		/// With no equipment this returns the bare label "Ref". Otherwise it returns "Ref: "
		/// followed by RefNo. The four properties below follow the same pattern with their own
		/// labels.
		/// </summary>
		[GarroraReportOptions(true, false, "Equipment Reference")]
		public string EquipmentReference
		{
			get
			{
				if (this.Equipment == null)
				{
					return "Ref";
				}
				return "Ref: " + this.Equipment.RefNo;
			}
		}
		[GarroraReportOptions(true, false, "Equipment Descrption")]
		public string EquipmentDescription
		{
			get
			{
				if (this.Equipment == null)
				{
					return "Description";
				}
				return "Description: " + this.Equipment.Description;
			}
		}
		[GarroraReportOptions(true, false, "Equipment Make")]
		public string EquipmentMake
		{
			get
			{
				if (this.Equipment == null)
				{
					return "Make";
				}
				return "Make: " + this.Equipment.Make;
			}
		}
		[GarroraReportOptions(true, false, "Equipment Model")]
		public string EquipmentModel
		{
			get
			{
				if (this.Equipment == null)
				{
					return "Model";
				}
				return "Model: " + this.Equipment.Model;
			}
		}
		[GarroraReportOptions(true, false, "Equipment Serial")]
		public string EquipmentSerial
		{
			get
			{
				if (this.Equipment == null)
				{
					return "Serial";
				}
				return "Serial: " + this.Equipment.Serial;
			}
		}
		/// <summary>
		/// There are four cases. Engineer only gives the engineer name, and neither gives "".
		/// Company only gives the company name, and both give the engineer name with the company in
		/// parentheses, as "E (C)".
		/// </summary>
		public string EngineerAndCompany
		{
			get
			{
				if (this.SubContractorCompany == null && this.Engineer != null)
				{
					return this.Engineer.DisplayName;
				}
				else if (this.SubContractorCompany == null && this.Engineer == null)
				{
					return "";
				}
				else
				{
					return this.Engineer == null ? this.SubContractorCompany.DisplayName : this.Engineer.DisplayName + " (" + this.SubContractorCompany.DisplayName + ")";
				}
			}
		}
		/// <summary>
		/// Calls NewCharge, which re-sums all logs of the equipment on each read.
		/// </summary>
		public string ChargeString
		{
			get
			{
				return this.NewCharge.ToString() + " Kg";
			}
		}
		/// <summary>
		/// Reading this loads Job on first use. Number parses the result back into an int.
		/// </summary>
		[GarroraReportOptions(true, false, "Job No")]
		public string JobNo
		{
			get
			{
				if (this.Job == null)
				{
					return "";
				}
				return this.Job.JobNumber.ToString();
			}
		}
		/// <summary>
		/// Returns "" when there is no job or the job has no location address.
		/// </summary>
		[GarroraReportOptions(true, false, "Site")]
		public string Site
		{
			get
			{
				if (this.Job == null || this.Job.LocationAddress == null)
				{
					return "";
				}
				return this.Job.LocationAddress.DescriptionAndAddressOneLine;
			}
		}
		/// <summary>
		/// A JobID of 0 or less gives null. No exception is caught here, so a failing TJob read
		/// reaches the caller with Job_CACHED still false, and the next read tries again.
		/// </summary>
		[GarroraReportOptions(true, false, "WorkNotes")]
		public TJob Job
		{
			get
			{
				if (!this.Job_CACHED)
				{
					_Job = null;
					if (_JobID > 0)
					{
						_Job = new TJob(_JobID, eReadOptions.Archived);
					}
					this.Job_CACHED = true;
				}
				return _Job;
			}
			set
			{
				_Job = value;
				this.Job_CACHED = true;
			}
		}
		/// <summary>
		/// An EngineerID of 0 or less gives null. Any exception from the TContact constructor
		/// reaches the caller and leaves the flag unset.
		/// </summary>
		[GarroraReportOptions(true, false, "Engineer")]
		public TContact Engineer
		{
			get
			{
				if (!this.Engineer_CACHED)
				{
					_Engineer = null;
					if (_EngineerID > 0)
					{
						_Engineer = new TContact(_EngineerID, eReadOptions.Archived);
					}
					this.Engineer_CACHED = true;
				}
				return _Engineer;
			}
			set
			{
				_Engineer = value;
				this.Engineer_CACHED = true;
			}
		}
		/// <summary>
		/// Built from the link rows not marked deleted. The Where predicate checks _Cylinders while
		/// the foreach fills it, because LINQ evaluates each element as it is pulled, so a repeated
		/// CylinderID yields one TCylinder. For example, links to cylinders 5, 7 and 5 give two
		/// cylinders, 5 and 7.
		/// </summary>
		public List<TCylinder> Cylinders
		{
			get
			{
				if (!this.Cylinders_CACHED)
				{
					this._Cylinders = new List<TCylinder>() {};
					foreach(TFGasCylinder cyl in FGasCylinders.Where(fgc => _Cylinders.Find(o => o.ID == fgc.CylinderID) == null))

					{
						this._Cylinders.Add(new TCylinder(cyl.CylinderID, eReadOptions.Archived));
					} // cyl

					this.Cylinders_CACHED = true;
				}
				return this._Cylinders;
			}
			// Replaces the list without changing Cylinders_CACHED.
			set
			{
				this._Cylinders = value;
			}
		} // Cylinders
		/// <summary>
		/// Loads every link row for this log's _ID once, including rows flagged deleted in memory.
		/// Utils.DebugGetter receives the cache state before the check.
		/// </summary>
		public List<TFGasCylinder> FGasCylinders_IncludingDeleted
		{
			get
			{
                Utils.DebugGetter(this.FGasCylinders_CACHED, this._ID, "TFGas.FGasCylinders_IncludingDeleted");
				if (!this.FGasCylinders_CACHED)
				{
					_FGasCylinders_IncludingDeleted = TFGasCylinder.GetList(_ID);
					this.FGasCylinders_CACHED = true;
				}
				return _FGasCylinders_IncludingDeleted;
			}
		}
		/// <summary>
		/// FindAll builds a new list on each call, so adding to the result does not touch the
		/// cached list. For that reason AddCylinder adds to FGasCylinders_IncludingDeleted instead.
		/// </summary>
		public List<TFGasCylinder> FGasCylinders
		{
			get
			{
				return FGasCylinders_IncludingDeleted.FindAll(o => !o.InMemoryDeleted);
			}
		}
		/// <summary>
		/// The value is written only when propertyChangeChecks returns true. Clearing
		/// Equipment_CACHED makes the next Equipment read, and with it NewCharge, use the new ID.
		/// </summary>
		public int EquipID
		{
			get
			{
				return _EquipID;
			}
			set
			{
				if (this.propertyChangeChecks(this, _EquipID, value, "EquipID"))
				{
					_EquipID = value;
					Equipment_CACHED = false;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		/// <summary>
		/// Clears Job_CACHED so that JobNo, Site and CompanyName load the new job on their next
		/// read.
		/// </summary>
		public int JobID
		{
			get
			{
				return _JobID;
			}
			set
			{
				if (this.propertyChangeChecks(this, _JobID, value, "JobID"))
				{
					_JobID = value;
					Job_CACHED = false;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		/// <summary>
		/// No cached object hangs off this ID, so only the change notification runs.
		/// </summary>
		public int AddressID
		{
			get
			{
				return _AddressID;
			}
			set
			{
				if (this.propertyChangeChecks(this, _AddressID, value, "AddressID"))
				{
					_AddressID = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		/// <summary>
		/// Clears the cache behind ActionTypeClassification. ActionType reads fresh on every call
		/// anyway.
		/// </summary>
		public int ActionTypeClassificationID
		{
			get
			{
				return _ActionTypeClassificationID;
			}
			set
			{
				if (this.propertyChangeChecks(this, _ActionTypeClassificationID, value, "ActionTypeClassificationID"))
				{
					_ActionTypeClassificationID = value;
					ActionTypeClassification_CACHED = false;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		/// <summary>
		/// Clears the company cache, so SubContractorCompany and EngineerAndCompany pick up the new
		/// ID.
		/// </summary>
		public int CompanyID
		{
			get
			{
				return _CompanyID;
			}
			set
			{
				if (this.propertyChangeChecks(this, _CompanyID, value, "CompanyID"))
				{
					_CompanyID = value;
					SubContractorCompany_CACHED = false;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		[GarroraReportOptions(true, false, "Log Date", GarroraReportOptions.eDisplayFormat.DateOnly)]
		public DateTime Date
		{
			get
			{
				return _Date;
			}
			set
			{
				if (this.propertyChangeChecks(this, _Date, value, "Date"))
				{
					_Date = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		/// <summary>
		/// Clears Engineer_CACHED so the next Engineer read uses the new ID.
		/// </summary>
		public int EngineerID
		{
			get
			{
				return _EngineerID;
			}
			set
			{
				if (this.propertyChangeChecks(this, _EngineerID, value, "EngineerID"))
				{
					_EngineerID = value;
					Engineer_CACHED = false;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		/// <summary>
		/// Saved as its own column. It is separate from the Cylinders list, which comes from link
		/// rows, and this setter clears no cache.
		/// </summary>
		public int CylinderID
		{
			get
			{
				return _CylinderID;
			}
			set
			{
				if (this.propertyChangeChecks(this, _CylinderID, value, "CylinderID"))
				{
					_CylinderID = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		/// <summary>
		/// Feeds NewCharge. For this log's own entry, the in-memory value replaces the copy held in
		/// Equipment.FGasLogs.
		/// </summary>
		public decimal RefrigerantAdded
		{
			get
			{
				return _RefrigerantAdded;
			}
			set
			{
				if (this.propertyChangeChecks(this, _RefrigerantAdded, value, "RefrigerantAdded"))
				{
					_RefrigerantAdded = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		public decimal RefrigerantRemoved
		{
			get
			{
				return _RefrigerantRemoved;
			}
			set
			{
				if (this.propertyChangeChecks(this, _RefrigerantRemoved, value, "RefrigerantRemoved"))
				{
					_RefrigerantRemoved = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		public bool FirstTimeInstallation
		{
			get
			{
				return _FirstTimeInstallation;
			}
			set
			{
				if (this.propertyChangeChecks(this, _FirstTimeInstallation, value, "FirstTimeInstallation"))
				{
					_FirstTimeInstallation = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		[GarroraReportOptions(true, false, "Disposal")]
		public bool Disposal
		{
			get
			{
				return _Disposal;
			}
			set
			{
				if (this.propertyChangeChecks(this, _Disposal, value, "Disposal"))
				{
					_Disposal = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		/// <summary>
		/// DatabaseFieldName ties the property to the CylinderNo column. The setter follows the
		/// same change-check pattern as the others.
		/// </summary>
		[DatabaseFieldName("CylinderNo")]
		[GarroraReportOptions(true, true, "Cylinder No")]
		public string CylinderNo
		{
			get
			{
				return _CylinderNo;
			}
			set
			{
				if (this.propertyChangeChecks(this, _CylinderNo, value, "CylinderNo"))
				{
					_CylinderNo = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		[DatabaseFieldName("TransferNoteRef")]
		[GarroraReportOptions(true, true, "Transfer Note Ref")]
		public string TransferNoteRef
		{
			get
			{
				return _TransferNoteRef;
			}
			set
			{
				if (this.propertyChangeChecks(this, _TransferNoteRef, value, "TransferNoteRef"))
				{
					_TransferNoteRef = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		public bool UseJobWorkDoneNotes
		{
			get
			{
				return _UseJobWorkDoneNotes;
			}
			set
			{
				if (this.propertyChangeChecks(this, _UseJobWorkDoneNotes, value, "UseJobWorkDoneNotes"))
				{
					_UseJobWorkDoneNotes = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		public decimal LastSystemCharge
		{
			get
			{
				return _LastSystemCharge;
			}
			set
			{
				if (this.propertyChangeChecks(this, _LastSystemCharge, value, "LastSystemCharge"))
				{
					_LastSystemCharge = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		/// <summary>
		/// Subtracted in NewCharge along with the removed amount.
		/// </summary>
		public decimal LeakageAmount
		{
			get
			{
				return _LeakageAmount;
			}
			set
			{
				if (this.propertyChangeChecks(this, _LeakageAmount, value, "LeakageAmount"))
				{
					_LeakageAmount = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		public decimal SuctionTestPressure
		{
			get
			{
				return _SuctionTestPressure;
			}
			set
			{
				if (this.propertyChangeChecks(this, _SuctionTestPressure, value, "SuctionTestPressure"))
				{
					_SuctionTestPressure = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		public decimal DischargeTestPressure
		{
			get
			{
				return _DischargeTestPressure;
			}
			set
			{
				if (this.propertyChangeChecks(this, _DischargeTestPressure, value, "DischargeTestPressure"))
				{
					_DischargeTestPressure = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		/// <summary>
		/// Clears the cache behind PressureTypeClassification. PressureUnit reads fresh regardless.
		/// </summary>
		public int PressureTypeClassificationID
		{
			get
			{
				return _PressureTypeClassificationID;
			}
			set
			{
				if (this.propertyChangeChecks(this, _PressureTypeClassificationID, value, "PressureTypeClassificationID"))
				{
					_PressureTypeClassificationID = value;
					PressureTypeClassification_CACHED = false;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// Uses the decimal's own formatting, so 1.50 shows as "1.50 Kg" with its scale kept.
		/// </summary>
		[GarroraReportOptions(true, true, "Added")]
		public string RefrigerantAddedDisplay
		{ get => $"{RefrigerantAdded} Kg"; }
		[GarroraReportOptions(true, true, "Removed")]
		public string RefrigerantRemovedDisplay
		{ get => $"{RefrigerantRemoved} Kg"; }
		[GarroraReportOptions(true, true, "Leakage Amount")]
		public string LeakageAmountDisplay
		{ get => $"{LeakageAmount} Kg"; }
		/// <summary>
		/// Reads Job.CompanyName only when the job exists and has a Company. Otherwise it returns
		/// "".
		/// </summary>
		[GarroraReportOptions(true, false, "Customer")]
		public string CompanyName
		{
			get
			{
				string companyName = "";
				if (this.Job != null && this.Job.Company != null)
				{
					companyName = this.Job.CompanyName;
				}
				return companyName;
			}
		}
		/// <summary>
		/// Same figure as ChargeString, recomputed on each read.
		/// </summary>
		[GarroraReportOptions(true, false, "Total Charge")]
		public string TotalChargeDisplay
		{
			get
            {
				return $"{NewCharge} Kg";
			}
		}

		/// <summary>
		/// A plain stored value with no change check and no notification.
		/// </summary>
		public decimal LogEnteryCharge
		{
			get { return _LogEnteryCharge; }
			set { _LogEnteryCharge = value; }
		}
		/// <summary>
		/// Sums the added, removed and leaked amounts over every log in Equipment.FGasLogs, then
		/// returns InitialSystemCharge + added − removed − leaked, floored at zero. With no
		/// equipment it returns 0. Example: initial charge 10, other logs adding 2 and removing 1,
		/// and this unsaved log adding 0.5 with 0.2 leaked, gives 10 + 2.5 − 1 − 0.2 = 11.3.
		/// </summary>
		public decimal NewCharge
		{
			get
			{
				decimal returnValue = 0;
				decimal refrigerantAdded = 0;
				decimal refrigerantRemoved = 0;
				decimal leakageAmount = 0;
				if (this.Equipment != null)
				{
					bool thisLogCounted = false;
					foreach (TFGas fgasLog in this.Equipment.FGasLogs)
					{
						// Logs are matched by ID. An entry whose ID is not in the list, such as
						// a new, unsaved log, is added after the loop.
						if (fgasLog.ID != this.ID)
						{
							refrigerantAdded += fgasLog.RefrigerantAdded;
							refrigerantRemoved += fgasLog.RefrigerantRemoved;
							leakageAmount += fgasLog.LeakageAmount;

						}
						else
						{
							// This object's own fields are used instead of the list's copy, so
							// edits not yet saved are counted.
							refrigerantAdded += _RefrigerantAdded;
							refrigerantRemoved += _RefrigerantRemoved;
							leakageAmount += _LeakageAmount;
							thisLogCounted = true;
						}
					}
					if (!thisLogCounted)
					{
						refrigerantAdded += _RefrigerantAdded;
						refrigerantRemoved += _RefrigerantRemoved;
						leakageAmount += _LeakageAmount;
					}

					returnValue = this.Equipment.InitialSystemCharge;
					returnValue += refrigerantAdded;
					returnValue -= refrigerantRemoved;
					returnValue -= leakageAmount;
				}
				// A negative result becomes 0. For example, initial 2 with 3 removed gives 0, not
				// −1.
				_newCharge = returnValue;
				if (_newCharge < 0)
				{
					_newCharge = 0;
				}
				return _newCharge;
			}
			// Stores the value with negatives floored at 0, but the getter recomputes and
			// overwrites _newCharge on its next read.
			set
			{
				if (value < 0)
				{
					_newCharge = 0;
				}
				else
				{
					_newCharge = value;
				}
			}
		}

		/// <summary>
		/// Unlike ActionType, there is no ID check and no catch. The TClassification constructor
		/// gets whatever ID is stored, and any exception reaches the caller with the flag still
		/// false.
		/// </summary>
		[GarroraReportOptions(true, false, "Action Type")]
		public TClassification ActionTypeClassification
		{
			get
			{
				if (!this.ActionTypeClassification_CACHED)
				{
					_ActionTypeClassification = new TClassification(_ActionTypeClassificationID, eReadOptions.Archived);
					this.ActionTypeClassification_CACHED = true;
				}
				return _ActionTypeClassification;
			}
			set
			{
				_ActionTypeClassification = value;
				this.ActionTypeClassification_CACHED = true;
			}
		}
		/// <summary>
		/// Same pattern as ActionTypeClassification, using _PressureTypeClassificationID.
		/// </summary>
		[GarroraReportOptions(true, false, "Pressure Type")]
		public TClassification PressureTypeClassification
		{
			get
			{
				if (!this.PressureTypeClassification_CACHED)
				{
					_PressureTypeClassification = new TClassification(_PressureTypeClassificationID, eReadOptions.Archived);
					this.PressureTypeClassification_CACHED = true;
				}
				return _PressureTypeClassification;
			}
			set
			{
				_PressureTypeClassification = value;
				this.PressureTypeClassification_CACHED = true;
			}
		}
		/// <summary>
		/// With no equipment this returns a new, empty TClassification rather than null.
		/// </summary>
		[GarroraReportOptions(true, false, "Refrigerent")]
		public TClassification EquipmentRefrigerent
		{
            get
            {
				if(this.Equipment == null) {
					return new TClassification();
                }
				return this.Equipment.RefrigerantClassification;
            }
		}
		/// <summary>
		/// A RecordNotFoundException, or an EquipID of 0 or less, leaves null and still sets the
		/// flag. NewCharge, the Equipment label properties and UpdateSpecific all read through
		/// here.
		/// </summary>
		[GarroraReportOptions(true, false, "Equipment")]
		public TEquipment Equipment
		{
			get
			{
				if (!this.Equipment_CACHED)
				{
					_Equipment = null;
					try
					{
						if (_EquipID > 0)
						{
							_Equipment = new TEquipment(_EquipID, eReadOptions.Archived);
						}
					}
					catch (RecordNotFoundException)
					{ }
					this.Equipment_CACHED = true;
				}
				return _Equipment;
			}
			set
			{
				_Equipment = value;
				this.Equipment_CACHED = true;
			}
		}
		#endregion
		/// <summary>
		/// When this log is not a draft and its parent is a TJob, edits need CanEditJobs for a
		/// normal job, CanEditJobTemplates for a template, and CanEditCompletedJobsheets for a job
		/// complete at load. A failed check throws NoRights. The method returns false for a
		/// cylinder already listed or when Lock(false) fails, and true once the link is added.
		/// </summary>
		public bool AddCylinder(TCylinder cylinder)
		{
			if (!this.IsDraft && this.ParentObject is TJob && !((TJob)this.ParentObject).IsTemplate
				  && !this.HasPrivs(TConst.ePriv.CanEditJobs))
			{
				throw new NoRights("Cannot edit Jobs, you do not have the correct privileges");
			}

			if (!this.IsDraft && this.ParentObject is TJob && ((TJob)this.ParentObject).IsTemplate
				  && !this.HasPrivs(TConst.ePriv.CanEditJobTemplates))
			{
				throw new NoRights("Cannot edit Job Templates, you do not have the correct privileges");
			}

			if (!this.IsDraft && this.ParentObject is TJob && ((TJob)this.ParentObject).WasCompleteAtLoad
				  && !this.HasPrivs(TConst.ePriv.CanEditCompletedJobsheets))
			{
				throw new NoRights("Cannot edit completed jobs, you do not have the correct privileges");
			}

            // Reading Cylinders here also loads the link rows, so FGasCylinders_IncludingDeleted
            // is filled before the new link is added below.
            if (Cylinders.Contains(cylinder))
            {
				return false;
            }
			bool ret = false;
			if (Lock(false))
			{
				// The link row is created, parented to this log, added to the cached list and
				// saved at once with Update. The cylinder then joins Cylinders so later calls see
				// it as a duplicate.
				TFGasCylinder fgc = new TFGasCylinder();
				fgc.Add();
				fgc.SomethingChanged = true;
				fgc.ParentObject = this;
				fgc.CylinderID = cylinder.ID;
				// UpdateSpecific also sets FGasID to the saved ID for any link it updates.
				fgc.FGasID = this.ID;
				FGasCylinders_IncludingDeleted.Add(fgc);
				fgc.Update();
				Cylinders.Add(cylinder);
				ret = true;
			}
			return ret;
		}

        #region Constructors -------------------------------------------------------------------
		/// <summary>
		/// An ID of -1 skips ReadDatabase, giving a new, empty log.
		/// </summary>
		public TFGas()
			: this(-1, eReadOptions.none)
		{
		}
		public TFGas(int itemID, eReadOptions opt)
			: base(itemID, opt)
		{
			// The value is not stored in an object history table.
			_keepHistory = false;
			// ReadDatabase runs only after base construction and only for a positive ID.
			if (itemID > 0)
			{
				ReadDatabase();
			}
		} // TFGas

        /// <summary>
        /// MemberwiseClone copies field values, so the clone shares this object's cached related
        /// objects, lists and cache flags.
        /// </summary>
        public TFGas CloneShallow()
        {
            return (TFGas)MemberwiseClone();
        }
        #endregion

		/// <summary>
		/// Runs the same three checks as AddCylinder. Here NoRights is caught and passed to
		/// HandlePrivilgeError, and the method returns false instead of throwing.
		/// </summary>
		public override bool CheckPrivilgesOnPropertyChange(Object sender, String propertyName, Object newValue)
		{
			try
			{
				if (!this.IsDraft && this.ParentObject is TJob && !((TJob)this.ParentObject).IsTemplate
					  && !this.HasPrivs(TConst.ePriv.CanEditJobs))
				{
					throw new NoRights("Cannot edit Jobs, you do not have the correct privileges");
				}

				if (!this.IsDraft && this.ParentObject is TJob && ((TJob)this.ParentObject).IsTemplate
					  && !this.HasPrivs(TConst.ePriv.CanEditJobTemplates))
				{
					throw new NoRights("Cannot edit Job Templates, you do not have the correct privileges");
				}

				if (!this.IsDraft && this.ParentObject is TJob && ((TJob)this.ParentObject).WasCompleteAtLoad
					  && !this.HasPrivs(TConst.ePriv.CanEditCompletedJobsheets))
				{
					throw new NoRights("Cannot edit completed jobs, you do not have the correct privileges");
				}

				return true;
			}
			catch (NoRights err)
			{
				this.HandlePrivilgeError(err);
				return false;
			}
		}

		public override TBase Root
		{
			get { return this.FindRoot(typeof(TJob)); }
		}

        /// <summary>
        /// Runs the given SQL as is, then adds each TFGas to a TSuperBase list.
        /// </summary>
        public static List<TSuperBase> GetSearchListSQL(string SQL) {
            List<TSuperBase> ret = new List<TSuperBase>();
            List<TFGas> objList = GetList<TFGas>(SQL, null, (List<string>)null, false, false);
            foreach (TFGas fg in objList) {
                ret.Add(fg);
            }
            return ret;
        }

		/// <summary>
		/// Left-joins Job and Address so that each log is matched through its job's location
		/// address. A log with no job gets null Address columns and fails the Grouping filter, so
		/// it is left out.
		/// </summary>
		public static List<TFGas> GetListForSite(int AddressGrouping)
		{
			string deletedClause = Sql.Format("{!dad}", true, TFGas.DatabaseTableName);
			string sql = Sql.Format("select {0}.*, Job.ID as JID, Address.ID as AID, Address.Description from (({0} " +
				" left join Job on (Job.ID = {0}.JobID)) " +
				" left join Address on (Job.LocationAddressID = Address.ID)) where Address.Grouping = {1} " + deletedClause, TFGas.DatabaseTableName, AddressGrouping);
			return TBase.GetList<TFGas>(sql, null, (List<string>)null, false, false);
		} // FGases

		/// <summary>
		/// Returns the logs for one equipment ID, with no parent object passed.
		/// </summary>
		public static List<TFGas> GetList(int equipmentID)
		{
			return TBase.GetList<TFGas>(Sql.Format("SELECT * FROM {0} WHERE EquipID = {1} {!dad}", TFGas.DatabaseTableName, equipmentID), null, (List<string>)null, false, false);
		} // FGases

		public static List<TFGas> GetList()
		{
			return TBase.GetList<TFGas>(Sql.Format("select * from {0} where 1=1 {!dad}", TFGas.DatabaseTableName), null, (List<string>)null, false, false);
		} // FGases

		/// <summary>
		/// The only list method here that passes a parent object on to GetList.
		/// </summary>
		public static List<TFGas> GetList(int jobID, TBase parentObject)
		{
			return TBase.GetList<TFGas>(Sql.Format("select * from {0} where JobID = {1} {!dad}", TFGas.DatabaseTableName, jobID), parentObject, (List<string>)null, false, false);
		} // FGases

		/// <summary>
		/// Both names come from TConst.ObjectMetadata for this type. The overrides and list queries
		/// in this class build their table name and friendly name from them.
		/// </summary>
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TFGas)].DatabaseTable;
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TFGas)].FriendlyName;

		#region Overrides

		/// <summary>
		/// Deleting a log uses the archive method.
		/// </summary>
		protected override TBase.eDeleteMethod DeleteMethod()
		{
			return TBase.eDeleteMethod.Archive;
		} // DeleteMethod
		/// <summary>
		/// Columns are written only when something changed or the save is a draft. DoUpdate returns
		/// the ID and updates the version number through ref. The link rows and the equipment
		/// charge are handled on every call, even when the columns are skipped.
		/// </summary>
		protected override void UpdateSpecific(bool isDraft, int previousID)
		{
			ArrayList columns = new ArrayList();
			int verNo = this.VersionNumber;

			if (this.SomethingChanged || isDraft)
			{
				columns.Add(new TBase.columnInfo("EquipID", this.EquipID));
				columns.Add(new TBase.columnInfo("JobID", this.JobID));
				columns.Add(new TBase.columnInfo("AddressID", this.AddressID));
				columns.Add(new TBase.columnInfo("ActionTypeClassificationID", this.ActionTypeClassificationID));
				columns.Add(new TBase.columnInfo("CompanyID", this.CompanyID));
				columns.Add(new TBase.columnInfo("Date", this.Date));
				columns.Add(new TBase.columnInfo("EngineerID", this.EngineerID));
				columns.Add(new TBase.columnInfo("RefrigerantAdded", this.RefrigerantAdded));
				columns.Add(new TBase.columnInfo("RefrigerantRemoved", this.RefrigerantRemoved));
				columns.Add(new TBase.columnInfo("CylinderID", this.CylinderID));
				columns.Add(new TBase.columnInfo("FirstTimeInstallation", this.FirstTimeInstallation));
				columns.Add(new TBase.columnInfo("Disposal", this.Disposal));
				columns.Add(new TBase.columnInfo("CylinderNo", this.CylinderNo));
				columns.Add(new TBase.columnInfo("TransferNoteRef", this.TransferNoteRef));
				columns.Add(new TBase.columnInfo("UseJobWorkDoneNotes", this.UseJobWorkDoneNotes));
				columns.Add(new TBase.columnInfo("LastSystemCharge", this.LastSystemCharge));
				columns.Add(new TBase.columnInfo("LeakageAmount", this.LeakageAmount));
				columns.Add(new TBase.columnInfo("SuctionTestPressure", this.SuctionTestPressure));
				columns.Add(new TBase.columnInfo("DischargeTestPressure", this.DischargeTestPressure));
				columns.Add(new TBase.columnInfo("PressureTypeClassificationID", this.PressureTypeClassificationID));
				// The ID is set before the link loop so that links saved below get this log's
				// saved ID.
				this.ID = DoUpdate(columns, ref verNo, isDraft);
				this.VersionNumber = verNo;
			}

			// Cylinder links are only saved once the cylinder list has been loaded.
			if (this._FGasCylinders_IncludingDeleted != null)
			{
				foreach (TFGasCylinder fgc in this._FGasCylinders_IncludingDeleted)
				{
					// A changed, live link gets an ID through Add(false) if it has none, then is
					// saved. A link marked deleted that has a saved ID is deleted. A deleted link
					// that was never saved is left alone.
					if (fgc.SomethingChangedDeep && !fgc.InMemoryDeleted)
					{
						if (fgc.ID <= 0)
						{
							fgc.Add(false);
						}
						fgc.FGasID = this.ID;
						fgc.Update();
					}
					if (fgc.ID > 0 && fgc.InMemoryDeleted)
					{
						fgc.Delete();
					}
				} // fgc
			}

				// we need to ensure that the refrigerant is correct on the Equipment 
				if (this.Equipment != null)
				{
					// Locking is turned off for the equipment before its charge is written.
					// NewCharge here includes this log's in-memory amounts.
					this.Equipment.UseLockingForThisObject = false;
					this.Equipment.ActualCharge = this.NewCharge;
					this.Equipment.Update();
				}
		} // UpdateSpecific

		/// <summary>
		/// Each AssignValue call takes the current field as its first argument. A column missing
		/// from the reader raises IndexOutOfRangeException, which is reported through
		/// MissingColumnError with the table name.
		/// </summary>
		protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr)
		{
			try
			{
				this._EquipID = AssignValue(_EquipID, dr["EquipID"]);
				this._JobID = AssignValue(_JobID, dr["JobID"]);
				this._AddressID = AssignValue(_AddressID, dr["AddressID"]);
				this._ActionTypeClassificationID = AssignValue(_ActionTypeClassificationID, dr["ActionTypeClassificationID"]);
				this._CompanyID = AssignValue(_CompanyID, dr["CompanyID"]);
				this._Date = AssignValue(_Date, dr["Date"]);
				this._EngineerID = AssignValue(_EngineerID, dr["EngineerID"]);
				this._RefrigerantAdded = AssignValue(_RefrigerantAdded, dr["RefrigerantAdded"]);
				this._RefrigerantRemoved = AssignValue(_RefrigerantRemoved, dr["RefrigerantRemoved"]);
				this._CylinderID = AssignValue(_CylinderID, dr["CylinderID"]);
				this._FirstTimeInstallation = AssignValue(_FirstTimeInstallation, dr["FirstTimeInstallation"]);
				this._Disposal = AssignValue(_Disposal, dr["Disposal"]);
				this._CylinderNo = AssignValue(_CylinderNo, dr["CylinderNo"]);
				this._TransferNoteRef = AssignValue(_TransferNoteRef, dr["TransferNoteRef"]);
				this._UseJobWorkDoneNotes = AssignValue(_UseJobWorkDoneNotes, dr["UseJobWorkDoneNotes"]);
				this._LastSystemCharge = AssignValue(_LastSystemCharge, dr["LastSystemCharge"]);
				this._LeakageAmount = AssignValue(_LeakageAmount, dr["LeakageAmount"]);
				this._SuctionTestPressure = AssignValue(_SuctionTestPressure, dr["SuctionTestPressure"]);
				this._DischargeTestPressure = AssignValue(_DischargeTestPressure, dr["DischargeTestPressure"]);
				this._PressureTypeClassificationID = AssignValue(_PressureTypeClassificationID, dr["PressureTypeClassificationID"]);
			}
			catch (IndexOutOfRangeException e) { TBase.MissingColumnError(DatabaseTableName, e.Message); }
		} // LoadDataSpecific

		#endregion
        #region Site work
        /// <summary>
        /// Parses JobNo. A blank or non-numeric job number gives 0, because TryParse sets the out
        /// value to 0 when it fails.
        /// </summary>
        public int Number
        {
            get {
                int j = 0;
                Int32.TryParse(JobNo, out j);
                return j;
            }
        }
        /// <summary>
        /// Start and end are both the log date, so an entry covers a single day.
        /// </summary>
        public DateTime? StartDate {get => new DateTime?(Date); }
        public DateTime? EndDate { get => new DateTime?(Date); }
        /// <summary>
        /// With no job, JobNo is empty and the title reads "Log for Job:".
        /// </summary>
        public string Title { get => $"Log for Job:{JobNo}"; }
        #endregion
    }  // TFGas
}  // Garrora.Data
