/*
 * Maps one job costing row into read-only CostTotal, Total and ItemType values plus three families
 * of linker lists (job, PO and PI), each loaded through three separately keyed foreign-key
 * properties. LoadDataSpecific fills the scalar values from a DbDataReader, and
 * BuildResultSpecific reads the nine linker lists. Each Effective* getter joins its family's three
 * lists into one on first access and keeps that result. The Effective* properties therefore give a
 * complete answer only when read after the lists have been filled.
 */
namespace Garrora.Data.X
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;

    public class XJobCostingItem : XBase
    {

        /// <summary>
        /// Set only inside this class, by LoadDataSpecific, whose switch cases must match these
        /// XField column names exactly; a column whose name has no case is skipped.
        /// </summary>
        [XField("CostTotal")]
        public decimal CostTotal { get; private set; }

        [XField("Total")]
        public decimal Total { get; private set; }

        [XField("ItemType")]
        public string ItemType { get; private set; }

        /// <summary>
        /// Holds the merged job linker list once it is computed. It stays null when all three
        /// source lists are null, so a separate flag records that the work has been done.
        /// </summary>
        private List<XVJobItemLinker> _EffectiveJobItemLinkers = null;

        private bool EffectiveJobItemLinkers_CACHED = false;

        /// <summary>
        /// Joins JobItemLinkers, JobItemLinkers1 and JobItemLinkers2 in that order and skips any
        /// that are null. For example, lists of 2, null and 3 items give a new list of 5 whose
        /// first two entries come from JobItemLinkers. Three empty but non-null lists give an empty
        /// list, while three null lists give null.
        /// </summary>
        public List<XVJobItemLinker> EffectiveJobItemLinkers
        {
            get
            {
                if (this.EffectiveJobItemLinkers_CACHED == false)
                {
                    // Cleared before the test so that null is stored explicitly when no source
                    // list exists.
                    this._EffectiveJobItemLinkers = null;
                    if ((this.JobItemLinkers != null) || (this.JobItemLinkers1 != null) || (this.JobItemLinkers2 != null))
                    {
                        // A fresh list is built, so later changes to the returned list do not
                        // alter the three source lists.
                        this._EffectiveJobItemLinkers = new List<XVJobItemLinker>();
                        if (this.JobItemLinkers != null)
                        {
                            this._EffectiveJobItemLinkers.AddRange(JobItemLinkers);
                        }

                        if (this.JobItemLinkers1 != null)
                        {
                            this._EffectiveJobItemLinkers.AddRange(JobItemLinkers1);
                        }

                        if (this.JobItemLinkers2 != null)
                        {
                            this._EffectiveJobItemLinkers.AddRange(JobItemLinkers2);
                        }
                    }

                    // The flag is set even when the result is null and is never cleared in this
                    // class, so the first read fixes the value for the object's lifetime. Reading
                    // before BuildResultSpecific has filled the lists would keep a null or partial
                    // result.
                    this.EffectiveJobItemLinkers_CACHED = true;
                }

                return this._EffectiveJobItemLinkers;
            }
        }

        /// <summary>
        /// The three job linker keys use the same column pairing, matching ForeignTable to the
        /// literal [JobCostingItem] and ForeignID to this row's ID. They differ only in the first
        /// argument: VJobItemLinker, VJobItemLinker1 or VJobItemLinker2.
        /// </summary>
        [XForeignKey("VJobItemLinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[JobCostingItem]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT)]
        public List<XVJobItemLinker> JobItemLinkers { get; private set; }

        [XForeignKey("VJobItemLinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[JobCostingItem]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT)]
        public List<XVJobItemLinker> JobItemLinkers1 { get; private set; }

        [XForeignKey("VJobItemLinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[JobCostingItem]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT)]
        public List<XVJobItemLinker> JobItemLinkers2 { get; private set; }

        private List<XVPOItemLinker> _EffectivePOItemLinkers = null;

        private bool EffectivePOItemLinkers_CACHED = false;

        /// <summary>
        /// Same merge and caching as EffectiveJobItemLinkers, applied to POItemLinkers,
        /// POItemLinkers1 and POItemLinkers2 in that order; null when all three are null.
        /// </summary>
        public List<XVPOItemLinker> EffectivePOItemLinkers
        {
            get
            {
                if (this.EffectivePOItemLinkers_CACHED == false)
                {
                    this._EffectivePOItemLinkers = null;
                    if ((this.POItemLinkers != null) || (this.POItemLinkers1 != null) || (this.POItemLinkers2 != null))
                    {
                        this._EffectivePOItemLinkers = new List<XVPOItemLinker>();
                        if (this.POItemLinkers != null)
                        {
                            this._EffectivePOItemLinkers.AddRange(POItemLinkers);
                        }

                        if (this.POItemLinkers1 != null)
                        {
                            this._EffectivePOItemLinkers.AddRange(POItemLinkers1);
                        }

                        if (this.POItemLinkers2 != null)
                        {
                            this._EffectivePOItemLinkers.AddRange(POItemLinkers2);
                        }
                    }

                    this.EffectivePOItemLinkers_CACHED = true;
                }

                return this._EffectivePOItemLinkers;
            }
        }

        [XForeignKey("VPOItemLinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[JobCostingItem]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT)]
        public List<XVPOItemLinker> POItemLinkers { get; private set; }

        [XForeignKey("VPOItemLinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[JobCostingItem]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT)]
        public List<XVPOItemLinker> POItemLinkers1 { get; private set; }

        [XForeignKey("VPOItemLinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[JobCostingItem]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT)]
        public List<XVPOItemLinker> POItemLinkers2 { get; private set; }

        private List<XVPIItemLinker> _EffectivePIItemLinkers = null;

        private bool EffectivePIItemLinkers_CACHED = false;

        /// <summary>
        /// Same merge and caching again for PIItemLinkers, PIItemLinkers1 and PIItemLinkers2, with
        /// the same null and empty-list outcomes.
        /// </summary>
        public List<XVPIItemLinker> EffectivePIItemLinkers
        {
            get
            {
                if (this.EffectivePIItemLinkers_CACHED == false)
                {
                    this._EffectivePIItemLinkers = null;
                    if ((this.PIItemLinkers != null) || (this.PIItemLinkers1 != null) || (this.PIItemLinkers2 != null))
                    {
                        this._EffectivePIItemLinkers = new List<XVPIItemLinker>();
                        if (this.PIItemLinkers != null)
                        {
                            this._EffectivePIItemLinkers.AddRange(PIItemLinkers);
                        }

                        if (this.PIItemLinkers1 != null)
                        {
                            this._EffectivePIItemLinkers.AddRange(PIItemLinkers1);
                        }

                        if (this.PIItemLinkers2 != null)
                        {
                            this._EffectivePIItemLinkers.AddRange(PIItemLinkers2);
                        }
                    }

                    this.EffectivePIItemLinkers_CACHED = true;
                }

                return this._EffectivePIItemLinkers;
            }
        }

        [XForeignKey("VPIItemLinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[JobCostingItem]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT)]
        public List<XVPIItemLinker> PIItemLinkers { get; private set; }

        [XForeignKey("VPIItemLinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[JobCostingItem]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT)]
        public List<XVPIItemLinker> PIItemLinkers1 { get; private set; }

        [XForeignKey("VPIItemLinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[JobCostingItem]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT)]
        public List<XVPIItemLinker> PIItemLinkers2 { get; private set; }

        /// <summary>
        /// Reads the nine linker lists with one call per property, and each string repeats a
        /// property name declared above. The Effective* getters depend on these calls having run
        /// before they are first read.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            this.ReadList<XJobCostingItem, XVJobItemLinker>(path, stuff, "JobItemLinkers", true);
            this.ReadList<XJobCostingItem, XVJobItemLinker>(path, stuff, "JobItemLinkers1", true);
            this.ReadList<XJobCostingItem, XVJobItemLinker>(path, stuff, "JobItemLinkers2", true);
            this.ReadList<XJobCostingItem, XVPOItemLinker>(path, stuff, "POItemLinkers", true);
            this.ReadList<XJobCostingItem, XVPOItemLinker>(path, stuff, "POItemLinkers1", true);
            this.ReadList<XJobCostingItem, XVPOItemLinker>(path, stuff, "POItemLinkers2", true);
            this.ReadList<XJobCostingItem, XVPIItemLinker>(path, stuff, "PIItemLinkers", true);
            this.ReadList<XJobCostingItem, XVPIItemLinker>(path, stuff, "PIItemLinkers1", true);
            this.ReadList<XJobCostingItem, XVPIItemLinker>(path, stuff, "PIItemLinkers2", true);
        }

        /// <summary>
        /// Takes the table name from the metadata entry registered for TJobCostingItem instead of a
        /// literal, so the name follows that shared entry.
        /// </summary>
        protected override string GetDatabaseTableName
        {
            get
            {
                return TConst.ObjectMetadata[typeof(TJobCostingItem)].DatabaseTable;
            }
        }

        public override Garrora.Search.TSearch GetSearchObject()
        {
            throw new NotImplementedException();
        }

        protected override void LoadDataSpecific(DbDataReader dr, List<XBase.FieldItem> nonXBaseFieldItems)
        {
            // Each entry pairs a column name with its reader ordinal. The switch copies the three
            // known columns and ignores any other name, because there is no default case.
            foreach (var fi in nonXBaseFieldItems)
            {
                switch (fi.FieldName)
                {
                    case "CostTotal":
                        this.CostTotal = XAssignValue(this.CostTotal, dr[fi.Ordinal]);
                        break;
                    case "Total":
                        this.Total = XAssignValue(this.Total, dr[fi.Ordinal]);
                        break;
                    case "ItemType":
                        this.ItemType = XAssignValue(this.ItemType, dr[fi.Ordinal]);
                        break;
                }
            }
        }
    }
}
