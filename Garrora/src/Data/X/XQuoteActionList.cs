/*
 * Maps one row of the shared action-list table that belongs to a quote, and mirrors the project
 * action list apart from the quote join and the quote's classification container. LoadDataSpecific
 * copies the plain columns, and BuildResultSpecific reads the joined quote, the item links and the
 * notes preloaded by the literal table name [Quote]. Report properties are computed from the
 * joined quote and fall back to null or an empty string when no quote matches. Completion
 * percentage and item lookups come from the XJobActionList helpers and are cached after their
 * first read.
 */
using Garrora.Search;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using Garrora.Data.X.Interfaces;

namespace Garrora.Data.X
{
    // XActionListAnswerProvider<XQuoteActionList> is requried to password
    // thru the required information of the Root in the Action List from the Items

    [TypeDescriptionProviderAttribute(typeof(XActionListAnswerProvider<XQuoteActionList>))]
    public class XQuoteActionList : XBase, IXActionListAnswerProvider, IXPreloadNotes
    {
        /// <summary>
        /// This reads the TActionList metadata, the same table the project action list uses. The
        /// Quote join is what selects the rows that belong to quotes.
        /// </summary>
        protected override string GetDatabaseTableName
        {
            get
            {
                return TConst.ObjectMetadata[typeof(TActionList)].DatabaseTable;
            }
        }

        /// <summary>
        /// A new quote action-list search object is created on every call.
        /// </summary>
        public override TSearch GetSearchObject()
        {
            return new TQuoteActionListSearch();
        }

        public override string GetSearchIDFieldName
        {
            get
            {
                // This descriptor is the same one the project action list uses, because both read
                // the same table.
                return "ID|(int)|ActionList|ID";
            }
        }

        /// <summary>
        /// The property is never assigned and always reads null. It carries only the dependency
        /// attribute that names the item-link fields.
        /// </summary>
        [XPropertyDependency("ActionListItemLinks", "ActionListItemLinkItemID", "ActionListItemAnswer", "ActionListItemTemplateID", "Complete")]
        public string ActionListRequiredProperties { get; }

        /// <summary>
        /// Every instance of this type reports the Quotes group.
        /// </summary>
        public eActionListGroups ActionListGroup
        {
            get
            { return eActionListGroups.Quotes; }
        }

        // Implementation - Custom properties - Classification container

        [
            XFoxyClassificationContainer(Garrora.Data.eClassificationTableName.Quote, nameof(Quote)),
            XPropertyDependency(nameof(Quote), nameof(XQuote.ClassificationContainer))
        ]
        public Garrora.Data.TClassificationContainer QuoteClassificationContainer
        {
            // Hands on the joined quote's container, or null when the left join found no quote.
            // Callers must handle null.
            get
            {
                if (Quote != null)
                {
                    return Quote.ClassificationContainer;
                }

                return null;
            }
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

        [XForeignKey("Quote", "ID", "ForeignID", eXReadOption.Active, eXJoinType.LEFT, "")]
        public XQuote Quote { get; private set; }

        /// <summary>
        /// Both the Quote join (Quote.ID against this value) and the notes join key on ForeignID.
        /// </summary>
        [XField("ForeignID")]
        public int ForeignID { get; private set; }

        /// <summary>
        /// Neither join reads this value; the notes join compares Note.ForeignTable with the
        /// literal [Quote].
        /// </summary>
        [XField("ForeignTable")]
        public string ForeignTable { get; private set; }

        // Implementation - custom properties

        [GarroraReportOptions(true, true, "Quote Number")]
        [
            XPropertyDependency(nameof(Quote),
            nameof(XQuote.QuoteNumber))
        ]
        public int? QuoteNumber { get { return Quote?.QuoteNumber ?? default(int?); } }

        /// <summary>
        /// Gives string.Empty only when no quote was joined. A joined quote with a null CompanyName
        /// passes that null through, and the other string properties below work the same way.
        /// </summary>
        [GarroraReportOptions(true, true, "Quote Customer")]
        [
            XPropertyDependency(nameof(Quote),
            nameof(XQuote.CompanyName))
        ]
        public string Customer { get { return Quote != null ? Quote.CompanyName : string.Empty; } }

        [GarroraReportOptions(true, false, "Quote Status")]
        [
            XPropertyDependency(nameof(Quote),
            nameof(XQuote.StatusDescription))
        ]
        public string QuoteStatus { get { return Quote != null ? Quote.StatusDescription : string.Empty; } }

        [GarroraReportOptions(true, false, "Quote Category")]
        [
            XPropertyDependency(nameof(Quote),
            nameof(XQuote.CategoryDescription))
        ]
        public string QuoteCategory { get { return Quote != null ? Quote.CategoryDescription : string.Empty; } }

        [GarroraReportOptions(true, false, "Quote Cust Ref")]
        [
            XPropertyDependency(nameof(Quote),
            nameof(XQuote.CustRef))
        ]
        public string QuoteCustRef { get { return Quote != null ? Quote.CustRef : string.Empty; } }

        [GarroraReportOptions(true, false, "Quote Our Ref")]
        [
            XPropertyDependency(nameof(Quote),
            nameof(XQuote.OurRef))
        ]
        public string QuoteOurRef { get { return Quote != null ? Quote.OurRef : string.Empty; } }

        /// <summary>
        /// Unlike the project dates, this has no ?? fallback, but the ?. operator already gives
        /// null when Quote is null.
        /// </summary>
        [GarroraReportOptions(true, true, "Quote Date")]
        [
            XPropertyDependency(nameof(Quote),
            nameof(XQuote.QuoteDate))
        ]
        public DateTime? QuoteDate { get { return Quote?.QuoteDate; } }

        [GarroraReportOptions(true, false, "Quote Title")]
        [
            XPropertyDependency(nameof(Quote),
            nameof(XQuote.Title))
        ]
        public string QuoteTitle { get { return Quote != null ? Quote.Title : string.Empty; } }

        [GarroraReportOptions(true, false, "Quote Revision")]
        [
            XPropertyDependency(nameof(Quote),
            nameof(XQuote.Revision))
        ]
        public string QuoteRevision { get { return Quote != null ? Quote.Revision : string.Empty; } }

        // Implementation – LISTS

        [XForeignKey("ActionListItemLink", "ActionListID", "ID", eXReadOption.Active, eXJoinType.LEFT, "")]
        public List<XActionListItemLink> ActionListItemLinks { get; private set; }

        /// <summary>
        /// Stores the first computed percentage. It is valid only while CompletePercent_CACHED is
        /// true.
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
            // The first read fixes the value for the life of the instance; nothing here resets the
            // flag.
            get
            {
                if (CompletePercent_CACHED == false)
                {
                    // This is the same helper the project action list calls, so both list kinds
                    // share one calculation.
                    _CompletePercent = XJobActionList.CalcCompletePercent(ActionListItemLinks);
                    CompletePercent_CACHED = true;
                }

                return _CompletePercent;
            }
        }

