using Garrora.Printing.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using Garrora.Printing.Shared.Document;

namespace Garrora.Printing.Shared.Entities
{
    public class EnumDescriptionWrapper
    {
        public string Description { get; set; }
        public object Value { get; set; }

        public EnumDescriptionWrapper(string description, object value)
        {
            Description = description;
            Value = value;
        }
    }

    public class ActionListEntity : TableEntity
    {
        public const string Y_AXIS_TAG = "{{ACTION_LIST_ITEM_TEXT}}";
        /// <summary>
        /// When the action list is built for equipment group vertical with equipment across the top a table is built with
        /// equipment 1, equipment 2 etc in the coulmns header. The Column Property name prefix variable will be the value
        /// of this prop
        /// </summary>
        public const string X_AXIS_TAG_PREFIX = "{{AL_ITEM_INDEX_IDX_";

        [XmlIgnore]
        public override string HelpContext => "https://help.reportdesigner.example/52";
        /// <summary>
        /// The layouts offered depend on ActionListType. Standard gets the basic layouts and
        /// Equipment gets the equipment layouts. Any other value gets all four.
        /// </summary>
        [XmlIgnore]
        public List<EnumDescriptionWrapper> LayoutTypes
        {
            get
            {
                switch(ActionListType)
                {
                    case eActionListType.Standard:
                        return LayoutTypes_Basic;
                    case eActionListType.Equipment:
                        return LayoutTypes_Equipment;

                }
                return LayoutTypes_All;
            }
        }
        public enum eActionListLayoutType
        {
            [DescriptionAttribute("Basic Layout")]
            SimpleFlow,
            [DescriptionAttribute("Group Equipment")]
            EquipmentGroupEquipment,//We are grouped by equipment and each equipment is rows along is y
            [DescriptionAttribute("Equipment Multi Answer Layout")]
            EquipmentGroupAnswer,//We are grouped by answer and each group has a list of equipment against each group
            [DescriptionAttribute("Multi Answer Layout")]
            GroupAnswer,//We group by all available answers as columns
            [DescriptionAttribute("Equipment Grouped Layout")]
            Grouped,//Rows are the template's items, a column per equipment
            [DescriptionAttribute("Equipment Stacked Layout")]
            Stacked,//Rows are the equipment, a column per template item
            [DescriptionAttribute("Equipment Tabulated Layout")]
            Tabulated,//Rows are the template's items, a column per question text
        }

        public enum eActionListType
        {
            Standard,
            Equipment
        }

        public string ActionListName { get; set; }
        /// <summary>
        /// If supplied, this value will be used to bind the action list to instead
        /// of the description as defined by ActionListName 
        /// </summary>
        public string ActionListIdentifier { get; set; }

        /// <summary>
        /// When used with equipment columns, this is the number of fixed columns the action list should contain
        /// </summary>
        public int EquipmentColumnCount { get; set; }

        public eActionListLayoutType ActionListLayout { get; set; }
        public eActionListType ActionListType { get; set; }

        [XmlIgnore]
        List<EnumDescriptionWrapper> LayoutTypes_All = new List<EnumDescriptionWrapper>()
        {
            new EnumDescriptionWrapper("Basic", eActionListLayoutType.SimpleFlow),
            new EnumDescriptionWrapper("Fixed Answers", eActionListLayoutType.GroupAnswer),
            new EnumDescriptionWrapper("Equipment: Basic", eActionListLayoutType.EquipmentGroupEquipment),
            new EnumDescriptionWrapper("Equipment: Fixed Answers", eActionListLayoutType.EquipmentGroupAnswer)
        };
        [XmlIgnore]
        List<EnumDescriptionWrapper> LayoutTypes_Basic = new List<EnumDescriptionWrapper>()
        {
            new EnumDescriptionWrapper("Basic", eActionListLayoutType.SimpleFlow),
            new EnumDescriptionWrapper("Fixed Answers", eActionListLayoutType.GroupAnswer)
        };
        [XmlIgnore]
        List<EnumDescriptionWrapper> LayoutTypes_Equipment = new List<EnumDescriptionWrapper>()
        {
            new EnumDescriptionWrapper("Equipment: Basic", eActionListLayoutType.EquipmentGroupEquipment),
            new EnumDescriptionWrapper("Equipment: Fixed Answers", eActionListLayoutType.EquipmentGroupAnswer)
        };

