/*
 * Collects the outcome of a sync run for objects of type T: objects that succeeded, objects that
 * failed with a message, run-wide errors, and, after SetNotProcessed, objects that were neither.
 * ErrorCount adds run-wide and per-object errors together.
 */
using Garrora.Data;
using System;
using System.Collections.Generic;

namespace NorvaRo
{
    public class SyncReport<T>
    {
        public List<Tuple<T, string>> ErrorObjects { get; private set; }
        public List<T> SuccessObjects { get; private set; }
        public List<T> NotProcessedObjects { get; private set; }
        public List<string> OverallErrors { get; private set; }

        public SyncReport()
        {
            ErrorObjects = new List<Tuple<T, string>>();
            SuccessObjects = new List<T>();
            NotProcessedObjects = new List<T>();
            OverallErrors = new List<string>();
        }

        public int ErrorCount
        {
            get
            {
                return OverallErrors.Count + ErrorObjects.Count; 
            }
        }
        public int CompleteCount
        {
            get
            {
                return SuccessObjects.Count;
            }
        }

        public void AddSuccess(T o)
        {
            SuccessObjects.Add(o);
        }

        public void AddError(T o)
        {
            // Records the object with an empty message, so it still counts toward ErrorCount.
            AddError(o, string.Empty);
        }

        public void AddError(T o, string error)
        {
            ErrorObjects.Add(new Tuple<T, string>(o, error));
        }

        public void AddOverallError(string error)
        {
            OverallErrors.Add(error);
        }

        /// <summary>
        /// An object counts as processed when an entry in the success or error lists has the same
        /// runtime type and ID, so objects must derive from TBase for the ID cast to work. For
        /// example with Job 5 in SuccessObjects, passing Job 5 and Job 6 adds only Job 6. Each call
        /// appends, so calling again or passing duplicates adds repeated entries.
        /// </summary>
        public void SetNotProcessed(List<T> allObjects)
        {
            foreach (var o in allObjects)
            {
                //Loop though success objs to see if its found
                bool found = false;

                //Loop though error objs to see if its found
                bool foundInErrors = false;


                foreach (var succ in SuccessObjects)
                {
                    if (succ.GetType() == o.GetType() && (succ as TBase).ID == (o as TBase).ID)
                        found = true;
                }

                foreach (var err in ErrorObjects)
                {
                    if (err.Item1.GetType() == o.GetType() && (err.Item1 as TBase).ID == (o as TBase).ID)
                        foundInErrors = true;
                }

                if (!found && !foundInErrors)
                    NotProcessedObjects.Add(o);
            }
        }
    }
}
