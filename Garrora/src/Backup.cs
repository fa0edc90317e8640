/*
 * Backs up the application's database into a local folder, keeps only a set number of local
 * copies, and sends that folder's files, zipped and encrypted, to a remote transfer service over
 * SOAP, recording every job and file in the local client-backup-job tables. DoBackupIfRequired
 * drives the cycle: it holds a shared lock, decides from settings and the server's ASAP flag
 * whether to run BackupDatabase, and may start a threaded transfer (StartBackupSameThread, then
 * TransferFolder, then UploadSingleFile per file) that releases the lock from its completion
 * callback. Progress is reported through OnStatus using eCurrentAction values, with a cChunkInfo
 * or cFileInfo payload where one applies. The static OffLine flag and the cached client ID are
 * shared across all instances, and once OffLine is set most remote calls return at once. The
 * restore paths (RestoreDatabase, FlexibleRestore and CreateNoDocsBackup) reuse the same backup
 * routine and a raised SQL Server connection.
 */
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Remoting.Messaging;
using System.Security.Cryptography;
using System.Threading;
using System.Web.Services.Protocols;
using System.Windows.Forms;
using Garrora.Data;
using Garrora.Utilities;
using Core;
using Core.Exceptions;

namespace Garrora
{
	public class Backup
	{
		/// <summary>
		/// Convenience overload for actions that carry no payload; it forwards a null object to the
		/// two-argument form.
		/// </summary>
		private void _onStatus(Backup.eCurrentAction currentAction)
		{
			this._onStatus(currentAction, null);
		}

		/// <summary>
		/// Raises OnStatus only when a handler is attached. The handler runs on the caller's
		/// thread, and during a threaded backup or transfer that is the thread-pool thread started
		/// by BeginInvoke, not the UI thread.
		/// </summary>
		private void _onStatus(Backup.eCurrentAction currentAction, object o)
		{
			if (this.OnStatus != null)
			{
				this.OnStatus(currentAction, o);
			}
		}

		/// <summary>
		/// Converts the transfer layer's chunk progress into a cChunkInfo and raises ChunkUploaded.
		/// ChunksSent takes the file number and ChunksTotal the total file count from ChunkDetails.
		/// </summary>
		private void transferChunkUploaded(Transfer.ChunkDetails fd)
		{
			Backup.cChunkInfo ciU = new Backup.cChunkInfo();
			ciU.ChunkFileName = fd.FileName;
			ciU.BytesSent = fd.BytesUploaded;
			ciU.BytesTotal = fd.TotalBytes;
			ciU.ChunksSent = fd.FileNumber;
			ciU.ChunksTotal = fd.TotalFiles;
			ciU.EstimatedSecondsRemaining = fd.EstimatedSecondsRemaining;
			ciU.TotalSeconds = fd.TotalSeconds;
			this._onStatus(Backup.eCurrentAction.ChunkUploaded, ciU);
		}

		/// <summary>
		/// Same mapping as the upload handler, but raises ChunkDownloaded. The BytesUploaded field
		/// of ChunkDetails supplies the bytes received so far.
		/// </summary>
		private void transferChunkDownloaded(Transfer.ChunkDetails fd)
		{
			Backup.cChunkInfo ciD = new Backup.cChunkInfo();
			ciD.ChunkFileName = fd.FileName;
			ciD.BytesSent = fd.BytesUploaded;
			ciD.BytesTotal = fd.TotalBytes;
			ciD.ChunksSent = fd.FileNumber;
			ciD.ChunksTotal = fd.TotalFiles;
			ciD.EstimatedSecondsRemaining = fd.EstimatedSecondsRemaining;
			ciD.TotalSeconds = fd.TotalSeconds;
			this._onStatus(Backup.eCurrentAction.ChunkDownloaded, ciD);
		}

		/// <summary>
		/// Runs BackupDatabase on a thread-pool thread through the delegate's BeginInvoke and
		/// returns at once. AfterBackup runs when the backup finishes and calls the stored
		/// callback. The ID returned by BackupDatabase is not read here, so callers inspect
		/// BackupResult and BackupFile.
		/// </summary>
		public void StartThreadedBackup(Backup.AfterBackupDel after)
		{
			this._afterBackup = after;
			new Backup.DelStartBackup(this.BackupDatabase).BeginInvoke(new AsyncCallback(this.AfterBackup), "");
		}

		/// <summary>
		/// Starts a transfer on a thread-pool thread when the remote database answers and a backup
		/// is requested, due or forced, and returns the next due time. It returns DateTime.MinValue
		/// when the remote check fails, and the server's due date (or a year ahead if the second
		/// check fails) once a transfer starts. Otherwise it returns now plus
		/// MinutesBetweenDataTransfers: with 60 minutes at 10:00 that is 11:00.
		/// </summary>
		public DateTime StartThreadedTransfer(bool force, Server.BackupLabelDelegate backupLabelDel, Backup.AfterTransferDel after)
		{
			this._onStatus(Backup.eCurrentAction.InitalizingTransfer);
			this._afterTransfer = after;
			// The upload source is the "to server" location, which may differ from the folder
			// where local backups are written.
			string folder = Core.cUtils.ToPath(Settings.Backup.BackupToServerLocation, ((Func<string, string>)Backup.GetBackUpPath));
			DateTime nextBackupDue = DateTime.Now.Add(new TimeSpan(0, Settings.Backup.MinutesBetweenDataTransfers, 0));
			if (this.ChkServerDatabase())
			{
				if (this.IsBackupRequested() || this.IsBackupDue() || force)
				{
					TAudit.Write(TConst.AuditType.Backup, "Transfer started from " + folder);
					// Set before the asynchronous call so DoBackupIfRequired sees true right after
					// this method returns and leaves the lock to the transfer's completion
					// callback.
					this._transferStarted = true;
					// StartBackupSameThread does the upload on a thread-pool thread. AfterTransfer
					// then calls the stored callback, which DoBackupIfRequired sets to
					// ReleaseBackupLock.
					new Backup.DelStartTransfer(this.StartBackupSameThread).BeginInvoke(folder, force, nextBackupDue, backupLabelDel, new AsyncCallback(this.AfterTransfer), "");
					// Placeholder that stays in force if the second remote check fails.
					nextBackupDue = DateTime.Now.AddYears(1);
					if (this.ChkServerDatabase())
					{
						nextBackupDue = this.GetNextBackupDueDate();
					}
				}
			}
			else
			{
				TAudit.Write(TConst.eAuditLevel.Warning, TConst.AuditType.Backup, "Check remote database failed [StartBackupTransfer]");
				// MinValue tells the caller that the remote check failed.
				nextBackupDue = DateTime.MinValue;
			}
			return nextBackupDue;
		}

		/// <summary>
		/// Builds an 8-character key. For each character one of three classes is chosen with equal
		/// chance: upper-case letter, lower-case letter or digit. A random offset inside that class
		/// then picks the character. Example: class 0 with offset 2 gives character code 65 + 2,
		/// which is 'C'. Because the class is chosen first, each digit is more likely than each
		/// letter.
		/// </summary>
		public static string CreateRandomCryptKey()
		{
			string key = "";
			using (RandomNumberGenerator Rnd = RandomNumberGenerator.Create())
			{
				// Runs from 0 to 7 inclusive, which gives 8 characters.
				for (int noChar = 0; noChar <= 7; noChar++)
				{
					switch (Backup.nextRandom(Rnd, 3))
					{
						case 0:
							key += Strings.Chr(65 + Backup.nextRandom(Rnd, 26));
							break;
						case 1:
							key += Strings.Chr(97 + Backup.nextRandom(Rnd, 26));
							break;
						case 2:
							key += Strings.Chr(48 + Backup.nextRandom(Rnd, 10));
							break;
					}
				}
			}
			return key;
		}

		/// <summary>
		/// Reads four random bytes as an unsigned integer and takes the remainder, so the result
		/// lies in 0 to maxValue - 1. A maxValue of zero would throw DivideByZeroException.
		/// </summary>
		private static int nextRandom(RandomNumberGenerator rng, int maxValue)
		{
			byte[] buffer = new byte[4];
			rng.GetBytes(buffer);
			return (int)(BitConverter.ToUInt32(buffer, 0) % (uint)maxValue);
		}

		/// <summary>
		/// Tries to take the BACKUP / TRANSFER-LOCK global setting as a lock so that only one
		/// backup task runs at a time. A DbException from the settings store counts as failing to
		/// get the lock, so the caller skips the whole cycle.
		/// </summary>
		public static bool GetBackupLock()
		{
			bool Result;
			try
			{
				TGlobalSetting lock1 = new TGlobalSetting("BACKUP", "TRANSFER-LOCK", true, "LOCK", Backup.Transfer_Lock_Desc);
				lock1.UseObjectGUIDForLock();
				Result = lock1.Lock(false);
			}
			catch (Core.Exceptions.DbException)
			{
				Result = false;
			}
			return Result;
		}

		/// <summary>
		/// Builds the same setting key and unlocks it. This is called either from
		/// DoBackupIfRequired's finally block or, once a threaded transfer has started, from that
		/// transfer's completion callback.
		/// </summary>
		public static void ReleaseBackupLock()
		{
			TGlobalSetting lock1 = new TGlobalSetting("BACKUP", "TRANSFER-LOCK", true, "LOCK", Backup.Transfer_Lock_Desc);
			lock1.Unlock(true);
		}

		/// <summary>
		/// True only when a fixed backup time is enabled and set, a last backup time is known, that
		/// last backup was before today's scheduled time, and the current time is past it. Example:
		/// with a 22:00 setting, a last backup yesterday at 22:05 and the time now 22:30, it
		/// returns true; at 21:00 it returns false. With no last backup recorded it returns false.
		/// An unparseable setting makes DateTime.Parse throw.
		/// </summary>
		public static bool BackupRequiredByDirectTime()
		{
			bool Result = false;
			if (Settings.Backup.UseBackupTime && !string.IsNullOrEmpty(Settings.Backup.BackupTime))
			{
				// Builds today's scheduled time from today's date and the time of day held in the
				// setting.
				DateTime backupTodayAt = DateTime.Today.Add(DateTime.Parse(Settings.Backup.BackupTime).TimeOfDay);
				DateTime? lastDatabaseBackup = Settings.Backup.LastDatabaseBackup;
				if (lastDatabaseBackup.HasValue && lastDatabaseBackup.Value < backupTodayAt && DateTime.Now > backupTodayAt)
				{
					Result = true;
				}
			}
			return Result;
		}

		/// <summary>
		/// Runs one scheduling pass. SOAP connections and offline sessions only update the label.
		/// Otherwise, under the backup lock, it decides whether a database backup is needed, runs
		/// it, and then decides whether to start a threaded transfer. backupLabelDel may be null.
		/// interactive controls whether a failed backup shows a message box.
		/// </summary>
		public static void DoBackupIfRequired(Server.BackupLabelDelegate backupLabelDel, bool interactive)
		{
			bool BackupRequired = false;
			DateTime NextDue = DateTime.Now.AddYears(1);
			DateTime.Now.AddYears(1);
			// A database backup is refused over a SOAP connection, and the method returns before
			// taking the lock.
			if (TContext.Current.DbConfig.TransportProtocol == eTransportProtocol.Soap)
			{
				if (backupLabelDel != null)
				{
					backupLabelDel("Cannot do a database backup over a SOAP connection");
				}
				return;
			}
			if (Backup.OffLine)
			{
				if (backupLabelDel != null)
				{
					backupLabelDel("Backups switched off during this session");
				}
				return;
			}
			bool TransferRequired = false;
			// Asks the server whether an immediate backup was requested. A positive answer always
			// asks for a transfer, and asks for a database backup too only when
			// ASAPCheckIncludesBackup is set.
			if (Settings.Backup.CheckServerForASAPBackups)
			{
				TransferRequired = Backup._ASAP();
			}
			else
			{
				TransferRequired = false;
			}
			bool asapBackup = TransferRequired && Settings.Backup.ASAPCheckIncludesBackup;
			try
			{
				// Only one backup or transfer cycle runs at a time. The lock is released in the
				// finally block, unless a threaded transfer was started below: that transfer holds
				// it until it finishes and then releases it.
				if (Backup.GetBackupLock())
				{
					bool transferStarted = false;
					try
					{
						Backup backup = new Backup();
						// The database backup step runs only when automatic backups are on or an
						// ASAP request includes a backup. A transfer can still follow even when
						// this step is skipped.
						if (Settings.Backup.AutomaticDatabaseBackups || asapBackup)
						{
							BackupRequired = false;
							if (asapBackup)
							{
								BackupRequired = true;
							}
							else
							{
								// On the first pass with no due date stored, the method schedules
								// one interval ahead and leaves NextDue a year away. As a result
								// only the fixed-time rule can start a backup on that pass.
								if (Settings.Backup.NextDatabaseBackupDue == null)
								{
									DateTime now = DateTime.Now;
									Settings.Backup.NextDatabaseBackupDue = new DateTime?(now.AddMinutes((double)Settings.Backup.MinutesBetweenDatabaseBackups));
								}
								else
								{
									NextDue = Settings.Backup.NextDatabaseBackupDue.Value;
								}
								if (NextDue < DateTime.Now)
								{
									BackupRequired = true;
								}
								else if (Backup.BackupRequiredByDirectTime())
								{
									BackupRequired = true;
								}
							}
							int MinutesToWaitAfterFailure = Settings.Backup.MinutesToWaitAfterFailure;
							// Failure back-off: after a failed backup, no backup runs until
							// MinutesToWaitAfterFailure has passed, and this holds for ASAP
							// requests as well. Example: a failure at 10:00 with a 30-minute wait
							// blocks backups until 10:30.
							if (Settings.Backup.LastBackupFailure != null && Settings.Backup.LastBackupFailure.Value.AddMinutes((double)Settings.Backup.MinutesToWaitAfterFailure) > DateTime.Now)
							{
								BackupRequired = false;
							}
							if (BackupRequired)
							{
								TAudit.Write(TConst.AuditType.Backup, "Datbase backup to " + Core.cUtils.ToPath(Settings.Backup.BackupLocation, Backup.GetBackUpPath) + " starting");
								if (backupLabelDel != null)
								{
									backupLabelDel("Database backup running");
								}
								// Returns the ID of the recorded backup file item, or 0 when the
								// backup failed.
								int dbBackupID = backup.BackupDatabase();
								if (backup.BackupResult != Backup.eBackupResult.Okay)
								{
									// Records the failure time that drives the back-off check
									// above on later passes.
									Settings.Backup.LastBackupFailure = new DateTime?(DateTime.Now);
									if (interactive)
									{
										backup.ShowBackupError();
									}
								}
								TAudit.Write(TConst.AuditType.Backup, string.Format("Backup finished. Status: {0}", backup.BackupResult));
								// A transfer is added after a successful backup only when
								// AlwaysTransferAfterBackup is set and the server reports that
								// this client may back up.
								if (dbBackupID > 0)
								{
									if (Settings.Backup.AlwaysTransferAfterBackup && Backup.AllowTransfers())
									{
										TransferRequired = true;
									}
								}
							}
						}
						// The transfer needs the "to server" folder to exist. If it is missing,
						// the attempt is audited and the lock is released in the finally block.
						if (TransferRequired || Settings.Backup.AutomaticTransfers)
						{
							if (Directory.Exists(Core.cUtils.ToPath(Settings.Backup.BackupToServerLocation, Backup.GetBackUpPath)))
							{
								// force is false, so the transfer starts only if the server says a
								// backup is requested or due. ReleaseBackupLock becomes the
								// completion callback.
								backup.StartThreadedTransfer(false, backupLabelDel, Backup.ReleaseBackupLock);
								// True only when the asynchronous transfer was actually started.
								// In that case lock ownership passes to that thread.
								transferStarted = backup._transferStarted;
							}
							else
							{
								TAudit.Write(TConst.eAuditLevel.Warning, TConst.AuditType.Backup, "Transfer failed, could not find [" + Core.cUtils.ToPath(Settings.Backup.BackupToServerLocation, Backup.GetBackUpPath) + "]");
							}
						}
						// Clears the label once the pass is done.
						string text2 = "";
						if (backupLabelDel != null)
						{
							backupLabelDel(text2);
						}
					}
					finally
					{
						// Releases the lock here unless a running transfer now owns it.
						if (!transferStarted)
						{
							Backup.ReleaseBackupLock();
						}
					}
				}
			}
			catch (WebException)
			{
				// Only a WebException is turned into a label message. Any other exception
				// propagates after the finally block above has handled the lock.
				if (backupLabelDel != null)
				{
					backupLabelDel("Cannot connect to backup server");
				}
			}
		}

