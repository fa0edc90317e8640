/*
 * Wraps one address and its related jobs, contracts, projects and contract visits for printing
 * through IIsPrintable. The print members are fixed values, and GetInternalObject falls back to a
 * fresh empty TAddress when no address is loaded. Neither constructor fills the four lists, so
 * they remain null until a caller assigns them.
 */
using Garrora.Interfaces;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Garrora.Data
{
    public class TAddressSiteHistory : IIsPrintable
    {
        // Properties
        public string OutputFilename => "SiteHistory";
        public string PrintName => "Site History";
        public System.Type PrintType => typeof(TAddress);
        public string PrintDatabaseTableName => "ONID";

        /// <summary>
        /// Never returns null: with Address unset, callers get a new empty TAddress.
        /// </summary>
        public object GetInternalObject
        {
            get
            {
                if (Address == null)
                    return new TAddress();
                else
                    return Address;
            }
        }
        public bool UseInternalObjectAsRoot => false;


        // Data
        public TAddress Address { get; set; }
        public List<TJob> Jobs { get; set; }
        public List<TContract> Contracts { get; set; }
        public List<TProject> Projects { get; set; }
        public List<TContractVisit> ContractVisits { get; set; }



        // Constructor
        public TAddressSiteHistory(int siteID) : this()
        {
            // Loads the address with the Any_USE_WITH_CARE read option.
            this.Address = new TAddress(siteID, TBase.eReadOptions.Any_USE_WITH_CARE);
        }
        public TAddressSiteHistory()
        {
        }
    }
}
