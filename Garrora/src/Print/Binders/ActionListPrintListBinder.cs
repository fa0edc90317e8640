/*
 * Supplies values for the repeating rows of action-list print templates. Each concrete binder
 * answers GetValue for a property name and a row index. "{{ACTION_LIST_ITEM_TEXT}}" gives the row
 * text, and names starting "{{AL_ITEM_INDEX_IDX_" carry a number that selects an answer field;
 * when IsDesign is set, placeholder text is returned instead. The grouped-equipment binder first
 * folds equipment/action-list links into one group per action-list template through
 * GetEquipmentActionListLayout, then picks the group from the current ActionListEntity. The simple
 * and grouped-answer binders match field numbers to question texts through IsQuestionField and
 * resolve other names by reflection through PrintDataBinder.GetPropertyValue.
 */
using Garrora.Data;
using Garrora.Printing;
using Garrora.Printing.Binding;
using Garrora.Printing.Shared;
using Garrora.Printing.Shared.Entities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Garrora.Print.Binders
{
    /// <summary>
    /// One group of links that share an action-list template ID; Equipment[i] and ActionLists[i]
    /// come from the same link, so the two lists stay the same length and index together.
    /// </summary>
    public class RationalisedActionListEquipmentItems
    {
        public int ActionListTemplateID { get; set; }
        /// <summary>
        /// Set to the ActionList of the first link seen with this template ID, not looked up
        /// separately.
        /// </summary>
        public TActionList ActionListTemplate { get; set; }
        public List<TEquipment> Equipment { get; set; } = new List<TEquipment>();
        public List<TActionList> ActionLists { get; set; } = new List<TActionList>();
    }

    public abstract class ActionListPrintListBinder : TemplateListBinder
    {
        /// <summary>
        /// Switches the derived GetValue methods from real data to placeholder text.
        /// </summary>
        public bool IsDesign { get; private set; }

        protected ActionListPrintListBinder(IEnumerable bindingObject, int TotalRows, bool isDesign) : base(bindingObject, TotalRows)
        {
            IsDesign = isDesign;
        }

        /// <summary>
        /// A row is kept when no property name is given, or when the value GetValue returns for
        /// that row has the same ToString text as objectValue (ordinal, case-sensitive); a null
        /// value never matches. GetValue is called with no entity, so for
        /// GroupedEquipment_Answer_ActionListBinder, which needs an ActionListEntity, any non-blank
        /// property name excludes the row.
        /// </summary>
        public override bool IncludeRow(int rowIndex, string propertyName, string objectValue)
        {
            if (String.IsNullOrWhiteSpace(propertyName))
                return true;

            object prop = GetValue(propertyName, rowIndex, null);
            if (prop != null && prop.ToString() == objectValue)
                return true;

            return false;
        }

        /// <summary>
        /// Returns null for every index; these binders hand out values only through GetValue.
        /// </summary>
        public override object GetObject(int index)
        {
            return null;
        }

        /// <summary>
        /// Only the base binding object and row count change; the ActionList or equipment groups
        /// held by derived binders are not rebuilt.
        /// </summary>
        public override void UpdateBindingObject(IEnumerable binderObject, int TotalRows)
        {
            BindingObject = binderObject;
            this.TotalRows = TotalRows;
        }

        /// <summary>
        /// Groups links by ActionListTemplateID in first-seen order. For links with IDs [7, 3, 7]
        /// it returns two groups: first 7, holding the equipment and action lists of links 0 and 2,
        /// then 3, holding link 1. A Find per link and a FindAll per new ID make the cost grow with
        /// the square of the link count; an empty list gives an empty result.
        /// </summary>
        public static List<RationalisedActionListEquipmentItems> GetEquipmentActionListLayout(List<TEquipmentActionListLink> objectLinks)
        {
            List<RationalisedActionListEquipmentItems> items = new List<RationalisedActionListEquipmentItems>();

            foreach (TEquipmentActionListLink link in objectLinks)
            {
                // IDs already grouped are skipped, so each template ID yields exactly one group.
                if (items.Find(o => o.ActionListTemplateID == link.ActionListTemplateID) == null)
                {
                    RationalisedActionListEquipmentItems item = new RationalisedActionListEquipmentItems()
                    {
                        ActionListTemplateID = link.ActionListTemplateID,
                    };

                    foreach (TEquipmentActionListLink innerLink in objectLinks.FindAll(o => o.ActionListTemplateID == link.ActionListTemplateID))
                    {
                        item.Equipment.Add(innerLink.Equipment);
                        item.ActionLists.Add(innerLink.ActionList);
                    }

                    item.ActionListTemplate = link.ActionList;
                    items.Add(item);

                }
            }

            return items;
        }

        /// <summary>
        /// Whether a template field number is the absolute string hash of the question text. The
        /// number was saved with the designer's string.GetHashCode, which on .NET Framework is
        /// fixed for a string but differs between 32-bit and 64-bit processes and on other
        /// runtimes, so the number is matched against both .NET Framework forms (worked out here)
        /// as well as this runtime's own hash.
        /// </summary>
        internal static bool IsQuestionField(string questionText, int id)
        {
            // The three NUL characters pad the text so the loops can read s[i + 1], s[i + 2] and
            // s[i + 3] past the last real character without going out of range.
            string s = questionText + "\0\0\0";
            // h1/h2 hold the two halves of the 64-bit form and w1/w2 those of the 32-bit form,
            // each pair starting from the same seed.
            int h1 = 5381, h2 = h1, w1 = (5381 << 16) + 5381, w2 = w1;
            unchecked
            {
                // 64-bit form: one character at a time into each half, up to the first NUL.
                for (int i = 0; i < questionText.Length && s[i] != 0; i += 2)
                {
                    h1 = ((h1 << 5) + h1) ^ s[i];
                    // An odd-length text reaches a padding NUL here; for "abc", h1 takes 'a' and
                    // 'c' while h2 takes only 'b'.
                    if (s[i + 1] == 0)
                        break;
                    h2 = ((h2 << 5) + h2) ^ s[i + 1];
                }
                // 32-bit form: two characters at a time into each half.
                for (int i = 0; i < questionText.Length; i += 4)
                {
                    // Each step packs two characters into one int, the first in the low 16 bits;
                    // for "abc", w1 takes 'a' | 'b' << 16 and w2 takes 'c' with a padding NUL in
                    // the high half.
                    w1 = ((w1 << 5) + w1 + (w1 >> 27)) ^ (s[i] | s[i + 1] << 16);
                    // The w2 step is skipped when fewer than three characters remain from i, so a
                    // two-character text only updates w1.
                    if (i + 2 < questionText.Length)
                        w2 = ((w2 << 5) + w2 + (w2 >> 27)) ^ (s[i + 2] | s[i + 3] << 16);
                }
                // id is compared with the absolute value of each candidate, so a negative hash
                // still matches its positive field number.
                return new[] { questionText.GetHashCode(), h1 + h2 * 1566083941, w1 + w2 * 1566083941 }.Any(h => Math.Abs(h) == id);
            }
        }
    }

    /// <summary>
    /// Adds no members beyond its constructor.
    /// </summary>
    public class GroupedEquipment_Equipnent_ActionListBinder : ActionListPrintListBinder
    {

        public GroupedEquipment_Equipnent_ActionListBinder(IEnumerable bindingObject, int TotalRows, bool isDesign) : base(bindingObject, TotalRows, isDesign)
        {
        }
    }

    public class GroupedEquipment_Answer_ActionListBinder : ActionListPrintListBinder
    {
        /// <summary>
        /// Built once in the constructor; a group's position in this list is the elIndex used by
        /// GetValue.
        /// </summary>
        private List<RationalisedActionListEquipmentItems> EquipmentActionLists { get; set; } = new List<RationalisedActionListEquipmentItems>();

        public GroupedEquipment_Answer_ActionListBinder(IEnumerable bindingObject, int TotalRows, bool isDesign) : base(bindingObject, TotalRows, isDesign)
        {
            // Only a List<TEquipmentActionListLink> is grouped; any other binding object leaves
            // the list empty, and GetValue then returns null for every call.
            if (bindingObject is List<TEquipmentActionListLink> objectLinks)
            {
                EquipmentActionLists.AddRange(GetEquipmentActionListLayout(objectLinks));
            }
        }

        public override object GetValue(string propertyname, int index, Entity currentEntity = null)
        {
            int elIndex = 0;
            // The group comes from the current entity: its ActionListIdentifier must equal the
            // ShortCode of a group's template action list, and the first matching group wins. With
            // no match, or no ActionListEntity, the result is null.
            ActionListEntity alEnt = currentEntity as ActionListEntity;
            if (alEnt != null)
            {
                var el = EquipmentActionLists.Find(o => o.ActionListTemplate.ShortCode == alEnt.ActionListIdentifier);
                if (el == null)
                    return null;
                elIndex = EquipmentActionLists.IndexOf(el);
            }
            else return null;

            if (propertyname == "{{ACTION_LIST_ITEM_TEXT}}")
            {
                if (this.IsDesign)
                {
                    // Design mode gives a placeholder naming the row, e.g. "Equipment 2
                    // Description" for index 2.
                    return String.Format("Equipment {0} Description", index);
                }
                else
                {
                    // Returns the row's TEquipment object itself, not a string; rows past the
                    // group's equipment give null.
                    if (index >= 0 && index < EquipmentActionLists[elIndex].Equipment.Count)
                        return EquipmentActionLists[elIndex].Equipment[index];
                }
            }
            else if (propertyname.StartsWith("{{AL_ITEM_INDEX_IDX_"))
            {
                TEquipment eq = null;
                TActionListItem item = null;
                // eq stays null for rows outside the group's equipment, and the field then yields
                // null.
                if (index >= 0 && index < EquipmentActionLists[elIndex].Equipment.Count)
                {
                    eq = EquipmentActionLists[elIndex].Equipment[index];
                }

                if (eq != null)
                {
                    string itemIndexString = "";
                    // Every digit in the property name is concatenated, so
                    // "{{AL_ITEM_INDEX_IDX_12}}" gives 12; digits anywhere else in the name would
                    // join the number too.
                    for (int i = 0; i < propertyname.Length; i++)
                    {

                        if (char.IsDigit(propertyname[i]))
                            itemIndexString += propertyname[i];
                    }

                    int equipIndex = -1;
                    if (int.TryParse(itemIndexString, out equipIndex))
                    {
                        if (IsDesign)
                        {
                            // Design text takes the description from the template's item link at
                            // the row index, e.g. "Torque Value"; without such a link the text is
                            // " Value".
                            if (index < EquipmentActionLists[elIndex].ActionListTemplate.ItemLinks.Count)
                                item = EquipmentActionLists[elIndex].ActionListTemplate.ItemLinks[index].ActionListItem;
                            return String.Format("{1} Value", equipIndex + 1, item?.Description);
                        }
                        else
                        {
                            // Idenify equipment Item
                            var actionItem = EquipmentActionLists[elIndex].ActionLists[index].Items.Find(o => o.AnswerTemplateLink.ParentItemID == equipIndex);

                            // actionItem comes from the action list paired with this row's
                            // equipment, found by the parsed field number as its
                            // AnswerTemplateLink.ParentItemID; with no such item the result falls
                            // through to null.
                            if (actionItem != null)
                            {
                                // Questions print their Answer and other items their Complete
                                // value, both formatted as text.
                                if (actionItem.IsQuestion)
                                {
                                    return String.Format("{0}", actionItem.Answer);
                                }
                                else
                                {
                                    return String.Format("{0}", actionItem.Complete);
                                }
                            }
                        }


                    }
                }
            }

            return null;
        }

    }

    public class Simple_ActionListBinder : ActionListPrintListBinder
    {
        TActionList ActionList { get; set; }

        /// <summary>
        /// Sorts the list's Items by Order in place. Because the same Items list was passed as the
        /// binding object, rows come out in Order sequence, and the caller's TActionList sees the
        /// new order too.
        /// </summary>
        public Simple_ActionListBinder(TActionList actionList, bool isDesign) : this(actionList.Items, actionList.Items.Count, isDesign)
        {
            this.ActionList = actionList;
            this.ActionList.Items.Sort((a, b) => a.Order.CompareTo(b.Order));
        }

        public Simple_ActionListBinder(IEnumerable bindingObject, int TotalRows, bool isDesign) : base(bindingObject, TotalRows, isDesign)
        {
        }

        public override object GetValue(string propertyname, int index, Entity currentEntity = null)
        {
            if (propertyname == "{{ACTION_LIST_ITEM_TEXT}}")
            {
                if (this.IsDesign)
                {
                    // Design mode reads descriptions from the template's item links and run mode
                    // from the list's own items, both by row index; an out-of-range index gives
                    // null.
                    if (index >= 0 && index < ActionList.ActionListTemplate.ItemLinks.Count)
                        return ActionList.ActionListTemplate.ItemLinks[index].ActionListItem?.Description;
                }
                else
                {
                    if (index >= 0 && index < ActionList.Items.Count)
                        return ActionList.Items[index]?.Description;
                }
            }
            else if (propertyname.StartsWith("{{AL_ITEM_INDEX_IDX_"))
            {
                TActionListItem item = null;
                // item stays null when the row index is outside Items.
                if (index >= 0 && index < ActionList.Items.Count)
                {
                    item = ActionList.Items[index];
                    int itemIndex = ActionList.Items.IndexOf(item);
                }

                string itemIndexString = "";
                for (int i = 0; i < propertyname.Length; i++)
                {
                    if (char.IsDigit(propertyname[i]))
                        itemIndexString += propertyname[i];
                }
                int id = -1;
                if (int.TryParse(itemIndexString, out id))
                {
                    if (IsDesign)
                    {
                        // Design text is the description of the row's item link followed by "
                        // Value".
                        item = ActionList.ItemLinks[index].ActionListItem;
                        return String.Format("{1} Value", id + 1, item?.Description);
                    }
                    else
                    {
                        // Template item links are grouped by ParentItemID. Top-level links
                        // (ParentItemID 0) add nothing, and each child link adds its QuestionText
                        // once, in first-seen order.
                        var s = from al in ActionList.ActionListTemplate.ItemLinks
                                group al by al.ParentItemID into tmpG
                                select tmpG;

                        List<string> questionCodes = new List<string>();
                        foreach (var templateGroup in s)
                        {
                            if (templateGroup.Key == 0)
                            {
                                var t = templateGroup.ToList();
                                List<TActionListItemLink> itemLinks = new List<TActionListItemLink>(t);
                            }
                            else
                            {
                                var t = templateGroup.ToList();
                                List<TActionListItemLink> childItemLinks = new List<TActionListItemLink>(t);

                                foreach (TActionListItemLink itLink in childItemLinks)
                                {
                                    if (!questionCodes.Contains(itLink.QuestionText))
                                    {
                                        questionCodes.Add(itLink.QuestionText);
                                    }
                                }
                            }
                        }

                        foreach (string questionCode in questionCodes)
                        {
                            // Field numbers are matched against the absolute string hash of each
                            // question text that the template was saved with (IsQuestionField).
                            bool isMatch = IsQuestionField(questionCode, id);
                            // The link for this row's item is looked up on every pass. Only the
                            // first question text whose hash matches the field number is used, and
                            // the result is a bool telling whether the item's answer equals that
                            // question text.
                            TActionListItemLink theLink = ActionList.ItemLinks.Find(o => o.ActionListItemID == item.ID);
                            if (isMatch)
                            {
                                return questionCode == theLink.ActionListItem.Answer;
                            }
                        }

                    }
                }
            }
            else
            {
                // Any other property name is resolved by reflection on the row's item, or on the
                // whole action list when the index is outside Items, such as a negative one.
                if (index >= 0 && index < ActionList.Items.Count)
                {
                    var item = ActionList.Items[index];
                    return PrintDataBinder.GetPropertyValue(Printing.PrintEngine.GetProperty(propertyname), item);

                }
                else
                    return PrintDataBinder.GetPropertyValue(Printing.PrintEngine.GetProperty(propertyname), ActionList);
            }
            return null;
        }
    }

    /// <summary>
    /// Handles fields as Simple_ActionListBinder does, except that Items keep their existing order
    /// and other property names always resolve against the action list rather than a row item.
    /// </summary>
    public class GroupedAnswer_ActionListBinder : ActionListPrintListBinder
    {
        TActionList ActionList { get; set; }

        public GroupedAnswer_ActionListBinder(TActionList actionList, bool isDesign) : this(actionList.Items, actionList.Items.Count, isDesign)
        {
            this.ActionList = actionList;
        }

        public GroupedAnswer_ActionListBinder(IEnumerable bindingObject, int TotalRows, bool isDesign) : base(bindingObject, TotalRows, isDesign)
        {
        }

        public override object GetValue(string propertyname, int index, Entity currentEntity = null)
        {
            if (propertyname == "{{ACTION_LIST_ITEM_TEXT}}")
            {
                if (this.IsDesign)
                {
                    if (index >= 0 && index < ActionList.ActionListTemplate.ItemLinks.Count)
                        return ActionList.ActionListTemplate.ItemLinks[index].ActionListItem?.Description;
                }
                else
                {
                    if (index >= 0 && index < ActionList.Items.Count)
                        return ActionList.Items[index]?.Description;
                }
            }
            else if (propertyname.StartsWith("{{AL_ITEM_INDEX_IDX_"))
            {
                TActionListItem item = null;
                if (index >= 0 && index < ActionList.Items.Count)
                {
                    item = ActionList.Items[index];
                    int itemIndex = ActionList.Items.IndexOf(item);
                }

                string itemIndexString = "";
                for (int i = 0; i < propertyname.Length; i++)
                {

                    if (char.IsDigit(propertyname[i]))
                        itemIndexString += propertyname[i];
                }
                int id = -1;
                if (int.TryParse(itemIndexString, out id))
                {
                    if (IsDesign)
                    {
                        item = ActionList.ItemLinks[index].ActionListItem;
                        return String.Format("{1} Value", id + 1, item?.Description);
                    }
                    else
                    {
                        // Collects distinct child question texts as in Simple_ActionListBinder;
                        // the first one whose hash equals the field number decides the result.
                        var s = from al in ActionList.ActionListTemplate.ItemLinks
                                group al by al.ParentItemID into tmpG
                                select tmpG;

                        List<string> questionCodes = new List<string>();
                        foreach (var templateGroup in s)
                        {
                            if (templateGroup.Key == 0)
                            {
                                List<TActionListItemLink> itemLinks = new List<TActionListItemLink>(templateGroup.ToList());
                            }
                            else
                            {
                                List<TActionListItemLink> childItemLinks = new List<TActionListItemLink>(templateGroup.ToList());

                                foreach (TActionListItemLink itLink in childItemLinks)
                                {
                                    if (!questionCodes.Contains(itLink.QuestionText))
                                    {
                                        questionCodes.Add(itLink.QuestionText);
                                    }
                                }
                            }
                        }

                        foreach (string questionCode in questionCodes)
                        {
                            bool isMatch = IsQuestionField(questionCode, id);
                            TActionListItemLink theLink = ActionList.ItemLinks.Find(o => o.ActionListItemID == item.ID);
                            if (isMatch)
                            {
                                // Returns a bool: true when the row item's answer equals the
                                // matched question text.
                                return questionCode == theLink.ActionListItem.Answer;
                            }
                        }

                    }
                }
            }
            else
            {
                // Names other than the two field kinds ignore the row index and read from the
                // action list.
                return PrintDataBinder.GetPropertyValue(Printing.PrintEngine.GetProperty(propertyname), ActionList);
            }
            return null;
        }
    }

}
