/*
 * Places one checklist item in a list at the position given by Order. LoadDataSpecific reads only
 * Order and ActionListItemID. BuildResultSpecific then fills ActionListItem through the
 * XForeignKey join, and every derived property reads from that object behind a null check, so a
 * missing item yields empty text, false, 0 or null instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Garrora.Search;

namespace Garrora.Data.X
{
    /// <summary>
    /// Orders one action-list item within a list. Its derived properties read the linked item and
    /// fall back to empty values when that item is missing or inactive.
    /// </summary>
    public class XActionListItemLink : XBase
    {
        /// <summary>
        /// As in XActionListItem, the table name comes from the metadata of the matching T type,
        /// here TActionListItemLink.
        /// </summary>
        protected override string GetDatabaseTableName { get { return TConst.ObjectMetadata[typeof(TActionListItemLink)].DatabaseTable; } }
        public override TSearch GetSearchObject()
        {
            // Calling GetSearchObject on this type throws, so it cannot be searched.
            throw new NotImplementedException();
        }

        [XField("Order")]
        public int Order { get; private set; }

        /// <summary>
        /// Each XPropertyDependency here declares that the getter reads ActionListItem and names
        /// the item property it uses.
        /// </summary>
        [XPropertyDependency(nameof(ActionListItem), nameof(XActionListItem.Description))]
        public string Description
        {
            get
            {
                return (ActionListItem != null) ? ActionListItem.Description : string.Empty;
            }
        }

        [XPropertyDependency(nameof(ActionListItem), nameof(XActionListItem.Complete))]
        public bool Complete
        {
            get
            {
                // The result is false both when the item is missing and when it is not complete.
                return (ActionListItem != null) && ActionListItem.Complete;
            }
        }

        /// <summary>
        /// A true value means the linked item row loaded under eXReadOption.Active.
        /// </summary>
        [XPropertyDependency(nameof(ActionListItem), nameof(XActionListItem.ID))]
        public bool ActionListItemFound
        {
            get
            {
                return ActionListItem != null;
            }
        }

        [XPropertyDependency(nameof(ActionListItem), nameof(XActionListItem.IsQuestion))]
        public bool ActionListItemIsQuestion
        {
            get
            {
                return (ActionListItem != null) && ActionListItem.IsQuestion;
            }
        }

        [XPropertyDependency(nameof(ActionListItem), nameof(XActionListItem.Answer))]
        public string ActionListItemAnswer
        {
            get
            {
                // Returns the raw stored answer text, not the typed Answer or UserValue.
                return (ActionListItem != null) ? ActionListItem.AnswerAsString : string.Empty;
            }
        }

        [XPropertyDependency(nameof(ActionListItem), nameof(XActionListItem.CompletePercent))]
        public int ActionListItemCompletePercent
        {
            get
            {
                return (ActionListItem != null) ? ActionListItem.CompletePercent : 0;
            }
        }

        /// <summary>
        /// The join matches ActionListItem.ID to this row's ActionListItemID. It is a LEFT join by
        /// default and reads only active rows, so an inactive or absent item leaves this property
        /// null.
        /// </summary>
        [XForeignKey("ActionListItem", "ID", "ActionListItemID", eXReadOption.Active)]
        public XActionListItem ActionListItem { get; private set; }

        [XField("ActionListItemID")]
        public int ActionListItemID { get; private set; }

        [XPropertyDependency(nameof(ActionListItem), nameof(XActionListItem.TemplateID))]
        public int ActionListItemTemplateID
        {
            get
            {
                // For a missing item, TemplateID falls back to 0, while ActionListItemLinkItemID
                // below returns null. Only for the link item ID can callers tell a missing item
                // from a stored 0.
                return (ActionListItem != null) ? ActionListItem.TemplateID : 0;
            }
        }

        [XPropertyDependency(nameof(ActionListItem), nameof(XActionListItem.LinkItemID))]
        public int? ActionListItemLinkItemID
        {
            get
            {
                return (ActionListItem != null) ? ActionListItem.LinkItemID : (int?)null;
            }
        }

        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            // Loads the linked ActionListItem into the ActionListItem property.
            ReadSingleton<XActionListItemLink, XActionListItem>(path, stuff, nameof(ActionListItem), false);
        }

        /// <summary>
        /// ActionListItemID is read here as a plain column. The ActionListItem object is not set by
        /// this method but by BuildResultSpecific.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (var field in nonXBaseFieldItems)
            {
                switch (field.FieldName)
                {
                    case nameof(Order):
                        Order = XBase.XAssignValue(Order, dr[field.Ordinal]);
                        break;
                    case nameof(ActionListItemID):
                        ActionListItemID = XBase.XAssignValue(ActionListItemID, dr[field.Ordinal]);
                        break;
                }
            }
        }
    }
}