		/// <summary>
		/// Reports whether this machine can reach the database files directly. Access always can.
		/// SQL Server can only when this machine's name matches the configured server name,
		/// ignoring case: "PC1" matches "pc1", but a server name that includes an instance after a
		/// backslash never matches.
		/// </summary>
		public static bool CanISeeDatabaseFiles()
		{
			bool Result = false;
			TUserInfo ui = new TUserInfo();
			if (TContext.Current.DbConfig.DatabaseType == eDatabaseType.Access)
			{
				Result = true;
			}
			else if (TContext.Current.DbConfig.DatabaseType == eDatabaseType.SQLServer)
			{
				Result = (ui.MachineName.ToLower() == TContext.Current.DbConfig.Server.ToLower());
			}
			else
			{
				Result = false;
			}
			return Result;
		}

		public void ShowBackupError()
		{
			this.ShowBackupError(Settings.Backup.BackupLocation);
		}

		/// <summary>
		/// Shows a message box only for a cannot-save result or an Unknown result. Okay and
		/// InvalidFolder leave the message empty, so nothing is shown. The cannot-save text names
		/// the database server because the SQL backup writes the file on that server.
		/// </summary>
		public void ShowBackupError(string backupLocation)
		{
			string sMessage = "";
			Backup.eBackupResult backupResult = this.BackupResult;
			if (backupResult != Backup.eBackupResult.Unknown)
			{
				if (backupResult == Backup.eBackupResult.DBCannotSaveBackupFileToSpecifiedLocation)
				{
					string folder = Core.cUtils.ToPath(backupLocation, Backup.GetBackUpPath);
					string dbServer = TContext.Current.DbConfig.Server;
					int m = Settings.Backup.MinutesToWaitAfterFailure;
					sMessage = string.Format("The Database server, {0} was unable to save the backup to the path {1}.\n\r\n\rThe path must be valid on the Database server.\n\r\n\rBackups will not be attempted for the next {2} minutes", dbServer, folder, m);
				}
			}
			else
			{
				sMessage = string.Format("The backup failed for an unknown reason.\n\r\n\rThe path may not be valid.");
			}
			if (sMessage != "")
			{
				MessageBox.Show(sMessage, "Backup Error");
			}
		}

		/// <summary>
		/// Backs up to the configured BackupLocation.
		/// </summary>
		public int BackupDatabase()
		{
			return this.BackupDatabase(Settings.Backup.BackupLocation);
		}

