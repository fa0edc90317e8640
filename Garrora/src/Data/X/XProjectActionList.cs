/*
 * Maps one row of the shared action-list table that belongs to a project onto an object whose
 * properties have private setters. LoadDataSpecific copies the plain columns, and
 * BuildResultSpecific reads the joined project, the item links and the preloaded notes named by
 * the foreign-key attributes. Most report properties come from the joined project and fall back to
 * null, false or an empty string when the left join finds no project. Completion percentage,
 * current item and last completed item come from static XJobActionList helpers over
 * ActionListItemLinks, and each is cached on its first read.
 */
using Garrora.Search;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using Garrora.Data.X.Interfaces;

namespace Garrora.Data.X
{
    // XActionListAnswerProvider<XProjectActionList> is requried to password
    // thru the required information of the Root in the Action List from the Items

    [TypeDescriptionProviderAttribute(typeof(XActionListAnswerProvider<XProjectActionList>))]
    public class XProjectActionList : XBase, IXActionListAnswerProvider, IXPreloadNotes
    {
        /// <summary>
        /// The name comes from the TActionList metadata entry, so project and quote action lists
        /// read the same table. The Project join and the search object are what tell this type
        /// apart.
        /// </summary>
        protected override string GetDatabaseTableName
        {
            get
            {
                return TConst.ObjectMetadata[typeof(TActionList)].DatabaseTable;
            }
        }

        /// <summary>
        /// A new project action-list search object is built on every call; nothing is shared
        /// between calls.
        /// </summary>
        public override TSearch GetSearchObject()
        {
            return new TProjectActionListSearch();
        }

        /// <summary>
        /// The quote action list returns the same ID descriptor string, since both types sit on the
        /// same table.
        /// </summary>
        public override string GetSearchIDFieldName
        {
            get
            {
                return "ID|(int)|ActionList|ID";
            }
        }

        /// <summary>
        /// Nothing assigns this getter-only property, so it always reads null. What it contributes
        /// is its attribute, which names the item-link fields it depends on.
        /// </summary>
        [XPropertyDependency("ActionListItemLinks", "ActionListItemLinkItemID", "ActionListItemAnswer", "ActionListItemTemplateID", "Complete")]
        public string ActionListRequiredProperties { get; }

        /// <summary>
        /// Every instance reports the Projects group; the quote variant of this class returns
        /// Quotes instead.
        /// </summary>
        public eActionListGroups ActionListGroup
        {
            get
            { return eActionListGroups.Projects; }
        }

        // Implementation - Simple fields

        [XField("IsTemplate")]
        public bool IsTemplate { get; private set; }

        [XField("IsSalesProcess")]
        public bool IsSalesProcess { get; private set; }

        [XField("ShortCode")]
        [GarroraReportOptions(true, true, "Action List Short Code")]
        public string ShortCode { get; private set; }

        [XField("Description")]
        [GarroraReportOptions(true, true, "Action List Description")]
        public string Description { get; private set; }

        // Implementation - singleton objects

        [XForeignKey("Project", "ID", "ForeignID", eXReadOption.Active, eXJoinType.LEFT, "")]
        public XProject Project { get; private set; }

        /// <summary>
        /// The Project join matches Project.ID against this value, and the notes join matches
        /// Note.ForeignID against it as well.
        /// </summary>
        [XField("ForeignID")]
        public int ForeignID { get; private set; }

        /// <summary>
        /// Loaded from the row, but neither join reads it: the Project join keys on ForeignID
        /// alone, and the notes join compares against a literal table name.
        /// </summary>
        [XField("ForeignTable")]
        public string ForeignTable { get; private set; }

        // Implementation - custom properties

        [GarroraReportOptions(true, true, "Project Number")]
        [
            XPropertyDependency(nameof(Project),
            nameof(XProject.ProjectNumber))
        ]
        public int? ProjectNumber { get { return Project?.ProjectNumber ?? default(int?); } }

