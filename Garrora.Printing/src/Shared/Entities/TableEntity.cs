using Garrora.Printing.Binding;
using Garrora.Printing.Core;
using Garrora.Printing.Interfaces;
using Garrora.Printing.Shared.Components;
using Garrora.Printing.Shared.Converters;
using Garrora.Printing.Shared.Document;
using Garrora.Printing.Shared.Tag;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Xml.Serialization;

namespace Garrora.Printing.Shared.Entities
{
    /// <summary>
    /// XmlSerializer only writes and reads these converter types where a base type is declared if
    /// they are listed here.
    /// </summary>
    [XmlInclude(typeof(BoolToStringValueConverter))]
    [XmlInclude(typeof(BoolToImageValueConverter))]
    [XmlInclude(typeof(StringToImageValueConverter))]
    [XmlInclude(typeof(StringToStringValueConverter))]
    [XmlInclude(typeof(MultiStringToStringValueConverter))]
    [XmlInclude(typeof(MultiStringToImageValueConverter))]
    [XmlInclude(typeof(ColumnValueConverter))]
    public class TableEntity :
        Entity,
        IRenderable,
        IHasSize,
        IHasTransform,
        INotifyPropertyChanged // <-- this interface lets UI know that properties have changed so we can bind!
    {
        private SizeComponent _Size;
        private TransformComponent _Transfrom;
        private string _GroupRowClass;
        private string _SummaryRowClass;

        /// <summary>
        /// Called with the flattened column list after add, move and remove. ClearTable and
        /// PopulateBandColumnsFromTag do not call it.
        /// </summary>
        [XmlIgnore]
        public System.Action<List<TableColumnDefinition>> OnColumnsChanged;

        // Specific help context for each derived entity...
        [XmlIgnore]
        public override string HelpContext { get { return "https://redirect.example/36"; } }

        // the column that is selected for editing. this is NOT serialized !
        [XmlIgnore]
        public TableColumnDefinition EditorSelectedColumn { get; set; }

        // --------------- ROW + TABLE FUNCTIONALITY -------------------------
        #region BINDING
        [XmlIgnore]
        [RefCopy]
        public TemplateListBinder TableBinder { get; set; }
        #endregion
        // ------------- END ROW + TABLE FUNCTIONALITY -----------

        /// <summary>
        /// for INotifyPropertyChanged - this lets UI know that we have udpated so it can refresh...
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        // class names

        public string RowClass { get; set; }

        // for each row

        // the property name for each row, e.g. Items
        public string PropertyName { get; set; }
        public string PropertyType { get; set; }

        // data filtering prop and value

        public string DataFilterProperty { get; set; }

        public string DataFilterValue { get; set; }

        // internal (and kind of global) vars
        //
        // Use fact that in this object this is the max y ever drawn. This is the MIN y... 
        // (because y grows from top of page in printing and not bottom like charts!)
        public float EndY { get; set; }

        // the table data grid
        public BindingList<ColumnBlock> ColumnBlocks { get; set; }

        #region IHasSize
        public SizeComponent Size
        {
            get { return _Size; }
            set { _Size = value; }
        }
        #endregion

        // allows us to know if this table object has been 'split' - e.g. because it has
        // been split over a page. If it is then we use the state stored in the 'split' stack
        // to find the *current* table object ...
        [XmlIgnore]
        public bool IsSplitTable { get; set; } = false;

        // styling

        // the class to style the table group row
        public string GroupRowClass
        {
            get { return _GroupRowClass; }
            set { _GroupRowClass = value; }
        }

        // the class name for the group summary rows
        public string SummaryRowClass
        {
            get { return _SummaryRowClass; }
            set { _SummaryRowClass = value; }
        }

        // hold rendering and layout info
        public TransformComponent Transform
        {
            get { return _Transfrom; }
            set { _Transfrom = value; }
        }

        // if true and no data is prsent then we just won't render it
        public bool HideWhenNotDataPresent { get; set; } = false;

        [XmlIgnore]
        public override bool Selected
        {
            get
            {
                return base.Selected;
            }

            // Deselecting drops all child entities and the editor column selection before the base
            // flag changes. Selecting leaves both as they are.
            set
            {
                // Clever logic that allows the child sub containers to be "half-selected" - i.e. one item deeper
                // in the hierarchy within them... the container is not selected itself, but one of its children holds the selection
                // (so the container must be drawn differently but respond to mouse events slightly differently!)
                if (!value)
                {
                    Children.Clear();
                    EditorSelectedColumn = null;
                }
                base.Selected = value;
            }
        }

        public string GroupByPropertyName { get; set; }

        [XmlIgnore]
        public bool HasGroup
        {
            get
            {
                return !string.IsNullOrEmpty(GroupByPropertyName);
            }
        }

        [XmlIgnore]
        public bool HasSummary
        {
            get
            {
                // Flattens all columns on each call.
                return Columns.Count(o => o.SummaryType != TableColumnDefinition.eSummaryType.None) > 0;
            }
        }

        // Order by functionality
        public string OrderByPropertyName { get; set; }

        [XmlIgnore]
        public bool HasOrderByColumn
        {
            get
            {
                return !string.IsNullOrEmpty(OrderByPropertyName);
            }
        }

        public bool OrderDescending { get; set; }

        // Give ability to internally split tables - a lot like a single line "Row Template" without detecting
        // end of page and splits... This turned out to be more complicated than I realised (esp when mixed with row
        // templates...)
        public enum eRowFlowDirection { Vertical, Horizontal };

        public eRowFlowDirection RowTemplateFlow { get; set; }

        #region TableEntity
        public TableEntity()
        {
            // composed objects that are instantiated by default
            _Transfrom = new TransformComponent();
            _Size = new SizeComponent { Height = 1.0f, Width = 6.0f };

            // Starting with an empty list lets Columns and Bands return empty lists rather than
            // throwing.
            ColumnBlocks = new BindingList<ColumnBlock>();
        }

        // creates a single full width block holding one band
        public TableColumnBand InitDefault()
        {
            // Widths are on a 0-100 scale of the parent, so one block takes 100. Each call appends
            // another block, so calling twice makes TotalBlockWidth 200. The band starts at height
            // 0.
            HeaderHeight = 0.25f;
            ColumnBlock block = new ColumnBlock();
            block.Width = 100f;
            TableColumnBand band = new TableColumnBand { Width = 100f, Height = 0f };
            block.Bands.Add(band);
            ColumnBlocks.Add(block);
            return band;
        }

        // links each block, band and column back to its parent
        public void PostConstructor()
        {
            // Sets parent links for the current tree only. Blocks, bands or columns added later
            // stay unlinked until this runs again. MoveColumn and ResizeBandWidths fall back to
            // searching when a link is null.
            foreach (var block in ColumnBlocks)
            {
                block.ParentTable = this;
                foreach (var band in block.Bands)
                {
                    band.ParentBlock = block;
                    foreach (var column in band.Columns)
                    {
                        column.ParentBand = band;
                    }
                }
            }
        }

        #region IRenderable

        public override void OnSelected(DocumentOutline doc)
        {
            base.OnSelected(doc);
        }

        [XmlIgnore]
        public List<SummaryItem> CalculatedSummaryItems { get; set; } = new List<SummaryItem>();

        public List<PostTableRenderProcess> PostRenderProcess { get; set; } = new List<PostTableRenderProcess>();

        public float HeaderHeight { get; set; }

        public float DefaultRowHeight { get; set; } = 0.2f;

        public bool ShowHeader { get; set; } = true;

        // Used to allow you to have a different "template" for each row...
        private string rowTemplateName;

        /// <summary>
        /// Just the name of the object in the document that will be repeated
        /// for each row
        /// </summary>
        public string RowTemplateName
        {
            get { return rowTemplateName; }
            // Raises PropertyChanged on every set, even when the value is the same.
            set
            {
                rowTemplateName = value;
                RaisePropertyChanged("RowTemplateName");
            }
        }

        public List<string> EntitiesToHide { get; set; } = new List<string>();

        /// <summary>
        /// 100 after a single InitDefault. 0 when ColumnBlocks is null.
        /// </summary>
        public float TotalBlockWidth
        {
            get
            {
                if (ColumnBlocks != null)
                {
                    return ColumnBlocks.Sum(o => o.Width);
                }

                return 0;
            }
        }

        // hold the last group rendered, so that we can detect if we need to break to repeat header etc...
        [XmlIgnore]
        public string LastRenderedGroup { get; set; } = string.Empty;

        // this is used when we do an automatic paging break to store row pagebreak styles and positions...
        [XmlIgnore]
        public List<TableRowBreakInformation> RowBreaks { get; set; } = new List<TableRowBreakInformation>();

        public bool RepeatHeaderForEachGroup { get; set; } = true;

        #region METHODS
        public void Bind()
        {

        }

        public void AddBlock(ColumnBlock block)
        {
            ColumnBlocks.Add(block);

            RaisePropertyChanged("ColumnBlocks");
        }

        /// <summary>
        /// Appends to the last band of the last block. The finally block notifies even if adding
        /// throws.
        /// </summary>
        public TableColumnDefinition AddColumn(string text)
        {
            try
            {
                ColumnBlock block = null;
                if (ColumnBlocks.Count > 0)
                {
                    block = ColumnBlocks[ColumnBlocks.Count - 1];
                    if (block.Bands.Count > 0)
                    {
                        return block.Bands[block.Bands.Count - 1].AddColumn(text, true);
                    }
                    else
                    {
                        // This band's ParentBlock is not set here, so resize code falls back to
                        // GetParentBlock for it.
                        TableColumnBand band = new TableColumnBand();
                        block.Bands.Add(band);
                        return band.AddColumn(text, true);
                    }
                }
                else
                {
                    // Recurses at most once, since InitDefault leaves a block with a band.
                    // Notifications then fire twice, once from each call.
                    InitDefault();
                    return AddColumn(text);
                }
            }
            finally
            {
                RaisePropertyChanged("ColumnBlocks");
                RaisePropertyChanged("Columns");
                OnColumnsChanged?.Invoke(Columns);
            }
        }

        // Need to track which column is selected - moved to here because if we are ctrl+selecting multiple
        // we need to know to clear...

        public enum eMoveDirection { Left, Right };

        internal void MoveColumn(eMoveDirection dir)
        {
            if (EditorSelectedColumn != null)
            {
                // When the parent link is missing, every band is searched and the last band
                // containing the column wins.
                var band = EditorSelectedColumn.ParentBand;
                // 2020-06-13: this is a bit dumb because we should have set this during init... but... keep it...
                if (band == null)
                {
                    foreach (var b in ColumnBlocks)
                    {
                        foreach (var band2 in b.Bands)
                        {
                            if (band2.Columns.Contains(EditorSelectedColumn))
                            {
                                band = band2;
                            }
                        }
                    }
                }
                if (band != null)
                {
                    // Remove then Insert at i±1 moves the column one place within its band only.
                    // With [A,B,C], moving B right removes it to give [A,C], then inserts at 2 to
                    // give [A,C,B]. At either edge nothing moves, but OnColumnsChanged still
                    // fires.
                    int i = band.Columns.IndexOf(EditorSelectedColumn);

                    if (dir == eMoveDirection.Left)
                    {
                        if (i > 0)
                        {
                            band.Columns.Remove(EditorSelectedColumn);
                            band.Columns.Insert(i - 1, EditorSelectedColumn);
                        }
                    }
                    else if (dir == eMoveDirection.Right)
                    {
                        if (i < band.Columns.Count - 1)
                        {
                            band.Columns.Remove(EditorSelectedColumn);
                            band.Columns.Insert(i + 1, EditorSelectedColumn);
                        }
                    }
                }
                OnColumnsChanged?.Invoke(Columns);
            }
        }

        public enum eTableRebuildOption { ReplaceCurrent, KeepCurrent }

        // (re) build columns based on a tag
        public void PopulateBandColumnsFromTag(PrintTagItem tag, TableColumnBand band, eTableRebuildOption rebuildOption = eTableRebuildOption.ReplaceCurrent )
        {
            if (!Bands.Contains(band) || rebuildOption == eTableRebuildOption.KeepCurrent) return;


            // Only ReplaceCurrent into a band of this table gets here. A null tag.Parent gives
            // an empty tag list. The method raises no change
            // notification.
            bool populateFromDefaults = true;

            // 2016-02-10 - get the tag from the parent tag we drag-dropped or we drag-dropped into
            // - i.e. the parent might be 'List Item'
            // - previously we just asked for the children of the current tag passed to us

            // e.g. 'records' 
            List<PrintTagItem> parentLIstTagItems = new List<PrintTagItem>(tag.Parent?.PopulateTagList(tag.Type, this.PropertyName) ?? Enumerable.Empty<PrintTagItem>());

            // Fallback list from the parent tag. populateFromDefaults is set false, so the loop
            // below adds no columns from this list, but the table is still cleared.
            if (parentLIstTagItems.Count == 0)
            {
                // e.g. 'guestitems'
                parentLIstTagItems = tag.Parent?.PopulateTagListFrom(tag.Type) ?? new List<PrintTagItem>();
                populateFromDefaults = false;
            }

            // For a re-created binding, we need to honor the "Class" that was picked
            // so save the first one we found, and then use that to re-populate it for all of the 
            // bound columns....
            string existingClass = "";
            // The first column's class is read before ClearTable and reused for every new column.
            // If the table had no columns, new columns get an empty class. ClearTable keeps blocks
            // and bands and only empties their columns.
            if(Columns.Count > 0 && rebuildOption == eTableRebuildOption.ReplaceCurrent)
            {
                existingClass = Columns[0].Class;
                // clear the entire table
                ClearTable();
            }

            // get the list of element under the element the drag-drop was over
            if (parentLIstTagItems.Count > 0)
            {
                int maxWanted = 10;
                int columnUsedCount = 0;
                // Have to do a "partial" find of any regular tags in the selection - to avoid division by zero 
                int columnWanted = parentLIstTagItems.Count(o => o.IsTableDefault);
                // Clamped to at least 1 so the width division below never divides by zero. That
                // division is on ints, so 3 default tags give 33 each (99 of 100), and 12 tags are
                // capped at 10 and give 10 each.
                if (columnWanted < 1)
                {
                    // prevent seeing table binding but no default properties... which would completely screw things up...
                    columnWanted = 1;
                }

                // Could not understand why we could not have more columns with custom binding (e.g. line items and tax in one invoice)
                // was checking for columns wanted earlier. Theory was the > 1 check was around so we would not accidentally "hit" other tables that had
                // some regular data just because we were scrolling

                float defaultColumnWidth = 100 / Math.Min(maxWanted, columnWanted);
                foreach (var tagDetails in parentLIstTagItems)
                {
                    // Stops the whole method once 10 columns have been added. Only columns
                    // actually added count toward the cap.
                    if (columnUsedCount >= maxWanted) return;

                    if (tagDetails.IsTableDefault && populateFromDefaults)
                    {
                        var newCol = band.AddColumn(tagDetails.Description, false);
                        newCol.PropertyName = tagDetails.Tag;
                        newCol.Width = defaultColumnWidth;
                        newCol.Height = 100;
                        newCol.Caption = tagDetails.Description;
                        newCol.Class = existingClass;
                        band.Columns.Add(newCol);
                        columnUsedCount++;
                    }
                }
            }
        }

        // overrides and overloads


        public override List<string> GetUnusedStyleNames()
        {
            // Distinct non-blank band and column classes, plus ClassName. ClassName is added even
            // when null or blank, since it only gets a Contains check.
            List<String> retVal = new List<string>();
            foreach(var col in ColumnBlocks)
            {
                foreach(var band in col.Bands)
                {
                    if(!string.IsNullOrWhiteSpace(band.Class) && !retVal.Contains(band.Class))
                    {
                        retVal.Add(band.Class);
                    }
                    foreach (var column in band.Columns)
                    {
                        if (!string.IsNullOrWhiteSpace(column.Class) && !retVal.Contains(column.Class))
                        {
                            retVal.Add(column.Class);
                        }
                    }
                }
            }
            if(!retVal.Contains(ClassName))
            {
                retVal.Add(ClassName);
            }
            return retVal;
        }


        public override object Clone()
        {
            return ObjctCopy.Copy(this);
        }

        // 2015-10-21 hmmm - globals are dodgy but I need to track this for table rendering...
        public int CurrentRenderRowIndex { get; set; }

        public override void Split(Entity original, WrapComponent wrapInfo)
        {
            // NOTE: VERY IMPORTANT!!! We have to copy the state of the TableBinder across the page splits
            // so that we remain in sync with actual data and don't render duplicate rows or end up with
            // blank pages!
            // Only do the copy when we are wrapping (e.g. another NON-Page break splitting trigger
            // like contents list on first page? etc...)
            TableBinder = ((TableEntity)original).TableBinder;
            if (TableBinder != null)
            {
                CurrentRenderRowIndex = TableBinder.DrawnRows;
            }

            // breaking a table can cause the ControlStack logic to be caught out, because the state of
            // an object is copied across to the "new" object. So we need to generate a *new* ID for
            // the split child that won't match its parent
            ID = Guid.NewGuid().ToString();
            base.Split(original, wrapInfo);
        }

        #endregion

        #region RENDERABLE
        public SizeF GetSize(IRenderer renderer)
        {
            return new SizeF
             (
                 Size.GetWidth(renderer.DPIX),
                 Size.GetHeight(renderer.DPIY)
              );
        }

        public SizeF GetSize()
        {
            return new SizeF
            (
                Size.Width,
                Size.Height
             );
        }

        public override int Render(IRenderer renderer)
        {
            renderer.DrawTable(this);
            return 1; // NB: TableEntity not affected by this result, should (almost) always render in full, or split elsewhere
        }

        public override string ToString()
        {
            return "Table";
        }


        #endregion

        #region ENTITY
        public override StyleComponent ResolveStyle()
        {
            // Any non-null ClassName, even an empty one, goes to RequestStyle instead of the base
            // style.
            if (ClassName != null)
            {
                return RequestStyle(ClassName);
            }

            return base.ResolveStyle();
        }

        protected override bool HitTest(float xPX, float yPX,
            Entity current, IRenderer renderer, float zoom)
        {
            return base.HitTest(xPX, yPX, current, renderer, zoom);
        }

        public StyleComponent RequestStyleFromDocument(string classname)
        {
            return RequestStyle(classname);
        }

        #endregion

        /// <summary>
        /// Builds a new flattened list on every get, in block, band, column order. Changing the
        /// returned list does not change the table.
        /// </summary>
        [XmlIgnore]
        public List<TableColumnDefinition> Columns
        {
            get
            {
                return GetAllColumns();
            }
        }

        /// <summary>
        /// New list on every get, so Contains checks are always against current bands.
        /// </summary>
        [XmlIgnore]
        public List<TableColumnBand> Bands
        {
            get
            {
                return GetAllBands();
            }
        }

        public void ClearTable()
        {
            foreach (var block in ColumnBlocks)
            {
                foreach (TableColumnBand band in block.Bands)
                {
                    band.Columns.Clear();
                }
            }
        }

        #region HELPERS

        /// <summary>
        /// Removes only the first band found holding the column, and notifies only when something
        /// was removed.
        /// </summary>
        public void RemoveColumn(TableColumnDefinition col)
        {
            foreach (var block in ColumnBlocks)
            {
                foreach(var band in block.Bands)
                {
                    if (band.Columns.Contains(col))
                    {
                        band.Columns.Remove(col);
                        OnColumnsChanged?.Invoke(Columns);
                        return;
                    }
                }
            }
        }

        [XmlIgnore]
        public bool HasRowComponent
        {
            get
            {
                // Whitespace-only names count as a row template.
                if (!String.IsNullOrEmpty(RowTemplateName))
                {
                    return true;
                }
                return false;
            }
        }

        private List<TableColumnBand> GetAllBands ()
        {
            List<TableColumnBand> ret = new List<TableColumnBand>();
            foreach (var block in ColumnBlocks)
            {
                foreach (TableColumnBand band in block.Bands)
                {
                    ret.Add(band);
                }
            }
            return ret;
        }

        private List<TableColumnDefinition> GetAllColumns()
        {
            List<TableColumnDefinition> ret = new List<TableColumnDefinition>();
            foreach (var block in ColumnBlocks)
            {
                foreach (TableColumnBand band in block.Bands)
                {
                    foreach (TableColumnDefinition col in band.Columns)
                    {
                        ret.Add(col); 
                    }
                }
            }
            return ret;
        }

        public void RemoveBlock(ColumnBlock block)
        {
            if (ColumnBlocks.Contains(block))
            {
                ColumnBlocks.Remove(block);
                RaisePropertyChanged("ColumnBlocks");
            }
        }

        /// <summary>
        /// Returns null when no band holds the column. If several do, the last one wins.
        /// </summary>
        public TableColumnBand GetParentBand(TableColumnDefinition column)
        {
            TableColumnBand ret = null;

            var bands = GetAllBands();
            foreach (var band in bands)
            {
                if (band.Columns.Contains(column))
                {
                    ret = band;
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns null when no block holds the band. If several do, the last one wins.
        /// </summary>
        public ColumnBlock GetParentBlock (TableColumnBand band)
        {
            ColumnBlock ret = null;

            foreach (var block in ColumnBlocks)
            {
                if (block.Bands.Contains(band))
                {
                    ret = block;
                }
            }

            return ret;
        }

        /// <summary>
        /// blockToRight is read without a null check, so callers must pass the right-hand
        /// neighbour. The last-block test uses blockToLeft.ParentTable's blocks, not necessarily
        /// this table's.
        /// </summary>
        public bool ResizeBlockWidth( ColumnBlock blockToLeft, ColumnBlock blockToRight, float newBlockWidth)
        {
            if(blockToLeft == null)
            {
                return false;
            }
            if(blockToLeft.ParentTable == null)
            {
                return false;
            }
            // can't resize last block in a table
            if (blockToLeft == (from t in blockToLeft.ParentTable.ColumnBlocks select t).Last())
            {
                return false;
            }

            float minBlockWidth = 1.0f;

            // The pair keeps its combined width and the right block absorbs the change. Left 40,
            // right 60, new 70: max is 99, so left becomes 70 and right becomes 60 + (40 - 70) =
            // 30. Asking for 99 or more while growing, or 1 or less while shrinking, is rejected
            // and nothing changes.
            float maxBlockWidth = (blockToLeft.Width) + (blockToRight.Width) - minBlockWidth;


            if ((newBlockWidth >= maxBlockWidth && newBlockWidth > blockToLeft.Width) || (newBlockWidth <= minBlockWidth && newBlockWidth < blockToLeft.Width))
            {
                return false;
            }

            if (newBlockWidth > maxBlockWidth)
            {
                newBlockWidth = maxBlockWidth;
            }
            if (newBlockWidth < minBlockWidth)
            {
                newBlockWidth = minBlockWidth;
            }

            float newBlockRightWidth = blockToLeft.Width - newBlockWidth;

            blockToLeft.Width = newBlockWidth;
            blockToRight.Width = blockToRight.Width + newBlockRightWidth;

            return true;
        }

        /// <summary>
        /// Returns false when the height is unchanged. Heights below 1 become 1 and there is no
        /// upper limit, so a band at height 0 from InitDefault becomes 1 on any resize.
        /// </summary>
        public bool ResizeBandHeights (TableColumnBand band, float newBandHeight)
        {
            if (band == null)
            {
                return false;
            }
            if (band.Height == newBandHeight)
            {
                return false;
            }

            float minBandHeight = 1.0f;

            if (newBandHeight < minBandHeight)
            {
                newBandHeight = minBandHeight;
            }

            band.Height = newBandHeight;

            return true;
        }
        public bool ResizeBandWidths(TableColumnBand bandToLeft, TableColumnBand bandToRight, float NewBandWidth)
        {
            if (bandToLeft == null)
            {
                return false;
            }
            // Bands created without a link, such as those made by AddColumn, are found by
            // searching.
            var parentBlock = bandToLeft.ParentBlock == null ? GetParentBlock(bandToLeft) : bandToLeft.ParentBlock;
            if (parentBlock == null)
            {
                return false;
            }

            var bandsInLevel = parentBlock.GetBandsByLevel(bandToLeft.Level);
            // can't resize last block in a table
            if (bandToLeft == (from t in bandsInLevel select t).Last())
            {
                return false;
            }

            float minBandWidth = 1.0f;

            // Same rule as for blocks, within one parent block's bands at bandToLeft's level. The
            // sum of the two widths is preserved. bandToRight must be non-null.
            float maxBandWidth = (bandToLeft.Width) + (bandToRight.Width) - minBandWidth;

            if ((NewBandWidth >= maxBandWidth && NewBandWidth > bandToLeft.Width) || (NewBandWidth <= minBandWidth && NewBandWidth < bandToLeft.Width))
            {
                return false;
            }

            if (NewBandWidth > maxBandWidth)
            {
                NewBandWidth = maxBandWidth;
            }
            if (NewBandWidth < minBandWidth)
            {
                NewBandWidth = minBandWidth;
            }

            float newBandRightWidth = bandToLeft.Width - NewBandWidth;

            bandToLeft.Width = NewBandWidth;
            bandToRight.Width = bandToRight.Width + newBandRightWidth;

            return true;
        }

        public bool ResizeColumn(TableColumnDefinition column, float newColumnWidth)
        {
            if (column == null)
            {
                return false;
            }

            float minColWidth = 1.0f;
            // The cap is 100 minus the other columns in the same band, and neighbours are not
            // adjusted. Others 30 + 30 with a request of 55: the cap is 40, so 40 is used.
            // column.ParentBand must be set. The max clamp runs last, so if the others sum to 99.5
            // the result is 0.5, below the 1.0 minimum.
            float maxColWidth = 100 - ((from c in column.ParentBand.Columns select c.Width).Sum() - column.Width);

            if (newColumnWidth < minColWidth)
            {
                newColumnWidth = minColWidth;
            }
            if (newColumnWidth > maxColWidth)
            {
                newColumnWidth = maxColWidth;
            }

            column.Width = newColumnWidth;

            return true;
        }

        #endregion
        #endregion
        #endregion
    }
}
