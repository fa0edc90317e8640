using System;
using System.Data.Common;

using Garrora.Data;
using Core.Exceptions;

namespace Garrora.Data
{
    /// <summary>Easily access and query data held in the VehicleHistory table in the database.</summary>
    public partial class TVehicleHistory : TBase
    {
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TVehicleHistory)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TVehicleHistory)].FriendlyName;
        protected override string GetObjectFriendlyName { get { return FriendlyName; } }
        protected override string GetDatabaseTableName { get { return DatabaseTableName; } }

        private int _VehicleID;
        private int _ContactID;
        /// <summary>
        /// Nullable because the date of change may be unknown.
        /// </summary>
        private DateTime? _DateOfChange;

        public int VehicleID
        {
            get { return _VehicleID; }
            set
            {
                if (propertyChangeChecks(this, _VehicleID, value, "VehicleID"))
                {
                    _VehicleID = value;
                    Vehicle_CACHED = false;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// The ID of the Driver that was assigned to Vehicle on <see cref="DateOfChange"/>
        /// </summary>
        public int ContactID
        {
            get { return _ContactID; }
            set
            {
                if (propertyChangeChecks(this, _ContactID, value, "ContactID"))
                {
                    _ContactID = value;
                    Contact_CACHED = false;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// The earliest known date that the DriverID was associated with the VehicleiD.
        /// This may be right, an approximation, or wrong. This is left up to the user.
        /// </summary>
        public DateTime? DateOfChange
        {
            get { return _DateOfChange; }
            set
            {
                if (propertyChangeChecks(this, _DateOfChange, value, "DateOfChange"))
                {
                    _DateOfChange = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
       
        private TVehicle _Vehicle;
        [GarroraCacheFlag]
        public bool Vehicle_CACHED;
        public TVehicle Vehicle
        {
            get
            {
                if (!Vehicle_CACHED)
                {
                    // Cleared first so VehicleID 0 or below returns null rather than a stale object.
                    _Vehicle = null;
                    if (_VehicleID > 0)
                    {
                        // Unlike Contact, a missing vehicle is not caught, so RecordNotFoundException
                        // propagates.
                        _Vehicle = new TVehicle(_VehicleID, eReadOptions.AnyButDraft);
                    }
                }

                Vehicle_CACHED = true;
                return _Vehicle;
            }
            set
            {
                _Vehicle = value;
                Vehicle_CACHED = true;
            }
        }

        private TContact _Contact;
        [GarroraCacheFlag]
        public bool Contact_CACHED;
        public TContact Contact
        {
            get
            {
                if (!Contact_CACHED)
                {
                    _Contact = null;
                    if (_ContactID > 0)
                    {
                        try
                        {
                            // Archived read lets a history row still show a driver whose contact was
                            // archived.
                            _Contact = new TContact(_ContactID, eReadOptions.Archived);
                        }
                        catch (RecordNotFoundException)
                        {
                            // Do Nothing
                        }
                    }
                }
                // Checked above so later reads reuse the loaded or assigned contact.
                Contact_CACHED = true;
                return _Contact;
            }
            set
            {
                _Contact = value;
                // Unlike Vehicle, assigning the contact also sets ContactID through its change
                // checks; a null value clears ContactID to 0.
                ContactID = value == null ? 0 : value.ID;
                Contact_CACHED = true;
            }
        }
    }
}
