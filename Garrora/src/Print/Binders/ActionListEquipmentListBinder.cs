/*
 * Feeds action-list-by-equipment data to a print template list, one row per template item or per
 * equipment depending on the entity's layout. The constructor groups link records into
 * RationalisedActionListEquipmentItems keyed by action list template. GetValue picks the group
 * whose template ShortCode matches the current ActionListEntity, then resolves either
 * "{{ACTION_LIST_ITEM_TEXT}}" or an "{{AL_ITEM_INDEX_IDX_" placeholder whose digits select an
 * equipment column, a template ID or a question hash. A design-mode constructor wraps a single
 * group and returns descriptive labels instead of recorded answers, and IncludeRow reuses GetValue
 * to filter rows.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;
using Garrora.Printing.Binding;
using Garrora.Printing.Renderers;
using Garrora.Printing.Shared.Entities;
using System.Linq;
using Garrora.Printing.Core;
using Garrora.Printing.Shared;

namespace Garrora.Print.Binders
{
    public class ActionListEquipmentListBinder : TemplateListBinder
    {
        /// <summary>
        /// One entry per distinct action list template, in order of first appearance among the
        /// links; GetValue addresses groups by their position in this list.
        /// </summary>
        private List<RationalisedActionListEquipmentItems> EquipmentActionLists { get; set; } = new();
        /// <summary>
        /// Set only by the single-item constructor; switches GetValue to labels built from the
        /// template's ItemLinks rather than values from completed action lists.
        /// </summary>
        private bool isDesign = false;

        [RefCopy]
        protected List<int> ObjectIDs { get; set; }
        protected TEquipmentActionListLink CachedRowObject = null;

        public ActionListEquipmentListBinder() : base(null, 0)
        { }

        /// <summary>
        /// Design-time binder with one row per item link of the template, so a template with 5
        /// links gives TotalRows 5.
        /// </summary>
        public ActionListEquipmentListBinder(RationalisedActionListEquipmentItems item) : base(new List<RationalisedActionListEquipmentItems>() { item }, 0)
        {
            this.isDesign = true;
            TotalRows = item.ActionListTemplate.ItemLinks.Count;
            EquipmentActionLists.Add(item);
        }

        /// <summary>
        /// Groups the links by ActionListTemplateID: links (T1,E1), (T2,E2), (T1,E3) give two
        /// groups, T1 with Equipment [E1,E3] and its ActionLists in the same order, then T2 with
        /// [E2]. Equipment and ActionLists stay parallel, so position i in one matches position i
        /// in the other.
        /// </summary>
        public ActionListEquipmentListBinder(List<TEquipmentActionListLink> ObjectIDs, ActionListEntity actionListEntity) : base(ObjectIDs, ObjectIDs.Count)
        {
            foreach (var link in ObjectIDs)
            {
                // Only the first link for a template creates its group; the FindAll below gathers
                // every link of that template at once, so later ones are skipped.
                if (EquipmentActionLists.Find(o => o.ActionListTemplateID == link.ActionListTemplateID) == null)
                {
                    var item = new RationalisedActionListEquipmentItems()
                    {
                        ActionListTemplateID = link.ActionListTemplateID
                    };
                    foreach (var obj in ObjectIDs.FindAll(o => o.ActionListTemplateID == link.ActionListTemplateID))
                    {
                        item.Equipment.Add(obj.Equipment);
                        item.ActionLists.Add(obj.ActionList);
                    }
                    // The group's template is taken from the first link's ActionList.
                    item.ActionListTemplate = link.ActionList;
                    EquipmentActionLists.Add(item);
                }
            }


            // Row count depends on the layout: Grouped and Tabulated count template items across
            // all groups, Stacked counts equipment; any other layout leaves TotalRows unassigned
            // here.
            if (actionListEntity.ActionListLayout == ActionListEntity.eActionListLayoutType.Grouped)
                TotalRows = EquipmentActionLists.Sum(o => o.ActionListTemplate.ActionListTemplate.Items.Count);
            else if (actionListEntity.ActionListLayout == ActionListEntity.eActionListLayoutType.Stacked)
                TotalRows = EquipmentActionLists.Sum(o => o.Equipment.Count);
            else if (actionListEntity.ActionListLayout == ActionListEntity.eActionListLayoutType.Tabulated)
                TotalRows = EquipmentActionLists.Sum(o => o.ActionListTemplate.Items.Count);
        }

        public override void BeginRow(BaseRenderer.eRenderMode renderMode)
        {
            base.BeginRow(renderMode);
        }

        public override void EndRow()
        {
            base.EndRow();
        }

        public override object GetObject(int index)
        {
            return null;

        }

        public override object GetValue(string propertyname, int index, Printing.Shared.Entity currententity = null)
        {
            // With no ActionListEntity the first group and the Grouped layout are used, which is
            // how IncludeRow calls this method.
            var listIndex = 0;
            var alLayout = ActionListEntity.eActionListLayoutType.Grouped;
            var alEnt = currententity as ActionListEntity;
            if (alEnt != null)
            {
                // If no group's ShortCode matches, Find yields null and IndexOf returns -1, so the
                // method returns null below.
                var group = EquipmentActionLists.Find(o => o.ActionListTemplate.ShortCode == alEnt.ActionListIdentifier);
                listIndex = EquipmentActionLists.IndexOf(group);
                alLayout = alEnt.ActionListLayout;
            }

            if (listIndex < 0)
                return null;

            // Grouped layout: each row is a template item and each equipment is a column.
            if (alLayout == ActionListEntity.eActionListLayoutType.Grouped)
            {
                if (listIndex <= EquipmentActionLists.Count && listIndex >= 0)
                {
                    // Row label is the item description at this row position, read from ItemLinks
                    // in design mode and from Items otherwise; out-of-range rows return null.
                    if (propertyname == "{{ACTION_LIST_ITEM_TEXT}}")
                    {
                        if (isDesign)
                        {
                            // validate there is the correct amount of actionlistitemlinks for the position
                            if (index >= 0 && index < EquipmentActionLists[listIndex].ActionListTemplate.ItemLinks.Count)
                                return EquipmentActionLists[listIndex].ActionListTemplate.ItemLinks[index].ActionListItem?.Description;
                        }
                        else
                        {
                            // validate there is the correct amount of actionlistitems for the position
                            if (index >= 0 && index < EquipmentActionLists[listIndex].ActionListTemplate.Items.Count)
                                return EquipmentActionLists[listIndex].ActionListTemplate.Items[index]?.Description;
                        }
                    }
                    else if (propertyname.StartsWith("{{AL_ITEM_INDEX_IDX_"))
                    {
                        TActionListItem item = null;
                        // Position of this item within Items; the equipment's action list is read
                        // at this same position, so both lists are expected to share item order.
                        var itemIndex = 0;
                        // validate there is the correct amount of actionlistitems for the position
                        if (index >= 0 && index < EquipmentActionLists[listIndex].ActionListTemplate.Items.Count)
                        {
                            item = EquipmentActionLists[listIndex].ActionListTemplate.Items[index];
                            itemIndex = EquipmentActionLists[listIndex].ActionListTemplate.Items.IndexOf(item);
                        }
                        if (item != null)
                        {
                            // Collects every digit in the placeholder into one number, so
                            // "{{AL_ITEM_INDEX_IDX_2}}" gives 2, the equipment column; digits
                            // spread across the name are concatenated, so "_1_3" gives 13.
                            var numstr = "";
                            var x = 0;
                            for (x = 0; x < propertyname.Length; x++)
                                if (Char.IsDigit(propertyname[x]))
                                    numstr += propertyname[x].ToString();
                            int equipIndex = -1;
                            if (int.TryParse(numstr, out equipIndex))
                            {
                                if (isDesign)
                                {
                                    item = EquipmentActionLists[listIndex].ActionListTemplate.ItemLinks[index].ActionListItem;
                                    // Design output is the item description followed by " Value",
                                    // for example "Pressure Value".
                                    return string.Format("{1} Value", equipIndex + 1, item?.Description);
                                }
                                else if (equipIndex < EquipmentActionLists[listIndex].Equipment.Count)
                                {
                                    // Non-design values need equipIndex below the equipment count;
                                    // the cell comes from that equipment's own action list at the
                                    // item's position.
                                    var itemID = EquipmentActionLists[listIndex].ActionListTemplate.Items[index].ID;
                                    var equipment = EquipmentActionLists[listIndex].Equipment[equipIndex];
                                    var actionList = EquipmentActionLists[listIndex].ActionLists[equipIndex]; // do this independently to get around zero items (i.e., as many as there are equipment)
                                    // Data is laid out horizontally by action list item rows. Fill the columns for equipment.
                                    if (itemIndex >= 0 && itemIndex < actionList.Items.Count)
                                    {
                                        var currentRow = actionList.Items[itemIndex];
                                        // Question items yield the recorded Answer, all other
                                        // items their Complete value.
                                        if (currentRow.IsQuestion)
                                            return currentRow.Answer;
                                        else
                                            return currentRow.Complete;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (alLayout == ActionListEntity.eActionListLayoutType.Stacked)
            {
                // Stacked layout: each row is one equipment in the group; the label is a numbered
                // placeholder in design mode, otherwise the TEquipment object itself rather than a
                // string.
                if (propertyname == "{{ACTION_LIST_ITEM_TEXT}}")
                {
                    if (isDesign)
                    {
                        return String.Format("Equipment {0} Description", index);
                    }
                    else if (index >= 0 && index < EquipmentActionLists[listIndex].Equipment.Count)
                    {
                        return EquipmentActionLists[listIndex].Equipment[index];
                    }
                }
                else if (propertyname.StartsWith("{{AL_ITEM_INDEX_IDX_"))
                {
                    TEquipment item = null;
                    TActionListItem Actionitem = null;
                    // Rows beyond the group's equipment count produce no item and so return null.
                    if (index >= 0 && index < EquipmentActionLists[listIndex].Equipment.Count)
                    {
                        item = EquipmentActionLists[listIndex].Equipment[index];
                    }
                    if (item != null)
                    {
                        // The placeholder's digits are compared with the TemplateID of items in
                        // this equipment's action list rather than used as a position.
                        var numstr = "";
                        var x = 0;
                        for (x = 0; x < propertyname.Length; x++)
                            if (Char.IsDigit(propertyname[x]))
                                numstr += propertyname[x].ToString();
                        int equipIndex = -1;
                        if (int.TryParse(numstr, out equipIndex))
                        {
                            if (isDesign)
                            {
                                // When the row exceeds the template's link count, the description
                                // is null and the label is just " Value".
                                if (index < EquipmentActionLists[listIndex].ActionListTemplate.ItemLinks.Count)
                                    Actionitem = EquipmentActionLists[listIndex].ActionListTemplate.ItemLinks[index].ActionListItem;
                                return string.Format("{1} Value", equipIndex + 1, Actionitem?.Description);
                            }
                            else
                            {
                                // Reads the row's action list by the same index as the equipment,
                                // relying on the parallel lists built in the constructor; the
                                // value is returned as a string.
                                var su = EquipmentActionLists[listIndex].ActionLists[index].Items.Find(o => o.TemplateID == equipIndex);
                                if (su != null)
                                    if (su.IsQuestion)
                                        return string.Format("{0}", su.Answer);
                                    else
                                        return string.Format("{0}", su.Complete);
                            }

                        }
                    }
                }
            }
            else if (alLayout == ActionListEntity.eActionListLayoutType.Tabulated)
            {
                // Tabulated layout: rows are template items, labelled the same way as in the
                // Grouped layout.
                if (propertyname == "{{ACTION_LIST_ITEM_TEXT}}")
                {
                    if (isDesign)
                    {
                        // validate there is the correct amount of actionlistitemlinks for the position
                        if (index >= 0 && index < EquipmentActionLists[listIndex].ActionListTemplate.ItemLinks.Count)
                            return EquipmentActionLists[listIndex].ActionListTemplate.ItemLinks[index].ActionListItem?.Description;
                    }
                    else
                    {
                        // validate there is the correct amount of actionlistitems for the position
                        if (index >= 0 && index < EquipmentActionLists[listIndex].ActionListTemplate.Items.Count)
                            return EquipmentActionLists[listIndex].ActionListTemplate.Items[index]?.Description;
                    }
                }
                else if (propertyname.StartsWith("{{AL_ITEM_INDEX_IDX_"))
                {
                    TActionListItem item = null;
                    // validate there is the correct amount of actionlistitems for the position
                    if (index >= 0 && index < EquipmentActionLists[listIndex].ActionListTemplate.Items.Count)
                    {
                        item = EquipmentActionLists[listIndex].ActionListTemplate.Items[index];
                        EquipmentActionLists[listIndex].ActionListTemplate.Items.IndexOf(item);
                    }

                    // Here the digits form a hash identifying a question text rather than an
                    // index.
                    var numstr = "";
                    var x = 0;
                    for (x = 0; x < propertyname.Length; x++)
                        if (Char.IsDigit(propertyname[x]))
                            numstr += propertyname[x].ToString();
                    int hashVal = -1;
                    if (int.TryParse(numstr, out hashVal))
                    {
                        if (isDesign)
                        {
                            item = EquipmentActionLists[listIndex].ActionListTemplate.ItemLinks[index].ActionListItem;
                            return string.Format("{1} Value", hashVal + 1, item?.Description);
                        }
                        else
                        {
                            // Groups the links of the template's inner template by ParentItemID,
                            // skips the group with ParentItemID 0, and gathers each remaining
                            // link's QuestionText once, in first-seen order.
                            var items = EquipmentActionLists[listIndex].ActionListTemplate.ActionListTemplate.ItemLinks.GroupBy(o => o.ParentItemID);

                            var questionTexts = new List<string>();
                            foreach (IGrouping<int, TActionListItemLink> link in items)
                            {
                                if (link.Key == 0)
                                    continue;
                                else
                                {
                                    var children = link.ToList().ToList();
                                    foreach (var child in children)
                                        if(!questionTexts.Contains(child.QuestionText))
                                            questionTexts.Add(child.QuestionText);
                                }
                            }
                            // The first question text whose hash matches decides the result: a
                            // bool telling whether that text equals the answer on the first action
                            // list's link for this row's item. If no text matches, the method
                            // returns null.
                            foreach (string text in questionTexts)
                            {
                                // The placeholder holds the hash the template was saved with
                                // (see ActionListPrintListBinder.IsQuestionField).
                                var result = ActionListPrintListBinder.IsQuestionField(text, hashVal);
                                var il = EquipmentActionLists[listIndex].ActionLists[0].ItemLinks.Find(o => item != null && o.ActionListItemID == item.ID);
                                if (result)
                                {
                                    return text == il?.ActionListItem.Answer;
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Called without an entity, so values come from the first group in the Grouped layout; the
        /// match against objectValue is an exact, case-sensitive string comparison, and a null
        /// value excludes the row.
        /// </summary>
        public override bool IncludeRow(int rowIndex, string propertyName, string objectValue)
        {
            // automatically include all rows if there is no limit defined
            if (string.IsNullOrWhiteSpace(propertyName))
                return true;
            var v = GetValue(propertyName, rowIndex);
            return v != null && v.ToString() == objectValue;
        }

        public override void UpdateBindingObject(System.Collections.IEnumerable binderObject, int TotalRows)
        {
        }
    }
}
