/*
 * Identifies a drive folder by drive and folder ID, with the account used to reach it.
 */
using Microsoft.Identity.Client;

namespace Garrora.MSGraph
{
    public class MSGraphFolderDetails
    {
        public string FolderID { get; set; }
        public string DriveID { get; set; }
        public IAccount Account { get; set; }

        public MSGraphFolderDetails()
        {

        }
    }
}
