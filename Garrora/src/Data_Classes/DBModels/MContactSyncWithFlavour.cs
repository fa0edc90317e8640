/*
 * Holds one contact sync link, keyed by table, foreign ID or grouping and contact, with its
 * flavour as text.
 */
namespace Garrora.Data_Classes.DBModels
{
    public class MContactSyncWithFlavour : MBase, iIsContactSync
    {
        public string ForeignTable { get; set; }
        public int ForeignIDOrGrouping { get; set; }
        public int ContactID { get; set; }
        public string SyncFlavourString { get; set; }
        public MContactSyncWithFlavour() { }
    }
}
