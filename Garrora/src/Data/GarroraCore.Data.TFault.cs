/*
 * Holds one fault record that points at a parent row through ForeignID and ForeignTable and may
 * name a piece of equipment and a fault-code classification. The getters load both related records
 * lazily and keep them until the matching ID setter clears the cache flag, so the Make, Model,
 * Serial and classification text properties cost at most one read per ID. The static GetList
 * overloads turn query rows into TFault objects through LoadDataSpecific, and UpdateSpecific
 * writes the same five columns back through DoUpdate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Core.Exceptions;
using System.Data.Common;


namespace Garrora.Data
{
	public class TFault: TBase
	{
        /// <summary>
        /// Both names are read from the metadata table keyed by this type when the static fields
        /// initialise, and the two overridden getters below hand them to the base class.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TFault)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TFault)].FriendlyName;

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
        /// LoadDataSpecific writes these fields directly, so loading skips the setters, their
        /// change checks and afterPropertyChanged.
        /// </summary>
        private int _ForeignID;
        private string _ForeignTable;
        private int _FaultCodeClassificationID;
        private string _FaultNotes;
        private int _EquipmentID;

    	public int ForeignID
    	{
    		get { return _ForeignID; }
    		set 
			{ 
				// The field is assigned and afterPropertyChanged is called only when
				// propertyChangeChecks returns true; GetCurrentMethod().Name inside a setter gives
				// the accessor name, set_ForeignID, not the bare property name.
				if (propertyChangeChecks(this, _ForeignID, value))
				{
					_ForeignID = value; 
					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
    	}
    	public int FaultCodeClassificationID
    	{
    		get { return _FaultCodeClassificationID; }
    		set 
			{ 
				if (propertyChangeChecks(this, _FaultCodeClassificationID, value))
				{
					_FaultCodeClassificationID = value; 
					// Clearing the flag only forces a reload. The getter resets the field first,
					// so an ID of zero or less gives null.
					FaultCodeClassification_CACHED = false;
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
    	[DatabaseFieldName("FaultNotes")]
    	public string FaultNotes
    	{
    		get { return _FaultNotes; }
    		set 
			{ 
				if (propertyChangeChecks(this, _FaultNotes, value))
				{
					_FaultNotes = value; 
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
                    // Clearing the flag makes the next Equipment read fetch the record for the new
                    // ID instead of returning the one cached for the old ID.
                    Equipment_CACHED = false;
					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
    	}
        /// <summary>
        /// These three getters return an empty string rather than null when no equipment resolves,
        /// and reading any of them runs the lazy Equipment load if it has not run yet.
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

        /// <summary>
        /// Because the flag is public, any code can clear it to force a reload; while it is true
        /// the getter returns _Equipment without a read.
        /// </summary>
        [GarroraCacheFlag]
        public bool Equipment_CACHED = false;

        private TEquipment _Equipment;

        public TEquipment Equipment
        {
            get
            {
                // The lookup runs once per flag reset: IDs of zero or less give null with no read,
                // and a missing record is caught and also cached as null. Example: EquipmentID 7
                // with no row yields null, and later reads return null until EquipmentID changes.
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
        /// Returns the classification's Description, or an empty string when
        /// FaultCodeClassificationID is zero or less or names no record.
        /// </summary>
        public string FaultCodeClassificationText
        {
            get
            {
                if (FaultCodeClassification == null)
                    return "";
                else
                    return FaultCodeClassification.Description;
            }
        }

        [GarroraCacheFlag]
        public bool FaultCodeClassification_CACHED = false;

        private TClassification _FaultCodeClassification;

        public TClassification FaultCodeClassification
        {
            get
            {
                if (!FaultCodeClassification_CACHED)
                {
                    // Like Equipment, this getter clears the field first, so an earlier
                    // value does not survive an ID that no longer resolves.
                    _FaultCodeClassification = null;
                    if (FaultCodeClassificationID > 0)
                    {
                        try
                        {
                            _FaultCodeClassification = new TClassification(FaultCodeClassificationID, eReadOptions.Any_USE_WITH_CARE);
                        }
                        catch (RecordNotFoundException)
                        {
                        }
                    }
                    FaultCodeClassification_CACHED = true;
                }
                return _FaultCodeClassification;
            }
        }

        // Default constructor
        public TFault()
          : this(-1, eReadOptions.none)
        {
            
        }

        /// <summary>
        /// An ItemID of zero or less, such as the default constructor's -1, builds an empty object
        /// with no read; a positive ID loads that record through ReadDatabase after _keepHistory is
        /// set to false.
        /// </summary>
        public TFault(int ItemID, TBase.eReadOptions opt)
          : base(ItemID, opt)
        {
            _keepHistory = false;

            if (ItemID > 0)
            {

                ReadDatabase();
                
            }
        }

        /// <returns>
        /// The TJob for this fault.
        /// </returns>
        public override TBase Root
        {
            get
            {
                return FindRoot(typeof(TJob));
            }
        }
		
		public static System.Collections.Generic.List<TFault> GetList()
        {
            // This overload has no WHERE clause and no {!dad} fragment, unlike the foreign-key
            // overload below.
            return GetList(Sql.Format("select * from {0} ", DatabaseTableName));
        }
		
		public static System.Collections.Generic.List<TFault> GetList(int foreignID, string foreignTable, TBase parentObject)
        {
            // foreignTable is placed between quotes in the SQL text. Example: 42 and "Jobs" give
            // where foreignID=42 and foreignTable='Jobs' followed by the {!dad} fragment, and
            // parentObject is passed on to every loaded fault.
            return GetList(Sql.Format("select * from {0} where foreignID={1} and foreignTable='{2}'  {!dad}", DatabaseTableName, foreignID, foreignTable), parentObject);
        }
		
		private static System.Collections.Generic.List<TFault> GetList(string sqlText)
        {
            return GetList(sqlText, null);
        }

        /// <summary>
        /// Builds one TFault per row from the reader that GetListStart opens; the finally block
        /// runs GetListEnd on every exit, including the early return when no reader comes back and
        /// any exception thrown while rows load.
        /// </summary>
        private static System.Collections.Generic.List<TFault> GetList(string sqlText, TBase parentObject)
        {
            TFault tmp = new TFault();
            System.Collections.Generic.List<TFault> results = new System.Collections.Generic.List<TFault>();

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

                    tmp = new TFault();
                    // ParentObject is set before LoadData, so the parent is already in place while
                    // the row's values are applied.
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
        /// Tells the base class's delete logic to use eDeleteMethod.Archive for faults.
        /// </summary>
        protected override TBase.eDeleteMethod DeleteMethod() { return eDeleteMethod.Archive; }

        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList columns = new ArrayList();
            int oldVersion = VersionNumber;

            // Nothing is written when the object is unchanged and not a draft; otherwise all five
            // columns are sent, not only the changed ones.
            if (this.SomethingChanged || isDraft)
            {
        		columns.Add(new columnInfo("ForeignID", ForeignID));
        		columns.Add(new columnInfo("ForeignTable", ForeignTable));
        		columns.Add(new columnInfo("FaultCodeClassificationID", FaultCodeClassificationID));
        		columns.Add(new columnInfo("FaultNotes", FaultNotes));
        		columns.Add(new columnInfo("EquipmentID", EquipmentID));

                // DoUpdate's return value becomes ID, and DoUpdate can change oldVersion through
                // its ref parameter; copying it back keeps VersionNumber in step with the written
                // row.
                ID = DoUpdate(columns, ref oldVersion, isDraft);
                VersionNumber = oldVersion;
            }
        }

        protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr)
        {
            try
            {


                // Columns are read by name, so a missing one throws IndexOutOfRangeException;
                // fields assigned before it keep their new values and the rest keep their old ones
                // when MissingColumnError is called.
                _ForeignID = AssignValue(_ForeignID, dr["ForeignID"]);
                _ForeignTable = AssignValue(_ForeignTable, dr["ForeignTable"]);
                _FaultCodeClassificationID = AssignValue(_FaultCodeClassificationID, dr["FaultCodeClassificationID"]);
                _FaultNotes = AssignValue(_FaultNotes, dr["FaultNotes"]);
                _EquipmentID = AssignValue(_EquipmentID, dr["EquipmentID"]);
				
            }
            catch (System.IndexOutOfRangeException ioore)
            {
                TBase.MissingColumnError(DatabaseTableName, ioore.Message);
            }
        }
    }
}
