/*
 * Holds one repair record linked to a parent row by ForeignID and ForeignTable, with optional
 * equipment and two classification IDs for component type and repair action code. The getters load
 * each related record lazily and cache it until the matching ID setter clears its flag. The record
 * also carries a container of classification links built from the repair's own ID.
 * SomethingChangedDeep looks into that container, and UpdateSpecific saves the links after the row
 * whether or not the row itself was written. The GetList overloads build objects from query rows
 * through LoadDataSpecific.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Core.Exceptions;
using System.Data.Common;
using Garrora.Interfaces;


namespace Garrora.Data
{
	public class TRepair: TBase, IHasClassifications
	{
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TRepair)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TRepair)].FriendlyName;

        protected override string GetObjectFriendlyName
        {
            get
            {
                return FriendlyName;
            }
        }
        protected override string GetDatabaseTableName
        {
            get
            {
                return DatabaseTableName;
            }
        }
        /// <summary>
        /// LoadDataSpecific fills these fields directly, so loading does not pass through the
        /// setters, their change checks or their cache resets.
        /// </summary>
        private int _ForeignID;
        private string _ForeignTable;
        private int _EquipmentID;
        private string _RepairNotes;
        private int _ComponentTypeClassificationID;
        private int _RepairActionCodeClassificationID;

    	public int ForeignID
    	{
    		get { return _ForeignID; }
    		set 
			{ 
				// Assignment and afterPropertyChanged happen only when propertyChangeChecks
				// returns true; the name passed is the accessor's, set_ForeignID.
				if (propertyChangeChecks(this, _ForeignID, value))
				{
					_ForeignID = value; 
					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
    	}
    	[DatabaseFieldName("ForeignTable")]
    	public string ForeignTable
    	{
    		get { return _ForeignTable; }
    		set 
			{ 
				if (propertyChangeChecks(this, _ForeignTable, value))
				{
					_ForeignTable = value; 
					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
    	}
    	public int EquipmentID
    	{
    		get { return _EquipmentID; }
    		set 
			{ 
				if (propertyChangeChecks(this, _EquipmentID, value))
				{
					_EquipmentID = value; 
                    // Without this reset the Equipment getter would keep returning the record for
                    // the previous ID.
                    Equipment_CACHED = false;
					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
    	}
    	[DatabaseFieldName("RepairNotes")]
    	public string RepairNotes
    	{
    		get { return _RepairNotes; }
    		set 
			{ 
				if (propertyChangeChecks(this, _RepairNotes, value))
				{
					_RepairNotes = value; 
					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
    	}

        // Parent table: Equipment
        [GarroraCacheFlag]
        public bool Equipment_CACHED = false;

        private TEquipment _Equipment;

        public TEquipment Equipment
        {
            get
            {
                // One read per flag reset: IDs of zero or less give null with no query, and
                // RecordNotFoundException is swallowed, so a missing record is cached as null too.
                if (!Equipment_CACHED)
                {
                    _Equipment = null;
                    if (EquipmentID > 0)
                    {
                        try
                        {
                            _Equipment = new TEquipment(EquipmentID, eReadOptions.Any_USE_WITH_CARE);
                        }
                        catch (RecordNotFoundException)
                        {
                        }
                    }
                    Equipment_CACHED = true;
                }
                return _Equipment;
            }
        }
               

        /// <summary>
        /// The three Equipment text getters return an empty string, never null, when no equipment
        /// resolves, and whichever is read first triggers the lazy load.
        /// </summary>
        public string EquipmentMake
        {
            get
            {
                if (Equipment == null)
                    return "";

                else
                    return Equipment.Make;
            }
        }

        public string EquipmentModel
        {
            get
            {
                if (Equipment == null)
                    return "";

                else
                    return Equipment.Model;
            }
        }

        public string EquipmentSerial
        {
            get
            {
                if (Equipment == null)
                    return "";

                else
                    return Equipment.Serial;
            }
        }
        public int ComponentTypeClassificationID
        {
            get { return _ComponentTypeClassificationID; }
            set
            {
                if (propertyChangeChecks(this, _ComponentTypeClassificationID, value))
                {
                    _ComponentTypeClassificationID = value;
                    // Each classification ID setter clears only its own flag, so changing one
                    // classification does not reload the other.
                    ComponentTypeClassification_CACHED = false;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        public int RepairActionCodeClassificationID
        {
            get { return _RepairActionCodeClassificationID; }
            set
            {
                if (propertyChangeChecks(this, _RepairActionCodeClassificationID, value))
                {
                    _RepairActionCodeClassificationID = value;
                    RepairActionCodeClassification_CACHED = false;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// Example: ComponentTypeClassificationID 0 gives null from the getter and so an empty
        /// string here; a positive ID with an existing record gives its Description.
        /// </summary>
        public string ComponentTypeClassificationText
        {
            get
            {
                if (ComponentTypeClassification == null)
                    return "";
                else
                    return ComponentTypeClassification.Description;
            }
        }
        [GarroraCacheFlag]
        public bool ComponentTypeClassification_CACHED = false;

        private TClassification _ComponentTypeClassification;
        public TClassification ComponentTypeClassification
        {
            get
            {
                if (!ComponentTypeClassification_CACHED)
                {
                    _ComponentTypeClassification = null;
                    // Like the Equipment getter, this one clears the field first. After the ID
                    // changes to zero or to a missing record, null is returned.
                    if (ComponentTypeClassificationID > 0)
                    {
                        try
                        {
                            _ComponentTypeClassification = new TClassification(ComponentTypeClassificationID, eReadOptions.Any_USE_WITH_CARE);
                        }
                        catch (RecordNotFoundException)
                        {
                        }
                    }
                    ComponentTypeClassification_CACHED = true;
                }
                return _ComponentTypeClassification;
            }
        }
        public string RepairActionCodeClassificationText
        {
            get
            {
                if (RepairActionCodeClassification == null)
                    return "";
                else
                    return RepairActionCodeClassification.Description;
            }
        }
        [GarroraCacheFlag]
        public bool RepairActionCodeClassification_CACHED = false;

        private TClassification _RepairActionCodeClassification;
        public TClassification RepairActionCodeClassification
        {
            get
            {
                if (!RepairActionCodeClassification_CACHED)
                {
                    _RepairActionCodeClassification = null;
                    // This clears the field the same way as ComponentTypeClassification
                    // when the new ID is zero or not found.
                    if (RepairActionCodeClassificationID > 0)
                    {
                        try
                        {
                            _RepairActionCodeClassification = new TClassification(RepairActionCodeClassificationID, eReadOptions.Any_USE_WITH_CARE);
                        }
                        catch (RecordNotFoundException)
                        {
                        }
                    }
                    RepairActionCodeClassification_CACHED = true;
                }
                return _RepairActionCodeClassification;
            }
        }
        /// <summary>
        /// Both IHasClassifications members are fixed: the table is always Repair, and
        /// ExtraClassificationTables builds a new empty list on every call, so adding to the
        /// returned list changes nothing here.
        /// </summary>
        public eClassificationTableName ClassificationTable { get { return eClassificationTableName.Repair; } }
        public List<eClassificationTableName> ExtraClassificationTables { get { return new List<eClassificationTableName>(); } }

        private TClassificationContainer _ClassificationContainer;

        [GarroraCacheFlag]
        public bool ClassificationContainer_CACHED = false;

        public TClassificationContainer ClassificationContainer
        {
            get
            {
                // DebugGetter is called on every read, cached or not, with the flag, the ID and a
                // label.
                Utils.DebugGetter(ClassificationContainer_CACHED, _ID, "TRepair.ClassificationContainer");

                if (ClassificationContainer_CACHED)
                    return _ClassificationContainer;

                // The container is built once from this object, the Repair table and _ID as it
                // stands at that moment; it is rebuilt only if ClassificationContainer_CACHED is
                // cleared.
                _ClassificationContainer = new TClassificationContainer(this, eClassificationTableName.Repair, _ID);

                ClassificationContainer_CACHED = true;

                return _ClassificationContainer;
            }
            set
            {

            }
        }

	
			
        // Default constructor
        public TRepair()
          : this(-1, eReadOptions.none)
        {
            
        }

        public TRepair(int ItemID, TBase.eReadOptions opt)
          : base(ItemID, opt)
        {
            _keepHistory = false;

            // A positive ItemID reads that record; zero or less, including the -1 from the default
            // constructor, leaves an empty repair.
            if (ItemID > 0)
            {

                ReadDatabase();
                
            }
        }


        
        /// <returns>
        /// The TJob for this repair.
        /// </returns>
        public override TBase Root
        {
            get
            {
                return FindRoot(typeof(TJob));
            }
        }


		public static System.Collections.Generic.List<TRepair> GetList()
        {
            // Has no WHERE clause and no {!dad} fragment, unlike the foreign-key overload below.
            return GetList(Sql.Format("select * from {0} ", DatabaseTableName));
        }
		
		public static System.Collections.Generic.List<TRepair> GetList(int foreignID, string foreignTable, TBase parentObject)
        {
            // foreignTable goes into the text between quotes. Example: 15 and "Visits" give where
            // foreignID=15 and foreignTable='Visits' followed by the {!dad} fragment, and
            // parentObject is handed to each loaded repair.
            return GetList(Sql.Format("select * from {0} where foreignID={1} and foreignTable='{2}'  {!dad}", DatabaseTableName, foreignID, foreignTable), parentObject);
        }
		
		
		private static System.Collections.Generic.List<TRepair> GetList(string sqlText)
        {
            return GetList(sqlText, null);
        }
				
		/// <summary>
		/// Builds one TRepair per row from the reader that GetListStart opens, returns an empty
		/// list when no reader comes back, and runs GetListEnd in finally on every path.
		/// </summary>
		private static System.Collections.Generic.List<TRepair> GetList(string sqlText, TBase parentObject)
        {
            TRepair tmp = new TRepair();
            System.Collections.Generic.List<TRepair> results = new System.Collections.Generic.List<TRepair>();

            TSuperBase.DbContainer dbc = new TSuperBase.DbContainer();

            int resultCount = -1;
            try
            {
                dbc = TSuperBase.GetListStart(sqlText);

                if (dbc.dataReader == null)
                    return results;

                int i = 0;
                while (dbc.dataReader.Read())
                {
                    i++;

                    tmp = new TRepair();
                    // The parent is attached before LoadData, so it is already set while the row
                    // is applied.
                    tmp.ParentObject = parentObject;
                    tmp.LoadData(dbc.dataReader);

                    results.Add(tmp);

                    if ((resultCount >= 0) && (i >= resultCount))
                        break;
                }
            }
            finally
            {
                TSuperBase.GetListEnd(dbc);
            }

            return results;
        }

        /// <summary>
        /// Repairs, like faults and customer prices, are removed by the Archive method.
        /// </summary>
        protected override TBase.eDeleteMethod DeleteMethod() { return eDeleteMethod.Archive; }

        /// <summary>
        /// True when the row's own fields changed or any loaded classification link did. It reads
        /// the _ClassificationContainer field, not the property, so a container that was never
        /// built is not created here and counts as unchanged.
        /// </summary>
        public override bool SomethingChangedDeep
        {
            get
            {
                bool returnValue = false;

                if (this.SomethingChanged == true)
                {
                    returnValue = true;
                }
                else if (this._ClassificationContainer != null)
                {
                    // ClassificationsIncludingDefaults is scanned first, and Classifications only
                    // if nothing there changed; the first changed link ends the scan.
                    foreach (TClassificationLink link in this._ClassificationContainer.ClassificationsIncludingDefaults)
                    {
                        if (link.SomethingChanged == true)
                        {
                            returnValue = true;
                            break;
                        }
                    }
                    if (returnValue == false)
                    {
                        foreach (TClassificationLink link in this._ClassificationContainer.Classifications)
                        {
                            if (link.SomethingChanged == true)
                            {
                                returnValue = true;
                                break;
                            }
                        }
                    }
                }

                return returnValue;
            }
        }


        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList columns = new ArrayList();
            int oldVersion = VersionNumber;

            // Writes all six columns, not only the changed ones, when the repair changed or is a
            // draft.
            if (this.SomethingChanged || isDraft)
            {
        		columns.Add(new columnInfo("ForeignID", ForeignID));
        		columns.Add(new columnInfo("ForeignTable", ForeignTable));
        		columns.Add(new columnInfo("EquipmentID", EquipmentID));
        		columns.Add(new columnInfo("RepairNotes", RepairNotes));
                columns.Add(new columnInfo("ComponentTypeClassificationID", ComponentTypeClassificationID));
                columns.Add(new columnInfo("RepairActionCodeClassificationID", RepairActionCodeClassificationID));

                // DoUpdate returns the row ID and can change oldVersion by ref; both are stored
                // before the classification links are saved below.
                ID = DoUpdate(columns, ref oldVersion, isDraft);
                VersionNumber = oldVersion;
            }
            // Links are saved whenever the container was loaded, even if the row was not written;
            // Classifications go through TClassificationLink.SaveMethod before
            // ClassificationsIncludingDefaults. A repair whose container was never read saves no
            // links.
            if (_ClassificationContainer != null)
            {
                TClassificationLink.SaveMethod(ClassificationContainer.Classifications);
                TClassificationLink.SaveMethod(ClassificationContainer.ClassificationsIncludingDefaults);
            }
        }

        protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr)
        {
            try
            {


                // A missing column throws IndexOutOfRangeException partway through; fields read
                // before it keep their new values when MissingColumnError is called with the table
                // name.
                _ForeignID = AssignValue(_ForeignID, dr["ForeignID"]);
                _ForeignTable = AssignValue(_ForeignTable, dr["ForeignTable"]);
                _EquipmentID = AssignValue(_EquipmentID, dr["EquipmentID"]);
                _RepairNotes = AssignValue(_RepairNotes, dr["RepairNotes"]);
                _ComponentTypeClassificationID = AssignValue(_ComponentTypeClassificationID, dr["ComponentTypeClassificationID"]);
                _RepairActionCodeClassificationID = AssignValue(_RepairActionCodeClassificationID, dr["RepairActionCodeClassificationID"]);
				
            }
            catch (System.IndexOutOfRangeException ioore)
            {
                TBase.MissingColumnError(DatabaseTableName, ioore.Message);
            }
        }
    }
}
