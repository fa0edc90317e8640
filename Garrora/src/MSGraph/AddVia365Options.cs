/*
 * Options that decide whether a document not stored in the database is uploaded to Microsoft 365,
 * where it goes, and whether its path is an existing SharePoint URL, with three shared presets.
 */
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.MSGraph
{
    public class AddVia365Options
    {

        public bool via365FilesIfNotAddingToDB { get; set; } = false;
        /// <summary>
        /// Presets are shared static instances, so changing a property on one changes it for every
        /// user of that preset.
        /// </summary>
        public static readonly AddVia365Options NOT_USED = new AddVia365Options
        {
            via365FilesIfNotAddingToDB = false,
            use365defaultUploadAccountAndLocation = false,
            altFoldersToBrowseFrom = null,
            uploadViaAutomaticFolderStructure = false,
            treatFilenameAsExistingSharepointUrl = false
        };
        
        public bool use365defaultUploadAccountAndLocation { get; set; } = true; // use default location for all uploads, ignoring values in other properties
        public List<TMSGraphAlternativeFolder> altFoldersToBrowseFrom { get; set; } = null;
        public static readonly AddVia365Options DEFAULT = new AddVia365Options
        {
            via365FilesIfNotAddingToDB = true, // upload to 365 too if not adding to db
            use365defaultUploadAccountAndLocation = true,
            altFoldersToBrowseFrom = null,
            uploadViaAutomaticFolderStructure = true,
            treatFilenameAsExistingSharepointUrl = false
        };

        public bool isFolder { get; set; } = false;

        /// <summary>
        /// When true, the upload finds or creates the owner's folder path under the chosen folder;
        /// when false, it uses that folder directly.
        /// </summary>
        public bool uploadViaAutomaticFolderStructure = true; // classic

        /// <summary>
        /// Treats the given path as the URL of an item already in SharePoint: nothing is uploaded,
        /// and existingSharepointDriveItemName becomes the record's name.
        /// </summary>
        public bool treatFilenameAsExistingSharepointUrl = false;
        public string existingSharepointDriveItemName = "";

        public static readonly AddVia365Options EXISTING_URL = new AddVia365Options
        {
            via365FilesIfNotAddingToDB = true, // upload to 365 too if not adding to db
            use365defaultUploadAccountAndLocation = false,
            altFoldersToBrowseFrom = null,
            uploadViaAutomaticFolderStructure = false,
            treatFilenameAsExistingSharepointUrl = true
        };

    }
}
