using System;

using Garrora.Data;
using Garrora.Utilities;

using System.ComponentModel;
using System.Linq.Expressions;

namespace Garrora.Mapping
{
    /// <summary>
    /// Holds an Address and an information string. Designed to be used within a template (e.g. a data-entry page)
    /// Example use:
    ///     A JAddressWrapper to hold the location
    ///     A Date to Hold when an event was recorded
    ///     Location Type  -   An enum representation of how the location is known
    ///     An Info string to hold a description of the event
    /// </summary>
    public class AddressWithInfo : INotifyPropertyChanged
    {
        private int _Id;
        private JAddressWrapper _Address;               // Address of location
        private string _Info;                           // Description of the location
        private DateTime _Date;                         // Date of an event at that address
        private float _Weighting;                      // Used when mapping two addresses
        private eLocationType _LocationType;            // How the location is known
        private int? _MilesRadius;                      // Bounds map to a circle with MilesRadius miles around the address
        /// <summary>
        /// The Selected setter raises no PropertyChanged, so a bound view does not refresh when
        /// only this flag changes.
        /// </summary>
        private bool _Selected = false;                 // Any consumer can use this flag to determine if it has been selected
        private string _SelectPrompt;
        private string _CustomMessage1;

        public int Id
        {
            get { return _Id; }
            // Every setter raises PropertyChanged even when the new value equals the old one.
            set { _Id = value; OnPropertyChanged(C.Prop(() => this.Id)); }
        }
        /// <summary>
        /// Location
        /// </summary>
        public JAddressWrapper Address
        {
            get { return _Address; }
            set { _Address = value; OnPropertyChanged(C.Prop(() => this.Address)); }
        }
        /// <summary>
        /// Description of location
        /// </summary>
        public string Info
        {
            get { return _Info; }
            set { _Info = value; OnPropertyChanged(C.Prop(() => this.Info)); }
        }
        /// <summary>
        /// Date of whatever the location/info refers to
        /// </summary>
        public DateTime Date
        {
            get { return _Date; }
            set { _Date = value; OnPropertyChanged(C.Prop(() => this.Date)); }
        }
        /// <summary>
        /// Used when mapping two or more addresses
        /// </summary>
        public float Weighting
        {
            get { return _Weighting; }
            set { _Weighting = value; OnPropertyChanged(C.Prop(() => this.Weighting)); }
        }
        /// <summary>
        /// How this address is known
        /// </summary>
        public eLocationType LocationType
        {
            get { return _LocationType; }
            set { _LocationType = value; OnPropertyChanged(C.Prop(() => this.LocationType)); }
        }
        /// <summary>
        /// Makes map bound to a circle around this location, with radius in miles
        /// </summary>
        public int? MilesRadius
        {
            get { return _MilesRadius; }
            // IncludeBounds is derived from MilesRadius, so both changes are raised. Setting the
            // radius to null turns the bounds off.
            set { _MilesRadius = value; OnPropertyChanged(C.Prop(() => this.MilesRadius)); OnPropertyChanged(C.Prop(() => this.IncludeBounds)); }
        }
        /// <summary>
        /// Whether to use bounds or not
        /// </summary>
        public bool IncludeBounds { get { return MilesRadius.HasValue; } }

        /// <summary>
        /// Used in selector form to display which have been selected
        /// </summary>
        public bool Selected { get { return _Selected; } set { _Selected = value; } }

        /// <summary>
        /// Used in selector form to indicate what 'selecting' an address is for
        /// E.g.  for mapping: 'From'  or  'To'
        /// </summary>
        public string SelectPrompt { get { return _SelectPrompt; } set { _SelectPrompt = value; OnPropertyChanged(C.Prop(() => this.SelectPrompt)); } }

        /// <summary>
        /// Used for displaying byte of useful information for consumers that's not a field in this class
        /// </summary>
        public string CustomMessage1 { get { return _CustomMessage1; } set { _CustomMessage1 = value; OnPropertyChanged(C.Prop(() => this.CustomMessage1)); } }


        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// PropertyChanged is raised here for Address and Info, but no handler can be attached yet,
        /// so no subscriber sees it. Date is left at DateTime.MinValue and MilesRadius at null, so
        /// IncludeBounds is false until a radius is set.
        /// </summary>
        public AddressWithInfo(TAddress address, string info) { this.Address = new JAddressWrapper(address); this.Info = info; }

        public void OnPropertyChanged(String propertyName)
        {
            // When no handler is attached, the change is not reported.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