        public override object Clone()
        {
            return ObjctCopy.Copy<ActionListEntity>(this);
        }

        public override int Render(Interfaces.IRenderer renderer)
        {
            return base.Render(renderer);
        }

        /// <summary>
        /// Rebuilds the columns for the current layout and then spreads the widths evenly. In the
        /// equipment layouts, column 0 is the item text column bound to Y_AXIS_TAG and is kept
        /// across rebuilds.
        /// </summary>
        public void RebuildTable(Action<ActionListEntity> PopulateColumnsCalback)
        {
            if (ActionListLayout == eActionListLayoutType.EquipmentGroupEquipment)
            {
                //Equipment across, group down. We need to create a
                //table with individual columns per equipment
                if (Columns.Count == 0)
                {
                    var column = this.AddColumn($"{{{{ActionList.Description}}}}");
                    column.PropertyName = Y_AXIS_TAG;
                }
                // Equipment columns exclude the first column. For example, with
                // EquipmentColumnCount 3 and 2 existing columns (1 equipment), dif = 3 - 1 = 2, so
                // two columns are added.
                int dif = EquipmentColumnCount - (this.Columns.Count - 1);
                int elemsToAdd = Math.Abs(dif);
                if (dif < 0)
                {
                    if (Columns.Count > 1)
                    {
                        //Was 3 equipment columns, but now 2. Remove 1 column
                        //Note first column is the actual action list heading. Do not regard that one
                        for (int x = 0; x < elemsToAdd; x++)
                        {
                            // Removes from the end so that the item text column at index 0 stays.
                            this.RemoveColumn(Columns[Columns.Count - 1]);
                        }
                    }
                }
                else
                {
                    //Was 1 column, but now second. Add 1 column
                    int idx = Columns.Count - 1;
                    for (int x = 0; x < elemsToAdd; x++)
                    {
                        var column = this.AddColumn("Equipment" + (idx + 1)); //+1 to create human readable column names
                        column.PropertyName = X_AXIS_TAG_PREFIX + idx + "}}";
                        idx++;
                    }
                }
            }
            else if (ActionListLayout == eActionListLayoutType.EquipmentGroupAnswer)
            {
                if (Columns.Count == 0)
                {
                    var column = this.AddColumn("Equipment");
                    column.PropertyName = Y_AXIS_TAG;
                }
                //Clear all columns other than the first
                for (int x = Columns.Count - 1; x >= 1; x--)
                {
                    this.RemoveColumn(Columns[Columns.Count - 1]);
                }
                PopulateColumnsCalback?.Invoke(this);
            }
            else if (ActionListLayout == eActionListLayoutType.GroupAnswer)
            {
                // The table is cleared first, so the heading column below is added whenever
                // clearing leaves no columns.
                this.ClearTable();
                if (Columns.Count == 0)
                {
                    var column = this.AddColumn($"{{{{ActionList.Description}}}}");
                    column.PropertyName = Y_AXIS_TAG;
                }
                PopulateColumnsCalback?.Invoke(this);
            }
            else if (ActionListLayout == eActionListLayoutType.SimpleFlow)
            {
                this.ClearTable();
                var column = this.AddColumn("{{Description}}");
                column.PropertyName = $"{{{{ACTION_LIST_ITEM_TEXT}}}}";
                var answerColumn = this.AddColumn("Answer");
                answerColumn.PropertyName = "{{Answer}}";
                var commentsColumn = this.AddColumn("Comments");
                commentsColumn.PropertyName = "{{Comments}}";
                PopulateColumnsCalback?.Invoke(this);
            }

            // Widths are percentages, so 4 columns get 25 each.
            float itemWidth = 100f / this.Columns.Count;
            foreach (var col in this.Columns)
            {
                col.Width = itemWidth;
            }
            // Size.Width is set to the column count, not to a measured width.
            Size.Width = this.Columns.Count;
        }

    }
}
