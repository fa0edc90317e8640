/*
 * Holds one row linking an account to a drive and folder ID: LoadData reads the shared columns
 * through ModelBase, then Account, DriveID and FolderID by name.
 */
using Garrora.Data;
using System.Data.Common;
using static Garrora.TConst;

namespace Garrora.MSGraph.DBHelper {
    public class MSGraphAlternativeFolderModel : ModelBase {
        public string Account { get; set; }
        public string DriveID { get; set; }
        public string FolderID { get; set; }

        public override void LoadData(DbDataReader dr) {
            base.LoadData(dr);
            Account = AssignValue(Account, dr["Account"]);
            DriveID = AssignValue(DriveID, dr["DriveID"]);
            FolderID = AssignValue(FolderID, dr["FolderID"]);
        }
    }
}
