/*
 * Moves files between this machine and a SOAP transfer service by splitting them into fixed-size
 * chunk files in the temp folder, sending each chunk as base64 text, and joining chunks back
 * together, with progress reported through caller-assigned delegates. An upload splits the file,
 * sends each chunk, asks the server to join the chunks and then asks it to move the result. A
 * download asks the server to chunk a file, fetches each chunk into the temp folder, joins them
 * locally and then tells the server which chunks were fetched. Metrics are posted to an audit
 * service on background threads. Windows services are queried through ServiceController and WMI,
 * located on disk, started or stopped, and installed or removed by running their executable
 * elevated with a switch.
 */
using Garrora.Data;
using Garrora.Printing;
using Garrora.Soap.Audit;
using Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using System.Web.Services.Protocols;

namespace Garrora
{
    /// <summary>
    /// Transfers files to and from the server in chunks.
    /// </summary>
    public class Transfer
    {
        /// <summary>
        /// Progress snapshot handed to the chunk callbacks after each chunk in both directions.
        /// BytesUploaded is the running total for the whole transfer, FileBytes is only the latest
        /// chunk and TotalBytes is the full file size, so BytesUploaded / TotalBytes gives the
        /// fraction done.
        /// </summary>
        public struct ChunkDetails
        {
            public string FileName, RemoteFileName;
            public int FileNumber;
            public int TotalFiles;
            public Int64 BytesUploaded;
            public Int64 TotalBytes;
            public int FileBytes;
            public double EstimatedSecondsRemaining;
            public double TotalSeconds;
        }
        /// <summary>
        /// Summary handed to OnFileUploaded once an upload has been joined; Bytes is the sum of the
        /// byte counts the server acknowledged for each chunk.
        /// </summary>
        public struct FileDetails
        {
            public string FileName;
            public Int64 Bytes;
        }
        public delegate void _OnStatus(Transfer.eStatus status, string message);
        public delegate void _OnChunkUploaded(ChunkDetails fd);
        public delegate void _OnChunkDownloaded(ChunkDetails fd);
        public delegate void _OnFileUploaded(FileDetails fd);
        public delegate void _OnFileDownloaded(FileDetails fd);
        public delegate void _OnError(string message);
        public delegate void _OnSuccess(string message);
        /// <summary>
        /// These are public delegate fields rather than events, so a caller assigns them with = and
        /// replaces any earlier handler; each one that is raised is null-checked first, so leaving
        /// one unassigned is allowed.
        /// </summary>
        public _OnSuccess OnSuccess;
        public _OnError OnError;
        public _OnStatus OnStatus;
        public _OnChunkUploaded OnChunkUploaded;
        public _OnFileUploaded OnFileUploaded;
        public _OnChunkDownloaded OnChunkDownloaded;
        public _OnFileDownloaded OnFileDownloaded;

        /// <summary>
        /// Stage reported through OnStatus: uploads go through Chunking, Uploading, Assembling,
        /// Moved and Ok, and downloads through Chunking, Downloading, Assembling and Ok.
        /// </summary>
        public enum eStatus
        {
            Chunking,
            Uploading,
            Downloading,
            Assembling,
            Moved,
            Ok
        }

        /// <summary>
        /// Sent as the first argument of every transfer SOAP call in this class.
        /// </summary>
        private const string ServiceKey = "YOUR-TRANSFER-SERVICE-KEY";

        /// <summary>
        /// Size of each chunk file SplitFile writes: 50 * 1024 = 51200 bytes, so a 120000-byte file
        /// becomes chunks of 51200, 51200 and 17600 bytes. Being static, it is shared by all
        /// instances.
        /// </summary>
        private static int _chunkSize = 50 * 1024; // in bytes
        /// <summary>
        /// Holds the server path returned by the server's JoinFiles after a successful upload; it
        /// stays empty until then.
        /// </summary>
        public string ServerFileAndPath = "";