		/// <summary>
		/// Used as the expansion callback passed to cUtils.ToPath. Only values that start with
		/// %GARRORA% are expanded, and any other value yields an empty string. For the Fresh
		/// flavour the marker is replaced by the local config directory and the result is
		/// normalised; for example "%GARRORA%\Backups" with directory "C:\App" becomes
		/// "C:\App\Backups". Other flavours hand the path back to ToPath with no callback.
		/// </summary>
		public static string GetBackUpPath(string path)
		{
			// Only paths starting with %GARRORA% are expanded. Any other value gives an empty
			// string.
			if (path.StartsWith("%GARRORA%"))
			{
				if (TContext.Current.ApplicationFlavour.Major == Core.eMajorFlavour.Fresh)
				{
					return System.IO.Path.GetFullPath(path.Replace("%GARRORA%", CoreSettings.System.LocalconfigXMLDirectoryFromINI));
				}
				else
				{
					return Core.cUtils.ToPath(path, null);
				}
			}
			else
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Backs up the current database into the expanded backupLocation and records the file as a
		/// LocalOnly item under the most recent LocalOnly job. It returns that item's ID, or 0 on
		/// any failure. Old local backups are pruned whether or not this backup succeeded.
		/// BackupResult becomes Okay only when an item ID is produced, and BackupFile then holds
		/// the full path of the backup file.
		/// </summary>
		public int BackupDatabase(string backupLocation)
		{
			int ID = 0;
			string backupFile = "";
			this.BackupResultString = "Ok";
			this._onStatus(Backup.eCurrentAction.CheckingBackupFolder);
			string originalFolder = Core.cUtils.ToPath(backupLocation, Backup.GetBackUpPath);
			// When the folder can neither be found nor created, the result is reported as
			// cannot-save rather than InvalidFolder, and the method returns before touching the
			// database.
			if (!Backup.CheckOrCreateBackupFolder(originalFolder))
			{
				this.BackupResultString = "Cannot find " + backupLocation;
				this.BackupResult = Backup.eBackupResult.DBCannotSaveBackupFileToSpecifiedLocation;
				this.BackupFile = "";
				return 0;
			}
			string folder = Core.cUtils.ToPath(backupLocation, Backup.GetBackUpPath);
			if (Backup.CheckOrCreateBackupFolder(folder))
			{
				bool ok = false;
				if (TContext.Current.DbConfig.DatabaseType == eDatabaseType.SQLServer)
				{
					this._onStatus(Backup.eCurrentAction.BackingUpDatabase);
					// For SQL Server the BACKUP command runs on the database server, so the folder
					// must be valid on that machine. backupFile receives the intended full path
					// even when the command fails.
					ok = Backup.BackupSQLDatabase(folder, ref backupFile);
					if (!ok)
					{
						this.BackupResult = Backup.eBackupResult.DBCannotSaveBackupFileToSpecifiedLocation;
						if (string.IsNullOrEmpty(folder))
						{
							this.BackupResultString = "Backup folder not set";
						}
						else
						{
							this.BackupResultString = "Cannot save to " + folder;
						}
					}
				}
				else if (TContext.Current.DbConfig.DatabaseType == eDatabaseType.Access)
				{
					this._onStatus(Backup.eCurrentAction.BackingUpDatabase);
					// For Access the database file is copied. Unlike the SQL branch, failure here
					// leaves BackupResult unchanged.
					ok = Backup.BackupAccessDatabase(folder, ref backupFile);
				}
				else
				{
					// Only SQL Server and Access are supported.
					throw new NotImplementedYet();
				}
				if (ok)
				{
					this._onStatus(Backup.eCurrentAction.UpdatingLocalInfo);
					// All local backups share one LocalOnly job. If none exists one is created;
					// otherwise the most recent one is reread and refreshed.
					int id = TClientBackupJob.GetMostRecentID(TClientBackupJob.eBackupType.LocalOnly) ?? 0;
					TClientBackupJob bj;
					if (id == 0)
					{
						bj = new TClientBackupJob();
						bj.Add();
					}
					else
					{
						bj = new TClientBackupJob(id, TClientBackupJob.eReadOptions.Active);
					}
					// A server job ID of 0 marks the job as not tied to any server job.
					bj.ServerBackupJobID = 0;
					bj.BackupType = TClientBackupJob.eBackupType.LocalOnly;
					bj.JobName = "Local Backup";
					bj.JobDate = DateTime.Now;
					bj.Update();
					id = bj.ID;
					// Each successful backup adds one new item, flagged as a database backup,
					// which holds the file's directory and name separately.
					TClientBackupJobItem item = new TClientBackupJobItem();
					item.Add();
					item.ClientBackupJobID = id;
					item.Status = TClientBackupJobItem.eFileBackupStatus.LocalOnly;
					item.FileVersion = 1;
					item.FileDate = DateTime.Now;
					item.IsDatabaseBackup = true;
					item.DatabaseType = TContext.Current.DbConfig.DatabaseType;
					item.LocalDirectory = System.IO.Path.GetDirectoryName(backupFile);
					item.Filename = System.IO.Path.GetFileName(backupFile);
					item.Update();
					ID = item.ID;
					TAudit.Write(TConst.AuditType.Backup, string.Format("Database backed up to {0}", backupFile));
					// These two settings feed the scheduler: NextDatabaseBackupDue drives
					// DoBackupIfRequired and LastDatabaseBackup drives the fixed-time rule.
					// Example: a 120-minute interval and a backup at 09:00 set the next due time
					// to 11:00.
					Settings.Backup.LastDatabaseBackup = new DateTime?(DateTime.Now);
					Settings.Backup.NextDatabaseBackupDue = new DateTime?(DateTime.Now.AddMinutes((double)Settings.Backup.MinutesBetweenDatabaseBackups));
				}
				else
				{
					TAudit.Write(TConst.eAuditLevel.Warning, TConst.AuditType.Backup, "Backup failed");
				}
				// Pruning runs after every backup attempt whose folder exists, including failed
				// attempts.
				this._onStatus(Backup.eCurrentAction.CleaningOldBackups);
				if (!this.DeleteOldBackupsOnLocal(folder))
				{
					TAudit.Write(TConst.eAuditLevel.Warning, TConst.AuditType.Backup, string.Format("Clean old backups failed. Probably no access to DB backup location [{0}]", folder));
				}
			}
			else
			{
				this.BackupResult = Backup.eBackupResult.InvalidFolder;
				this.BackupResultString = "Backup failed, could not find or create [" + folder + "]";
				TAudit.Write(TConst.eAuditLevel.Error, TConst.AuditType.Backup, this.BackupResultString);
				// Pushes the due time one interval ahead so the scheduler does not retry on every
				// pass while the folder is unusable.
				Settings.Backup.NextDatabaseBackupDue = new DateTime?(DateTime.Now.AddMinutes((double)Settings.Backup.MinutesBetweenDatabaseBackups));
			}
			// ID is positive only when the job item was saved, so a failed copy or command ends in
			// the else branch with an empty BackupFile.
			if (ID > 0)
			{
				this._onStatus(Backup.eCurrentAction.BackupComplete);
				this.BackupResult = Backup.eBackupResult.Okay;
				this.BackupFile = backupFile;
			}
			else
			{
				this.BackupFile = "";
			}
			return ID;
		}

		/// <summary>
		/// Returns false when offline or when the remote call throws for any reason. Otherwise it
		/// returns the service's report on its database state.
		/// </summary>
		public bool ChkServerDatabase()
		{
			bool Result;
			try
			{
				if (Backup.OffLine)
				{
					return false;
				}
				using (Garrora.Soap.Transfer.Transfer transfer = new Garrora.Soap.Transfer.Transfer())
				{
					transfer.Url = TConst.TransferSoap.Url;
					Result = transfer.CheckDatabaseState("YOUR_TRANSFER_SERVICE_KEY");
				}
			}
			catch
			{
				Result = false;
			}
			return Result;
		}

		/// <summary>
		/// Stores the next due date on the server for this client. Nothing is sent when offline or
		/// when no positive client ID is available, and all errors are swallowed.
		/// </summary>
		public void SetNextBackupDueDate(DateTime nextDueDate)
		{
			if (Backup.OffLine)
			{
				return;
			}
			try
			{
				int clientID = Backup.ClientID;
				if (clientID > 0)
				{
					using (Garrora.Soap.Transfer.Transfer transfer = new Garrora.Soap.Transfer.Transfer())
					{
						transfer.Url = TConst.TransferSoap.Url;
						transfer.SetNextBackupDueDate("YOUR_TRANSFER_SERVICE_KEY", clientID, nextDueDate);
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Returns the server's next due date for this client. When offline, without a client ID,
		/// or on error it falls back to the time captured at entry.
		/// </summary>
		public DateTime GetNextBackupDueDate()
		{
			DateTime result = (DateTime.Now);
			if (Backup.OffLine)
			{
				return result;
			}
			try
			{
				int clientID = Backup.ClientID;
				if (clientID > 0)
				{
					using (Garrora.Soap.Transfer.Transfer transfer = new Garrora.Soap.Transfer.Transfer())
					{
						transfer.Url = TConst.TransferSoap.Url;
						result = transfer.GetNextBackupDueDate("YOUR_TRANSFER_SERVICE_KEY", clientID);
					}
				}
			}
			catch
			{
			}
			return result;
		}

		/// <summary>
		/// Same fallback as GetNextBackupDueDate: the time captured at entry is returned when
		/// offline, without a client ID, or on error.
		/// </summary>
		public DateTime GetLastBackupDate()
		{
			DateTime result = (DateTime.Now);
			if (Backup.OffLine)
			{
				return result;
			}
			try
			{
				int clientID = Backup.ClientID;
				if (clientID > 0)
				{
					using (Garrora.Soap.Transfer.Transfer transfer = new Garrora.Soap.Transfer.Transfer())
					{
						transfer.Url = TConst.TransferSoap.Url;
						result = transfer.GetLastBackupDate("YOUR_TRANSFER_SERVICE_KEY", clientID);
					}
				}
			}
			catch
			{
			}
			return result;
		}

		/// <summary>
		/// Deletes a backed-up file in three steps: the remote copy first, then every local record
		/// of the same file, and finally the local file itself, whose deletion errors are ignored.
		/// It returns false when offline or when the record read, the remote call or the record
		/// deletion throws.
		/// </summary>
		public bool DeleteFile(int clientJobItemID)
		{
			bool Result = false;
			if (Backup.OffLine)
			{
				return Result;
			}
			try
			{
				TClientBackupJobItem CJI = new TClientBackupJobItem(clientJobItemID, TClientBackupJobItem.eReadOptions.Active);
				int remoteJobItemID = CJI.RemoteJobItemID;
				using (Garrora.Soap.Transfer.Transfer transfer = new Garrora.Soap.Transfer.Transfer())
				{
					transfer.Url = TConst.TransferSoap.Url;
					transfer.DeleteFile("YOUR_TRANSFER_SERVICE_KEY", remoteJobItemID);
				}
				foreach (TClientBackupJobItem CJ in TClientBackupJobItem.GetListOfAllOfThisFile(clientJobItemID))
				{
					CJ.Delete();
				}
				try
				{
					File.Delete(CJI.FullLocalPath);
				}
				catch
				{
				}
				Result = true;
			}
			catch
			{
				Result = false;
			}
			return Result;
		}

		/// <summary>
		/// Asks the server whether this client may back up. It returns false when offline or on
		/// error. The client ID is sent even when it is -1.
		/// </summary>
		public static bool AllowTransfers()
		{
			bool Result = false;
			if (Backup.OffLine)
			{
				return false;
			}
			try
			{
				using (Garrora.Soap.Transfer.Transfer transfer = new Garrora.Soap.Transfer.Transfer())
				{
					transfer.Url = TConst.TransferSoap.Url;
					int clientID = Backup.ClientID;
					Result = transfer.CanBackup("YOUR_TRANSFER_SERVICE_KEY", clientID);
				}
			}
			catch
			{
			}
			return Result;
		}

		/// <summary>
		/// Returns only the file-name part of the server's stored path. A name ending in the zip
		/// extension followed by the encrypted extension loses that pair of extensions. It returns
		/// an empty string when offline or on error.
		/// </summary>
		public static string GetFileName(int remoteJobItemID)
		{
			if (Backup.OffLine)
			{
				return "";
			}
			string result = "";
			try
			{
				using (Garrora.Soap.Transfer.Transfer transfer = new Garrora.Soap.Transfer.Transfer())
				{
					transfer.Url = TConst.TransferSoap.Url;
					result = Path.GetFileName(transfer.GetFileName("YOUR_TRANSFER_SERVICE_KEY", remoteJobItemID));
					result = result.Replace(TConst.Backup.InternalSettings.ZIP_EXTENSION + TConst.Backup.InternalSettings.ENCRYPTED_EXTENSION, "");
				}
			}
			catch
			{
			}
			return result;
		}

		/// <summary>
		/// Reads the timestamp embedded in a backup file name, for either the old or the V2 marker,
		/// and returns null for other names or when parsing fails. The encrypted and zip extensions
		/// are removed, then the last dot segment, plus one more for old-format names. The
		/// timestamp is the text after the last underscore and is read at fixed offsets: year 0-3,
		/// month 5-6, day 8-9, hour 11-12, minute 14-15, second 17-18, so one separator character
		/// is expected between the fields.
		/// </summary>
		public static DateTime? getFileDateFromBackupFilename(string filename)
		{
			DateTime? Result = null;
			if (filename.Contains(TConst.Backup.InternalSettings.IS_DB_BACKUP) || filename.Contains(TConst.Backup.InternalSettingsV2.IS_DB_BACKUP))
			{
				try
				{
					string ds = filename;
					ds = ds.Replace(TConst.Backup.InternalSettings.ENCRYPTED_EXTENSION, "");
					ds = ds.Replace(TConst.Backup.InternalSettings.ZIP_EXTENSION, "");
					ds = ds.Substring(0, ds.LastIndexOf("."));
					if (filename.Contains(TConst.Backup.InternalSettings.IS_DB_BACKUP))
					{
						ds = ds.Substring(0, ds.LastIndexOf("."));
					}
					string ss = ds.Substring(ds.LastIndexOf("_") + 1, ds.Length - ds.LastIndexOf("_") - 1);
					ds = ds.Substring(0, ds.LastIndexOf("_"));
					string connection = ds.Substring(ds.LastIndexOf("_") + 1, ds.Length - ds.LastIndexOf("_") - 1);
					int year = Convert.ToInt32(ss.Substring(0, 4));
					int month = Convert.ToInt32(ss.Substring(5, 2));
					int day = Convert.ToInt32(ss.Substring(8, 2));
					int hour = Convert.ToInt32(ss.Substring(11, 2));
					int minutes = Convert.ToInt32(ss.Substring(14, 2));
					int seconds = Convert.ToInt32(ss.Substring(17, 2));
					Result = new DateTime(year, month, day, hour, minutes, seconds);
				} catch { }
			}
			return Result;
		}

		/// <summary>
		/// Strips square brackets so that bracketed and plain database names compare as equal.
		/// </summary>
		private string removeBraces(string s)
		{
			return s.Replace("[", "").Replace("]", "");
		}

		/// <summary>
		/// Produces a smaller copy of a SQL Server database without its document table. It checks
		/// disk space, backs up the current database, restores that backup as
		/// "&lt;name&gt;-NODOCS", drops the document table there, shrinks it, and backs it up
		/// again. It returns the second backup's full path, or an empty string when that backup
		/// does not finish Okay. Errors are raised as GarroraGeneralException with distinct numeric
		/// codes per step.
		/// </summary>
		public string CreateNoDocsBackup(string saUser, string saPassword, string backupFolder, string dataFolder, Backup.Feedback feedback, bool visual)
		{
			string Result = "";
			// The reported size is text in megabytes, which is converted to bytes. Example:
			// "1500.5 MB" gives 1500.5 × 1,048,576 bytes.
			decimal dbSizeIn = Convert.ToDecimal(Garrora.Data.Sql.DatabaseSize().ToUpper().Replace(" MB", "")) * 1024 * 1024;
			// Paths that begin with a backslash, such as UNC shares, are rejected because free
			// space is checked per local drive letter.
			if (backupFolder.StartsWith(@"\"))
			{
				throw new GarroraGeneralException("Backup folder must be local", -1);
			}
			if (dataFolder.StartsWith(@"\"))
			{
				throw new GarroraGeneralException("Data folder must be local", -1);
			}
			// Builds a drive name such as "D:\" from the first character of the path root, to
			// compare with DriveInfo.Name. A drive that is not ready or not found keeps 0 free
			// bytes, so the space check below then throws.
			string backupDrive = System.IO.Path.GetPathRoot(backupFolder).Substring(0, 1).ToUpper() + @":\";
			string dataDrive = System.IO.Path.GetPathRoot(dataFolder).Substring(0, 1).ToUpper() + @":\";
			long diskSpaceBackup = 0;
			long diskSpaceDataDrive = 0;
			foreach (DriveInfo d in DriveInfo.GetDrives())
			{
				if (d.IsReady)
				{
					if (d.Name == backupDrive)
					{
						diskSpaceBackup = d.TotalFreeSpace;
					}
					if (d.Name == dataDrive)
					{
						diskSpaceDataDrive = d.TotalFreeSpace;
					}
				}
			}
			// Each drive must hold the full current database size: the backup drive for the first
			// backup and the data drive for the restored copy.
			if (dbSizeIn > diskSpaceBackup)
			{
				throw new GarroraGeneralException("Not enough disk space on drive " + backupDrive + " to create backup.  Need " + ((dbSizeIn) / 1024 / 1024).ToString("#.##") + " MB free. ", -1);
			}
			if (dbSizeIn > diskSpaceDataDrive)
			{
				throw new GarroraGeneralException("Not enough disk space on data drive " + dataDrive + " to create new database.  Need " + ((dbSizeIn) / 1024 / 1024).ToString("#.##") + " MB free. ", -1);
			}
			feedback("Starting backup", "");
			string NoDocsDBExtension = "-NODOCS";
			// Example: a configured name "[Shop]" gives a current name "Shop" and a new name
			// "Shop-NODOCS".
			string currentDBName = TContext.Current.DbConfig.DbName.Replace("[", "").Replace("]", "");
			string newDBName = TContext.Current.DbConfig.DbName.Replace("[", "").Replace("]", "") + NoDocsDBExtension;
			feedback("Checking system", "Checking whether the new database already exists");
			// An existing copy is never overwritten, and code 10 reports this case.
			if (SqlServer.DoesSpecifiedDBExist(saUser, saPassword, newDBName))
			{
				feedback("Checking system", "The new database does exist.  We can't overwrite it automatically");
				throw new GarroraGeneralException("The NoDocs Database [" + newDBName + "] already exists", 10);
			}
			feedback("Backing up current database", "");
			Backup BackupDatabase = new Backup();
			int ID = 0;
			try
			{
				// Exceptions map to code 15. A result of 0 maps to 16 for InvalidFolder, 17 for
				// cannot-save and 18 for any other result.
				ID = BackupDatabase.BackupDatabase(backupFolder);
			}
			catch (Exception e)
			{
				throw new GarroraGeneralException("Error during backup of inital database", 15, e);
			}
			if (ID == 0)
			{
				if (BackupDatabase.BackupResult == eBackupResult.InvalidFolder)
				{
					throw new GarroraGeneralException("Cannot access", 16);
				}
				else if (BackupDatabase.BackupResult == eBackupResult.DBCannotSaveBackupFileToSpecifiedLocation)
				{
					throw new GarroraGeneralException(BackupDatabase.BackupResultString, 17);
				}
				else
				{
					throw new GarroraGeneralException(BackupDatabase.BackupResultString, 18);
				}
			}
			// BackupFile already holds a rooted full path, so Path.Combine returns it unchanged.
			string BackupFileFullPath = System.IO.Path.Combine(backupFolder, BackupDatabase.BackupFile);
			feedback("Restoring database", "Restoring the database we've just backed up as a new database");
			if (BackupDatabase.FlexibleRestore(saUser, saPassword, newDBName, dataFolder, BackupFileFullPath))
			{
				feedback("Restoring database", "Database restored as [" + newDBName + "]");

				// The timeout is saved first so the finally block can restore it. The context is
				// then pointed at the copy with a 36,000-second timeout, and every statement below
				// runs against the copy.
				int ct = TContext.Current.DbConfig.CommandTimeout;

				TDbConfig.AssumeNoConfigFile = true;
				TContext.Current.DbConfig.DbName = newDBName;
				TContext.Current.DbConfig.CommandTimeout = 36000;
				try
				{
					// Before anything is dropped, the server is asked which database the context
					// now uses. If that still matches the original, the method throws (code 50)
					// instead of deleting documents from the live database.
					lock (TContext.Current.DbConfig)
					{
						string checkCurrentDBtoStopDisaster = Garrora.Data.Sql.SqlServer.GetCurrentDBName();
						if (removeBraces(checkCurrentDBtoStopDisaster).ToLower() == removeBraces(currentDBName).ToLower())
						{
							throw new GarroraGeneralException("arrrggghhh - You're looking at the wrong DB", 50);
						}
						// Dropping the document table and then shrinking is what makes the second
						// backup smaller. A failure at each step has its own code: 60, 70 or 80.
						string sql = @"drop table [document]";
						try
						{
							feedback("Deleting documents", "");
							Garrora.Data.Sql.Execute(sql);
						}
						catch (Exception)
						{
							throw new GarroraGeneralException("Error dropping documents", 60);
						}
						sql = @"dbcc shrinkdatabase('" + removeBraces(newDBName).Replace("'", "''") + "')";
						try
						{
							feedback("Shrinking database", "");
							Garrora.Data.Sql.Execute(sql);
						}
						catch (Exception)
						{
							throw new GarroraGeneralException("Error during dbcc shrink", 70);
						}
						BackupDatabase = new Backup();
						try
						{
							feedback("Backup", "Backing up smaller database");
							ID = BackupDatabase.BackupDatabase(backupFolder);
						}
						catch (Exception e)
						{
							throw new GarroraGeneralException("Error during backup of new database", 80, e);
						}
						if (BackupDatabase.BackupResult == eBackupResult.Okay)
						{
							Result = System.IO.Path.Combine(backupFolder, BackupDatabase.BackupFile);
							feedback("Backup", "Smaller backup file saves as: [" + Result + "]");
						}
					}
				}
				finally
				{
					// Points the context back at the original database and restores its timeout,
					// even when a step above threw.
					TDbConfig.AssumeNoConfigFile = true;
					TContext.Current.DbConfig.DbName = currentDBName;
					TContext.Current.DbConfig.CommandTimeout = ct;
				}
			}
			return Result;
		}

		/// <summary>
		/// Restores a SQL Server backup file under a new database name with its files placed in
		/// newDataFileLocation, using REPLACE. Restoring over the current database's name is
		/// refused. The logical data and log names are read from the backup first, and the restore
		/// runs on a connection raised to sa on MASTER with BACKUP_TIMOUT_SECONDS as the timeout.
		/// Failures throw GarroraGeneralException with codes 20, 30 or 40.
		/// </summary>
		public bool FlexibleRestore(string saUser, string saPassword, string newDBName, string newDataFileLocation, string backupFile)
		{
			bool Result = false;
			string Type = "";
			string DbName = "";
			string LogName = "";
			string sql = "";
			TContext.TContextInfo ci1 = TContext.Current;

			if (removeBraces(newDBName) == removeBraces(TContext.Current.DbConfig.DbName) || removeBraces(newDBName) == removeBraces(ci1.DbConfig.DbName))
			{
				throw new GarroraGeneralException("You really shouldn't be restoring over the top of your existing DB with this method");
			}
			try
			{
				// FILELISTONLY lists the logical files in the backup. Single quotes in the path
				// are doubled to keep the T-SQL literal intact.
				sql = "restore filelistonly from disk = N'" + backupFile.Replace("'", "''") + "'  ";
				DbConnection c = null;
				DbDataReader dr = Garrora.Data.Sql.ExecuteSQLGetDR(ref c, sql);
				try
				{
					// Type "D" rows are data files and "L" rows are log files. If the backup holds
					// several of either kind, the last one read is used.
					while (dr.Read())
					{
						Type = dr["Type"].ToString();
						if (Type == "D")
						{
							DbName = dr["LogicalName"].ToString();
						}
						else if (Type == "L")
						{
							LogName = dr["LogicalName"].ToString();
						}
					}
				}
				finally
				{
					if (c != null)
					{
						c.Close();
					}
				}
				// Both logical names are needed for the MOVE clauses below. The outer catch turns
				// this exception, and any read failure, into the same code-20 error.
				if (String.IsNullOrEmpty(DbName) || String.IsNullOrEmpty(LogName))
				{
					throw new GarroraGeneralException("Cannot read mdf or ldf from backup file " + backupFile, 20);
				}
			}
			catch (Exception)
			{
				throw new GarroraGeneralException("Cannot read mdf or ldf from backup file " + backupFile, 20);
			}
			// Example: newDBName "Shop-NODOCS" with location "E:\Data" gives
			// E:\Data\Shop-NODOCS.mdf and E:\Data\Shop-NODOCS_log.ldf.
			string mdf = newDBName + ".mdf";
			string ldf = newDBName + "_log.ldf";
			string mdf2 = System.IO.Path.Combine(newDataFileLocation, mdf);
			string ldf2 = System.IO.Path.Combine(newDataFileLocation, ldf);
			SqlServer.PreviousConnectionInfo pci = SqlServer.ElevateConnection(ci1, "sa", saPassword, "MASTER");
			int ct = TContext.Current.DbConfig.CommandTimeout;
			TDbConfig.AssumeNoConfigFile = true;
			TContext.Current.DbConfig.CommandTimeout = Backup.BACKUP_TIMOUT_SECONDS;
			try
			{
				// A closing bracket in the name is doubled to escape it inside the bracketed
				// identifier, and quotes are doubled in every string literal.
				sql = @"RESTORE DATABASE [" + newDBName.Replace("]", "]]") + @"]
                        FROM DISK = N'" + backupFile.Replace("'", "''") + @"' WITH FILE = 1,
                        MOVE N'" + DbName.Replace("'", "''") + @"' TO N'" + mdf2.Replace("'", "''") + @"',  
                        MOVE N'" + LogName.Replace("'", "''") + @"' TO N'" + ldf2.Replace("'", "''") + @"',  
                        NOUNLOAD,  
                        REPLACE,  
                        STATS = 5
";
				sql = Garrora.Data.Sql.Format(sql, new object[]
					{
						pci.database
					});
				Garrora.Data.Sql.Execute(sql);
				Result = true;
			}
			catch (Core.Exceptions.DbException e)
			{
				// The server's insufficient-space message is reported separately as code 30. Every
				// other database error is code 40.
				if (e.Message.Contains("There is insufficient free space"))
				{
					throw new GarroraGeneralException("Not enough disk space to restore", 30, e);
				}
				throw new GarroraGeneralException("Error on restore", 40, e);
			}
			finally
			{
				// Drops the raised connection and restores the timeout whether the restore worked
				// or not.
				SqlServer.DepressConnection(ci1, pci);
				TDbConfig.AssumeNoConfigFile = true;
				TContext.Current.DbConfig.CommandTimeout = ct;
			}
			return Result;
		}

		/// <summary>
		/// Looks up the connection by its spec name and dispatches by database type. A threaded SQL
		/// Server restore returns InProgress at once and posts the final result to RestoreResult.
		/// </summary>
		public static Core.Db.Errors RestoreDatabase(string connection, string saPassword, string backupFileFullPath, bool threaded)
		{
			Core.Db.Errors Result = Core.Db.Errors.UnknownError;
			TContext.TContextInfo ci = TContext.FindByConnectionSpecName(connection);
			if (ci.DbConfig.DatabaseType == eDatabaseType.SQLServer)
			{
				Result = Backup.RestoreSQLDatabase(ci, saPassword, backupFileFullPath, threaded);
			}
			else if (ci.DbConfig.DatabaseType == eDatabaseType.Access)
			{
				Result = Backup.RestoreAccessDatabase(ci, backupFileFullPath);
			}
			else
			{
				throw new NotImplementedYet();
			}
			return Result;
		}

		/// <summary>
		/// Asks the server whether the remote item still exists. It returns Unknown when offline,
		/// without a positive client ID, or when the call fails.
		/// </summary>
		public eBackedupFileStatus GetFileStatus(int RemoteJobItemID)
		{
			if (Backup.OffLine)
			{
				return eBackedupFileStatus.Unknown;
			}
			eBackedupFileStatus Result = eBackedupFileStatus.Unknown;
			if (Backup.ClientID > 0)
			{
				try
				{
					using (Garrora.Soap.Transfer.Transfer transfer = new Garrora.Soap.Transfer.Transfer())
					{
						transfer.Url = TConst.TransferSoap.Url;
						if (transfer.DoesFileExist("YOUR_TRANSFER_SERVICE_KEY", RemoteJobItemID))
						{
							Result = eBackedupFileStatus.Found;
						}
						else
						{
							Result = eBackedupFileStatus.NotFound;
						}
					}
				}
				catch { }
			}
			return Result;
		}

		/// <summary>
		/// Downloads one server item into folderName, which must end with a separator because the
		/// local path is built by concatenation. An encrypted download is unzipped with the
		/// restore-mode key, else the server's code for the job, else the local key. An empty
		/// result from the unzip throws InvalidEncryptionKey. FileComplete is raised after the
		/// receive attempt whatever its outcome.
		/// </summary>
		public void DownloadFile(int ServerBackupJobID, int ServerBackupJobItemID, string folderName)
		{
			if (Backup.OffLine)
			{
				return;
			}
			int clientID = Backup.ClientID;
			using (Garrora.Soap.Transfer.Transfer transfer = new Garrora.Soap.Transfer.Transfer())
			{
				transfer.Url = TConst.TransferSoap.Url;
				string sPath = transfer.GetFileName("YOUR_TRANSFER_SERVICE_KEY", ServerBackupJobItemID);
				string justFileName = Path.GetFileName(sPath);
				string folder = Path.GetDirectoryName(sPath);
				Transfer t = new Transfer();
				this._onStatus(Backup.eCurrentAction.Downloading);
				t.OnChunkDownloaded = new Transfer._OnChunkDownloaded(this.transferChunkDownloaded);
				if (t.ReceiveFromServer(justFileName, folder, folderName))
				{
					this._onStatus(Backup.eCurrentAction.Decrypting);
					string sBPath = folderName + justFileName;
					if (Path.GetExtension(sBPath) == TConst.Backup.InternalSettings.ENCRYPTED_EXTENSION)
					{
						string code = "";
						if (TDbConfig.RestoreMode)
						{
							code = TDbConfig.RestoreModeKey;
						}
						else
						{
							string svrCode = transfer.GetCode("YOUR_TRANSFER_SERVICE_KEY", clientID, ServerBackupJobID);
							// The server returns an empty code when the key was not shared for
							// that job, so the locally stored key is tried instead.
							if (string.IsNullOrEmpty(svrCode))
							{
								code = Settings.Backup.CyriptKey;
							}
							else
							{
								code = svrCode;
							}
						}

						ZipAndCrypt zac = new ZipAndCrypt(sBPath, code);
						if (zac.UnzipBackupFile() == string.Empty)
						{
							throw new InvalidEncryptionKey(Messages.DecryptError);
						}
						try
						{
							// Removes a [Content_Types].xml file from the target folder after
							// unzipping, ignoring any error.
							File.Delete(folderName + "[Content_Types].xml");
						}
						catch { }
					}
				}
				Backup.cFileInfo fi = new Backup.cFileInfo();
				fi.FileName = justFileName;
				fi.TotalFiles = 1;
				fi.FilesSent = 1;
				fi.RequiredEncrypting = false;
				fi.RequiredEncrypting = false;
				this._onStatus(Backup.eCurrentAction.FileComplete, fi);
			}
		}

		/// <summary>
		/// Replaces every LocalOnly job and item with a single new job that lists each file
		/// directly inside backupFolder; subfolders are not scanned. Each item's date is the file's
		/// creation time, and database-backup flags are set from the old or V2 name markers. When
		/// the folder is empty, only the deletion happens.
		/// </summary>
		public static void RebuildLocalBackupDatabaseFromLocalFiles(string backupFolder)
		{
			foreach (TClientBackupJob cbj in TClientBackupJob.GetList())
			{
				if (cbj.BackupType == TClientBackupJob.eBackupType.LocalOnly)
				{
					cbj.Delete();
				}
			}
			foreach (TClientBackupJobItem ci in TClientBackupJobItem.GetList())
			{
				if (ci.Status == TClientBackupJobItem.eFileBackupStatus.LocalOnly)
				{
					ci.Delete();
				}
			}
			// Adds a trailing separator when missing. Example: "D:\Bk" becomes "D:\Bk\".
			backupFolder = (backupFolder.EndsWith("\\") ? backupFolder : (backupFolder + "\\"));
			string[] sFiles = Directory.GetFiles(backupFolder);
			if (sFiles.Length > 0)
			{
				TClientBackupJob cbj = new TClientBackupJob();
				cbj.Add();
				cbj.ServerBackupJobID = 0;
				cbj.JobName = "Read from disk";
				cbj.JobDate = DateTime.Now;
				cbj.BackupType = TClientBackupJob.eBackupType.LocalOnly;
				cbj.Update();
				TClientBackupJobItem item;
				int lastID = cbj.ID;
				foreach (string sF1 in sFiles)
				{
					FileInfo fi = new FileInfo(sF1);
					item = new TClientBackupJobItem();
					item.Add();
					item.ClientBackupJobID = lastID;
					item.RemoteJobID = 0;
					item.RemoteJobItemID = 0;
					item.Status = TClientBackupJobItem.eFileBackupStatus.LocalOnly;
					item.FileVersion = 1;
					item.FileDate = fi.CreationTime;
					item.Filename = Path.GetFileName(sF1);
					item.LocalDirectory = Path.GetDirectoryName(sF1);
					item.IsDatabaseBackup = ((item.Filename.Contains(TConst.Backup.InternalSettings.IS_DB_BACKUP) || item.Filename.Contains(TConst.Backup.InternalSettingsV2.IS_DB_BACKUP)) ? true : false);
					item.DatabaseType = TServerBackupJobItem.getDBTypeFromFilename(item.Filename);
					item.Update();
				}
			}
		}

		/// <summary>
		/// Replaces the Server jobs and all items with status Ok by what the server lists. One
		/// local job is created, named and dated from the first server job, and the items of every
		/// server job are attached to it. When the server lists no jobs, only the deletion happens.
		/// Remote errors propagate.
		/// </summary>
		public static void RebuildLocalBackupDatabaseFromServer(bool onlyCurrentConnection)
		{
			if (Backup.OffLine)
			{
				return;
			}
			using (Garrora.Soap.Transfer.Transfer transfer = new Garrora.Soap.Transfer.Transfer())
			{
				transfer.Url = TConst.TransferSoap.Url;
				int clientID = Backup.ClientID;
				foreach (TClientBackupJob cbj in TClientBackupJob.GetList())
				{
					if (cbj.BackupType == TClientBackupJob.eBackupType.Server)
					{
						cbj.Delete();
					}
				}
				foreach (TClientBackupJobItem ci in TClientBackupJobItem.GetList())
				{
					if (ci.Status == TClientBackupJobItem.eFileBackupStatus.Ok)
					{
						ci.Delete();
					}
				}
				Garrora.Soap.Transfer.ServerBackupJobContainer[] cbjl = transfer.GetListOfJobs("YOUR_TRANSFER_SERVICE_KEY", clientID);
				int iBJ = 0;
				if (cbjl.Length != 0)
				{
					TClientBackupJob cbj = new TClientBackupJob();
					cbj.Add();
					cbj.ServerBackupJobID = cbjl[0].ID;
					cbj.JobName = "Reloaded from server";
					cbj.JobDate = cbjl[0].JobDate;
					cbj.BackupType = TClientBackupJob.eBackupType.Server;
					cbj.Update();
					iBJ = cbj.ID;
				}
				foreach (Garrora.Soap.Transfer.ServerBackupJobContainer sbj in cbjl)
				{
					foreach (Garrora.Soap.Transfer.ServerBackupJobItemContainer sbj2 in transfer.GetListOfJobItems("YOUR_TRANSFER_SERVICE_KEY", sbj.ID))
					{
						TClientBackupJobItem cbj2 = new TClientBackupJobItem();
						cbj2.Add();
						cbj2.ClientBackupJobID = iBJ;
						cbj2.RemoteJobID = sbj2.ServerBackupJobID;
						cbj2.RemoteJobItemID = sbj2.ID;
						cbj2.Status = TClientBackupJobItem.eFileBackupStatus.Ok;
						cbj2.FileVersion = 1;
						cbj2.Filename = sbj2.Filename;
						// Stores the plain file name by removing the zip-plus-encrypted suffix
						// pair.
						cbj2.Filename = cbj2.Filename.Replace(TConst.Backup.InternalSettings.ZIP_EXTENSION + TConst.Backup.InternalSettings.ENCRYPTED_EXTENSION, "");
						if (sbj2.FileDate != null)
						{
							cbj2.FileDate = sbj2.FileDate.Value;
						}
						cbj2.IsDatabaseBackup = ((cbj2.Filename.Contains(TConst.Backup.InternalSettings.IS_DB_BACKUP) || cbj2.Filename.Contains(TConst.Backup.InternalSettingsV2.IS_DB_BACKUP)) ? true : false);
						cbj2.DatabaseType = TServerBackupJobItem.getDBTypeFromFilename(cbj2.Filename);
						cbj2.Update();
					}
				}
			}
		}

		/// <summary>
		/// Returns the server-held key for a job, or an empty string when offline or when the call
		/// fails.
		/// </summary>
		public string GetCryptCode(int jobID)
		{
			if (Backup.OffLine)
			{
				return "";
			}
			string code = "";
			int clientID = Backup.ClientID;
			using (Garrora.Soap.Transfer.Transfer transfer = new Garrora.Soap.Transfer.Transfer())
			{
				transfer.Url = TConst.TransferSoap.Url;
				try
				{
					code = transfer.GetCode("YOUR_TRANSFER_SERVICE_KEY", clientID, jobID);
				}
				catch
				{
					code = "";
				}
			}
			return code;
		}

		/// <summary>
		/// Resolves and caches this client's server ID. Anonymous demo activations always get -1.
		/// Otherwise a cached value of 0 or less triggers a lookup while online. A SOAP error may
		/// show one popup, then writes a remote audit and switches the session offline; any other
		/// error also goes offline. Once offline the cached value is -1, and no further lookups
		/// happen because OffLine is never cleared here. A server reply of 0 is cached but retried
		/// on the next read.
		/// </summary>
		private static int ClientID
		{
			get
			{
				if (TContext.Current.ActivationInfo.DemoAnonymous)
				{
					Backup._clientID = -1;
				}
				else
				{
					if (Backup._clientID <= 0 && !Backup.OffLine)
					{
						using (Garrora.Soap.Transfer.Transfer transfer = new Garrora.Soap.Transfer.Transfer())
						{
							transfer.Url = TConst.TransferSoap.Url;
							string activationCode = TContext.Current.ActivationInfo.ActivationCode;
							string companyName = TContext.Current.ActivationInfo.CompanyName;
							string machineName = TContext.Current.UserInfo.MachineName;
							string IPAddress = TContext.Current.UserInfo.IPAddress;
							Garrora.Soap.Transfer.eMajorFlavour major = (Garrora.Soap.Transfer.eMajorFlavour)TContext.Current.ApplicationFlavour.Major;
							Garrora.Soap.Transfer.eMinorFlavour minor = (Garrora.Soap.Transfer.eMinorFlavour)TContext.Current.ApplicationFlavour.Minor;
							string applicationVersion = TContext.Current.ApplicationVersion;
							string coreVersion = TContext.Current.CoreVersion;
							int result = 0;
							try
							{
								result = transfer.UpdateOrCreateClientID("YOUR_TRANSFER_SERVICE_KEY", companyName, activationCode, machineName, IPAddress, major, minor, applicationVersion, coreVersion);
							}
							catch (SoapException ex)
							{
								if (Backup.ShowErrorPopup && !Utils.isWeb())
								{
									// Cleared before the popup so each session shows the message
									// at most once.
									Backup.ShowErrorPopup = false;
									MessageBox.Show(string.Format("An error occurred when attempting to find your Garrora Account.\n\r\n\rThe error was: {0}\n\r\n\rPlease contact Garrora", ex.Message));
								}
								TAudit.RemoteWrite(TConst.eRemoteAuditType.Backup, string.Format("Exception when getting SOAP Client ID in Garrora.Backup.", new object[0]), "", "", "", "", "", 0, null, "", 0);
								result = -1;
								Backup.OffLine = true;
							}
							catch (Exception)
							{
								Backup.OffLine = true;
								result = -1;
							}
							finally
							{
								Backup._clientID = result;
							}
						}
						if (Backup.OffLine)
						{
							Backup._clientID = -1;
						}
					}
				}
				return Backup._clientID;
			}
		}

		/// <summary>
		/// Completion callback for StartThreadedBackup. It runs on the worker thread.
		/// </summary>
		private void AfterBackup(IAsyncResult result)
		{
			if (this._afterBackup != null)
			{
				this._afterBackup();
			}
		}

		/// <summary>
		/// Completion callback for the threaded transfer, running on the worker thread. In
		/// DoBackupIfRequired the stored callback is ReleaseBackupLock, so this is where the lock
		/// is released.
		/// </summary>
		private void AfterTransfer(IAsyncResult result)
		{
			Backup.DelStartTransfer transferDelegate = (Backup.DelStartTransfer)((AsyncResult)result).AsyncDelegate;
			if (this._afterTransfer != null)
			{
				this._afterTransfer();
			}
		}

		/// <summary>
		/// True only when a positive client ID is available. Reading ClientID may call the server.
		/// </summary>
		private static bool ChkStatus()
		{
			return Backup.ClientID > 0;
		}

		/// <summary>
		/// Returns whether the folder exists after an attempt to create it, so a creation error is
		/// ignored when the folder exists anyway. A null or empty path gives false, because the
		/// creation exception is caught and the existence check fails.
		/// </summary>
		private static bool CheckOrCreateBackupFolder(string folder)
		{
			bool Result = false;
			if (Directory.Exists(folder))
			{
				Result = true;
			}
			else
			{
				try
				{
					Directory.CreateDirectory(folder);
				}
				catch
				{
					Result = false;
				}
				if (Directory.Exists(folder))
				{
					Result = true;
				}
				else
				{
					Result = false;
				}
			}
			return Result;
		}

		/// <summary>
		/// Keeps only the newest NumberOfDatabaseBackupsToKeepLocally backups for the current
		/// connection, matching both the old and the V2 file-name formats. Each older file is
		/// deleted together with its encrypted copy and its records. Example: keep 3 with 5
		/// matching files deletes the 4th and 5th newest. Files whose date cannot be parsed sort as
		/// oldest. It returns false when the folder is missing or on access, folder or IO errors.
		/// </summary>
		private bool DeleteOldBackupsOnLocal(string backupLocation)
		{
			bool result = false;
			try
			{
				string folder = Core.cUtils.ToPath(backupLocation, Backup.GetBackUpPath);
				if (!Directory.Exists(folder))
				{
					return false;
				}
				string searchPattern = TConst.Backup.InternalSettings.BACKUP_FILE_FORMAT;
				// Spaces and colons in the connection spec become underscores so the name can be
				// part of a file name, the same way getBackupFileName builds it.
				string databaseReference = TContext.Current.DbConfig.CurrentConnectionSpec.Replace(" ", "_").Replace(":", "_");
				searchPattern = searchPattern.Replace("{DBMARKER}", TConst.Backup.InternalSettings.IS_DB_BACKUP);
				searchPattern = searchPattern.Replace("{DBNAME}", databaseReference);
				searchPattern = searchPattern.Replace("{DBTYPE}", ((int)TContext.Current.DbConfig.DatabaseType).ToString());
				string timePattern = TConst.Backup.InternalSettings.DATETIME_FORMAT;
				// Each date-format letter becomes a one-character wildcard, so the pattern matches
				// a timestamp of the same length. Example: "yyyyMMdd" becomes "????????".
				timePattern = timePattern.Replace("y", "?").Replace("M", "?").Replace("d", "?").Replace("H", "?").Replace("m", "?").Replace("s", "?").Replace("f", "?");
				searchPattern = searchPattern.Replace("{DATETIME}", timePattern);
				string extensionPart = ".*";
				searchPattern = searchPattern.Replace("{EXTENSION}", extensionPart);
				string[] files = Directory.GetFiles(folder, searchPattern);
				searchPattern = TConst.Backup.InternalSettingsV2.BACKUP_FILE_FORMAT;
				searchPattern = searchPattern.Replace("{DBMARKER}", TConst.Backup.InternalSettingsV2.IS_DB_BACKUP);
				searchPattern = searchPattern.Replace("{DBNAME}", databaseReference);
				if (TContext.Current.DbConfig.DatabaseType == eDatabaseType.SQLServer)
				{
					// V2 SQL Server names carry a version tag instead of the type number. "???"
					// matches a three-character tag such as a two-digit major version followed by
					// x or f.
					searchPattern = searchPattern.Replace("{DBTYPE}", "???");
				}
				else
				{
					searchPattern = searchPattern.Replace("{DBTYPE}", ((int)TContext.Current.DbConfig.DatabaseType).ToString());
				}
				timePattern = TConst.Backup.InternalSettingsV2.DATETIME_FORMAT;
				timePattern = timePattern.Replace("y", "?").Replace("M", "?").Replace("d", "?").Replace("H", "?").Replace("m", "?").Replace("s", "?").Replace("f", "?");
				searchPattern = searchPattern.Replace("{DATETIME}", timePattern);
				searchPattern = searchPattern.Replace("{EXTENSION}", extensionPart);
				string[] filesv2 = Directory.GetFiles(folder, searchPattern);
				List<Backup.backupFile> bfs = new List<Backup.backupFile>();
				foreach (string path in files.Concat(filesv2).ToArray())
				{
					Backup.backupFile bf = new Backup.backupFile();
					bf.filename = path;
					// The encrypted copy sits in ENCRYPTED_FOLDER under the backup folder, named
					// after the plain file plus the zip and encrypted extensions.
					bf.encrypredFilename = Path.GetFileName(path + TConst.Backup.InternalSettings.ZIP_EXTENSION + TConst.Backup.InternalSettings.ENCRYPTED_EXTENSION);
					bf.encrypredFilename = folder + "\\\\" + TConst.Backup.InternalSettings.ENCRYPTED_FOLDER + "\\\\" + bf.encrypredFilename;
					DateTime? fileDate = getFileDateFromBackupFilename(path);
					if (fileDate != null)
					{
						bf.BackupDate = fileDate.Value;
					}
					bfs.Add(bf);
				}
				// Sorts newest first so the counter below keeps the first N files and deletes the
				// rest.
				bfs.Sort((Backup.backupFile a, Backup.backupFile b) => b.BackupDate.CompareTo(a.BackupDate));
				int cutDown = 0;
				foreach (Backup.backupFile bf2 in bfs)
				{
					cutDown++;
					if (cutDown > Settings.Backup.NumberOfDatabaseBackupsToKeepLocally)
					{
						Backup.deleteOldBackupFiles(bf2);
					}
				}
				// After pruning, encrypted files with no plain original, records for missing files
				// and jobs left with no items are removed, in that order.
				Backup.TidyLocalEncryptionFolder();
				this.tidyClientBackupJobDB();
				Backup.deleteJobsWithoutItems();
				result = true;
			}
			catch (UnauthorizedAccessException)
			{
			}
			catch (DirectoryNotFoundException)
			{
			}
			catch (IOException)
			{
			}
			return result;
		}

		/// <summary>
		/// Removes records whose files no longer exist, but only for the most recent LocalOnly job
		/// and the most recent Server job, and only when the backup location exists. For the local
		/// job a failure to read the path also deletes the record. For the server job such an error
		/// propagates.
		/// </summary>
		public void tidyClientBackupJobDB()
		{
			if (Directory.Exists(Core.cUtils.ToPath(Settings.Backup.BackupLocation, Backup.GetBackUpPath)))
			{
				int? mbj2 = TClientBackupJob.GetMostRecentID(TClientBackupJob.eBackupType.LocalOnly);
				int mbj = mbj2 ?? 0;
				if (mbj > 0)
				{
					foreach (TClientBackupJobItem cji in TClientBackupJobItem.GetList(mbj))
					{
						string FullLocalPath = "";
						try
						{
							FullLocalPath = cji.FullLocalPath;
							if (!File.Exists(FullLocalPath))
							{
								cji.Delete();
							}
						}
						catch
						{
							cji.Delete();
						}
					}
				}
				mbj2 = TClientBackupJob.GetMostRecentID(TClientBackupJob.eBackupType.Server);
				mbj = (mbj2 ?? 0);
				if (mbj > 0)
				{
					foreach (TClientBackupJobItem cji in TClientBackupJobItem.GetList(mbj))
					{
						if (!File.Exists(cji.FullLocalPath))
						{
							cji.Delete();
						}
					}
				}
			}
		}

		/// <summary>
		/// Asks the server to clear this client's remote folder, named
		/// "&lt;company&gt;\&lt;connection&gt;" after invalid characters are replaced. Errors are
		/// audited and give false.
		/// </summary>
		private bool DeleteOldBackupsOnServer()
		{
			bool result = false;
			using (Garrora.Soap.Transfer.Transfer transfer = new Garrora.Soap.Transfer.Transfer())
			{
				transfer.Url = TConst.TransferSoap.Url;
				string serialCode = TContext.Current.ActivationInfo.ActivationCode;
				string currentLocation = this.makeValidFolderName(TContext.Current.ActivationInfo.CompanyName);
				currentLocation = currentLocation + "\\" + this.makeValidFolderName(TContext.Current.DbConfig.CurrentConnectionSpec);
				try
				{
					bool clearLocation = true;
					transfer.DeleteBackupFiles("YOUR_TRANSFER_SERVICE_KEY", currentLocation, serialCode, clearLocation);
					result = true;
				}
				catch (Exception ex)
				{
					TAudit.Write(TConst.eAuditLevel.Error, TConst.AuditType.Backup, "ERROR: " + ex.Message);
				}
			}
			return result;
		}

		/// <summary>
		/// Deletes each file in the local encryption folder whose plain original is no longer in
		/// the backup folder. The zip and encrypted extensions are removed wherever they appear in
		/// the name before the original is looked up. Delete errors are ignored.
		/// </summary>
		private static void TidyLocalEncryptionFolder()
		{
			string BackupPath = Core.cUtils.ToPath(Settings.Backup.BackupLocation, Backup.GetBackUpPath);
			string folderName = Core.cUtils.ToPath(Settings.Backup.BackupLocation, Backup.GetBackUpPath) + "\\\\" + TConst.Backup.InternalSettings.ENCRYPTED_FOLDER;
			if (Directory.Exists(folderName))
			{
				foreach (string Filename in Directory.GetFiles(folderName))
				{
					string fullPath = Path.GetFileName(Filename);
					fullPath = fullPath.Replace(TConst.Backup.InternalSettings.ZIP_EXTENSION, "");
					fullPath = fullPath.Replace(TConst.Backup.InternalSettings.ENCRYPTED_EXTENSION, "");
					fullPath = BackupPath + "\\\\" + fullPath;
					if (!File.Exists(fullPath))
					{
						try
						{
							File.Delete(Filename);
						}
						catch
						{
						}
					}
				}
			}
		}

		/// <summary>
		/// Removes the records that carry this file's name, then the plain file, then its encrypted
		/// copy, auditing each file deleted. An error stops the remaining steps and is swallowed.
		/// </summary>
		private static void deleteOldBackupFiles(Backup.backupFile b)
		{
			try
			{
				using (List<TClientBackupJobItem>.Enumerator enumerator = TClientBackupJobItem.GetList(Path.GetFileName(b.filename), null).GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						TClientBackupJobItem cji = enumerator.Current;
						cji.Delete();
					}
				}
				if (File.Exists(b.filename))
				{
					File.Delete(b.filename);
					TAudit.Write(TConst.eAuditLevel.Information, TConst.AuditType.Backup, string.Format("Deleted old backup [{0}]", b.filename));
				}
				if (File.Exists(b.encrypredFilename))
				{
					File.Delete(b.encrypredFilename);
					TAudit.Write(TConst.eAuditLevel.Information, TConst.AuditType.Backup, string.Format("Deleted old encryped backup [{0}]", b.filename));
				}
			}
			catch { }
		}

		/// <summary>
		/// Removes jobs that no longer have any items.
		/// </summary>
		private static void deleteJobsWithoutItems()
		{
			foreach (TClientBackupJob cbj in TClientBackupJob.GetListOfEmpty())
			{
				cbj.Delete();
			}
		}

		/// <summary>
		/// Builds a new V2 backup file name for the current connection from the current local time.
		/// SQL Server names carry the text before the first dot of the server's full version plus
		/// "x" for Express or "f" otherwise: a major version M gives "Mx" on Express. Other types
		/// use their numeric type value. The extension is .bak for SQL Server, .mdb for Access and
		/// .unknown otherwise.
		/// </summary>
		private static string getBackupFileName()
		{
			string searchPattern = TConst.Backup.InternalSettingsV2.BACKUP_FILE_FORMAT;
			string databaseReference = TContext.Current.DbConfig.CurrentConnectionSpec.Replace(" ", "_").Replace(":", "_");
			searchPattern = searchPattern.Replace("{DBNAME}", databaseReference);
			searchPattern = searchPattern.Replace("{DBMARKER}", TConst.Backup.InternalSettingsV2.IS_DB_BACKUP);
			if (TContext.Current.DbConfig.DatabaseType == eDatabaseType.SQLServer)
			{
				string _EnvVer = Garrora.Data.Sql.GetSQLFullVersion();
				_EnvVer = _EnvVer.Substring(0, _EnvVer.IndexOf('.'));
				_EnvVer += Garrora.Data.Sql.IsSQLServerExpress() ? "x" : "f";
				searchPattern = searchPattern.Replace("{DBTYPE}", _EnvVer);
			}
			else
			{
				searchPattern = searchPattern.Replace("{DBTYPE}", ((int)TContext.Current.DbConfig.DatabaseType).ToString());
			}
			searchPattern = searchPattern.Replace("{DATETIME}", DateTime.Now.ToString(TConst.Backup.InternalSettingsV2.DATETIME_FORMAT));
			string extensionPart;
			switch (TContext.Current.DbConfig.DatabaseType)
			{
				case eDatabaseType.SQLServer:
					extensionPart = ".bak";
					break;
				case eDatabaseType.Access:
					extensionPart = ".mdb";
					break;
				default:
					extensionPart = ".unknown";
					break;
			}
			searchPattern = searchPattern.Replace("{EXTENSION}", extensionPart);
			return searchPattern;
		}

		private static string getBackupFileNameOLD_NOT_USED()
		{
			string searchPattern = TConst.Backup.InternalSettings.BACKUP_FILE_FORMAT;
			string databaseReference = TContext.Current.DbConfig.CurrentConnectionSpec.Replace(" ", "_").Replace(":", "_");
			searchPattern = searchPattern.Replace("{DBNAME}", databaseReference);
			searchPattern = searchPattern.Replace("{DBMARKER}", TConst.Backup.InternalSettings.IS_DB_BACKUP);
			searchPattern = searchPattern.Replace("{DBTYPE}", ((int)TContext.Current.DbConfig.DatabaseType).ToString());
			searchPattern = searchPattern.Replace("{DATETIME}", DateTime.Now.ToString(TConst.Backup.InternalSettings.DATETIME_FORMAT));
			string extensionPart;
			switch (TContext.Current.DbConfig.DatabaseType)
			{
				case eDatabaseType.SQLServer:
					extensionPart = ".bak";
					break;
				case eDatabaseType.Access:
					extensionPart = ".mdb";
					break;
				default:
					extensionPart = ".unknown";
					break;
			}
			searchPattern = searchPattern.Replace("{EXTENSION}", extensionPart);
			return searchPattern;
		}

		/// <summary>
		/// Copies the Access database file into the folder under a new backup name. A trailing
		/// separator is added when missing, so "D:\Bk" becomes "D:\Bk\". Copy errors, including an
		/// existing target since overwrite is off, are audited, and success is judged only by
		/// whether the target exists afterwards.
		/// </summary>
		private static bool BackupAccessDatabase(string folder, ref string backupFile)
		{
			string file = Backup.getBackupFileName();
			if (folder.LastIndexOf("\\") + 1 != folder.Length)
			{
				folder += "\\";
			}
			string fullPath = folder + file;
			string ol = TContext.Current.DbConfig.FileLoc;
			try
			{
				File.Copy(ol, fullPath);
			}
			catch (Exception ex)
			{
				TAudit.Write(TConst.AuditType.Backup, string.Format("Could not copy to backup location [{0}]", ex.Message));
			}
			bool Result = File.Exists(fullPath);
			backupFile = fullPath;
			return Result;
		}

		/// <summary>
		/// Runs a T-SQL BACKUP DATABASE to a new file in the folder with FORMAT, so a new media set
		/// is written to that file. The attempt time is recorded before the command runs.
		/// CannotCreateDBBackup also switches the session offline, which stops most remote calls.
		/// The timeout and the no-config flag are restored in the finally block.
		/// </summary>
		private static bool BackupSQLDatabase(string folder, ref string backupFile)
		{
			bool Result = true;
			string backupscript = "backup database {0} to disk = '{1}' with format, medianame = '{2}', name = '{3}'";
			string file = Backup.getBackupFileName();
			if (folder.LastIndexOf("\\") + 1 != folder.Length)
			{
				folder += "\\";
			}
			string fullPath = folder + file;
			Settings.Backup.LastBackupAttempt = new DateTime?(DateTime.Now);
			backupscript = Garrora.Data.Sql.Format(backupscript, new object[]
				{
					TContext.Current.DbConfig.DbName,
					fullPath,
					"Disk backup",
					"Garrora database backup"
				});
			bool currentAssumeValue = TDbConfig.AssumeNoConfigFile;
			int currentTimeout = TContext.Current.DbConfig.CommandTimeout;
			try
			{
				TDbConfig.AssumeNoConfigFile = true;
				TContext.Current.DbConfig.CommandTimeout = Backup.BACKUP_TIMOUT_SECONDS;
				Garrora.Data.Sql.Execute(backupscript);
			}
			catch (CannotCreateDBBackup)
			{
				Result = false;
				Backup.OffLine = true;
			}
			catch (Core.Exceptions.DbException)
			{
				Result = false;
			}
			finally
			{
				TDbConfig.AssumeNoConfigFile = true;
				TContext.Current.DbConfig.CommandTimeout = currentTimeout;
				TDbConfig.AssumeNoConfigFile = currentAssumeValue;
			}
			backupFile = fullPath;
			return Result;
		}

		/// <summary>
		/// Copies the backup over the Access file, overwriting it, and tries up to five times with
		/// a one-second pause after each failure. Example: a file locked for 2.5 seconds fails at 0
		/// s, 1 s and 2 s and succeeds on the fourth try at about 3 s. After five failures the
		/// result is UnknownError.
		/// </summary>
		private static Core.Db.Errors RestoreAccessDatabase(TContext.TContextInfo ci, string backupFileFullPath)
		{
			Core.Db.Errors Result = Core.Db.Errors.UnknownError;
			int tries = 0;
			bool ok = false;
			do
			{
				try
				{
					tries++;
					File.Copy(backupFileFullPath, ci.DbConfig.FileLoc, true);
					ok = true;
				}
				catch (Exception)
				{
					Thread.Sleep(1000);
				}
			}
			while (!ok && tries < 5);
			if (ok)
			{
				Result = Core.Db.Errors.OK;
			}
			return Result;
		}

		/// <summary>
		/// When threaded, RestoreResult is set to InProgress, the work runs on a background thread,
		/// and InProgress is returned at once. Callers poll RestoreResult, which the worker sets in
		/// its finally block.
		/// </summary>
		private static Core.Db.Errors RestoreSQLDatabase(TContext.TContextInfo ci, string saPassword, string backupFileFullPath, bool threaded)
		{
			Core.Db.Errors Result;
			if (threaded)
			{
				Backup.RestoreResult = Core.Db.Errors.InProgress;
				new Thread(delegate ()
				{
					Backup._restoreSQLDatabase(ci, saPassword, backupFileFullPath, threaded);
				})
				{
					Name = "Restore Thread",
					IsBackground = true
				}.Start();
				Result = Core.Db.Errors.InProgress;
			}
			else
			{
				Result = Backup._restoreSQLDatabase(ci, saPassword, backupFileFullPath, threaded);
			}
			return Result;
		}

		/// <summary>
		/// Restores over the connection's database using a connection raised to sa on MASTER. The
		/// database is put into single-user mode, and a plain REPLACE restore is tried first. If
		/// that fails, the error text is parsed for the logical names and target paths and the
		/// restore is retried with MOVE clauses. On success the application's SQL user is
		/// recreated. RestoreResult and ErrorMessage carry the outcome.
		/// </summary>
		private static Core.Db.Errors _restoreSQLDatabase(TContext.TContextInfo ci, string saPassword, string backupFileFullPath, bool threaded)
		{
			Core.Db.Errors Result = Core.Db.Errors.UnknownError;
			bool setMulti = false;
			SqlServer.PreviousConnectionInfo pci = SqlServer.ElevateConnection(ci, "sa", saPassword, "MASTER");
			try
			{
				string sql = "alter database {0} set single_user with rollback immediate; ";
				sql = Garrora.Data.Sql.Format(sql, new object[]
					{
						pci.database
					});
				try
				{
					Garrora.Data.Sql.Execute(sql);
					// Multi-user mode is restored in the finally block only when single-user mode
					// was actually set.
					setMulti = true;
				}
				catch (Core.Exceptions.DbException dbex)
				{
					string sqlError = dbex.Error.ToString();
				}
				sql = "";
				sql += "restore database {0} ";
				sql += "from disk = '{1}' ";
				sql += "WITH REPLACE; ";
				sql = Garrora.Data.Sql.Format(sql, new object[]
					{
						pci.database,
						backupFileFullPath
					});
				try
				{
					Garrora.Data.Sql.Execute(sql);
				}
				catch (Core.Exceptions.DbException dbex)
				{
					Garrora.Data.Sql.SqlServer e = new Garrora.Data.Sql.SqlServer();
					// The parsed error gives the logical data and log names and the paths to move
					// them to. Without them the restore fails with the parser's reason.
					Garrora.Data.Sql.SqlServer.DBInfo info = e.ParseErrorMessage(pci.database, dbex.Message);
					if (info.ok)
					{
						sql = "";
						sql += "restore database {0} ";
						sql += "from disk = '{1}' ";
						sql += "WITH MOVE '{2}' TO '{3}', ";
						sql += "MOVE '{4}' TO '{5}', ";
						sql += "REPLACE ";
						sql = Garrora.Data.Sql.Format(sql, new object[]
							{
								pci.database,
								backupFileFullPath,
								info.ROWS,
								info.RowFileName,
								info.LOG,
								info.LogFileName
							});
						try
						{
							Garrora.Data.Sql.Execute(sql);
						}
						catch (Core.Exceptions.DbException ex)
						{
							throw new CannotRestore(string.Concat(new object[]
								{
									"Cannot overwrite existing database files [",
									ex.Message,
									"] [",
									sql,
									"] "
								}));
						}
						catch (Exception ex2)
						{
							throw ex2;
						}
					}
					else
					{
						throw new CannotRestore(info.FailReason);
					}
				}
				Result = Core.Db.Errors.OK;
			}
			catch (CannotCreateDBBackup)
			{
				Result = Core.Db.Errors.CannotCreateDBBackup;
			}
			catch (CannotRestore ex3)
			{
				Backup.ErrorMessage = ex3.Message;
				Result = Core.Db.Errors.CannotRestore;
			}
			catch (Exception ex4)
			{
				Backup.ErrorMessage = ex4.Message;
				Result = Core.Db.Errors.UnknownError;
			}
			finally
			{
				if (setMulti)
				{
					string sql = "alter database {0} set multi_user; ";
					sql = Garrora.Data.Sql.Format(sql, new object[]
						{
							pci.database
						});
					try
					{
						Garrora.Data.Sql.Execute(sql);
					}
					catch
					{
					}
				}
				// After a successful restore the application's SQL user is created again with the
				// saved credentials, before the raised connection is dropped.
				if (Result == Core.Db.Errors.OK)
				{
					SqlServer.CreateSQLUser(ci, pci.username, pci.password, pci.database, true);
				}
				SqlServer.DepressConnection(ci, pci);
				Backup.RestoreResult = Result;
			}
			return Result;
		}

		/// <summary>
		/// Asks the server for an immediate-backup request only when CheckServerForASAPBackups is
		/// on.
		/// </summary>
		public static bool BackupASAP()
		{
			bool Result = false;
			if (Settings.Backup.CheckServerForASAPBackups)
			{
				Result = Backup._ASAP();
			}
			else
			{
				Result = false;
			}
			return Result;
		}

		/// <summary>
		/// True only when the remote database answers and the server has an ASAP request for this
		/// client.
		/// </summary>
		private static bool _ASAP()
		{
			Backup b = new Backup();
			return b.ChkServerDatabase() && b.IsBackupRequested();
		}

		/// <summary>
		/// Body of the threaded transfer. It returns false without a user context or when the
		/// remote database does not answer. The ASAP flag is read before uploading, so only a
		/// request present at the start is cleared afterwards. The next due date is set to now plus
		/// MinutesBetweenDataTransfers; the server folder is then cleared and the local job records
		/// are tidied.
		/// </summary>
		private bool StartBackupSameThread(string folder, bool force, DateTime nextBackupDue, Server.BackupLabelDelegate backupLabelDel)
		{
			if (TContext.Current.UserInfo == null)
			{
				return false;
			}
			bool Result = false;
			if (this.ChkServerDatabase())
			{
				bool backupRequested = this.IsBackupRequested();
				if (backupLabelDel != null)
				{
					backupLabelDel("Transferring backup to remote server");
				}
				this.TransferFolder(folder);
				nextBackupDue = DateTime.Now.Add(new TimeSpan(0, Settings.Backup.MinutesBetweenDataTransfers, 0));
				this.SetNextBackupDueDate(nextBackupDue);
				if (backupRequested)
				{
					this.ClearBackupRequest();
				}
				this._onStatus(Backup.eCurrentAction.CleaningOldBackupsOnServer);
				this.DeleteOldBackupsOnServer();
				this.tidyClientBackupJobDB();
				Result = true;
				if (backupLabelDel != null)
				{
					backupLabelDel("Remote transfer done");
				}
				this._onStatus(Backup.eCurrentAction.TransferComplete);
			}
			else
			{
				TAudit.Write(TConst.eAuditLevel.Warning, TConst.AuditType.Backup, "Check remote database failed [StartBackupSameThread]");
			}
			return Result;
		}

		/// <summary>
		/// Uploads each file directly inside folderName as one remote job and records it under the
		/// most recent local Server job. Items of that job that were not uploaded this time but
		/// have an Ok copy are re-registered on the server with their earlier encrypted name and
		/// checksum. Afterwards the job is marked complete and encrypted files with no plain
		/// original are deleted. Nothing happens when offline or without a positive client ID.
		/// </summary>
		public void TransferFolder(string folderName)
		{
			if (Backup.OffLine)
			{
				return;
			}
			string JobName = "Automatic Backup";
			int clientID = Backup.ClientID;
			if (clientID > 0)
			{
				// Appends a trailing separator when missing. An empty folderName makes Substring
				// throw.
				if (folderName.Substring(folderName.Length - 1, 1) != "\\")
				{
					folderName += "\\";
				}
				FileInfo[] Files;
				Garrora.Soap.Transfer.Transfer transfer = new Garrora.Soap.Transfer.Transfer();
				try
				{
					transfer.Url = TConst.TransferSoap.Url;
					string appVersion = transfer.GetVersion();
					string coreVersion = transfer.CoreVersion();
					string jobName = transfer.GetJobName();
					string code = "";
					// The key goes to the server only when the sharing setting is on. Otherwise an
					// empty code is sent, which is why DownloadFile falls back to the local key.
					if (Settings.Backup.ShareCyriptKeyWithGarrora)
					{
						code = Settings.Backup.CyriptKey;
					}
					string currentLocation = this.makeValidFolderName(TContext.Current.ActivationInfo.CompanyName);
					currentLocation = currentLocation + "\\" + this.makeValidFolderName(TContext.Current.DbConfig.CurrentConnectionSpec);
					string folder = "";
					// PrepareJob returns the remote job ID used by every upload call below.
					int remoteJobID = transfer.PrepareJob("YOUR_TRANSFER_SERVICE_KEY", clientID, currentLocation, code, jobName, JobName, TContext.Current.UserInfo.IPAddress, TContext.Current.UserInfo.MachineName, ref folder);
					DirectoryInfo sVIByDate = new DirectoryInfo(folderName);
					Files = sVIByDate.GetFiles();
					int? id = TClientBackupJob.GetMostRecentID(TClientBackupJob.eBackupType.Server);
					int lastID = id?? 0;
					TClientBackupJob cbj;
					if (lastID == 0)
					{
						cbj = new TClientBackupJob();
						cbj.Add();
					}
					else
					{
						cbj = new TClientBackupJob(lastID, TClientBackupJob.eReadOptions.Active);
					}
					cbj.ServerBackupJobID = remoteJobID;
					cbj.JobName = JobName;
					cbj.BackupType = TClientBackupJob.eBackupType.Server;
					cbj.SOAPApplicationVersion = appVersion;
					cbj.SOAPCoreVersion = coreVersion;
					cbj.JobDate = DateTime.Now;
					cbj.Update();
					int thisFileNumber = 1;
					List<string> filesFound = new List<string>();
					foreach (FileInfo Fi in Files)
					{
						// File numbers run from 1 to the file count. Only successful uploads are
						// listed for the re-registration check below.
						if (!this.UploadSingleFile(cbj.ID, remoteJobID, jobName, Fi.FullName, thisFileNumber++, Files.Length))
						{
							TAudit.Write(TConst.eAuditLevel.Error, TConst.AuditType.Backup, "CreateBITSUploadJobForSingleFile failed. FullName: " + Fi.FullName);
						}
						else
						{
							filesFound.Add(Fi.FullName.ToLower());
						}
					}
					foreach (TClientBackupJobItem tClientBackupJobItem in TClientBackupJobItem.GetList(cbj.ID))
					{
						if (!filesFound.Contains(tClientBackupJobItem.FullLocalPath.ToLower()))
						{
							List<TClientBackupJobItem> itemsMatch = TClientBackupJobItem.GetListOfAllOfThisFile(tClientBackupJobItem.ID).FindAll((TClientBackupJobItem o) => o.Status == TClientBackupJobItem.eFileBackupStatus.Ok);
							if (itemsMatch.Count > 0)
							{
								string matchChecksum = itemsMatch[0].EncryptedCheckSum;
								string matchFilename = itemsMatch[0].EncryptedFilename;
								bool IsDatabaseBackup = (tClientBackupJobItem.Filename.Contains(TConst.Backup.InternalSettings.IS_DB_BACKUP) || tClientBackupJobItem.Filename.Contains(TConst.Backup.InternalSettingsV2.IS_DB_BACKUP)) ? true : false;
								int tJobItemID = transfer.AboutToSend("YOUR_TRANSFER_SERVICE_KEY", remoteJobID, matchFilename, matchChecksum, IsDatabaseBackup);
								transfer.MarkFileAsComplete("YOUR_TRANSFER_SERVICE_KEY", tJobItemID);
							}
						}
					}
					try
					{
						transfer.MarkAsComplete("YOUR_TRANSFER_SERVICE_KEY", clientID, jobName);
					}
					catch (Exception ex3)
					{
						TAudit.Write(TConst.eAuditLevel.Error, TConst.AuditType.Backup, "Exception: " + ex3.Message);
					}
					FileInfo[] currentFiles = new DirectoryInfo(folderName).GetFiles();
					foreach (FileInfo Fi2 in new DirectoryInfo(folderName + "\\" + TConst.Backup.InternalSettings.ENCRYPTED_FOLDER).GetFiles())
					{
						string vanillaName = Fi2.Name;
						// Each extension is cut at its last occurrence, but only when that
						// occurrence is not at the start of the name.
						if (vanillaName.LastIndexOf(TConst.Backup.InternalSettings.ENCRYPTED_EXTENSION) > 0)
						{
							vanillaName = vanillaName.Substring(0, vanillaName.LastIndexOf(TConst.Backup.InternalSettings.ENCRYPTED_EXTENSION));
						}
						if (vanillaName.LastIndexOf(TConst.Backup.InternalSettings.ZIP_EXTENSION) > 0)
						{
							vanillaName = vanillaName.Substring(0, vanillaName.LastIndexOf(TConst.Backup.InternalSettings.ZIP_EXTENSION));
						}
						if (currentFiles.Count((FileInfo o) => o.Name.ToLower() == vanillaName.ToLower()) == 0)
						{
							Fi2.Delete();
						}
					}
				}
				finally
				{
					if (transfer != null)
					{
						transfer.Dispose();
					}
				}
			}
		}

		private void ExceptionMessage(Exception ex, string s)
		{
			Console.WriteLine("---EXCEPTION::" + s + "::" + ex.ToString());
		}

		/// <summary>
		/// SHA-256 of the file as upper-case hex without dashes, 64 characters long. Only paths
		/// starting with "c:\" (any case) are hashed, and any other path gives an empty string,
		/// which makes UploadSingleFile skip the file. A missing file is audited and also gives an
		/// empty string. IO errors are rethrown, and other errors give an empty string.
		/// </summary>
		private string GetChecksum(string file)
		{
			string Result = "";
			if (file.ToLower().IndexOf("c:\\") == 0)
			{
				try
				{
					using (FileStream fs = File.OpenRead(file))
					{
						SHA256Managed sha = new SHA256Managed();
						Result = BitConverter.ToString(sha.ComputeHash(fs)).Replace("-", string.Empty);
					}
				}
				catch (FileNotFoundException)
				{
					TAudit.Write(TConst.eAuditLevel.Warning, TConst.AuditType.Backup, string.Format("Unable to find [{0}] after successfull DB backup. It's probably on the server", file));
				}
				catch (IOException ex)
				{
					this.ExceptionMessage(ex, "GetChecksum [System.IO.IOException] (" + file + ")");
					throw;
				}
				catch (Exception ex2)
				{
					this.ExceptionMessage(ex2, "GetChecksum (" + file + ")");
					return "";
				}
			}
			return Result;
		}

		/// <summary>
		/// Due when the server has no date (MinValue) or its date has passed.
		/// </summary>
		private bool IsBackupDue()
		{
			DateTime nextBackupDue = this.GetNextBackupDueDate();
			return nextBackupDue == DateTime.MinValue || nextBackupDue < DateTime.Now;
		}

		/// <summary>
		/// Reads the server's ASAP flag for this client. It returns false when offline, without a
		/// positive client ID, or on any error.
		/// </summary>
		private bool IsBackupRequested()
		{
			bool Result = false;
			try
			{
				if (Backup.OffLine)
				{
					return Result;
				}
				int clientID = Backup.ClientID;
				if (clientID > 0)
				{
					using (Garrora.Soap.Transfer.Transfer transfer = new Garrora.Soap.Transfer.Transfer())
					{
						transfer.Url = TConst.TransferSoap.Url;
						Result = transfer.GetBackupASAP("YOUR_TRANSFER_SERVICE_KEY", clientID);
					}
				}
			}
			catch (Exception)
			{
			}
			return Result;
		}

		/// <summary>
		/// Clears the server's ASAP flag. Remote errors propagate to the caller.
		/// </summary>
		private void ClearBackupRequest()
		{
			if (Backup.OffLine)
			{
				return;
			}
			int clientID = Backup.ClientID;
			if (clientID > 0)
			{
				using (Garrora.Soap.Transfer.Transfer transfer = new Garrora.Soap.Transfer.Transfer())
				{
					transfer.Url = TConst.TransferSoap.Url;
					transfer.SetBackupASAP("YOUR_TRANSFER_SERVICE_KEY", clientID, false);
				}
			}
		}

		/// <summary>
		/// Uploads one file. A checksum is taken first, and a previous encrypted copy is reused
		/// when an Ok record with the same name and checksum exists and that copy's checksum still
		/// matches; otherwise the file is zipped and encrypted with the local key. The file is
		/// uploaded only when the server reports it does not already hold it. The Ok or Failed
		/// record is then written, and a LocalOnly record is ensured. The return is false only when
		/// an exception escapes the inner body.
		/// </summary>
		private bool UploadSingleFile(int clientBackupJobID, int jobID, string JobName, string filename, int thisFileNumber, int totalFiles)
		{
			this._onStatus(Backup.eCurrentAction.PreparingFile);
			bool Result = true;
			bool DatabaseBackup = false;
			if (filename.IndexOf(TConst.Backup.InternalSettings.IS_DB_BACKUP, 0) > -1)
			{
				DatabaseBackup = true;
			}
			if (filename.IndexOf(TConst.Backup.InternalSettingsV2.IS_DB_BACKUP, 0) > -1)
			{
				DatabaseBackup = true;
			}
			eDatabaseType dbt = TServerBackupJobItem.getDBTypeFromFilename(filename);
			DateTime date;
			string folder = Path.GetDirectoryName(filename);
			
			// Encrypted copies live in ENCRYPTED_FOLDER beside the source file, and the folder is
			// created when missing.
			string workingfolder = folder + "\\" + TConst.Backup.InternalSettings.ENCRYPTED_FOLDER;
			if (workingfolder.Substring(workingfolder.Length - 1, 1) != "\\")
			{
				workingfolder += "\\";
			}
			if (!Directory.Exists(workingfolder))
			{
				Directory.CreateDirectory(workingfolder);
			}
			folder = workingfolder;
			bool requiredEncrypting = false;
			bool requiredUploading = false;
			Garrora.Soap.Transfer.Transfer transfer = new Garrora.Soap.Transfer.Transfer();
			try
			{
				transfer.Url = TConst.TransferSoap.Url;
				string sChecksum = "";
				string SQLFilename = Path.GetFileName(filename);
				string justFolder = Path.GetDirectoryName(filename);
				try
				{
					sChecksum = this.GetChecksum(filename);
					// Files that give no checksum, for example any path outside drive C, are
					// skipped with no record and no status event.
					if (sChecksum != "" && File.Exists(filename))
					{
						bool encryptThisFile = true;
						string encryptedFilename = "";
						string encryptedCheckSum = "";
						string encryptedNewCheckSum = "";
						date = File.GetLastWriteTime(filename);
						int? i_possEncryptedMatch = TClientBackupJobItem.FindRecordByChecksum(Path.GetFileName(filename), sChecksum, TClientBackupJobItem.eFileBackupStatus.Ok);
						if (i_possEncryptedMatch != null)
						{
							TClientBackupJobItem cjiMatch = new TClientBackupJobItem((int)i_possEncryptedMatch, TClientBackupJobItem.eReadOptions.Active);
							encryptedCheckSum = cjiMatch.EncryptedCheckSum;
							encryptedFilename = cjiMatch.EncryptedFilename;
							if (File.Exists(workingfolder + encryptedFilename))
							{
								encryptedNewCheckSum = this.GetChecksum(workingfolder + encryptedFilename);
								// A matching checksum means the stored encrypted copy is unchanged
								// since it was uploaded, so it can be reused without encrypting
								// again.
								if (encryptedNewCheckSum == encryptedCheckSum)
								{
									encryptThisFile = false;
								}
							}
						}
						if (encryptThisFile)
						{
							requiredEncrypting = true;
							encryptedFilename = Path.GetFileName(filename);
							this._onStatus(Backup.eCurrentAction.Encrypting);
							// The zip is written into the working folder. The returned full path
							// is hashed, then reduced to its file name for the server calls.
							ZipAndCrypt zac = new ZipAndCrypt(filename, workingfolder + encryptedFilename + TConst.Backup.InternalSettings.ZIP_EXTENSION, Settings.Backup.CyriptKey);
							encryptedFilename = zac.ZipBackupFile();
							encryptedNewCheckSum = this.GetChecksum(encryptedFilename);
							encryptedFilename = Path.GetFileName(encryptedFilename);
						}
						// A return of 0 means the server does not hold this encrypted file with
						// this checksum for the job. Any other value is the existing item's ID,
						// and the upload is skipped.
						int iFileSent = transfer.ChkForExistingFile("YOUR_TRANSFER_SERVICE_KEY", jobID, encryptedFilename, encryptedNewCheckSum, DatabaseBackup);
						int fileVersion = 1;
						if (iFileSent == 0)
						{
							requiredUploading = true;
							this._onStatus(Backup.eCurrentAction.Uploading);
							iFileSent = transfer.AboutToSend("YOUR_TRANSFER_SERVICE_KEY", jobID, encryptedFilename, encryptedNewCheckSum, DatabaseBackup);
							Transfer t = new Transfer();
							t.OnChunkUploaded = new Transfer._OnChunkUploaded(this.transferChunkUploaded);
							string s1 = this.makeValidFolderName(TContext.Current.ActivationInfo.CompanyName);
							s1 = s1 + "\\" + this.makeValidFolderName(TContext.Current.DbConfig.CurrentConnectionSpec);
							// The remote target folder is "<company>\<connection>", with invalid
							// file-name characters replaced in each part.
							if (t.SendFileToServer(workingfolder + encryptedFilename, s1))
							{
								transfer.MarkFileAsComplete("YOUR_TRANSFER_SERVICE_KEY", iFileSent);
							}
							else
							{
								Result = false;
							}
						}
						else
						{
							this._onStatus(Backup.eCurrentAction.Skipping);
						}
						// The existing Ok record is found by checksum first, then by file name, so
						// a changed file updates its earlier record instead of adding a new one.
						int? i = TClientBackupJobItem.FindRecordByChecksum(SQLFilename, sChecksum, TClientBackupJobItem.eFileBackupStatus.Ok);
						if (i == null)
						{
							i = TClientBackupJobItem.FindRecordByFilename(SQLFilename, TClientBackupJobItem.eFileBackupStatus.Ok);
						}
						TClientBackupJobItem cji;
						if (i != null)
						{
							cji = new TClientBackupJobItem(i.Value, TClientBackupJobItem.eReadOptions.Active);
						}
						else
						{
							cji = new TClientBackupJobItem();
							cji.Add();
						}
						cji.FileVersion = fileVersion;
						cji.RemoteJobID = jobID;
						cji.RemoteJobItemID = iFileSent;
						cji.ClientBackupJobID = clientBackupJobID;
						cji.JobName = JobName;
						cji.Filename = SQLFilename;
						cji.LocalDirectory = justFolder;
						cji.FileDate = date;
						cji.IsDatabaseBackup = DatabaseBackup;
						cji.DatabaseType = dbt;
						cji.EncryptedCheckSum = encryptedNewCheckSum;
						cji.EncryptedFilename = encryptedFilename;
						if (!Result)
						{
							cji.Status = TClientBackupJobItem.eFileBackupStatus.Failed;
						}
						else
						{
							cji.Status = TClientBackupJobItem.eFileBackupStatus.Ok;
						}
						cji.Update();
						// A LocalOnly record is added when none matches this checksum. It is
						// attached to the most recent local job, or to 0 when no local job exists.
						i = TClientBackupJobItem.FindRecordByChecksum(SQLFilename, sChecksum, TClientBackupJobItem.eFileBackupStatus.LocalOnly);
						if (i == null)
						{
							cji = new TClientBackupJobItem();
							cji.Add();
							cji.FileVersion = fileVersion;
							cji.ClientBackupJobID = TClientBackupJob.GetMostRecentID(TClientBackupJob.eBackupType.LocalOnly) ?? 0;
							cji.Filename = SQLFilename;
							cji.LocalDirectory = justFolder;
							cji.FileDate = date;
							cji.IsDatabaseBackup = DatabaseBackup;
							cji.DatabaseType = dbt;
							cji.Status = TClientBackupJobItem.eFileBackupStatus.LocalOnly;
							cji.Update();
						}
						Result = true;
						Backup.cFileInfo fi = new Backup.cFileInfo();
						fi.FileName = filename;
						fi.TotalFiles = totalFiles;
						fi.FilesSent = thisFileNumber;
						fi.RequiredEncrypting = requiredEncrypting;
						fi.RequiredUploaded = requiredUploading;
						this._onStatus(Backup.eCurrentAction.FileComplete, fi);
					}
				}
				catch (Exception ex)
				{
					this.ExceptionMessage(ex, "Exception ");
					Result = false;
				}
			}
			finally
			{
				if (transfer != null)
				{
					transfer.Dispose();
				}
			}
			return Result;
		}

		/// <summary>
		/// Replaces every character that is invalid in a file name, backslash included, with an
		/// underscore. Example: "A/B:C" becomes "A_B_C".
		/// </summary>
		private string makeValidFolderName(string s)
		{
			foreach (char illegal in Path.GetInvalidFileNameChars())
			{
				s = s.Replace(illegal, '_');
			}
			return s;
		}

		/// <summary>
		/// Same text as the job name that TransferFolder gives server jobs.
		/// </summary>
		public const string TransferedJobName = "Automatic Backup";

		/// <summary>
		/// Same text as the job name that BackupDatabase gives the local job.
		/// </summary>
		public const string LocalJobName = "Local Backup";

		/// <summary>
		/// Set to "Ok" at the start of BackupDatabase and replaced by a reason when the backup
		/// fails.
		/// </summary>
		public string BackupResultString = "";

		private string _RemoteServer = TConst.BITS.Server;

		private string _RemoteDir = "UPLOADS/";

		/// <summary>
		/// Set by BackupDatabase. It becomes Okay only when a backup item was recorded.
		/// </summary>
		public Backup.eBackupResult BackupResult;

		/// <summary>
		/// Full path of the last successful backup, or empty after a failure.
		/// </summary>
		public string BackupFile;

		/// <summary>
		/// Progress handler, raised on the thread doing the work.
		/// </summary>
		public Backup.onStatus OnStatus;

		/// <summary>
		/// Two hours (7,200 seconds), applied to the backup command and to FlexibleRestore.
		/// </summary>
		public static int BACKUP_TIMOUT_SECONDS = 7200;

		/// <summary>
		/// Process-wide. It is set when the client-ID lookup fails or a SQL backup raises
		/// CannotCreateDBBackup, and nothing in this class sets it back to false.
		/// </summary>
		public static bool OffLine = false;

		private static string Transfer_Lock_Desc = "Used to stop more than one backup task running simultaneously";

		private Backup.AfterBackupDel _afterBackup;

		private Backup.AfterTransferDel _afterTransfer;

		/// <summary>
		/// Read by DoBackupIfRequired right after StartThreadedTransfer to decide who releases the
		/// lock.
		/// </summary>
		private bool _transferStarted;

		/// <summary>
		/// Holds the message of the last failed SQL restore.
		/// </summary>
		public static string ErrorMessage = "";

		/// <summary>
		/// When true, the first client-ID SOAP error shows a popup. The flag is then cleared.
		/// </summary>
		public static bool ShowErrorPopup = false;

		/// <summary>
		/// 0 means not yet looked up, -1 means demo, offline or failed, and a positive value is a
		/// valid ID.
		/// </summary>
		private static int _clientID = 0;

		/// <summary>
		/// Final status of the last SQL restore. It stays InProgress while a threaded restore runs.
		/// </summary>
		public static Core.Db.Errors RestoreResult = Core.Db.Errors.UnknownError;

		private enum BackupLocation
		{
			Local,
			Server
		}

		private delegate int DelStartBackup();

		/// <summary>
		/// Outcome of BackupDatabase. Unknown is the default value of the field.
		/// </summary>
		public enum eBackupResult
		{
			Unknown,
			Okay,
			DBCannotSaveBackupFileToSpecifiedLocation,
			InvalidFolder
		}

		public delegate void AfterBackupDel();

		public delegate void AfterTransferDel();

		private delegate bool DelStartTransfer(string folder, bool force, DateTime nextBackupDue, Server.BackupLabelDelegate backupLabelDel);

		/// <summary>
		/// Progress steps raised through OnStatus. ChunkUploaded and ChunkDownloaded carry a
		/// cChunkInfo, and FileComplete carries a cFileInfo. The other steps raised in this class
		/// carry null.
		/// </summary>
		public enum eCurrentAction
		{
			CheckingBackupFolder,
			BackingUpDatabase,
			UpdatingLocalInfo,
			CleaningOldBackups,
			BackupComplete,
			InitalizingTransfer,
			PreparingFile,
			Encrypting,
			Uploading,
			Downloading,
			ChunkUploaded,
			ChunkDownloaded,
			FileReceived,
			Decrypting,
			Skipping,
			FileComplete,
			CleaningOldBackupsOnServer,
			TransferComplete
		}

		public delegate void onStatus(Backup.eCurrentAction currentAction, object o);

		/// <summary>
		/// Chunk progress payload. The kB properties divide by 1024 and format with thousands
		/// separators: 1,572,864 bytes shows as "1,536", and 0 bytes shows as an empty string
		/// because the "#,###" format prints no digits for zero.
		/// </summary>
		public class cChunkInfo
		{
			public string kBSend
			{
				get
				{
					return (this.BytesSent / 1024L).ToString("#,###");
				}
			}

			public string kBTotal
			{
				get
				{
					return (this.BytesTotal / 1024L).ToString("#,###");
				}
			}

			public string ChunkFileName;

			public int ChunksTotal;

			public int ChunksSent;

			public long BytesTotal;

			public long BytesSent;

			public double EstimatedSecondsRemaining;

			public double TotalSeconds;
		}

		/// <summary>
		/// Per-file completion payload for FileComplete events.
		/// </summary>
		public class cFileInfo
		{
			public string FileName;

			public int FilesSent;

			public int TotalFiles;

			public bool RequiredUploaded;

			public bool RequiredEncrypting;
		}

		/// <summary>
		/// A local backup file and the path of its encrypted copy. BackupDate stays
		/// DateTime.MinValue when the name holds no readable timestamp, so such files sort as
		/// oldest.
		/// </summary>
		private class backupFile
		{
			public string filename;

			public string encrypredFilename;

			public DateTime BackupDate;
		}

		/// <summary>
		/// Progress callback used by CreateNoDocsBackup: a short step name plus optional detail.
		/// </summary>
		public delegate void Feedback(string overview, string detailed = "");
	}
}
