/*
 * Stores a link between a piece of equipment and an action list. A link is either a template, held
 * against equipment or another record, or a live copy tied to a foreign row named by ForeignTable
 * and ForeignID. AddAsTemplate saves a template. AddToForeignObject turns a template into a live
 * link by building a fresh TActionList from the template's list and saving both.
 * ApplyActionListLinkToJob runs that for a job, using either the job's own templates or the
 * equipment's, and skips pairs the job already has. The action list, equipment and job are loaded
 * lazily into fields guarded by _CACHE flags. On save, UpdateSpecific writes this row first and
 * then the owned action list, so the list can point back at this row's ID.
 */
using Garrora.Attributes;
using Garrora.Interfaces;
using Garrora.Utilities;
using static Garrora.Utilities.PCNTypeWrapper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Reflection;
using System.Runtime.Serialization;

namespace Garrora.Data
{
    public class TEquipmentActionListLink : TBase, IHasActionLists, IIsCustomPCNType, IHasTemplates
    {
        /// <summary>
        /// The table and display names are looked up in the shared metadata keyed by this type,
        /// once, when the static fields are first initialised.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TEquipmentActionListLink)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TEquipmentActionListLink)].FriendlyName;

        private int _EquipmentID;
        private int _ActionListID;
        private int _ActionListTemplateID;
        private int _ForeignID;
        private string _ForeignTable;
        private bool _IsTemplate;
        private string _TemplateGUID;
        private bool _AutoApply;

        /// <summary>
        /// This field is public, so writing it directly skips the change check and notification
        /// that the Key setter performs.
        /// </summary>
        public string _Key;

        /// <summary>
        /// The backing field and its flag work as a pair: while the flag is false the getter loads
        /// the object, and once it is true the stored value is returned as is, even if that value
        /// is null.
        /// </summary>
        private TActionList _ActionList;
        [GarroraCacheFlag]
        private bool ActionList_CACHE;
        private TEquipment _Equipment;
        [GarroraCacheFlag]
        private bool Equipment_CACHE;
        private TJob _Job;
        [GarroraCacheFlag]
        private bool Job_CACHE;

        protected override string GetDatabaseTableName { get { return DatabaseTableName; } }

        protected override string GetObjectFriendlyName { get { return FriendlyName; } }

