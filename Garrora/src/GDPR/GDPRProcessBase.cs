/*
 * Runs a GDPR process as a loop over tagged IDs, with subclasses supplying the IDs, loading each
 * object, acting on it and writing the audit. Run clears the shared Log, then for each ID loads
 * and processes the object. It records one log line per item, including failures, and raises
 * progress after each one. It stops early when the WorkerData abort flag is set. Exactly one of
 * the Aborted or Done callbacks receives the Log, and WriteAuditLog always runs last, after both
 * outcomes.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.GDPR
{

    public abstract class GDPRProcessBase
    {
        public abstract int ItemCount { get; }
        protected abstract List<Tuple<string, int>> GetIDs();
        protected abstract void Anonymiseitem(Garrora.Data.TBase obj);
        protected abstract TBase GetItemObject(Tuple<string, int> ID);
        public abstract void WriteAuditLog();

        protected GDPRProcessBase()
        {
            // The same list instance lives for the object's lifetime and is handed to the Done and
            // Aborted event args, so a second Run clears what those receivers hold.
            Log = new List<ProcessLogItem>();
        }

        public List<ProcessLogItem> Log { get; private set; }

        protected void ClearLog()
        {
            Log.Clear();
        }

        protected void AddLogitem(string s, ProcessLogItem.eLogType logType)
        {
            Log.Add(new ProcessLogItem(s, logType));
        }

        public void Run(GDPRWorker.GDPRWorkerProgressEventHandler progress, 
            GDPRWorker.GDPRWorkerAbortedEventHandler aborted, 
            GDPRWorker.GDPRWorkerDoneEventHandler done,
            WorkerData data)
        {


            var name = string.Empty;
            ClearLog();

            var position = 0;
            var stopped = false;

            foreach (var id in GetIDs())
            {
                // Positions are 1-based, so the first item logs as "#1" and reports progress 1.
                position++;
                var abort = false;

                // The flag is read before the item is processed, so the current item is still
                // handled before the loop stops; an abort requested during the last item lets the
                // run end with Done.
                if (data.Abort)
                {
                    abort = true;
                }

                try
                {
                    var obj = GetItemObject(id);
                    // A null object gives an empty name, yet is still passed to Anonymiseitem.
                    name = obj == null ? string.Empty : obj.DisplayName;
                    Anonymiseitem(obj);
                    AddLogitem("#" + position.ToString() + " : " + name, ProcessLogItem.eLogType.Info);
                }
                catch (Core.Exceptions.RecordNotFoundException)
                {
                    // The tuple prints in the form "(Contact, 42)", so the log shows both tag and
                    // ID.
                    AddLogitem("Record not found with ID=" + id.ToString(), ProcessLogItem.eLogType.Error);
                }
                catch (Exception x)
                {
                    // Any other failure is logged and the loop moves on to the next item.
                    AddLogitem("Exception :" + x.Message, ProcessLogItem.eLogType.Exception);
                }

                if (progress != null)
                {
                    progress(this, new GDPRWorkerProgressEventArgs(position));
                }
                if (abort)
                {
                    // E.g. an abort set while item 3 runs is seen at item 4, which is still
                    // processed, so this reads "Aborted after 4 items".
                    AddLogitem("Aborted after " + position.ToString() + " items", ProcessLogItem.eLogType.Info);
                    if (aborted != null)
                    {
                        aborted(this, new GDPRWorkerAbortedEventArgs(Log));
                    }
                    stopped = true;
                    break;
                }
            }

            // Done fires unless the loop stopped on an abort, so exactly one of Done or Aborted
            // fires.
            if (!stopped)
            {
                AddLogitem("DONE " + position.ToString() + " items", ProcessLogItem.eLogType.Info);
                if (done != null)
                {
                    done(this, new GDPRWorkerDoneEventArgs(Log));
                }
            }

            // Called after Done or Aborted, so the audit reflects items processed up to an abort.
            WriteAuditLog();
        }
    }

    public class GDPRAnonymisationProcessException : Exception
    {
        public GDPRAnonymisationProcessException()
        {
        }
    }


}