        /// <summary>
        /// Like the other string properties here, this returns string.Empty only when no project
        /// was joined. A joined project whose value is null passes that null straight through.
        /// </summary>
        [GarroraReportOptions(true, true, "Project Type")]
        [
            XPropertyDependency(nameof(Project),
            nameof(XProject.ProjectTypeClassificationDescription))
        ]
        public string ProjectType { get { return Project != null ? Project.ProjectTypeClassificationDescription : string.Empty; } }

        [GarroraReportOptions(true, true, "Project Status")]
        [
            XPropertyDependency(nameof(Project),
            nameof(XProject.ProjectStatusClassificationDescription))
        ]
        public string ProjectStatus { get { return Project != null ? Project.ProjectStatusClassificationDescription : string.Empty; } }


        [GarroraReportOptions(true, true, "Project Customer")]
        [
            XPropertyDependency(nameof(Project),
            nameof(XProject.CompanyName))
        ]
        public string Customer { get { return Project != null ? Project.CompanyName : string.Empty; } }


        [GarroraReportOptions(true, false, "Project Revision")]
        [
            XPropertyDependency(nameof(Project),
            nameof(XProject.Revision))
        ]
        public string ProjectRevision { get { return Project != null ? Project.Revision : string.Empty; } }

        [GarroraReportOptions(true, false, "Project Ref")]
        [
            XPropertyDependency(nameof(Project),
            nameof(XProject.Ref))
        ]
        public string ProjectRef { get { return Project != null ? Project.Ref : string.Empty; } }

        [GarroraReportOptions(true, false, "Project Cust Ref")]
        [
            XPropertyDependency(nameof(Project),
            nameof(XProject.CustomerRef))
        ]
        public string ProjectCustomerRef { get { return Project != null ? Project.CustomerRef : string.Empty; } }

        /// <summary>
        /// With no joined project, ?. yields null and ?? default(DateTime?) leaves it null. A
        /// missing project therefore never shows as DateTime.MinValue.
        /// </summary>
        [GarroraReportOptions(true, false, "Project Date")]
        [
            XPropertyDependency(nameof(Project),
            nameof(XProject.ProjectDate))
        ]
        public DateTime? ProjectDate { get { return Project?.ProjectDate ?? default(DateTime?); } }

        [GarroraReportOptions(true, false, "Project Start")]
        [
            XPropertyDependency(nameof(Project),
            nameof(XProject.StartDate))
        ]
        public DateTime? ProjectStartDate { get { return Project?.StartDate ?? default(DateTime?); } }

        [GarroraReportOptions(true, false, "Project End")]
        [
            XPropertyDependency(nameof(Project),
            nameof(XProject.EndDate))
        ]
        public DateTime? ProjectEndDate { get { return Project?.EndDate ?? default(DateTime?); } }

        [GarroraReportOptions(true, false, "Project Desc")]
        [
            XPropertyDependency(nameof(Project),
            nameof(XProject.Description))
        ]
        public string ProjectDesc { get { return Project != null ? Project.Description : string.Empty; } }

        [GarroraReportOptions(true, false, "Project Responsible User")]
        [
            XPropertyDependency(nameof(Project),
            nameof(XProject.ResponsibleUserFullName))
        ]
        public string ProjectResponsibleUser { get { return Project != null ? Project.ResponsibleUserFullName : string.Empty; } }

        /// <summary>
        /// The comparison with true turns a missing project into false: Project?.ActiveProject is
        /// null when Project is null, and null == true is false. ProjectDirect and ProjectComplete
        /// below use the same rule.
        /// </summary>
        [GarroraReportOptions(true, false, "Project Active")]
        [
            XPropertyDependency(nameof(Project),
            nameof(XProject.ActiveProject))
        ]
        public bool ProjectActive { get { return Project?.ActiveProject == true; } }

        [GarroraReportOptions(true, false, "Project Direct")]
        [
            XPropertyDependency(nameof(Project),
            nameof(XProject.Direct))
        ]
        public bool ProjectDirect { get { return Project?.Direct == true; } }

        [GarroraReportOptions(true, false, "Project Complete")]
        [
            XPropertyDependency(nameof(Project),
            nameof(XProject.Complete))
        ]
        public bool ProjectComplete { get { return Project?.Complete == true; } }

        // Implementation – LISTS

