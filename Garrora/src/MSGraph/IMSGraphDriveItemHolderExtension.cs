using Microsoft.Graph;
using System.Linq;
using System.Threading.Tasks;

namespace Garrora.MSGraph
{
    /// <summary>
    /// Helpers that load and describe the site, drive and folder path for a drive item holder.
    /// </summary>
    public static class IMSGraphDriveItemHolderExtension
    {
        /// <summary>
        /// Returns a shortened display name for this drive item
        /// e.g. Document Library (Team Site)\Folder\Subfolder
        /// </summary>
        public static string GarroraDisplayName(this IMSGraphDriveItemHolder di)
        {
            var name = "";

            // The drive root shows the drive name plus the site; any other item shows only its own
            // name.
            if (di.DriveItem.Root != null)
            {
                // This also reads Site.DisplayName, so Site must be loaded first or a
                // NullReferenceException follows.
                name = di.Drive.Name ?? (di.Drive.DriveType.ToLower() == "personal" ? "Personal OneDrive" : "Drive");
                name += string.IsNullOrEmpty(di.Site.DisplayName) ? "" : " (" + di.Site.DisplayName + ")";
            }
            else
            {
                name = di.DriveItem.Name;
            }
            return name;
        }


        /// <summary>
        /// Populate site/drive/drive item info for this drive item
        /// BE CAREFUL! This will fire many web requests to populate the path!
        /// </summary>
        public static async Task LoadEverything(this IMSGraphDriveItemHolder di, MSGraphClient client)
        {
            // The order matters: LoadPathElements throws unless both Site and Drive have been set.
            await LoadSite(di, client);
            await LoadDrive(di, client);
            await LoadPathElements(di, client);
        }

        /// <summary>
        /// Load any remaining items (dependent on previous loads)
        /// </summary>
        public static async Task LoadRemaining(this IMSGraphDriveItemHolder di, MSGraphClient client)
        {
            if (di.Site == null)
            {
                await di.LoadSite(client);
                
            }
            if (di.Drive == null)
            {
                await di.LoadDrive(client);

            }
            if (di.PathElements == null || di.PathElements.Count == 0)
            {
                await di.LoadPathElements(client);
            }
        }


        public static async Task LoadSite(this IMSGraphDriveItemHolder di, MSGraphClient client)
        {
            // If no drive matches, Find returns the default tuple and Site is set to null instead
            // of an exception being thrown.
            di.Site = (
                await client.GetDrives(di.Account, true))
                .Find(x => x.Item2.Id == di.DriveItem.ParentReference.DriveId).Item1;
        }

        public static async Task LoadDrive(this IMSGraphDriveItemHolder di, MSGraphClient client)
        {
            di.Drive = await client.GetDriveFromID(di.Account, di.DriveItem.ParentReference.DriveId);
        }

        public static async Task LoadPathElements(this IMSGraphDriveItemHolder di, MSGraphClient client)
        {
            // Site is null whenever LoadSite found no matching drive, so that case also throws
            // here.
            if (di.Site == null || di.Drive == null || di.DriveItem == null)
            {
                throw new System.InvalidOperationException("Cannot load path elements without DriveItem, Drive and Site set.");
            }

            //Fetch Folder Hierarchy
            //Skip root element (we take from OneDrive/Document Lib)
            //Take name
            //Insert name of Drive Lib (OneDrive/Document Lib)
            //Insert name of site
            //Set path
            var hierarchy = (await client.GetFolderHierarchy(di.Account, di.Drive.Id, di.DriveItem.Id)).Skip(1).Select(x=>x.Name).ToList();
            // The inserts prepend, so the final order is site, drive, folders, e.g. ["Team Site",
            // "Documents", "Folder", "Subfolder"].
            hierarchy.Insert(0, di.Drive.Name);
            hierarchy.Insert(0, di.Site.DisplayName);
            di.PathElements = hierarchy;
        }
    }
}
