/*
 * Wraps a Graph drive item together with the account and client used to fetch it, and fills in its
 * site, drive and path elements on request. Each parameterless Load method passes the client
 * stored at construction to the same-named variant that takes a client. From builds a holder by
 * fetching the item by drive ID and folder ID.
 */
using Garrora.Data;
using Garrora.MSGraph.DBHelper;
using Microsoft.Graph;
using Microsoft.Identity.Client;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Garrora.MSGraph
{
    public class MSGraphDriveItemHolder : IMSGraphDriveItemHolder 
    {
        public IAccount Account { get; set; }
        public DriveItem DriveItem { get; set; }
        public Site Site { get; set; }
        public Drive Drive { get; set; }
        public List<string> PathElements { get; set; }

        private MSGraphClient _client;
        /// <summary>
        /// The client is kept privately so later Load calls can run without the caller passing it
        /// again.
        /// </summary>
        public MSGraphDriveItemHolder(MSGraphClient client, IAccount account, DriveItem driveItem)
        {
            _client = client;
            DriveItem = driveItem;
            Account = account;
        }

        /// <summary>
        /// Loads site, then drive, then path elements, each awaited before the next starts.
        /// </summary>
        public async Task LoadEverything()
        {
            await LoadSite();
            await LoadDrive();
            await LoadPathElements();
        }

        public async Task LoadRemaining()
        {
            await this.LoadRemaining(_client);
        }

        public async Task LoadSite()
        {
            await this.LoadSite(_client);
        }

        public async Task LoadDrive()
        {
            await this.LoadDrive(_client);
        }

        public async Task LoadPathElements()
        {
            await this.LoadPathElements(_client);
        }

        public static async Task<MSGraphDriveItemHolder> From(MSGraphFolderDetails folderDetails, MSGraphClient client, bool loadAllInfo = false)
        {

            // All three parts of the folder details are passed to the lookup, so the account must
            // be set.
            DriveItem driveItem = await client.GetDriveItemFromID(folderDetails.Account, folderDetails.DriveID, folderDetails.FolderID);
            MSGraphDriveItemHolder dih = new MSGraphDriveItemHolder(client, folderDetails.Account, driveItem);
            // When loadAllInfo is false, only DriveItem and Account are populated; Site, Drive and
            // PathElements stay unset.
            if (loadAllInfo)
            {
                await dih.LoadRemaining();
            }


            return dih;
        }
    }
}
