/*
 * Represents one VehicleRecord row as properties whose setters send each new value through
 * propertyChangeChecks and, only when it returns true, store it and call afterPropertyChanged. The
 * base class reads the table and friendly names through the two overrides, which take them from
 * TConst.ObjectMetadata keyed by this type. UpdateSpecific and LoadDataSpecific move these fields
 * to and from the database. Related rows are reached through Vehicle, ActionType and
 * ActionTypeClassifcation, and only the last of these keeps what it loads.
 */
using System;
using System.Data.Common;

using Garrora.Data;
using Core.Exceptions;
using Garrora.Printing;

namespace Garrora.Data
{
    /// <summary>Easily access and query data held in the VehicleRecord table in the database.</summary>
    public partial class TVehicleRecord : TBase, IHasNotes
    {
        /// <summary>
        /// Static, so the metadata lookup happens once for the type, and every instance shares the
        /// result.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TVehicleRecord)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TVehicleRecord)].FriendlyName;
        protected override string GetObjectFriendlyName { get { return FriendlyName; } }
        protected override string GetDatabaseTableName { get { return DatabaseTableName; } }

        private int _VehicleID;
        private DateTime _RecordDate;
        private int _ActionTypeClassificationID;
        private DateTime _ActionDate;
        private bool _Done;
        private int _Mileage;

        /// <summary>The Vehicle for this VehicleRecord</summary>
        public int VehicleID
        {
            get { return _VehicleID; }
            set
            {
                // When propertyChangeChecks returns false, the old value stays and
                // afterPropertyChanged is not called; every setter below follows this pattern.
                if (propertyChangeChecks(this, _VehicleID, value, "VehicleID"))
                {
                    _VehicleID = value;
                    // Inside a setter, GetCurrentMethod().Name is the accessor's name, for example
                    // "set_VehicleID" rather than "VehicleID".
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>Date of logged entry</summary>
        public DateTime RecordDate
        {
            get { return _RecordDate; }
            set
            {
                if (propertyChangeChecks(this, _RecordDate, value, "RecordDate"))
                {
                    _RecordDate = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>Type of Action that was performed</summary>
        public int ActionTypeClassificationID
        {
            get { return _ActionTypeClassificationID; }
            set
            {
                if (propertyChangeChecks(this, _ActionTypeClassificationID, value, "ActionTypeClassificationID"))
                {
                    _ActionTypeClassificationID = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>Date Action happens</summary>
        public DateTime ActionDate
        {
            get { return _ActionDate; }
            set
            {
                if (propertyChangeChecks(this, _ActionDate, value, "ActionDate"))
                {
                    _ActionDate = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>Done</summary>
        public bool Done
        {
            get { return _Done; }
            set
            {
                if (propertyChangeChecks(this, _Done, value, "Done"))
                {
                    _Done = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>Mileage on Vehicle when action was taken</summary>
        public int Mileage
        {
            get { return _Mileage; }
            set
            {
                if (propertyChangeChecks(this, _Mileage, value, "Mileage"))
                {
                    _Mileage = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// MemberwiseClone copies fields one by one, so the clone shares the _Vehicle and
        /// _ActionTypeClassification objects and copies the cache flag's current state.
        /// </summary>
        public TVehicleRecord CloneShallow()
        {
            return (TVehicleRecord)MemberwiseClone();
        }

        private TVehicle _Vehicle;
        /// <summary>Access the properties of the object Vehicle via this property</summary>
        public TVehicle Vehicle
        {
            get
            {
                // There is no cache flag here, so each read with a positive VehicleID constructs a
                // new TVehicle. With VehicleID at 0 or below, the getter returns whatever _Vehicle
                // already holds, which is null until a load has happened.
                if (VehicleID > 0)
                {
                    _Vehicle = new TVehicle(VehicleID, eReadOptions.AnyButDraft);
                }

                return _Vehicle;
            }
        }

        /// <summary>The ActionType as a friendly name, taken from the Classification table</summary>
        public String ActionType
        {
            get
            {
                String s = "";

                // The result is an empty string when the ID is 0 or less, or when the Archived
                // read throws RecordNotFoundException. This getter builds its own TClassification
                // on each call and does not use the cached ActionTypeClassifcation property.
                if (_ActionTypeClassificationID > 0)
                {
                    try
                    {
                        var clsObjResult = new TClassification(_ActionTypeClassificationID, eReadOptions.Archived);
                        if (clsObjResult != null)
                        {
                            return clsObjResult.Description;
                        }
                    }
                    catch (RecordNotFoundException)
                    {
                    }
                }

                return s;
            }
        }

        private TClassification _ActionTypeClassification;
        [GarroraCacheFlag]
        private bool ActionTypeClassification_CACHED;
        [GarroraReportOptions(true, false, "ActionType")]
        public TClassification ActionTypeClassifcation
        {
            get
            {
                // The flag is set even when the ID is not positive or the lookup fails, so a null
                // result is kept too. Nothing in this class clears the flag, so the first result
                // lasts for the object's life unless the setter assigns another.
                if (!ActionTypeClassification_CACHED)
                {
                    _ActionTypeClassification = null;
                    if (ActionTypeClassificationID > 0)
                    {
                        try
                        {
                            _ActionTypeClassification = new TClassification(ActionTypeClassificationID, eReadOptions.Archived);
                        }
                        catch (RecordNotFoundException)
                        {
                            // Do Nothing
                        }
                    }
                    ActionTypeClassification_CACHED = true;
                }

                return _ActionTypeClassification;
            }
            set
            {
                // Assigning the object here leaves ActionTypeClassificationID unchanged, and
                // UpdateSpecific saves only that ID column.
                _ActionTypeClassification = value;
                ActionTypeClassification_CACHED = true;
            }
        }
    }
}
