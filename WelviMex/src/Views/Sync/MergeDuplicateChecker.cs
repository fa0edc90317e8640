/*
 * Finds records that duplicate one merge item's database counterpart. Check maps the item's
 * previously allocated ID to a queued ID and loads that record as an instance of the item's object
 * type. When the record implements IDuplicateCheck, Check collects its duplicates from the
 * supplied list into Duplicates and wraps each one as an unselected DuplicateItem in
 * DuplicateList.
 */
using Garrora.Data;
using WelviMex.Controls_and_Objects.MergeService;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace WelviMex.Views.Sync
{
    public class MergeDuplicateChecker<T> where T: TBase, new()
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public CertificateMergeData Item { get; set; }

        public bool HasDuplicates
        {
            get
            {
                if (Duplicates != null)
                {
                    return Duplicates.Count > 0;
                } else
                {
                    return false;
                }
            }
        }
        public List<T> Duplicates { get; set; }
        public List<DuplicateItem<T>> DuplicateList { get; set; }

        public bool Resolved { get; set; }

        public T DBItem { get; set; }

        public MergeDuplicateChecker(CertificateMergeData item)
        {
            Item = item;
            this.Duplicates = new List<T>();
            this.DuplicateList = new List<DuplicateItem<T>>();
        }

        public void Check(PostProcessMergeItem mergeItem, List<T> suppliedListForAccess)
        {
            if (Item != null)
            {               
                // A throwaway new T supplies the table name, which is why T needs a parameterless
                // constructor.
                int queueID = TBase.GetQueuedIDForPreviouslyAllocatedID(mergeItem.OriginalPreviousAllocatedID,
                                                                        new T()._databaseTableName, mergeItem.OriginatorDBGUID); 
                                                           

                // Zero or less means no queued record was found, which leaves DBItem unset and
                // both lists unchanged.
                if (queueID > 0)
                {
                    // hydrate the actual DB item, and not simply a previously allocated object
                    this.DBItem = (T)Activator.CreateInstance(mergeItem.DBObjectType, queueID, TBase.DefaultReadOption);
                    if (this.DBItem != null && this.DBItem is Garrora.Data.IDuplicateCheck<T>)
                    {
                        Garrora.Data.IDuplicateCheck<T> tv = (Garrora.Data.IDuplicateCheck<T>)this.DBItem;
                        // AddRange appends, so calling Check again on the same checker accumulates
                        // the duplicates from both calls.
                        this.Duplicates.AddRange(tv.CheckForDuplicates(suppliedListForAccess));
                        foreach(T item in this.Duplicates)
                        {
                            DuplicateItem<T> dupItem = new DuplicateItem<T>() { Item = item, Selected = false };
                            this.DuplicateList.Add(dupItem);
                        }

                        // DisplayText is set only when the record supports the duplicate check.
                        mergeItem.DisplayText = tv.DisplayName;
                    }
                }
            }           
        }
    }
}