        /// <summary>
        /// Every setter in this class follows one pattern: the field changes and
        /// afterPropertyChanged runs only when propertyChangeChecks returns true.
        /// GetCurrentMethod().Name inside a setter yields the accessor name, for example
        /// set_EquipmentID rather than EquipmentID.
        /// </summary>
        [DataMember]
        [PCNProperty(typeof(int), "Equipment", "EquipmentID",
            DropDownSpec = "EQUIPMENT_SELECT_BUTTON")]
        [PCNLookUpValue(typeof(TEquipment), "DisplayName")]
        public int EquipmentID
        {
            get { return _EquipmentID; }
            set
            {
                if (propertyChangeChecks(this, _EquipmentID, value, "EquipmentID"))
                {
                    _EquipmentID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DataMember]
        public int ActionListID
        {
            get { return _ActionListID; }
            set
            {
                if (propertyChangeChecks(this, _ActionListID, value, "ActionListID"))
                {
                    _ActionListID = value;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// On a live link this holds the ActionListID of the template link it was copied from, as
        /// filled in by AddToForeignObject.
        /// </summary>
        [PCNProperty(typeof(int), "Action List", "ActionListTemplateID",
            DropDownSpec = "EQUIPMENTACTIONLISTLINK_ACTION_LISTS_DROPDOWN",
            Context = ePCNContext.EquipmentActionListLink_Main)]
        [PCNLookUpValue(typeof(TActionList), "ShortCode")]
        public int ActionListTemplateID
        {
            get { return _ActionListTemplateID; }
            set
            {
                if (propertyChangeChecks(this, _ActionListTemplateID, value, "ActionListTemplateID"))
                {
                    _ActionListTemplateID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DataMember]
        public int ForeignID
        {
            get { return _ForeignID; }
            set
            {
                if (propertyChangeChecks(this, _ForeignID, value, "ForeignID"))
                {
                    _ForeignID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DataMember]
        public string ForeignTable
        {
            get { return _ForeignTable; }
            set
            {
                if (propertyChangeChecks(this, _ForeignTable, value, "ForeignTable"))
                {
                    _ForeignTable = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Every query below filters on this flag, so template rows and live rows never appear in
        /// the same result list.
        /// </summary>
        [DataMember]
        public bool IsTemplate
        {
            get { return _IsTemplate; }
            set
            {
                if (propertyChangeChecks(this, _IsTemplate, value, "IsTemplate"))
                {
                    _IsTemplate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DataMember]
        public string TemplateGUID
        {
            get { return _TemplateGUID; }
            set
            {
                if (propertyChangeChecks(this, _TemplateGUID, value, "TemplateGUID"))
                {
                    _TemplateGUID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// UpdateSpecific writes an empty Key for templates and gives a live link a new GUID the
        /// first time it is saved without one.
        /// </summary>
        [DataMember]
        public string Key
        {
            get { return _Key; }
            set
            {
                if (propertyChangeChecks(this, _Key, value, "Key"))
                {
                    _Key = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// ApplyActionListLinkToJob copies only templates that have this set, and every copy it
        /// makes is saved with it false.
        /// </summary>
        [DataMember]
        [ObjectTree_PCNContexted("Auto Apply", ePCNContext.EquipmentActionListLink_Main)]
        public bool AutoApply
        {
            get { return _AutoApply; }
            set
            {
                if (propertyChangeChecks(this, _AutoApply, value, "AutoApply"))
                {
                    _AutoApply = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [ObjectTree_PCNContexted("Action List", ePCNContext.EquipmentActionListLink_Main)]
        public TActionList ActionList
        {
            get
            {
                // On first read the list is loaded by ActionListID with Any_USE_WITH_CARE, and
                // this link becomes its parent, so later reads return the same instance.
                if (!this.ActionList_CACHE)
                {
                        this._ActionList = new TActionList(this.ActionListID, TBase.eReadOptions.Any_USE_WITH_CARE);
                        this._ActionList.ParentObject = this;
                        this.ActionList_CACHE = true;
                }
                return this._ActionList;
            }
            set
            {
                // Assigning a list writes the ID field directly, without propertyChangeChecks or
                // notification. The value must not be null, because its ID is read.
                this._ActionList = value;
                this._ActionListID = value.ID;
                this.ActionList_CACHE = true;
            }
        }

        [PCNProperty(typeof(TEquipment), "Equipment", "Equipment")]
        [ObjectTree("Equipment", "")]
        public TEquipment Equipment
        {
            get
            {
                // The equipment is loaded once by EquipmentID. Unlike ActionList, no parent is set
                // on it.
                if (!this.Equipment_CACHE)
                {
                    this._Equipment = new TEquipment(this.EquipmentID, TBase.eReadOptions.Any_USE_WITH_CARE);
                    this.Equipment_CACHE = true;
                }
                return this._Equipment;
            }
        }

        [PCNProperty(typeof(TJob), "Job", "JobSheet",
            Context = ePCNContext.EquipmentActionListLink_Job)]
        [ObjectTree_PCNContexted("Job", ePCNContext.EquipmentActionListLink_Job)]
        public TJob JobSheet
        {
            get
            {
                if (!this.Job_CACHE)
                {
                    // A job is loaded only when the foreign row is in the job table. Otherwise
                    // _Job stays null.
                    if (this.ForeignTable == TJob.DatabaseTableName)
                    {
                        this._Job = new TJob(this.ForeignID, TBase.eReadOptions.Any_USE_WITH_CARE);
                    }
                    // The flag is set even when no job was loaded, so a link to a non-job row
                    // returns null from then on without checking again.
                    this.Job_CACHE = true;
                }
                return this._Job;
            }
        }

        public List<TActionList> ActionLists
        {
            get
            {
                // Reading this builds a one-item list and triggers the lazy load of ActionList.
                return new List<TActionList> { ActionList };
            }
        }

        public int? ActionListsCompletePercent
        {
            // Returns null when ActionList is null, and otherwise that list's CompletePercent.
            get { return ActionList?.CompletePercent; }
        }

        /// <summary>
        /// An ID of -1 skips the database read and gives a blank, unsaved link.
        /// </summary>
        public TEquipmentActionListLink() : this(-1) { }

        /// <summary>
        /// A caller that gives only an ID reads with the Archived option.
        /// </summary>
        public TEquipmentActionListLink(int ItemID) : this(ItemID, eReadOptions.Archived) { }

        public TEquipmentActionListLink(int ItemID, eReadOptions opt) : base(ItemID, opt)
        {
            this._keepHistory = false;
            // Only positive IDs are read, so 0 and negative values leave every field at its
            // default.
            if (ItemID > 0)
            {
                this.ReadDatabase();
            }
        }

        public void AddAsTemplate()
        {
            // Both fields are set directly, without change checks, and each call makes a new GUID
            // before Add(true) saves the row.
            this._IsTemplate = true;
            this._TemplateGUID = Guid.NewGuid().ToString();
            this.Add(true);
        }

        public delegate void OnEquipmentActionListAddedHandler();

        /// <summary>
        /// Copies a template link onto a foreign object, such as a job, as a new live link with its
        /// own action list, and appends it to that object's EquipmentActionListsIncludingDeleted.
        /// </summary>
        public static void AddToForeignObject(
            IHasEquipmentActionLists objectWithEquipmentActionLists,
            TEquipmentActionListLink linkTemplate,
            int? overridingEquipmentID = null)
        {
            TBase parentObject = objectWithEquipmentActionLists as TBase;
            // Nothing happens when the object is not a TBase or when the given link is not a
            // template. No error is raised in either case.
            if (parentObject != null)
            {
                if (linkTemplate.IsTemplate)
                {
                    TEquipmentActionListLink alLink =
                        new TEquipmentActionListLink();
                    alLink.ForeignID = parentObject.ID;
                    alLink.ForeignTable = parentObject.DatabaseTable;

                    // A copy never auto-applies, so only template rows qualify for
                    // ApplyActionListLinkToJob.
                    alLink.AutoApply = false;

                    alLink.ParentObject = parentObject;
                    // The template's ActionListID is recorded here because ActionListID will point
                    // at the new copy.
                    alLink.ActionListTemplateID = linkTemplate.ActionListID;
                    // When given, overridingEquipmentID replaces the template's equipment. For
                    // example, a template for equipment 5 applied with override 9 yields a link
                    // for equipment 9.
                    if (overridingEquipmentID != null)
                    {
                        int value = overridingEquipmentID.Value;
                        alLink.EquipmentID = value;
                    }
                    else
                    {
                        alLink.EquipmentID = linkTemplate.EquipmentID;
                    }
                    // Every call creates a separate TActionList, so the live link never shares the
                    // template's list. Reading linkTemplate.ActionList loads the template's list
                    // on first use.
                    TActionList al = new TActionList();
                    al.Add();
                    al.IsTemplate = false;
                    al.Description = linkTemplate.ActionList.Description;
                    al.ShortCode = linkTemplate.ActionList.ShortCode;
                    al.Category = linkTemplate.ActionList.Category;
                    al.Notes = linkTemplate.ActionList.Notes;
                    // TemplateID records the source list. ApplyActionListLinkToJob's duplicate
                    // check compares against it.
                    al.TemplateID = linkTemplate.ActionList.ID;

                    TJob job = objectWithEquipmentActionLists as TJob;
                    if (job != null)
                    {
                        // TraverseTemplateLinks runs only for a job that is not itself a template,
                        // starting at the template list's ID with the parent and sequence counters
                        // set to 1.
                        if (!job.IsTemplate)
                        {
                            bool log = true;
                            bool changed = false;
                            int currentParent = 1;
                            int nextParent = 1;
                            int actionItemSequence = 1;

                            al.TraverseTemplateLinks("0", TActionList.GetAllTemplatesIncludingDeleted(), 0,
                                                     0, "", ref log, ref changed, linkTemplate.ActionList.ID, ref currentParent, nextParent, ref actionItemSequence);
                        }
                    }
                    // The ActionList setter also copies al.ID into ActionListID, so it runs before
                    // the link is added.
                    alLink.ActionList = al;
                    alLink.Add();
                    // Once the link exists, the list's parent is set to the link instead of the
                    // outer object.
                    al.ParentObject = alLink;
                    objectWithEquipmentActionLists.EquipmentActionListsIncludingDeleted.Add(alLink);
                }
            }
        }

        /// <summary>
        /// Adds a live link to the job for each auto-apply template that the job lacks for this
        /// equipment, then calls the handler once if anything was added. A null job does nothing
        /// and the handler is not called.
        /// </summary>
        public static void ApplyActionListLinkToJob(TJob job, TEquipment equip, OnEquipmentActionListAddedHandler OnEquipmentActionListAdded = null)
        {
            bool somethingChanged = false;
            // With the override on, the job's own template links are used and each copy is given
            // equip.ID as its equipment.
            if (job != null && job.OverrideEquipmentActionListLinks)
            {
                foreach (TEquipmentActionListLink alLink in job.ActionListTemplateLinks)
                {
                    // A template is skipped when the job already has a link for the same equipment
                    // whose list came from this template. For example, with a template
                    // ActionListID of 7 and an existing link with TemplateID 7 for equipment 3,
                    // equipment 3 is skipped and equipment 4 gets a new link.
                    if (alLink.AutoApply && job.EquipmentActionLists.Find(l => l.ActionList.TemplateID == alLink.ActionListID && l.EquipmentID == equip.ID) == null)
                    {
                        AddToForeignObject(job, alLink, equip.ID);
                        somethingChanged = true;
                    }
                }
            }
            else if (job != null && !job.OverrideEquipmentActionListLinks)
            {
                // Without the override, the equipment's template links are used, and each copy
                // keeps the template's EquipmentID.
                foreach (TEquipmentActionListLink alLink in equip.ActionListTemplateLinks)
                {
                    if (alLink.AutoApply && job.EquipmentActionLists.Find(l => l.ActionList.TemplateID == alLink.ActionListID && l.EquipmentID == equip.ID) == null)
                    {
                        AddToForeignObject(job, alLink);
                        somethingChanged = true;
                    }
                }
            }

            // The handler is called once in total, not once per added link.
            if (somethingChanged && OnEquipmentActionListAdded != null)
            {
                OnEquipmentActionListAdded();
            }
        }

        public static List<TEquipmentActionListLink> GetTemplates(TEquipment equipment)
        {
            return GetTemplates(equipment.ID, equipment);
        }

        /// <summary>
        /// Sql.Format fills {0}, {1} and so on from the arguments in order. {true}, {false} and
        /// {!dad} are tokens it handles itself. Parent-taking overloads pass parentObject on to
        /// GetList.
        /// </summary>
        public static List<TEquipmentActionListLink> GetTemplates(int equipmentID, TBase parentObject)
        {
            return TEquipmentActionListLink.GetList<TEquipmentActionListLink>
                (
                    Sql.Format(
                        "Select * From {0} where IsTemplate = {true} and EquipmentID = {1} {!dad}",
                        DatabaseTableName, equipmentID
                    ),
                    parentObject
                );
        }

        public static List<TEquipmentActionListLink> GetTemplates(IHasEquipmentActionListTemplateLinks objectWithLinks)
        {
            return GetTemplates(objectWithLinks.ID, objectWithLinks.DatabaseTable, objectWithLinks as TBase);
        }

        /// <summary>
        /// Finds templates held by a foreign record rather than by equipment, matching both the
        /// table name and the ID.
        /// </summary>
        public static List<TEquipmentActionListLink> GetTemplates(int foreignID, string foreignTable, TBase parentObject)
        {
            List<TEquipmentActionListLink> eal =
                TEquipmentActionListLink.GetList<TEquipmentActionListLink>
                (
                    Sql.Format(
                        "Select * From {0} where IsTemplate = {true} and ForeignTable = '{1}' and ForeignID = {2} {!dad}",
                        DatabaseTableName, foreignTable, foreignID
                    ),
                    parentObject
                );

            return eal;
        }

        /// <summary>
        /// Returns live links for one equipment across all foreign rows, with no parent attached.
        /// </summary>
        public static List<TEquipmentActionListLink> GetLinks(int equipmentID)
        {
            return TEquipmentActionListLink.GetList<TEquipmentActionListLink>
                (
                    Sql.Format(
                        "Select * From {0} where IsTemplate = {false} and EquipmentID = {1} {!dad}",
                        DatabaseTableName, equipmentID
                    )
                );
        }

        /// <summary>
        /// Returns the live links whose ActionListID equals the given list.
        /// </summary>
        public static List<TEquipmentActionListLink> GetLinksForActionList(int actionListID)
        {
            return TEquipmentActionListLink.GetList<TEquipmentActionListLink>
                (
                    Sql.Format(
                        "Select * From {0} where IsTemplate = {false} and ActionListID = {1} {!dad}",
                        DatabaseTableName, actionListID
                    )
                );
        }
        public static List<TEquipmentActionListLink> GetLinks(TJob job)
        {
            return GetLinks(job.ID, job.DatabaseTable, job);
        }

        /// <summary>
        /// Returns live links attached to one foreign row. GetLinks(TJob) passes the job's own ID
        /// and table.
        /// </summary>
        public static List<TEquipmentActionListLink> GetLinks(int foreignID, string foreignTable, TBase parentObject)
        {
            return TEquipmentActionListLink.GetList<TEquipmentActionListLink>
                (
                    Sql.Format(
                        "Select * From {0} where IsTemplate = {false} and ForeignTable = '{1}' and ForeignID = {2} {!dad}",
                        DatabaseTableName, foreignTable, foreignID
                    ),
                    parentObject
                );
        }

        public override TBase Root
        {
            // FindRoot is given TJob and TEquipment as the types that may serve as this link's
            // root.
            get { return FindRoot(new Type[] { typeof(TJob), typeof(TEquipment) }); }
        }

        public override bool SomethingChangedDeep
        {
            get
            {
                bool somethingChanged = false;
                // Reads the _ActionList field rather than the property, so checking for changes
                // never triggers the lazy database load.
                if (SomethingChanged)
                {
                    somethingChanged = true;
                }
                else if (_ActionList != null && _ActionList.SomethingChangedDeep)
                {
                    somethingChanged = true;
                }
                return somethingChanged;
            }
        }
        public PCNTypeLookUp PCNLookUp
        {
            get
            {
                // Job-linked rows use the job context, templates that are not job-linked use the
                // main context, and any other row returns null.
                PCNTypeLookUp lookUp = null;
                if (this.ForeignTable == TJob.DatabaseTableName)
                {
                    lookUp = new PCNTypeLookUp("ForeignTable", this.ForeignTable, ePCNContext.EquipmentActionListLink_Job);
                }
                else
                {
                    if (this.IsTemplate)
                    {
                        lookUp = new PCNTypeLookUp("IsTemplate", this.IsTemplate, ePCNContext.EquipmentActionListLink_Main);
                    }
                }
                return lookUp;
            }
        }

        protected override eDeleteMethod DeleteMethod()
        {
            // Deleting archives the row rather than removing it.
            return eDeleteMethod.Archive;
        }

        /// <summary>
        /// Fields are assigned directly from the reader, without change checks or notification.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                _EquipmentID = AssignValue(_EquipmentID, dr["EquipmentID"]);
                _ActionListID = AssignValue(_ActionListID, dr["ActionListID"]);
                _ActionListTemplateID = AssignValue(_ActionListTemplateID, dr["ActionListTemplateID"]);
                _ForeignID = AssignValue(_ForeignID, dr["ForeignID"]);
                _ForeignTable = AssignValue(_ForeignTable, dr["ForeignTable"]);
                _IsTemplate = AssignValue(_IsTemplate, dr["IsTemplate"]);
                _TemplateGUID = AssignValue(_TemplateGUID, dr["TemplateGUID"]);
                _Key = AssignValue(_Key, dr["Key"]);
                _AutoApply = AssignValue(_AutoApply, dr["AutoApply"]);
            }
            catch (IndexOutOfRangeException ex)
            {
                // A missing column stops the reads at that point. Fields after it keep their
                // earlier values, and the gap is reported through MissingColumnError instead of
                // being thrown.
                TBase.MissingColumnError(DatabaseTableName, ex.Message);
            }
        }

        /// <summary>
        /// Saves this row only when something changed or the save is a draft. It then saves the
        /// owned action list whenever it has deep changes, whether or not this row was written.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            int current = VersionNumber;
            ArrayList list = new ArrayList();

            if (SomethingChanged || isDraft)
            {
                list.Add(new columnInfo("EquipmentID", this.EquipmentID));
                list.Add(new columnInfo("ActionListID", this.ActionListID));
                list.Add(new columnInfo("ActionListTemplateID", this.ActionListTemplateID));
                list.Add(new columnInfo("ForeignID", this.ForeignID));
                list.Add(new columnInfo("ForeignTable", this.ForeignTable));
                list.Add(new columnInfo("IsTemplate", this.IsTemplate));
                list.Add(new columnInfo("AutoApply", this.AutoApply));
                // Templates store their GUID and an empty Key, while live links store an empty
                // GUID and a Key.
                if (IsTemplate)
                {
                    list.Add(new columnInfo("TemplateGUID", this.TemplateGUID));
                    list.Add(new columnInfo("Key", ""));
                }
                else
                {
                    list.Add(new columnInfo("TemplateGUID", ""));
                    // A new Key goes through the property setter, so the change is tracked like
                    // any other edit.
                    if (string.IsNullOrEmpty(Key))
                    {
                        Key = Guid.NewGuid().ToString();
                    }
                    list.Add(new columnInfo("Key", Key));
                }

                // DoUpdate returns the row's ID, which is new after a first save, and passes the
                // new version back through current.
                ID = DoUpdate(list, ref current, isDraft);

                VersionNumber = current;
            }

            // This row is saved first so that this.ID is valid before the list takes it as
            // ForeignID.
            if (_ActionList != null && _ActionList.SomethingChangedDeep)
            {
                // The flag is forced on because a change found only among the list's children
                // would not otherwise make the list write its own row.
                if (!_ActionList.SomethingChanged)
                {
                    _ActionList.SomethingChanged = true;
                }
                _ActionList.ForeignID = this.ID;
                _ActionList.ForeignTable = DatabaseTableName;
                // A list without a positive ID is added before it is updated.
                if (_ActionList.ID <= 0)
                {
                    _ActionList.Add();
                }
                _ActionList.Update();
            }
        }
    }
}
