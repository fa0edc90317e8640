/*
 * Holds a title and a set of flags that mark which contract components apply. ToString returns the
 * title, so any display that calls ToString shows the title.
 */
using Garrora.Interfaces;
using System.Data.Common;

namespace Garrora.Data
{
    public class TContractComponentContainer
    {
        private string    _Title;
        private bool      _Visits;
        private bool      _Equipment;
        private bool      _Engineers;
        private bool      _Fgas;
        private bool      _Rates;
        private bool      _SLAs;
        private bool      _Sites;

        public string    Title { get { return _Title; } set { _Title = value; } }
        public bool      Visits { get { return _Visits; } set { _Visits = value; } }
        public bool      Equipment { get { return _Equipment; } set { _Equipment = value; } }
        public bool      Engineers { get { return _Engineers; } set { _Engineers = value; } }
        public bool      FGas { get { return _Fgas; } set { _Fgas = value; } }
        public bool      Rates { get { return _Rates; } set { _Rates = value; } }
        public bool      SLAs { get { return _SLAs; } set { _SLAs = value; } }
        public bool      Sites { get { return _Sites; } set { _Sites = value; } }

        /// <summary>
        /// Leaves Title null and every flag false until properties are set.
        /// </summary>
        public TContractComponentContainer() { }

        public TContractComponentContainer(string title)
        {
            _Title = title;
        }

        /// <summary>
        /// Arguments are assigned by name, not position. FGas takes no argument here and keeps its
        /// default false, so set it through the property.
        /// </summary>
        public TContractComponentContainer(string Title, bool Visits, bool Equipment, bool Engineers, bool Rates, bool SLA, bool Sites) 
        {
            _Title     = Title;
            _Visits    = Visits;
            _SLAs      = SLA;
            _Sites     = Sites;
            _Rates     = Rates;
            _Equipment = Equipment;
            _Engineers = Engineers;
        }

        /// <summary>
        /// Returns null when no title was set, as with the parameterless constructor.
        /// </summary>
        public override string ToString()
        {
            return _Title;
        }
    }
}