        /// <summary>
        /// Downloads serverFileName from serverFolderName into localFolderName and returns true
        /// once the chunks are joined locally; failures before that point go to OnError and return
        /// false.
        /// </summary>
        public bool ReceiveFromServer(string serverFileName, string serverFolderName, string localFolderName)
        {
            bool result = false;
            // Both folders get a trailing backslash because they are later concatenated directly
            // with file names, e.g. C:\Out becomes C:\Out\ so the target is C:\Out\file.dat.
            localFolderName = localFolderName.EndsWith(@"\") ? localFolderName : localFolderName + @"\";
            serverFolderName = serverFolderName.EndsWith(@"\") ? serverFolderName : serverFolderName + @"\";
            using (Garrora.Soap.Transfer.Transfer transfer = new Garrora.Soap.Transfer.Transfer())
            {
                transfer.Url = TConst.TransferSoap.Url;
                string serverResult = "";
                OnStatus?.Invoke(eStatus.Chunking, string.Format("Server is chunking file"));
                long fullFileSize = 0;
                // The server splits the file and returns the names of its chunk files, fills
                // fullFileSize with the whole file's byte count and fills serverResult with a
                // message; an empty array is treated as failure and that message goes to OnError.
                string[] serverFiles = transfer.PrepareFile(ServiceKey, serverFileName, serverFolderName, ref fullFileSize, ref serverResult);
                if (serverFiles.Length == 0)
                {
                    OnError?.Invoke(serverResult);
                    return result;
                }
                long totalBytes = 0;
                int bytes = 0;
                double totalSeconds = 0;
                // Cleared so that an error reported from the fetch loop carries only the message
                // from the chunk calls.
                serverResult = "";
                try
                {
                    for (int fi = 0; fi < serverFiles.Length; fi++)
                    {
                        DateTime start = DateTime.Now;
                        // Each chunk arrives as a base64 string, is decoded and is written to the
                        // temp folder under its bare file name; a decode or write error abandons
                        // the whole download through the catch below.
                        var res = transfer.SendFile(ServiceKey, serverFiles[fi], ref serverResult);
                        var b64 = Convert.FromBase64String(res);
                        File.WriteAllBytes(Path.GetTempPath() + Path.GetFileName(serverFiles[fi]), b64);
                        bytes = b64.Length;
                        // The timing covers the SOAP call, the decode and the disk write, and it
                        // accumulates across chunks for the rate estimate.
                        var ts = DateTime.Now - start;
                        totalSeconds += ts.TotalSeconds;
                        totalBytes += bytes;
                        // Remaining time divides the full size by the average rate so far and
                        // subtracts the time already spent: with 1,000,000 total bytes and 200,000
                        // received in 4 seconds, the rate is 50,000 bytes/s, so 1,000,000 / 50,000
                        // - 4 = 16 seconds.
                        ChunkDetails fd = new ChunkDetails
                        {
                            FileName = serverFiles[fi],
                            RemoteFileName = serverFiles[fi],
                            FileNumber = (fi + 1),
                            TotalFiles = serverFiles.Count(),
                            BytesUploaded = totalBytes,
                            FileBytes = bytes,
                            TotalBytes = fullFileSize,
                            TotalSeconds = totalSeconds,
                            EstimatedSecondsRemaining = (double)fullFileSize / ((double)totalBytes / (double)totalSeconds) - totalSeconds
                        };
                        // Progress is raised only for chunks that carried data; an empty chunk is
                        // still written, counted and joined.
                        if (bytes > 0)
                        {
                            OnStatus?.Invoke(eStatus.Downloading, string.Format("File {0} recieved, {1} bytes.", serverFiles[fi], bytes));
                            OnChunkDownloaded?.Invoke(fd);
                        };
                    }
                }
                catch (Exception ex)
                {
                    // The server's last message is placed before the exception text, so the
                    // server-side reason is kept alongside the local failure.
                    OnError?.Invoke(serverResult + " " + ex.Message);
                    return result;
                }
                OnStatus?.Invoke(eStatus.Assembling, "Joining chunks");
                // Server chunk names are rewritten to the local temp paths they were saved under,
                // keeping the order PrepareFile returned, which is the order JoinFiles
                // concatenates them.
                for (int i = 0; i < serverFiles.Length; i++)
                {
                    serverFiles[i] = Path.GetTempPath() + Path.GetFileName(serverFiles[i]);
                }
                var chunks = new List<string>(serverFiles);
                // Writes localFolderName + serverFileName, overwriting any existing file, and
                // deletes the temp chunks afterwards because deleteOnSuccess is true.
                JoinFiles(localFolderName + serverFileName, chunks, true);
                result = true;
                // Paths are stripped back to bare file names, the form the server handed out,
                // before FileSent is told which chunks were fetched.
                for (int i = 0; i < serverFiles.Length; i++)
                {
                    serverFiles[i] = Path.GetFileName(serverFiles[i]);
                }
                // FileSent's outcome is not checked; the download already counts as successful at
                // this point.
                transfer.FileSent(ServiceKey, serverFiles, ref serverResult);
                // JoinFiles has already deleted the chunks, so this only acts on any that remain,
                // and deletion errors are ignored.
                foreach (string f in serverFiles)
                {
                    if (File.Exists(Path.GetTempPath() + f))
                    {
                        try
                        {
                            File.Delete(Path.GetTempPath() + f);
                        }
                        catch
                        {
                        }
                    }
                };
                if (result)
                {
                    OnStatus?.Invoke(eStatus.Ok, "File recieved");
                };
            }
            return result;
        }

        /// <summary>
        /// Sends a local file to the server in a folder
        /// </summary>
        /// <param name="localFileWithPath">Local file name and full path</param>
        /// <param name="serverFolderName">Folder name on the server</param>
        /// <returns>true if the file was sent okay</returns>
        public bool SendFileToServer(string localFileWithPath, string serverFolderName)
        {
            bool result = false;
            List<string> chunkFiles = new List<string>();
            string fn = Path.GetFileName(localFileWithPath);
            // A missing source is reported and returns false before any chunk file is created.
            if (!File.Exists(localFileWithPath))
            {
                OnError?.Invoke(@"Cannot file local file " + localFileWithPath);
                return result;
            }
            System.IO.FileInfo fi = new System.IO.FileInfo(localFileWithPath);
            // The file's full length becomes TotalBytes in the progress details; it is read before
            // splitting.
            long BytesSent = fi.Length;
            try
            {
                // Chunks go to the system temp folder; if splitting throws, the error is reported
                // and chunkFiles keeps its empty list.
                chunkFiles = SplitFile(localFileWithPath, Path.GetTempPath());
                OnStatus?.Invoke(eStatus.Chunking, string.Format("{0} chunk files created in {1}", chunkFiles.Count, Path.GetTempPath()));
            }
            catch (Exception ex)
            {
                OnError?.Invoke(ex.Message);
            }

            using (Garrora.Soap.Transfer.Transfer transfer = new Garrora.Soap.Transfer.Transfer())
            {
                transfer.Url = TConst.TransferSoap.Url;
                long totalBytes = 0;
                try
                {
                    double totalSeconds = 0;
                    for (int i = 0; i < chunkFiles.Count; i++)
                    {
                        // Each chunk is read whole and base64-encoded for the SOAP payload; a
                        // chunk that cannot be read yields an empty string.
                        string data = Transfer.FileToBase64String(chunkFiles[i]);
                        string serverResult = "";
                        DateTime start = DateTime.Now;
                        int res = 0;
                        try
                        {
                            // ReceiveFile returns the number of bytes the server stored and fills
                            // serverResult with its message. A SOAP exception is reported and
                            // leaves res at 0, and the loop continues with the next chunk.
                            res = transfer.ReceiveFile(ServiceKey, Path.GetFileName(chunkFiles[i]), data, ref serverResult);
                        }
                        catch (Exception ex)
                        {
                            OnError?.Invoke("Error in SOAP: " + ex.Message);
                        }
                        var ts = DateTime.Now - start;
                        totalSeconds += ts.TotalSeconds;
                        // totalBytes counts bytes the server acknowledged, not bytes sent, so a
                        // rejected chunk adds nothing to the total or to the later FileDetails.
                        totalBytes += res;
                        ChunkDetails fd = new ChunkDetails
                        {
                            FileName = chunkFiles[i],
                            RemoteFileName = (res > 0) ? serverResult : "",
                            FileNumber = (i + 1),
                            TotalFiles = chunkFiles.Count(),
                            BytesUploaded = totalBytes,
                            FileBytes = res,
                            TotalBytes = BytesSent,
                            TotalSeconds = totalSeconds,
                            EstimatedSecondsRemaining = (double)BytesSent / ((double)totalBytes / (double)totalSeconds) - totalSeconds
                        };
                        // A zero byte count is treated as a rejection and the server's message
                        // goes to OnError, but the upload goes on to the next chunk.
                        if (res > 0)
                        {
                            OnStatus?.Invoke(eStatus.Uploading, string.Format("File {0} recieved, {1} bytes. ({2})", chunkFiles[i], res, serverResult));
                            OnChunkUploaded?.Invoke(fd);
                        }
                        else
                            OnError?.Invoke(serverResult);
                    };
                }
                catch (Exception ex)
                {
                    OnError?.Invoke(ex.Message);
                };
                try
                {
                    // The server joins the chunks by their bare names in list order, which is
                    // SplitFile's numbering order _1, _2 and so on.
                    string[] ci = new string[chunkFiles.Count];
                    for (int i = 0; i < chunkFiles.Count; i++)
                        ci[i] = Path.GetFileName(chunkFiles[i]);
                    string JFResult = "";
                    // On success JFResult holds the assembled file's server path, which is kept in
                    // ServerFileAndPath; on failure it holds the reason, which is reported as a
                    // status rather than an error.
                    if (transfer.JoinFiles(ServiceKey, fn, ci, ref JFResult))
                    {
                        OnStatus?.Invoke(eStatus.Assembling, string.Format("Files assembled into {0}", JFResult));
                        ServerFileAndPath = JFResult;
                        result = true;
                    }
                    else
                        OnStatus?.Invoke(eStatus.Assembling, JFResult);
                }
                catch (Exception ex)
                {
                    OnError?.Invoke(ex.Message);
                }
                try
                {
                    string MovedResult = "";
                    // Moves the assembled file, named fn, into serverFolderName. This is attempted
                    // even when joining failed, and its outcome does not change the return value.
                    if (transfer.MoveFile(ServiceKey, fn, serverFolderName, ref MovedResult))
                    {
                        OnStatus?.Invoke(eStatus.Moved, MovedResult);
                    }
                    else
                        OnError?.Invoke(MovedResult);
                }
                catch (Exception ex)
                {
                    OnError?.Invoke(ex.Message);
                }
                // Success depends only on the join; OnFileUploaded receives the acknowledged byte
                // total together with the local file name.
                if (result)
                {
                    OnStatus?.Invoke(eStatus.Ok, "Transfer succeed");
                    if (OnFileUploaded != null)
                    {
                        FileDetails fd = new FileDetails { FileName = fn, Bytes = totalBytes };
                        OnFileUploaded.Invoke(fd);
                    };
                }
            }
            return result;
        }


        /// <summary>
        /// Splits a file into .Chunk files of 51200 bytes
        /// </summary>
        /// <param name="inputFile"></param>
        /// <param name="path"></param>
        /// <returns>A list of files which were created</returns>
        public static List<string> SplitFile(string inputFile, string path)
        {
            // The chunk size comes from the shared _chunkSize, while reads use a smaller
            // 20480-byte buffer.
            int FileSize = _chunkSize;
            var result = new List<string>();
            const int bufferSize = 20480;
            byte[] buffer = new byte[bufferSize];
            // A new GUID prefix keeps the chunk names of separate splits of the same file apart,
            // e.g. <guid>.report.pdf_1.Chunk, <guid>.report.pdf_2.Chunk.
            string Id = System.Guid.NewGuid().ToString() + ".";
            string FileName = Path.GetFileName(inputFile);
            string Location;

            using (Stream input = File.OpenRead(inputFile))
            {
                int index = 1;

                // A new chunk file is started only while unread bytes remain, so an empty input
                // produces an empty list, and a 102400-byte input produces exactly two chunks with
                // no trailing empty one.
                while (input.Position < input.Length)
                {
                    Location = path + "\\" + Id + FileName + "_" + index.ToString() + ".Chunk";
                    using (Stream output = File.Create(Location))
                    {
                        result.Add(Location);
                        int remaining = FileSize, bytesRead;
                        // Reads at most 20480 bytes at a time and never more than is left for this
                        // chunk: for 51200 bytes that is 20480, 20480, then 10240. A short read
                        // just loops again, and a read of 0 ends the chunk early at end of file.
                        while (remaining > 0 && (bytesRead = input.Read(buffer, 0, Math.Min(remaining, bufferSize))) > 0)
                        {
                            output.Write(buffer, 0, bytesRead);
                            remaining -= bytesRead;
                        }
                    }

                    index++;
                }
            }
            return result;
        }


        /// <summary>
        /// Appends everything left in source to destination in 20480-byte blocks and then closes
        /// source, so the caller hands over the input stream; destination stays open for further
        /// appends.
        /// </summary>
        private static void CopyStream(Stream destination, Stream source)
        {
            const int bufferSize = 20480;
            byte[] buffer = new byte[bufferSize];
            int bytesRead;
            while ((bytesRead = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                destination.Write(buffer, 0, bytesRead);
            }
            source.Close();
        }

        /// <summary>
        /// Creates or overwrites assembledFileName and appends each chunk in list order, with
        /// CopyStream closing each input. An exception while opening a chunk reaches the caller
        /// before any deletion. Chunk files are deleted only when deleteOnSuccess is set.
        /// </summary>
        public static bool JoinFiles(string assembledFileName, List<string> chunkFiles, bool deleteOnSuccess)
        {
            bool result = false;
            using (Stream output = File.Create(assembledFileName))
            {
                foreach (string f in chunkFiles)
                {
                    Stream input = File.Open(f, FileMode.Open);
                    CopyStream(output, input);
                }
                output.Close();
            }

            result = true;
            if (result && deleteOnSuccess)
            {
                foreach (string f in chunkFiles)
                {
                    File.Delete(f);
                }
            }
            return result;
        }

        /// <summary>
        /// Converts file to Base64 encoded string.
        /// </summary>
        /// <param name="filename">The filename of the file to be converted.</param>
        /// <returns>A base64 encoded string of the source file.</returns>
        public static string FileToBase64String(string filename)
        {
            FileStream fs;
            byte[] blob;
            string base64;

            try
            {
                // The whole file is loaded into one array and then encoded, so a 51200-byte chunk
                // becomes 68268 base64 characters, about a third larger.
                fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
                blob = new byte[fs.Length];
                fs.Read(blob, 0, (int)fs.Length);
                fs.Close();

            }
            catch (Exception exp)
            {
                // Open or read errors are written to the console and produce an empty string
                // instead of an exception.
                Console.WriteLine("{0}", exp.Message);

                return "";
            }

            try
            {
                base64 = Convert.ToBase64String(blob, 0, blob.Length);
            }
            catch (ArgumentNullException)
            {
                Console.WriteLine("Binary data array is null.");
                return "";
            }

            return base64;
        }

        /// <summary>
        /// Converts Base64 encoded string to file.
        /// </summary>
        /// <param name="filename">The destination filename.</param>
        /// <param name="base64">The source Base64 encoded string.</param>
        public static bool Base64StringToFile(string filename, string base64)
        {
            // Decoding happens before the file is opened, so malformed base64 throws
            // FormatException and creates no file. An IOException while creating the file returns
            // false, and FileMode.Create replaces any existing content.
            byte[] blob = System.Convert.FromBase64String(base64);

            Stream stream = null;

            try
            {
                stream = File.Open(filename, FileMode.Create);
            }
            catch (IOException)
            {
                return false;
            }

            stream.Write(blob, 0, blob.Length);
            stream.Close();

            return true;
        }
    }

    /// <summary>
    /// Sends usage metrics for some process to the server
    /// </summary>
    public class Metrics
    {
        /// <summary>
        /// Chooses which identifying fields accompany a metric; each value maps to a fixed argument
        /// pattern in Log's switch, and the unused fields are sent as empty strings.
        /// </summary>
        public enum eMetrics
        {
            CountOnly,
            Company,
            Version,
            CompanyAndVersion,
            CompanyMachineNameUserAndVersion
        }
        /// <summary>
        /// Fixed description strings for Log, so a feature reports under the same text wherever it
        /// is logged.
        /// </summary>
        public const string DevTest = "Dev.TEST";
        public const string MergeUnqueueAll = "Garrora4.Merge.Unqueue.All";
        public const string MergeUnqueueSelected = "Garrora4.Merge.Unqueue.Selected";
        public const string MergeDiffFormAccepted = "Garrora4.Merge.DiffForm.Accepted";
        public const string MergeDiffFormRejected = "Garrora4.Merge.DiffForm.Rejected";
        public const string QueuedJobDeleted = "Garrora4.TQueuedJobListControl.Delete";
        public const string ConsoleFormOpened = "Garrora4.TfrmConsole.Open";

        private const string AuditServiceKey = "YOUR-AUDIT-SERVICE-KEY";

        /// <summary>
        /// Sends formName as a remote debug entry only when form usage logging is enabled, and a
        /// failure reading the setting counts as disabled. An ID above zero is appended, e.g.
        /// "Orders" with ID 42 gives "Orders [ID:42]", while a null, zero or negative ID sends the
        /// bare name.
        /// </summary>
        public static void LogFormUsage(string formName, int? ID = null)
        {
            bool b = false;
            try {
                b = Settings.Metrics.FormUsageLogging;
            }
            catch { };
            if (b)
            {
                if (ID is null || ID <= 0)
                    TAudit.RemoteDebug(formName);
                else
                    TAudit.RemoteDebug(string.Format("{0} [ID:{1}]", formName, ID));
            };
        }

        /// <summary>
        /// Logs as Type.Method with count only; passing MethodBase.GetCurrentMethod() from inside
        /// Transfer.SplitFile gives "Transfer.SplitFile".
        /// </summary>
        public static void Log(MethodBase mb)
        {
            Log(mb.ReflectedType.Name + "." + mb.Name , eMetrics.CountOnly);
        }

        /// <summary>
        /// Logs the use of the feature
        /// </summary>
        /// <param name="description">A description of the metric</param>
        /// <param name="additional">Additional helpful information</param>
        public static void Log(string description, eMetrics additional = eMetrics.CountOnly, string stability = "")
        {
            try
            {
                // Nothing is sent when metrics are disabled. Exceptions from reading the setting
                // or starting the thread are swallowed, so Log does not throw to its caller.
                if (Settings.System.SendMetrics == false)
                    return;

                // Each metric gets its own background thread, so Log returns at once, and a call
                // still pending does not keep the process alive at exit.
                var T = new System.Threading.Thread(new ThreadStart(() =>
                {
                    using (var audit = new Garrora.Soap.Audit.Audit())
                    {
                        audit.Url = TConst.AuditSoap.Url;
                        // Passed unchanged as the last AddMetric3 argument in every case.
                        bool back = false;
                        try
                        {
                            string v = System.Windows.Forms.Application.ProductVersion;
                            // An empty stability defaults to Release; the lambda changes the
                            // captured parameter itself.
                            if (string.IsNullOrEmpty(stability))
                                stability = "Release";
                            // Each case fills only the AddMetric3 positions its enum value names,
                            // which are company, machine, user, version and stability, and sends
                            // empty strings for the rest. Any exception while building the
                            // arguments or making the call is swallowed inside the thread.
                            switch (additional)
                            {
                                case eMetrics.CountOnly:
                                    audit.AddMetric3(AuditServiceKey, description, "", "", "", "", "", back);
                                    break;
                                case eMetrics.Company:
                                    audit.AddMetric3(AuditServiceKey, description, Garrora.TContext.Current.ActivationInfo.CompanyName, "", "", "", "", back);
                                    break;
                                case eMetrics.Version:
                                    audit.AddMetric3(AuditServiceKey, description, "", "", "", v, stability, back);
                                    break;
                                case eMetrics.CompanyAndVersion:
                                    audit.AddMetric3(AuditServiceKey, description, Garrora.TContext.Current.ActivationInfo.CompanyName, "", "", v, stability, back);
                                    break;
                                case eMetrics.CompanyMachineNameUserAndVersion:
                                    audit.AddMetric3(AuditServiceKey, description, Garrora.TContext.Current.ActivationInfo.CompanyName, System.Environment.MachineName, System.Environment.UserName, v, stability, back);
                                    break;
                            }
                        }
                        catch
                        {
                        }
                    }
                }));
                T.IsBackground = true;
                T.Start();
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Class for getting windows service information
    /// </summary>
    public class ServiceInfo
    {
        /// <summary>
        /// Possible values of a Service
        /// </summary>
        public enum Status
        {
            /// <summary>
            /// Values 1 to 7 have the same numbers as ServiceControllerStatus, so ServiceStatus can
            /// cast directly; 0 stands for a service that was not found, and RunningLocally takes
            /// Running's value 4.
            /// </summary>
            NotInstalled = 0,
            Stopped = 1,
            StartPending = 2,
            StopPending = 3,
            RunningLocally = 4,
            ContinuePending = 5,
            PausePending = 6,
            Paused = 7
        }


        /// <summary>
        /// Service acts on Start and Stop; any other value leaves it returning false.
        /// </summary>
        public enum ServiceControl
        {
            Start = 0,
            Stop = 1,
            Restart = 2
        }


        /// <summary>
        /// serviceEXEs captures these names when the type initialises, so assigning a new
        /// ServiceName later does not change the dictionary's keys.
        /// </summary>
        public static string ServiceName = "GarroraConnect";
        public static string ServiceAgentName = "GarroraConnectAgent";

        /// <summary>
        /// Maps a service name to the executable that SericeLocation looks for when the service is
        /// not installed; a name missing from the map throws KeyNotFoundException there.
        /// </summary>
        private static Dictionary<string, string> serviceEXEs = new Dictionary<string, string>()
        {
            {ServiceName, "GarroraConnect.exe" },
            {ServiceAgentName, "GarroraConnectWatchDog.exe" }
        };


        public static string FriendlyName(string serviceName)
        {
            return serviceName;
        }


        /// <summary>
        /// returns the Service Startup-Up type
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        public static string GetStartUpType(string serviceName)
        {
            string type = "";
            // The service is matched by exact, case-sensitive name among the installed services;
            // when none matches, an empty string is returned without querying WMI.
            ServiceController service = ServiceController.GetServices().
                         FirstOrDefault(s => s.ServiceName == serviceName);

            if (service is object)
            {
                ManagementObject wmiService;
                // Reads WMI's Win32_Service StartMode, e.g. Auto, Manual or Disabled; only Auto,
                // compared case-insensitively, is rewritten as Automatic.
                wmiService = new ManagementObject("Win32_Service.Name='" + service.ServiceName + "'");
                wmiService.Get();
                type = wmiService["StartMode"].ToString();
                if (type.ToLower() == "auto")
                    type = "Automatic";
            };

            return type;
        }

        /// <summary>
        /// Compares the WMI logon account case-insensitively with LocalSystem; a missing service
        /// gives an empty string and therefore false.
        /// </summary>
        public static bool RunningAsLocalSystem(string serviceName)
        {
            return GetLogOnAs(serviceName).ToLower() == "localsystem";
        }

        public static string GetLogOnAs(string serviceName)
        {
            string login = "";
            ServiceController service = ServiceController.GetServices().
                         FirstOrDefault(s => s.ServiceName == serviceName);

            if (service is object)
            {
                ManagementObject wmiService;
                wmiService = new ManagementObject("Win32_Service.Name='" + service.ServiceName + "'");
                wmiService.Get();
                // StartName is the account the service runs under, as reported by WMI.
                login = wmiService["StartName"].ToString();
            };
            return login;
        }


        /// <summary>
        /// Returns true if the service is installed locally.
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns>true if installed locally</returns>
        public static bool ServiceInstalledLocally(string serviceName)
        {
            // A service counts as installed whenever ServiceStatus finds it by name.
            return ServiceStatus(serviceName) != Status.NotInstalled;
        }

        /// <summary>
        /// Returns the status of the service
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        public static Status ServiceStatus(string serviceName)
        {
            Status res = Status.NotInstalled;
            ServiceController service = ServiceController.GetServices().
                         FirstOrDefault(s => s.ServiceName == serviceName);
            // A found service's ServiceControllerStatus is cast straight to Status, which relies
            // on the matching numbers above.
            if (service != null)
                res = (Status)service.Status;
            return res;
        }

        /// <summary>
        /// Returns true if a Garrora4Connect service is running on the network
        /// </summary>
        public static bool ServiceRunningSomewhere()
        {
            // True whenever ServicePCName returns a non-empty name.
            return ServicePCName() != "";
        }
        /// <summary>
        /// returns the PC Name of the Garrora4Connect Service
        /// </summary>
        /// <returns></returns>
        public static string ServicePCName()
        {
            string res = "";
            Postman p = new Postman(false);
            // WhoIsPostmanPC is asked only when IsPostmanAServer reports true; otherwise the empty
            // result makes ServiceRunningSomewhere false.
            if (p.IsPostmanAServer())
                res = p.WhoIsPostmanPC();
            return res;
        }


        /// <summary>
        /// Start is issued only from Stopped or StopPending, and Stop only from Running. res
        /// becomes true when the command is issued without an exception, not when the new state is
        /// reached, since neither call waits. An unknown name throws when Status is read, outside
        /// the try blocks.
        /// </summary>
        public static bool Service(string serviceName, ServiceControl action)
        {
            bool res = false;
            ServiceController service = new ServiceController(serviceName);
            if (action == ServiceControl.Start)
                if (service.Status.Equals(ServiceControllerStatus.Stopped) ||
                    service.Status.Equals(ServiceControllerStatus.StopPending))
                    try
                    {
                        service.Start();
                        res = true;
                    }
                    catch (Exception) { }

            if (action == ServiceControl.Stop)
                if (service.Status.Equals(ServiceControllerStatus.Running))
                    try
                    {
                        service.Stop();
                        res = true;
                    }
                    catch (Exception) { };

            return res;
        }


        public static bool IsServiceCloned(string serviceName)
        {
            // Looks for clone.xml in the folder of the executable that SericeLocation finds.
            return File.Exists(Path.Combine(Path.GetDirectoryName(SericeLocation(serviceName)), "clone.xml"));
        }

        public static TimeSpan Uptime()
        {
            TimeSpan res;
            double minutes = 0;
            Postman p = new Postman(false);
            if (p.IsPostmanAServer())
                minutes = p.MinutesAsPostman(true);
            // The minutes reported while acting as server are converted, e.g. 90 gives 1:30:00;
            // when not a server the result is zero.
            res = TimeSpan.FromMinutes(minutes);
            return res;
        }



        public static bool IsConfigLocal()
        {
            string path = Core.CoreSettings.System.ConfigFile;
            // UNC paths such as \\server\share\config.xml count as not local. Otherwise the path's
            // drive root is matched case-insensitively against the machine's drives, any drive
            // type except Network counts as local, and a root that matches no drive gives false.
            if (new Uri(path).IsUnc)
                return false;
            DirectoryInfo di = new DirectoryInfo(path);
            foreach (var drive in DriveInfo.GetDrives())
            {
                if (String.Compare(di.Root.FullName, drive.Name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return drive.DriveType != DriveType.Network;
                }
            }
            return false;
        }



        public static string SericeLocation(string serviceName)
        {
            string result = "";
            // An installed service is located through WMI's PathName for the matching Name.
            // Otherwise each ServiceLocation entry is tried in order and the first folder holding
            // the mapped executable wins. The result is empty when nothing is found.
            if (ServiceInstalledLocally(serviceName))
            {
                ManagementObjectSearcher ff = new ManagementObjectSearcher("SELECT * FROM Win32_Service");
                foreach (ManagementObject service1 in ff.Get())
                {
                    string name = service1["Name"] as string;
                    if (name == serviceName)
                    {
                        // Quotes are stripped so that a quoted path such as "C:\App\svc.exe"
                        // becomes a plain file path.
                        result = (service1["PathName"] as string).Replace("\"", "");
                        break;
                    };
                };
            }
            else
            { // work-out where the requested service exe is...
                foreach (string l in ServiceLocation)
                {
                    string ll = l;
                    // A dot is replaced by the running assembly's folder, so "." becomes that
                    // folder and ".\Connect" becomes its Connect subfolder.
                    if (ll.Contains("."))
                        ll = ll.Replace(".", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
                    if (File.Exists(Path.Combine(ll, serviceEXEs[serviceName])))
                    {
                        result = Path.Combine(ll, serviceEXEs[serviceName]);
                        break;
                    };
                }
            };

            return result;
        }


        /// <summary>
        /// Search folders in priority order for executables of services that are not installed;
        /// being public and static, callers can change the list.
        /// </summary>
        public static List<string> ServiceLocation = new List<string>() { ".", ".\\Connect" };

        /// <summary>
        /// installs the Garrora4Connect server
        /// </summary>
        /// <param name="s">message result</param>
        /// <returns></returns>
        public static bool InstallService(string serviceName, ref string s)
        {
            // An already installed service returns true with a message rather than being
            // reinstalled; otherwise the result comes from runService.
            bool res = false;
            if (ServiceInstalledLocally(serviceName))
            {
                s = "Aleady installed";
                return true;
            }
            res = runService(serviceName, "-install");
            if (res == true)
                s = "Garrora Connect installed as a Windows service successfully";
            else
                s = "An error occured installing Garrora Connect as a Windows service";
            return res;
        }

        /// <summary>
        /// Uninstalls the Garrora4Connect server
        /// </summary>
        /// <param name="s">message result</param>
        /// <returns></returns>
        public static bool UninstallService(string serviceName, ref string s)
        {
            bool res = false;
            // A service that is not installed also returns true, with an explanatory message,
            // rather than running the uninstall.
            if (!ServiceInstalledLocally(serviceName))
            {
                s = "Cannot uninstall, it's not installed";
                return true;
            }

            res = runService(serviceName, "-uninstall");
            if (res == true)
                s = "Garrora Connect uninstalled successfully";
            else
                s = "An error occured uninstalling Garrora Connect";
            return res;
        }

        private static bool runService(string serviceName, string parameter)
        {
            bool res = false;
            // true only shows that the executable was found and RunElevated returned; the text
            // RunElevated puts in r is not consulted.
            string loc = SericeLocation(serviceName);
            if (File.Exists(loc))
            {
                string r = "";
                Utils.RunElevated(loc, parameter, ref r, false);
                res = true;
            };
            return res;
        }
    }
}
