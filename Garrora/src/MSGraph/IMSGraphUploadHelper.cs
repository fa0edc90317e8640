/*
 * Contracts for Microsoft Graph uploads and exports. A listener receives progress, failure or
 * completion for one upload, identified by a string key. An exportable takes a callback for its
 * export result. A holder carries the account, site, drive, drive item and path elements that
 * locate one item.
 */
namespace Garrora.MSGraph
{
    using static Garrora.MSGraph.MSGraphManager;
    using Microsoft.Identity.Client;
    using Microsoft.Graph;
    using System;
    using System.Collections.Generic;
    using static Garrora.Server;

    public interface IMSGraphTaskListener
    {
        void MSGraphUploadProgressed(string key, int progress, bool complete);
        void MSGraphUploadFailed(string key, Exception exception, CloudStorageTaskDetails taskDetails);
        void MSGraphUploadCompleted(string key, Tuple<string, string> webLinkAndName, CloudStorageTaskDetails taskDetails);
    }

    public interface IMSGraphExportable
    {
        Action<MSGraphExportResult> ExportToMSGraphDone { set; }
    }

    public interface IMSGraphDriveItemHolder
    {
        IAccount Account { get; set; }
        DriveItem DriveItem { get; set; }
        Site Site { get; set; }
        Drive Drive { get; set; }
        List<string> PathElements { get; set; }

    }
}
