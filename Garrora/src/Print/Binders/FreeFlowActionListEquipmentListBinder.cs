/*
 * Binds free-flow print lists with one row per equipment. The constructor merges link records into
 * EquipmentActionListModel entries keyed by equipment ID, and GetValue reads the requested
 * property from the model at the row index through PrintDataBinder.
 */
using Garrora.Printing.Binding;
using Garrora.Printing.Renderers;
using Garrora.Printing.Shared.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using Garrora.Printing.Core;
using Garrora.Printing.Shared;
using Garrora.Data;

namespace Garrora.Print.Binders
{
    public class FreeFlowActionListEquipmentListBinder : TemplateListBinder
    {
        private List<EquipmentActionListModel> EquipmentActionLists { get; set; } = new();
        private bool isDesign = false;

        [RefCopy]
        protected List<int> ObjectIDs { get; set; }
        protected TEquipmentActionListLink CachedRowObject = null;

        public FreeFlowActionListEquipmentListBinder() : base(null, 0)
        { }

        public FreeFlowActionListEquipmentListBinder(List<TEquipmentActionListLink> ActionListLists) : base(ActionListLists, ActionListLists.Count)
        {
            foreach (var link in ActionListLists)
            {
                // Links sharing an EquipmentID go into one model, in first-seen order, so links
                // for E1, E2, E1 give two rows, with E1 holding two action lists.
                EquipmentActionListModel eaModel = EquipmentActionLists.Find(o => o.EquipmentID == link.EquipmentID);
                if (eaModel == null)
                    EquipmentActionLists.Add(new EquipmentActionListModel(link.Equipment, link.ActionList));
                else
                    eaModel.ActionLists.Add(link.ActionList);
            }
            // The grouped models, not the raw links, become the binding object and set the row
            // count.
            BindingObject = EquipmentActionLists;
            TotalRows = EquipmentActionLists.Count;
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
            // The entity is ignored; index must lie from 0 to TotalRows minus 1, since the List
            // indexer throws outside that range.
            return PrintDataBinder.GetPropertyValue(propertyname, EquipmentActionLists[index] );
        }

        public override bool IncludeRow(int rowIndex, string propertyName, string objectValue)
        {
            // automatically include all rows if there is no limit defined
            if (string.IsNullOrWhiteSpace(propertyName))
                return true;
            // The row is kept only when the value's string form matches objectValue exactly and
            // case-sensitively; a null value excludes it.
            var v = GetValue(propertyName, rowIndex);
            return v != null && v.ToString() == objectValue;
        }

        public override void UpdateBindingObject(System.Collections.IEnumerable binderObject, int TotalRows)
        {
        }
    }

}
