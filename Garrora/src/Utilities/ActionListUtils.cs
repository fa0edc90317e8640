using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Utilities
{
    /// <summary>
    /// Puts a copy of an action list template on a record (a job, an incident item).
    /// </summary>
    public class ActionListUtils
    {
        /// <summary>
        /// Adds to target (or to source when no target is given) a new action list made from
        /// actionList, which is a template or a list made from one: its description, short code,
        /// category, notes and compulsory settings are copied and its template is recorded. Unless
        /// the record is itself a template (asTemplate), the list gets the template's items up to
        /// the first question, in the template's order, as when an equipment action list is
        /// applied; a template record's list only names its template. With lockOwner the
        /// record is locked first, and nothing is added if it cannot be locked. The new list is
        /// saved and added to the record's action lists, and returned (null when nothing is added).
        /// </summary>
        public TActionList AddAsCopy(TBase source, TBase target, TActionList actionList, bool lockOwner, bool asTemplate)
        {
            TBase owner = target ?? source;
            if (owner == null || actionList == null)
                return null;

            if (lockOwner && !owner.Lock(false))
                return null;

            int templateID = actionList.IsTemplate ? actionList.ID : actionList.TemplateID;
            // The record's lists are read before the copy exists, so the copy is added to them once.
            List<TActionList> ownerLists = (owner as IHasActionLists)?.ActionLists;

            // Added first (as a draft) so that the list has its ID before its items are made.
            TActionList copy = new TActionList();
            copy.Add();
            copy.ParentObject = owner;
            copy.IsTemplate = false;
            copy.Description = actionList.Description;
            copy.ShortCode = actionList.ShortCode;
            copy.Category = actionList.Category;
            copy.Notes = actionList.Notes;
            copy.IsCompulsory = actionList.IsCompulsory;
            copy.CompulsoryTypeClassificationID = actionList.CompulsoryTypeClassificationID;
            copy.TemplateID = templateID;
            copy.ForeignTable = owner.DatabaseTable;
            copy.ForeignID = owner.ID;
            copy.DisplayOrder = ownerLists == null ? 0 : ownerLists.Count;

            if (!asTemplate && templateID > 0)
            {
                bool startedProcessing = true;
                bool callerAbort = false;
                int currentOrder = 1;
                int count = 1;
                copy.TraverseTemplateLinks("0", TActionList.GetAllTemplatesIncludingDeleted(), 0, 0, "", ref startedProcessing, ref callerAbort, templateID, ref currentOrder, 1, ref count);
            }

            copy.Update();

            if (ownerLists != null)
                ownerLists.Add(copy);

            return copy;
        }
    }
}