        [XForeignKey("ActionListItemLink", "ActionListID", "ID", eXReadOption.Active, eXJoinType.LEFT, "")]
        public List<XActionListItemLink> ActionListItemLinks { get; private set; }

        /// <summary>
        /// Holds the result of the first CompletePercent read. It has a meaning only once
        /// CompletePercent_CACHED is true.
        /// </summary>
        private decimal _CompletePercent;
        private bool CompletePercent_CACHED = false;

        [
            XPropertyDependency(nameof(ActionListItemLinks),
            nameof(XActionListItemLink.ActionListItemFound),
            nameof(XActionListItemLink.ActionListItemIsQuestion),
            nameof(XActionListItemLink.ActionListItemAnswer),
            nameof(XActionListItemLink.ActionListItemCompletePercent))
        ]
        [GarroraReportOptions(true, true, "Action List Complete %", GarroraReportOptions.eDisplayFormat.Percent)]
        public decimal CompletePercent
        {
            // The helper runs at most once per instance. This class never clears the flag, so
            // changes to ActionListItemLinks after the first read do not show up.
            get
            {
                if (CompletePercent_CACHED == false)
                {
                    // The quote action list calls the same XJobActionList helper, so both types
                    // compute the percentage the same way.
                    _CompletePercent = XJobActionList.CalcCompletePercent(ActionListItemLinks);
                    CompletePercent_CACHED = true;
                }

                return _CompletePercent;
            }
        }

        /// <summary>
        /// If the helper returns null, the flag is still set, so a list with no completed item is
        /// not searched again and the property keeps returning null.
        /// </summary>
        private bool LastCompletedItem_CACHED = false;
        private XActionListItemLink _LastCompletedItem;

        /// <summary>
        /// The "this" dependency points at another property of the same object. Reading this
        /// property runs the cached LastCompletedItem lookup and gives an empty string when that
        /// lookup found nothing.
        /// </summary>
        [GarroraReportOptions(true, true, "Last Completed Item")]
        [XPropertyDependency("this", nameof(LastCompletedItem))]
        public string LastCompletedItemDescription
        {
            get
            {
                if (LastCompletedItem == null)
                {
                    return string.Empty;
                }

                return LastCompletedItem.Description;
            }
        }

        /// <summary>
        /// The attribute names the link properties Order, Complete, Description and
        /// ActionListItemFound, the same set that CurrentItem declares.
        /// </summary>
        [
            XPropertyDependency(nameof(ActionListItemLinks),
            nameof(XActionListItemLink.Order),
            nameof(XActionListItemLink.Complete),
            nameof(XActionListItemLink.Description),
            nameof(XActionListItemLink.ActionListItemFound))
        ]
        public XActionListItemLink LastCompletedItem
        {
            get
            {
                if (LastCompletedItem_CACHED == false)
                {
                    _LastCompletedItem = XJobActionList.GetLastCompletedItem(ActionListItemLinks);
                    LastCompletedItem_CACHED = true;
                }

                return _LastCompletedItem;
            }
        }

        /// <summary>
        /// This uses the same cache pattern as LastCompletedItem. Separate XJobActionList helpers
        /// compute the two items independently from the same list.
        /// </summary>
        private bool CurrentItem_CACHED = false;
        private XActionListItemLink _CurrentItem;

        [GarroraReportOptions(true, true, "Current Item")]
        [XPropertyDependency("this", nameof(CurrentItem))]
        public string CurrentItemDescription
        {
            get
            {
                if (CurrentItem == null)
                {
                    return string.Empty;
                }

                return CurrentItem.Description;
            }
        }

        [
            XPropertyDependency(nameof(ActionListItemLinks),
            nameof(XActionListItemLink.Order),
            nameof(XActionListItemLink.Complete),
            nameof(XActionListItemLink.Description),
            nameof(XActionListItemLink.ActionListItemFound))
        ]
        public XActionListItemLink CurrentItem
        {
            get
            {
                if (CurrentItem_CACHED == false)
                {
                    _CurrentItem = XJobActionList.GetCurrentItem(ActionListItemLinks);
                    CurrentItem_CACHED = true;
                }

                return _CurrentItem;
            }
        }