        /// <summary>
        /// The flag is set even when the helper returns null, so an empty result is cached too and
        /// not looked up again.
        /// </summary>
        private bool LastCompletedItem_CACHED = false;
        private XActionListItemLink _LastCompletedItem;

        /// <summary>
        /// Depends on LastCompletedItem on this same object, and gives an empty string when no
        /// completed item was found.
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
        /// Computed independently of LastCompletedItem, by its own XJobActionList helper over the
        /// same ActionListItemLinks.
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
        /// BuildNote takes this flag by ref and may change it; the change stays on the instance.
        /// </summary>
        private bool Notes_Sorted = false;
        private string _QuoteNotes;
        private bool QuoteNotes_CACHED = false;

        [GarroraReportOptions(true, false, "Notes")]
        [XPropertyDependency("this", nameof(Notes))]
        public string QuoteNotes_PlainText
        {
            get
            {
                if (QuoteNotes_CACHED == false)
                {
                    // Notes, the precached list, feeds the text rather than Notes_FORPRELOAD.
                    _QuoteNotes = XBase.BuildNote(Notes, false, "", ref Notes_Sorted);
                    QuoteNotes_CACHED = true;
                }

                return _QuoteNotes;
            }
        }

        /// <summary>
        /// Keyed on ForeignID and the literal [Quote], the same pair the preload join below
        /// matches. BuildResultSpecific does not read this property.
        /// </summary>
        [XPrecachedListProperty("ForeignID", "[Quote]")]
        public List<XNote> Notes
        {
            get;
            private set;
        }

        /// <summary>
        /// Note.ForeignID is matched against this row's ForeignID, and Note.ForeignTable against
        /// the literal [Quote] rather than against this row's ForeignTable.
        /// </summary>
        [XForeignKey("Note", "ForeignID|ForeignTable", "ForeignID|#LITERAL_STRING#[Quote]", eXReadOption.Active, eXJoinType.LEFT, "")]
        public List<XNote> Notes_FORPRELOAD
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns a constant false; its value is never used here, only its attribute, which lists
        /// the note fields. The string "Notes_PlainText" is not checked by nameof.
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

        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            // The names are plain strings and must match the property names exactly. The item-link
            // read passes false as its last argument, while the other two pass true.
            this.ReadSingleton<XQuoteActionList, XQuote>(path, stuff, "Quote", true);
            this.ReadList<XQuoteActionList, XActionListItemLink>(path, stuff, "ActionListItemLinks", false);
            this.ReadList<XQuoteActionList, XNote>(path, stuff, "Notes_FORPRELOAD", true);
        }

        /// <summary>
        /// Each mapped field not handled by XBase, IsSalesProcess included, is assigned here.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (var item in nonXBaseFieldItems)
            {
                // Columns are looked up by Ordinal, so their order in the reader does not matter.
                // A field whose name matches no case leaves its property unset.
                switch (item.FieldName)
                {
                    case ("IsTemplate"):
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
                        // With no ForeignID column in the list, ForeignID stays 0.
                        this.ForeignID = XAssignValue(this.ForeignID, dr[item.Ordinal]);
                        break;
                }
            }
        }
    }
}
