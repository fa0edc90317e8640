/*
 * Keeps one Graph client per user and database in a process-wide cache and tracks background
 * cloud-storage uploads by key. GetClient builds a client on first use, ties its token cache to
 * MSGraphToken rows and starts a background job that logs each account's license SKUs.
 * RegisterCloudStorageUpload starts an upload, stores it under its key until it ends, and reports
 * failure or completion to registered listeners. Progress reaches listeners through the callback
 * from GetCloudStorageProgressAction. The listener list is copied under a lock before each
 * notification, so callbacks run without the lock held.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Graph;
using Microsoft.Identity.Client;
using Garrora.Data;

namespace Garrora.MSGraph {
    public static class MSGraphManager {
        /// <summary>
        /// The UserID under which the shared account's token cache is stored in MSGraphToken.
        /// </summary>
        public static readonly int SHARED_USER_ID = 0;
        public static readonly int DAYS_TO_KEEP_ARCHIVED_CALENDAR_UPLOADS = 7;

        public static string LogAllAuditTextFile = "";
        internal const bool BYPASS_TBASE = true;
        /// <summary>
        /// Set once by Initialize; GetClient calls Initialize itself when needed.
        /// </summary>
        private static bool _isInitialized = false;

        private static readonly int _dummyUserID = -1;
        /// <summary>
        /// One lock shared by every client and user, so all token-row reads and writes in
        /// SetupClientTokenCache run one at a time.
        /// </summary>
        private static readonly object TokenLock = new object();

        /// <summary>
        /// Keyed by user ID plus the connection details, so the same user on two databases gets two
        /// clients.
        /// </summary>
        private static ConcurrentDictionary<string, MSGraphClient> _clients;

        public class CloudStorageTaskDetails {
            public MSGraphClient Client { get; set; }
            public CloudStoragePermissions Permissions { get; set; }
            public IAccount Account { get; set; }
            public Drive Drive { get; set; }
            public DriveItem Folder { get; set; }
            public string Filename { get; set; }

            public string ParentDatabaseTable { get; set; }
            public int? ParentDatabaseID { get; set; }
            public int? UploadId { get; internal set; }
            public bool IsConversion { get; set; }
            public Data.TDocument.eCloudStorageOrigin ConversionNewOrigin { get; set; }
        }

        /// <summary>
        /// Uploads in flight, by caller key. An entry is removed when its task finishes, and
        /// registering the same key again replaces the stored task.
        /// </summary>
        private static ConcurrentDictionary<string, (Task task, CloudStorageTaskDetails details)> _cloudStorageUploadTasks = new ConcurrentDictionary<string, (Task task, CloudStorageTaskDetails details)>();
        private static List<IMSGraphTaskListener> _cloudStorageListeners = new List<IMSGraphTaskListener>();

        public static void Initialize() {
            if (!_isInitialized) {
                _clients = new ConcurrentDictionary<string, MSGraphClient>();
                _isInitialized = true;
            }
        }

        public static void AddCloudStorageListener(IMSGraphTaskListener listener) {
            lock(_cloudStorageListeners) {
                _cloudStorageListeners.Add(listener);
            }
        }

        public static void CancelCloudStorageListener(IMSGraphTaskListener listener) {
            lock(_cloudStorageListeners) {
                _cloudStorageListeners.Remove(listener);
            }
        }

        public static void RegisterCloudStorageUpload(string key, Func<Task<Tuple<string, string>>> taskFunction, CloudStorageTaskDetails details) {
            // Any exception from the upload becomes a failure notification and a null result, so
            // the returned task does not fault and the continuation can read Result.
            Func<Task<Tuple<string, string>>> wrapper = async () => {
                try {
                    return await taskFunction();
                } catch(Exception ex) {
                    NotifyListenersMSGraphUploadFailed(key, ex, details);
                    return null;
                }
            };

            // Calling the async wrapper starts the upload at once; it runs up to its first await
            // before the entry is stored below.
            Task<Tuple<string, string>> actualTask = wrapper();

            _cloudStorageUploadTasks.AddOrUpdate(key, (task) => (actualTask, details), (a, Task) => (actualTask, details));
            // Runs once the task ends, even if it already has. The entry is removed, and only a
            // non-null result, meaning a run that did not fail, is reported as completed.
            actualTask.ContinueWith((cloudTask) => {
                RemoveStorageUploadTaskFromQueue(key);
                if(cloudTask.Result != null) {
                    NotifyListenersMSGraphUploadCompleted(key, cloudTask.Result, details);
                }
                return cloudTask.Result;
            });
        }

        public static void NotifyListenersMSGraphUploadCompleted(string key, Tuple<string, string> result, CloudStorageTaskDetails details) {
            List<IMSGraphTaskListener> copiedListeners;
            lock(_cloudStorageListeners) {
                copiedListeners = new List<IMSGraphTaskListener>();
                copiedListeners.AddRange(_cloudStorageListeners);
            }
            // Listeners are called outside the lock, so one may add or remove listeners from its
            // callback. An exception from one listener stops the remaining ones from being called.
            foreach(var listener in copiedListeners) {
                listener.MSGraphUploadCompleted(key, result, details);
            }
        }

        public static void NotifyListenersMSGraphUploadFailed(string key, Exception ex, CloudStorageTaskDetails details) {
            List<IMSGraphTaskListener> copiedListeners;
            lock(_cloudStorageListeners) {
                copiedListeners = new List<IMSGraphTaskListener>();
                copiedListeners.AddRange(_cloudStorageListeners);
            }
            foreach(var listener in copiedListeners) {
                listener.MSGraphUploadFailed(key, ex, details);
            }
        }

        public static void RemoveStorageUploadTaskFromQueue(string key) {
            _cloudStorageUploadTasks.TryRemove(key, out _);
        }

        public static Action<int, bool> GetCloudStorageProgressAction(string key) {
            // Each call of the returned action copies the listener list afresh, so listeners added
            // after the action was created still get progress.
            return (int progressAmount, bool complete) => {
                List<IMSGraphTaskListener> copiedListeners;
                lock(_cloudStorageListeners) {
                    copiedListeners = new List<IMSGraphTaskListener>();
                    copiedListeners.AddRange(_cloudStorageListeners);
                }
                foreach(var listener in copiedListeners) {
                    listener.MSGraphUploadProgressed(key, progressAmount, complete);
                }
            };
        }

        public static bool CloudStorageTaskInProgress(string key) {
            bool found = _cloudStorageUploadTasks.TryGetValue(key, out (Task, CloudStorageTaskDetails) taskTuple);
            // A finished task whose continuation has not yet removed it counts as not in progress.
            return found && !taskTuple.Item1.IsCompleted;
        }

        public static bool CloudStorageTaskInProgress() {
            var incompleteTasks = _cloudStorageUploadTasks.FirstOrDefault(x => !x.Value.Item1.IsCompleted);
            // With no unfinished entry, FirstOrDefault returns a default pair whose Key is null.
            return incompleteTasks.Key != null;
        }
        public static MSGraphClient GetClient(int userID, TContext.TContextInfo context) {
            if(!_isInitialized) {
                Initialize();
            }

            // For example, user 5 gives "5|spec|server|instance|db", built from the connection
            // spec, server, instance and database name.
            string key = $"{userID}|{context.DbConfig.CurrentConnectionSpec}|{context.DbConfig.Server}|{context.DbConfig.Instance}|{context.DbConfig.DbName}";

            // ConcurrentDictionary can run this factory more than once for the same key when calls
            // race, though only one result is stored.
            var client = _clients.GetOrAdd(key, (k) => {
                var newClient = new MSGraphClient(MSGraphClient.StandardScopes, userID, context);

                // The token cache callbacks are installed before the accounts are read, and
                // GetAccounts is waited on synchronously inside the factory.
                SetupClientTokenCache(newClient, userID);

                var accounts = newClient.GetAccounts().GetAwaiter().GetResult();
                // The license lookup runs on a started task that GetClient does not wait for. A
                // failure for one account is written to the console and the loop moves on.
                Task t = new Task(() => {
                    foreach(var account in accounts) {
                        try {
                            var list = newClient.GetLicenseDetailsAsync(account).GetAwaiter().GetResult();
                            if(list.Count == 0) {
                                Metrics.Log("SKU (none)", Metrics.eMetrics.Company, "");
                                Console.WriteLine("MSGraph account "+account.Username+" SKU (none)");
                            } else {
                                foreach(var item in list) {
                                    Metrics.Log("SKU "+item.SkuPartNumber, Metrics.eMetrics.Company, "");
                                    Console.WriteLine("MSGraph account "+account.Username+" SKU "+item.SkuPartNumber);
                                }
                            }
                        } catch(Exception) {
                            Console.WriteLine("MSGraph account "+account.Username+" SKU (error retrieving license)");
                        }
                    }
                });

                t.Start();

                return newClient;
            });

            // Settings are reloaded on every call, including for a cached client.
            client.LoadSettings(context.DbConfig);

            return client;
        }

        /// <summary>
        /// Installs four callbacks, first for the user cache and then for the shared cache. In each
        /// pair, the first loads the stored MSGraphToken row into the cache, replacing its
        /// contents. The second saves the cache back only when its state has changed, creating the
        /// row if none exists. The shared pair uses SHARED_USER_ID in place of userID.
        /// </summary>
        private static void SetupClientTokenCache(MSGraphClient client, int userID) {
            client.SetTokenCacheDelegates(
                // user token cache
                (TokenCacheNotificationArgs args) => {
                    lock(TokenLock) {
                        var tokens = DBHelper.MSGraphDBHelper.GetList<DBHelper.MSGraphTokenModel>(client.Context.DbConfig, Sql.Format(client.Context.DbConfig, "select * from [MSGraphToken] where [UserID]={0} {!dad}", userID));
                        if(tokens.Count > 0) {
                            // With no stored row the cache is left untouched.
                            args.TokenCache.DeserializeMsalV3(tokens[0].TokenData, shouldClearExistingCache: true);
                        }
                    }
                },
                (TokenCacheNotificationArgs args) => {
                    if(args.HasStateChanged) {
                        lock(TokenLock) {
                            var tokens = DBHelper.MSGraphDBHelper.GetList<DBHelper.MSGraphTokenModel>(client.Context.DbConfig, Sql.Format(client.Context.DbConfig, "select * from [MSGraphToken] where [UserID]={0} {!dad}", userID));
                            if(tokens.Count == 0) {
                                TMSGraphToken token = new TMSGraphToken();
                                // A new token is created with Add, given its user and data, and
                                // then saved with Update.
                                token.Add();
                                token.UserID = userID;
                                token.TokenData = args.TokenCache.SerializeMsalV3();
                                token.Update();
                            } else {
                                tokens[0].TokenData = args.TokenCache.SerializeMsalV3();
                                tokens[0].Update(client.Context.DbConfig, client.Context.ActivationInfo, client.Context.UserInfo);
                            }
                        }
                    }
                },
                // shared user token cache
                (TokenCacheNotificationArgs args) => {
                    lock(TokenLock) {
                        var tokens = DBHelper.MSGraphDBHelper.GetList<DBHelper.MSGraphTokenModel>(client.Context.DbConfig, Sql.Format(client.Context.DbConfig, "select * from [MSGraphToken] where [UserID]={0} {!dad}", SHARED_USER_ID));
                        if(tokens.Count > 0) {
                            args.TokenCache.DeserializeMsalV3(tokens[0].TokenData, shouldClearExistingCache: true);
                        }
                    }
                },
                (TokenCacheNotificationArgs args) => {
                    if(args.HasStateChanged) {
                        lock(TokenLock) {
                            var tokens = DBHelper.MSGraphDBHelper.GetList<DBHelper.MSGraphTokenModel>(client.Context.DbConfig, Sql.Format(client.Context.DbConfig, "select * from [MSGraphToken] where [UserID]={0} {!dad}", SHARED_USER_ID));
                            if(tokens.Count == 0) {
                                TMSGraphToken token = new TMSGraphToken();
                                token.Add();
                                token.UserID = SHARED_USER_ID;
                                token.TokenData = args.TokenCache.SerializeMsalV3();
                                token.Update();
                            } else {
                                tokens[0].TokenData = args.TokenCache.SerializeMsalV3();
                                tokens[0].Update(client.Context.DbConfig, client.Context.ActivationInfo, client.Context.UserInfo);
                            }
                        }
                    }
                });
        }

        public enum CloudStoragePermissions {
            MatchDestinationFolder,
            CompanyReadAndEdit
        }
    }

}