        /// <summary>
        /// Notes_Sorted is passed by ref to BuildNote, so the callee can change this field. Its
        /// value then stays on the instance.
        /// </summary>
        private bool Notes_Sorted = false;
        private string _ProjectNotes;
        private bool ProjectNotes_CACHED = false;

        [GarroraReportOptions(true, false, "Notes")]
        [XPropertyDependency("this", nameof(Notes))]
        public string ProjectNotes_PlainText
        {
            get
            {
                if (ProjectNotes_CACHED == false)
                {
                    // The note text is built from Notes, the precached list, and not from
                    // Notes_FORPRELOAD, which BuildResultSpecific reads.
                    _ProjectNotes = XBase.BuildNote(Notes, false, "", ref Notes_Sorted);
                    ProjectNotes_CACHED = true;
                }

                return _ProjectNotes;
            }
        }

        /// <summary>
        /// BuildResultSpecific reads Notes_FORPRELOAD but not this property. Its own attribute keys
        /// it on ForeignID and the table literal [Project], the same pair the preload join matches.
        /// </summary>
        [XPrecachedListProperty("ForeignID", "[Project]")]
        public List<XNote> Notes
        {
            get;
            private set;
        }

        /// <summary>
        /// The two columns are matched pair by pair: Note.ForeignID against this row's ForeignID,
        /// and Note.ForeignTable against the literal string [Project] rather than this row's
        /// ForeignTable.
        /// </summary>
        [XForeignKey("Note", "ForeignID|ForeignTable", "ForeignID|#LITERAL_STRING#[Project]", eXReadOption.Active, eXJoinType.LEFT, "")]
        public List<XNote> Notes_FORPRELOAD
        {
            get;
            private set;
        }

        /// <summary>
        /// The value is always false, and the attribute is all this property adds. Notes_PlainText
        /// is written as a plain string rather than nameof, so renaming a property will not update
        /// it.
        /// </summary>
        [
            XPropertyDependency("Notes_FORPRELOAD", nameof(XNote.ForeignID),
            "Notes_PlainText",
            nameof(XNote.PropertyName),
            nameof(XNote.DateAdded),
            nameof(XNote.CreatedByUserName))
        ]
        public bool Notes_FORPRELOAD_Thing
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The property names are passed as plain strings and must match exactly. The final
        /// argument is true for Project and Notes_FORPRELOAD but false for ActionListItemLinks.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            this.ReadSingleton<XProjectActionList, XProject>(path, stuff, "Project", true);
            this.ReadList<XProjectActionList, XActionListItemLink>(path, stuff, "ActionListItemLinks", false);
            this.ReadList<XProjectActionList, XNote>(path, stuff, "Notes_FORPRELOAD", true);
        }

        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            // Only the columns listed here are copied.
            foreach (var item in nonXBaseFieldItems)
            {
                // Each value is read by its Ordinal, so the order of columns in the reader does
                // not matter. The case labels must match the XField names above; a property whose
                // name matches no case is not set here.
                switch (item.FieldName)
                {
                    case ("IsTemplate"):
                        // XAssignValue gets the property's current value along with the raw reader
                        // value, and its result replaces the property.
                        this.IsTemplate = XAssignValue(this.IsTemplate, dr[item.Ordinal]);
                        break;

                    case ("IsSalesProcess"):
                        this.IsSalesProcess = XAssignValue(this.IsSalesProcess, dr[item.Ordinal]);
                        break;

                    case ("ShortCode"):
                        this.ShortCode = XAssignValue(this.ShortCode, dr[item.Ordinal]);
                        break;

                    case ("Description"):
                        this.Description = XAssignValue(this.Description, dr[item.Ordinal]);
                        break;

                    case ("ForeignTable"):
                        this.ForeignTable = XAssignValue(this.ForeignTable, dr[item.Ordinal]);
                        break;

                    case ("ForeignID"):
                        // If the field list leaves out ForeignID, it keeps its default of 0.
                        this.ForeignID = XAssignValue(this.ForeignID, dr[item.Ordinal]);
                        break;
                }
            }
        }
    }
}
