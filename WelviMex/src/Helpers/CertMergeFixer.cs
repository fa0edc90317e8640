/*
 * Finds unfinished, unqueued certificate rows that have no contact syncs, no queued row sharing
 * their SyncGuid, and at least one database property with a negative GarroraID, then writes each
 * of them back as a new queued copy. CompileFixList first collects every such certificate and only
 * then fixes them all. CurrentContainer is shared state: the traversal callback reads it, so it
 * must be set before each certificate's properties are walked.
 */
using Garrora.CertificateBuilder.Core;
using CertificateCore = Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.Data;
using WelviMex.Models.Shell;
using System;
using System.Collections.Generic;
using System.Linq;


namespace WelviMex.Helpers
{
	public class CertMergeFixer
	{
		private CertToDBPropertyContainer CurrentContainer { get; set; }
		private List<CertToDBPropertyContainer> Containers { get; set; } = new List<CertToDBPropertyContainer>();

		/// <summary>
		/// Callback for TraverseProperties; it keeps only database properties and adds them to
		/// whichever container CurrentContainer holds at that moment.
		/// </summary>
		private void ActionForPropertyies(CertificateCore.GarroraProperty cp, Certificate c)
		{
			if (cp is CertificateCore.GarroraDBProperty p && CurrentContainer != null)
			{
				CurrentContainer.Properties.Add(p);
			}
		}

		public void CompileFixList(ShellLogDelegate log)
		{
			List<TCertificateData> list = TCertificateData.GetList<TCertificateData>(Sql.Format("select * from {0} where Complete={false} and Queued={false} {!dad}", TCertificateData.DatabaseTableName));
			// Rows with any contact sync, including deleted ones, are dropped before any further
			// checks.
			list.RemoveAll(o => o.ContactSyncsIncludingDeleted != null && o.ContactSyncsIncludingDeleted.Count > 0);

			var certsToFix = new List<CertToDBPropertyContainer>();

			foreach (TCertificateData c in list)
			{
				// A null count result is treated as zero, so the row goes ahead only when no
				// queued row shares its SyncGuid.
				if ((Sql.ExecuteGetFirstValue(Sql.Format("select count(*) from {0} where Queued={true} and SyncGuid='{1}'", TCertificateData.DatabaseTableName, c.SyncGUID)) ?? 0) == 0)
				{
					var cpm = CertificateCore.PropertyMap.DeserializePropertyMap(c.CertificateJson);
					// Rows whose JSON does not deserialize into a property map are skipped without
					// a log entry.
					if (cpm == null)
					{
						continue;
					}

					var cpw = new CertToDBPropertyContainer
					{
						CertData = c,
					};
					CurrentContainer = cpw;

					foreach (var l in cpm.PropertiesValues)
					{
						// Each top-level value is walked in turn, so database properties at any
						// depth feed the callback.
						cpm.TraverseProperties(ActionForPropertyies, l, null);
					}
					// A fix is needed only if at least one database property still has a negative
					// GarroraID.
					if (!CurrentContainer.NeedsFix)
					{
						continue;
					}

					certsToFix.Add(CurrentContainer);

					log?.Invoke($"found cert {c.ShortCode}, ID {c.ID}, Number {c.CertNo}", eShellLogSeverity.Default);
				}
				else
				{
					log?.Invoke($"Nothing to do Cert {c.ShortCode}, ID {c.ID}, Number {c.CertNo},  already has queued version", eShellLogSeverity.Default);
				}
			}

			foreach (var i in certsToFix)
			{
				// Fixing waits until the scan is complete, so the new queued rows cannot affect
				// the per-row SyncGuid check above.
				i.Fix();
				log?.Invoke($"FIXED Cert {i.CertData.ShortCode}, ID {i.CertData.ID}, Number {i.CertData.CertNo}, now in received list", eShellLogSeverity.Default);
			}

			log?.Invoke($"DONE {certsToFix.Count} certs updated", eShellLogSeverity.Default);

		}

		/// <summary>
		/// Holds one certificate row and the database properties found in its JSON.
		/// </summary>
		private class CertToDBPropertyContainer
		{
			public TCertificateData CertData { get; set; }
			public List<CertificateCore.GarroraDBProperty> Properties { get; set; } = new List<CertificateCore.GarroraDBProperty>();
			public bool NeedsFix => Properties.FindAll(o => o.GarroraID < 0).Count > 0;
			public List<CertificateCore.GarroraDBProperty> PropertiesThatHaveNegativeIDs => Properties.FindAll(o => o.GarroraID < 0);

			public void Fix()
			{
				if (CertData != null)
				{
					// Copies the row and flags the copy as queued with a fresh SyncVersionGUID;
					// the original row's fields are left unchanged here.
					var ntcd = new TCertificateData(CertData.CopyRow(true), TBase.eReadOptions.Archived);
					ntcd.Queued = true;
					ntcd.SyncVersionGUID = Guid.NewGuid().ToString();
					ntcd.AddKeyGUIDOnUpdate = true;
					ntcd.SetSomethingChanged();
					ntcd.Update();
				}
			}
		}
	}
}
