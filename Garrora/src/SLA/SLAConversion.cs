/*
 * Converts old TSLA records into new service level agreements, contract linkers and per-job
 * instances, then merges agreements whose settings match. Process loads the active jobs, each
 * address's grouping and a cache of the old SLAs. For each job with a known location address, it
 * looks up a matching old SLA and creates one new agreement per old SLA, one linker per contract
 * and one instance per job. MergeServiceLevelAgreements then groups agreements by a key of four
 * settings, points linker and instance rows at the first agreement of each group and archives the
 * rest. UpdateProgress is raised without a null check, so a handler must be attached before
 * Process runs.
 */
using Garrora.Data;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Garrora.SLA
{
  public class SLAConversion
  {
    /// <summary>
    /// current is the running count of processed jobs, or 0 for stage messages.
    /// </summary>
    public delegate void UpdateProgressHandler(int current, string message);

    public event UpdateProgressHandler UpdateProgress;

    private List<TSLA> OldSLAs;

    public SLAConversion()
    {
      OldSLAs = TSLA.GetList();
    }

    private Random r = new Random();

    /// <summary>
    /// Random.Next excludes its upper bound, so each channel falls in 0 to 254.
    /// </summary>
    private Color GetRandomColour()
    {
      return Color.FromArgb(r.Next(0, 255), r.Next(0, 255), r.Next(0, 255));
    }

    /// <summary>
    /// The first active agreement seen for a key becomes the group's master, and later ones with
    /// the same key become its merge items.
    /// </summary>
    public void MergeServiceLevelAgreements()
    {
      List<TServiceLevelAgreement> l = TServiceLevelAgreement.GetList(TBase.eReadOptions.Active);

      Dictionary<string, SLAContainer> d = new Dictionary<string, SLAContainer>();

      foreach (TServiceLevelAgreement sla in l)
      {
        // Example: ResponseTime 60, TriggerTime 30, Job_StartProperty "CallDate" and Job_EndType 0
        // give the key "60|30|CallDate|0".
        var check = GetSerializedVersionForCompare(sla);
        //Merge
        if (!d.ContainsKey(check))
        {
          var c = new SLAContainer(sla);
          d.Add(check, c);
        }
        else
        {
          d[check].MergeItems.Add(sla);
        }
      }

      foreach (var kv in d)
      {
        // Groups with no duplicates need no database change.
        if (kv.Value.MergeItems.Count > 0)
        {
          var u = string.Format("update {0} set SLAID = {1} where SLAID in ({2})", TServiceLevelAgreementLinker.DatabaseTableName,
            kv.Value.Master.ID, kv.Value.GetMergeIDS());
          var v = string.Format("update {0} set ServiceLevelAgreementID = {1} where ServiceLevelAgreementID in ({2})", TServiceLevelAgreementInstance.DatabaseTableName,
            kv.Value.Master.ID, kv.Value.GetMergeIDS());

          // Linker and instance rows are repointed to the master before the duplicates are
          // archived, so nothing is left referring to an archived agreement.
          var filterstring = Sql.Format("update {0} set Archived = {true}  where id in ({1})",
            TServiceLevelAgreement.DatabaseTableName,
            kv.Value.GetMergeIDS());

          Sql.Execute(u);
          Sql.Execute(v);
          Sql.Execute(filterstring);
        }
      }
    }

    /// <summary>
    /// Marks every instance that started before date as inactive and sets its end time to now.
    /// Placeholder {1} is the cutoff and {2} is the current time.
    /// </summary>
    public void ClearInstancesOlderThan(DateTime date)
    {

      Sql.Execute(Sql.Format("update {0} set IsActive={false},  EndDateTime = {2} where StartDateTime < {1}",
        TServiceLevelAgreementInstance.DatabaseTableName,
        TContext.Current.DbConfig.CurrDb.FormatDate(date),
        TContext.Current.DbConfig.CurrDb.FormatDate(DateTime.Now)))
          ;
    }

    private class SLAContainer
    {
      public TServiceLevelAgreement Master { get; set; }

      public List<TServiceLevelAgreement> MergeItems { get; set; }

      public SLAContainer(TServiceLevelAgreement master)
      {
        Master = master;
        MergeItems = new List<TServiceLevelAgreement>();
      }

      /// <summary>
      /// Joins the merge item IDs with commas: IDs 5, 9 and 12 give "5,9,12". An empty list gives
      /// an empty string, which is why MergeServiceLevelAgreements only calls this when there are
      /// duplicates.
      /// </summary>
      public string GetMergeIDS()
      {
        string s = "";
        for (int i = 0; i < MergeItems.Count; i++)
        {
          if (i < MergeItems.Count - 1)
          {
            s += MergeItems[i].ID.ToString() + ",";
          }
          else
          {
            s += MergeItems[i].ID.ToString();
          }
        }

        return s;
      }
    }

    public string GetSerializedVersionForCompare(TServiceLevelAgreement a)
    {
      return String.Format("{0}|{1}|{2}|{3}", a.ResponseTime, a.TriggerTime, a.Job_StartProperty, a.Job_EndType);
    }

    public int GetTotalJobCount()
    {
      // Returns 0 when the query yields no value.
      var r = Sql.ExecuteGetFirstValue(Sql.Format("select count(id) from {0} where 1=1 {!dad}", TJob.DatabaseTableName));
      if (r.HasValue)
      {
        return r.Value;
      }

      return 0;
    }

    /// <summary>
    /// This cache is static, so it outlives a single Process call. Each contract gets at most one
    /// linker, pointing at the agreement made for the first old SLA seen with that contract.
    /// </summary>
    public static Dictionary<int, TServiceLevelAgreementLinker> ContractLinkerCache = new Dictionary<int, TServiceLevelAgreementLinker>();

    public void Process()
    {
      var slatogenerate = new Dictionary<int, TServiceLevelAgreement>();
      var slacache = new Dictionary<int, TSLA>();
      var addressgroupings = new Dictionary<int, int>();

      UpdateProgress(0, "Loading Jobs to process");
      var jobs = TJob.GetList(TBase.eReadOptions.Active);

      UpdateProgress(0, "Loading Addresses to process");
      foreach (var c in TAddress.GetListSQL("select * from Address"))
      {
        addressgroupings.Add(c.ID, c.Grouping);
      }

      // Counts the jobs that are processed, starting at 1. Jobs whose location address is not in
      // the address table are skipped and not counted.
      int ca = 1;

      foreach (var c in TSLA.GetList())
      {
        slacache.Add(c.ID, c);
      }

      UpdateProgress(0, "Processing Jobs");
      foreach (TJob j in jobs)
      {
        j.TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora();
        j.AvoidDoingAdditionalProcessingInUpdateSpecific = true;
        int joblocationgrouping = -1;
        if (addressgroupings.ContainsKey(j.LocationAddressID))
        {
          joblocationgrouping = addressgroupings[j.LocationAddressID];

          // Finds the old SLA that applies to this job's company, the job itself and the grouping
          // of its location address.
          var st = TSLA.GetListForConversion(j.CompanyID, j, joblocationgrouping);
          if (st.HasValue)
          {
            var sla = slacache[st.Value];

            // Only one new agreement is made per old SLA. Its start property comes from the first
            // job that reaches it.
            if (!slatogenerate.ContainsKey(sla.ID))
            {
              UpdateProgress(ca, "SLA Found creating instance");
              var newsla = new TServiceLevelAgreement();
              newsla.TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora();
              // Minutes are truncated. For example, a TimeSpan of 2h30m gives 150.
              newsla.ResponseTime = (int)sla.ResponseTime.TotalMinutes;
              newsla.TriggerTime = (int)sla.TriggerResponseTime.TotalMinutes;
              newsla.Job_EndType = 0;

              // A job whose start date is in the future measures from StartDate, and every other
              // job measures from CallDate.
              if (j.StartDate > DateTime.Now)
              {
                newsla.Job_StartProperty = "StartDate";
              }
              else
              {
                newsla.Job_StartProperty = "CallDate";
              }

              newsla.CreatedBySystem = true;
              newsla.DisplayColour = GetRandomColour();
              newsla.Title = sla.Title;
              newsla.Add(false);
              newsla.Update();

              slatogenerate.Add(sla.ID, newsla);
            }
            //Create a sla_linker from contract to sla
            if (TBase.RecordExists(TContract.DatabaseTableName, sla.ContractID))
            {
              var c = new TContract(sla.ContractID, TBase.eReadOptions.Archived);


              TServiceLevelAgreementLinker l = null;

              if (ContractLinkerCache.ContainsKey(c.ID))
              {
                l = ContractLinkerCache[c.ID];
              }

              if (l == null)
              {
                l = new TServiceLevelAgreementLinker();
                l.TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora();
                l.ForeignTable = TContract.DatabaseTableName;
                l.ForeignID = c.ID;
                // The linker refers to the new agreement, not to the old SLA's ID.
                l.SLAID = slatogenerate[sla.ID].ID;
                l.Add(false);
                l.Update();
                ContractLinkerCache.Add(c.ID, l);
              }
            }

            //Create a sla instance
            TServiceLevelAgreementInstance inst = SLAManager.GetInstance().CreateInstanceForConversion(slatogenerate[sla.ID], j);
            inst.TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora();

            // The end check runs before Update, so the instance is saved with its result.
            SLAManager.GetInstance().CheckSLAEndConversion(j, inst);
            inst.Update();

          }

          UpdateProgress(ca, "Processing");
          ca++;
        }
      }

      // The merge runs after all linkers and instances exist, so its updates also repoint the rows
      // created above.
      UpdateProgress(ca, "Merging SLAS Definitions");
      //Merge SLAS together that have the same settings
      MergeServiceLevelAgreements();

      UpdateProgress(0, "COMPLETE");
    }
  }
}
