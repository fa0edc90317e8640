/*
 * Collects the visits that belong to one foreign row, named by table and ID. Each visit ID is kept
 * at most once, in the order it was first added.
 */
using System.Collections.Generic;

namespace Garrora.Data.X
{
    internal class ContractVisitListPreloadContainer
    {
        private int hash;
        public int ForeignID { get; private set; }
        public string ForeignTable { get; private set; }
        public List<XContractVisit> Visits { get; private set; }
        private HashSet<int> _VisitHashes { get; set; }

        public override int GetHashCode()
        {
            return hash;
        }

        public void AddToCache(XContractVisit n)
        {
            // A visit whose ID was already added is ignored, even if it is a different object;
            // _VisitHashes holds the IDs so this check does not scan Visits.
            if (!_VisitHashes.Contains(n.ID))
            {
                _VisitHashes.Add(n.ID);
                Visits.Add(n);
            }
        }

        public ContractVisitListPreloadContainer(int foreignID, string foreignTable)
        {
            this._VisitHashes = new HashSet<int>();
            this.ForeignID = foreignID;
            this.ForeignTable = foreignTable;
            this.Visits = new List<XContractVisit>();

            // The hash is taken over the table name followed by the ID, e.g. table "T" and ID 7
            // give the hash of "T7".
            this.hash = (foreignTable + foreignID.ToString()).GetHashCode();
        }
    }
}
