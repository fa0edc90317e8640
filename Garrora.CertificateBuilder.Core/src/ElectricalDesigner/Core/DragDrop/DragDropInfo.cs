/*
 * Bundles a dragged toolbox item's node type, its toolbox item type and a callback taking a
 * BaseNode.
 */
using ElectricalDesigner.Controls;
using System;
using static ElectricalDesigner.Controls.ToolboxControl;

namespace ElectricalDesigner.Core.DragDrop
{
    public class DragDropInfo
    {
        public Type NodeType { get; private set; }
        public eToolboxItemType TypeOptions { get; private set; }
        /// <summary>
        /// Unlike the other two properties, this callback has a public setter, so it can be
        /// replaced after construction.
        /// </summary>
        public Action<BaseNode> OnCreate { get; set; }


        public DragDropInfo(Type type, eToolboxItemType options, Action<BaseNode> onCreate)
        {
            NodeType = type;
            TypeOptions = options;
            OnCreate = onCreate;
        }
    }
}
