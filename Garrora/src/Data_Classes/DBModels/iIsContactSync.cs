/*
 * Links a contact ID to a record named by its foreign table and an ID or grouping.
 */
namespace Garrora.Data_Classes.DBModels
{
    public interface iIsContactSync
    {
        string ForeignTable { get; set; }

        int ForeignIDOrGrouping { get; set; }

        int ContactID { get; set; }

    }
}
