using DocumentFormat.OpenXml;using DocumentFormat.OpenXml.Packaging;using DocumentFormat.OpenXml.Spreadsheet;using System;using System.Collections.Generic;using System.Linq;

namespace Garrora.OpenXML
{
    /// <summary>
    /// Builds workbooks from simple row and cell descriptions. CreateAndInitDocument, or
    /// CreateStyles with CellFormatsDict already created, must run before AddSheet so that style
    /// names resolve.
    /// </summary>
    public class OpenXmlHelper
    {
        /// <summary>
        /// Struct to capture the data required to represent an XSLX worksheet row
        /// </summary>
        public struct SimpleRow
        {
            /// <summary>
            /// Row number for the worksheet row
            /// </summary>
            public uint RowNumber { get; set; }
            /// <summary>
            /// A list of the cells for this row -
            /// </summary>
            public List<SimpleCell> Cells { get; set; }

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="rowNumber">Row Number</param>
            /// <param name="cells">Cells</param>
            public SimpleRow(uint rowNumber, List<SimpleCell> cells)
            {
                RowNumber = rowNumber;
                Cells = cells;
            }
        }

        /// <summary>
        /// Contains the data representing a column width
        /// </summary>
        public class SimpleColumnWidth
        {
            /// <summary>
            /// Start column number (inclusive)
            /// </summary>
            public uint StartColumnNumber { get; set; }
            /// <summary>
            /// End column number (inclusive)
            /// </summary>
            public uint EndcolumnNumber { get; set; }
            /// <summary>
            /// The column width to set
            /// </summary>
            public double ColumnWidth { get; set; }

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="startCol">The column number to set the width (inclusive)</param>
            /// <param name="endCol">The column number to set the width (inclusive)</param>
            /// <param name="width">The width to set</param>
            public SimpleColumnWidth(uint startCol, uint endCol, double width)
            {
                StartColumnNumber = startCol;
                EndcolumnNumber = endCol;
                ColumnWidth = width;
            }
        }

        /// <summary>
        /// Struct to hold the data for a single worksheet cell
        /// </summary>
        public struct SimpleCell
        {
            /// <summary>
            /// The column letter for this cell (e.g 'A)
            /// </summary>
            public string Column { get; set; }
            /// <summary>
            /// If this cell contains text, the text. The text may be a serialised decimal so it will import straight into Excel as a number
            /// </summary>
            public string Text { get; set; }
            /// <summary>
            /// If this cell is a non-serialised number, the number
            /// </summary>
            public decimal? Number { get; set; }
            /// <summary>
            /// If this cell is to be merged across several columns, the range for the merge. e.g A1:F1
            /// </summary>
            public string MergeRange { get; set; }
            /// <summary>
            /// The cell style (this is matched to the CellFormatsDict when the cell is populated)
            /// </summary>
            public string Style { get; set; }
        }

        /// <summary>
        /// Dictionary for proper sorting of cell formats (by index) and mapping of style names to cell formats.
        /// The format should be described like this when created:
        /// e.g.:
        ///     1 - Date,Default
        ///     2 - General,Default
        ///     3 - Bold,Centre
        /// The CellFormatsDict then maps the name to the index for easy lookup when you set the cell style
        /// </summary>
        public Dictionary<string, uint> CellFormatsDict { get; set; }

        /// <summary>
        /// Creates a new OpenXML spreadsheet document and initialises it for use by this class
        /// </summary>
        /// <param name="path">The full path to the file to create</param>
        /// <param name="cellFormats">ALLOW NULL - The cell formats for use in all sheets</param>
        /// <returns></returns>
        public SpreadsheetDocument CreateAndInitDocument(string path, List<CellFormatDef> cellFormats = null)
        {
            SpreadsheetDocument document = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook);
            WorkbookPart workbookpart = document.AddWorkbookPart();
            workbookpart.Workbook = new Workbook();
            workbookpart.Workbook.AppendChild(new Sheets());

            // The dictionary is replaced for each new document, so style names from an earlier
            // document do not carry over.
            CellFormatsDict = new Dictionary<string, uint>();
            CreateStyles(workbookpart, cellFormats);

            return document;
        }

        /// <summary>
        /// Gets the cell format style index based on the name of the Style from the Cell Formats
        /// </summary>
        /// <param name="styleName">The style name</param>
        /// <returns>NULL if no cell formats to reference, or no such style name exists</returns>
        public uint? GetStyleIndex(string styleName)
        {
            if (!String.IsNullOrEmpty(styleName) && CellFormatsDict.ContainsKey(styleName))
            {
                return CellFormatsDict[styleName];
            }

            return null;
        }

        /// <summary>
        /// Adds a worksheet to the supplied document
        /// </summary>
        /// <param name="doc">The document to add the sheet to. Must have previously called CreateAndInitDocument, or at least have called CreateStyles with the cellFormats ready</param>
        /// <param name="title">The title of the worksheet</param>
        /// <param name="simpleRows">The rows to add. Each column in each row will loop through each cell in the row, starting with cell A for the 0 index row, B for column 1 and so on.
        /// Where the number of columns differs betweem rows, record/index gaps in the intermediate cells in your list of rows</param>
        /// <param name="columnWidths">Allow NULL - specify any specific column widths. If omitted for a column, uses the default. All columns in the sheet are set to the equivelent width otherwise</param>
        /// <param name="rowHeight">Allow NULL - Set the row height for all rows. May be NULL to use default row height</param>
        /// <param name="hasTitleRow">Set to true if this sheet is to have a title in the first row. If set, then the rowHeight (if specified) does not apply to the first row. The rowHeight param is ignored on the first row - if the row is <seealso cref="SimpleRow"/> empty it does not create the row</param>
        public void AddSheet(SpreadsheetDocument doc, string title, List<SimpleRow> simpleRows, List<SimpleColumnWidth> columnWidths, double? rowHeight, bool hasTitleRow)
        {
            WorksheetPart worksheetPart = doc.WorkbookPart.AddNewPart<WorksheetPart>();

            SharedStringTablePart sstPart;
            // One shared string table serves every sheet in the workbook. Shared string indices
            // written into cells are workbook-wide, so later sheets reuse and extend this table
            // rather than creating a new one.
            if (doc.WorkbookPart.GetPartsOfType<SharedStringTablePart>().Count() > 0)
            {
                sstPart = doc.WorkbookPart.GetPartsOfType<SharedStringTablePart>().First();
            }
            else
            {
                sstPart = doc.WorkbookPart.AddNewPart<SharedStringTablePart>();
                sstPart.SharedStringTable = new SharedStringTable();
            }

            SheetData sheetData = new SheetData();

            Worksheet worksheet = new Worksheet();
            Columns columns = new Columns();
            // Columns must come before SheetData inside a Worksheet, so the append order here
            // matters.
            _SetColumnWidths(columns, columnWidths);

            if (columns.HasChildren)
                worksheet.Append(columns);
            worksheet.Append(sheetData);
            worksheetPart.Worksheet = worksheet;

            _CrackOnWithTheRowsThen(simpleRows, worksheet, sheetData, sstPart, rowHeight, hasTitleRow);

            sstPart.SharedStringTable.Save();

            string relationshipId = doc.WorkbookPart.GetIdOfPart(worksheetPart);

            var sheet = new DocumentFormat.OpenXml.Spreadsheet.Sheet()
            {
                Id = relationshipId,
                SheetId = (uint)doc.WorkbookPart.Workbook.Sheets.Count() + 1,
                Name = title
            };

            doc.WorkbookPart.Workbook.Sheets.AppendChild(sheet);
        }

        /// <summary>
        /// Struct to hold cell format definitions for use with <seealso cref="CreateStyles"/>
        /// </summary>
        public class CellFormatDef
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="index">A 1 based index - the 1 based index is the index used in <seealso cref="CellFormat.StyleIndex"/></param>
            /// <param name="name">The name of the cell format (this is the name you use in <seealso cref="SimpleCell.Style"/>)</param>
            /// <param name="cellFormat">The actual cell format for use by OpenXml when rendering the file</param>
            /// <param name="alignment">The cell alignment for this cell format</param>
            public CellFormatDef(int index, string name, CellFormat cellFormat, Alignment alignment)
            {
                Index = index;
                Name = name;
                CellFormat = cellFormat;
                Alignment = alignment;
            }

            /// <summary>
            /// A 1 based index - the 1 based index is the index used in <seealso cref="CellFormat.StyleIndex"/>
            /// </summary>
            public int Index { get; private set; }
            /// <summary>
            /// The name of the cell format (this is the name you use in <seealso cref="SimpleCell.Style"/>
            /// </summary>
            public string Name { get; private set; }
            /// <summary>
            /// The actual cell format for use by OpenXml when rendering the file
            /// </summary>
            public CellFormat CellFormat { get; private set; }
            /// <summary>
            /// The cell alignment for this cell format
            /// </summary>
            public Alignment Alignment { get; private set; }
        }

        /// <summary>
        /// Specifies the cell formats to use for the worksheets. These Ids must code into and be referred from the SimpleCell style
        /// </summary>
        /// <param name="workbookPart">The part of the document to add the stylesheet to</param>
        /// <param name="cellFormats"></param>
        public void CreateStyles(WorkbookPart workbookPart, List<CellFormatDef> cellFormats = null)
        {
            WorkbookStylesPart stylePart = workbookPart.AddNewPart<WorkbookStylesPart>();
            stylePart.Stylesheet = new Stylesheet();

            // Cell formats refer to fonts, fills and borders by their position in these lists. The
            // order here is therefore fixed: fonts 0 normal, 1 title, 2 bold, 3 bold 14. Inserting
            // or reordering entries changes the look of every supplied format that uses FontId,
            // FillId or BorderId.
            stylePart.Stylesheet.Fonts = new Fonts();

            //normal
            stylePart.Stylesheet.Fonts.AppendChild(new Font() { FontSize = new FontSize { Val = 11 } });
            //title 18 bold underlined
            stylePart.Stylesheet.Fonts.AppendChild(new Font()
            {
                Bold = new Bold { Val = true },
                FontSize = new FontSize { Val = 18 },
                Underline = new Underline() { Val = UnderlineValues.Single }
            });
            //bold
            stylePart.Stylesheet.Fonts.AppendChild(new Font() { Bold = new Bold { Val = true } });
            //bold 14
            stylePart.Stylesheet.Fonts.AppendChild(
                new Font() { Bold = new Bold { Val = true }, FontSize = new FontSize { Val = 14 } });

            // Fill positions are 0 none, 1 gray125, 2 section break, 3 light blue. Formats should
            // use FillId 2 or above for a visible solid colour.
            stylePart.Stylesheet.Fills = new Fills();

            //no fill
            stylePart.Stylesheet.Fills.AppendChild(new Fill { PatternFill = new PatternFill { PatternType = PatternValues.None } });
            //gray
            stylePart.Stylesheet.Fills.AppendChild(new Fill { PatternFill = new PatternFill { PatternType = PatternValues.Gray125 } });
            //Section Break
            //AB/BG
            PatternFill patternFill = new PatternFill() { PatternType = PatternValues.Solid };
            patternFill.ForegroundColor = new ForegroundColor() { Rgb = HexBinaryValue.FromString("FF8DB4E2") };
            patternFill.BackgroundColor = new BackgroundColor() { Indexed = 64 };
            stylePart.Stylesheet.Fills.AppendChild(new Fill { PatternFill = patternFill });
            //light blue
            patternFill = new PatternFill() { PatternType = PatternValues.Solid };
            patternFill.ForegroundColor = new ForegroundColor() { Rgb = HexBinaryValue.FromString("FFC5D9F1") };
            patternFill.BackgroundColor = new BackgroundColor() { Indexed = 64 };
            stylePart.Stylesheet.Fills.AppendChild(new Fill { PatternFill = patternFill });

            // Border positions are 0 none, 1 thin on all sides, 2 thin bottom only.
            stylePart.Stylesheet.Borders = new Borders();

            //no border
            stylePart.Stylesheet.Borders.AppendChild(new Border());
            //thin on all sides
            stylePart.Stylesheet.Borders.AppendChild(new Border { LeftBorder = new LeftBorder { Style = BorderStyleValues.Thin }, TopBorder = new TopBorder { Style = BorderStyleValues.Thin, Color = new Color { Indexed = 64U } }, RightBorder = new RightBorder { Style = BorderStyleValues.Thin }, BottomBorder = new BottomBorder { Style = BorderStyleValues.Thin } });
            //thin bottom only
            stylePart.Stylesheet.Borders.AppendChild(new Border { BottomBorder = new BottomBorder { Style = BorderStyleValues.Thin } });

            stylePart.Stylesheet.CellStyleFormats = new CellStyleFormats();
            stylePart.Stylesheet.CellStyleFormats.AppendChild(new CellFormat());

            stylePart.Stylesheet.CellFormats = new CellFormats();
            // This empty format is position 0 in CellFormats and is the default for cells with no
            // StyleIndex. Supplied formats are appended after it, so the format with Index 1 lands
            // at position 1 and its Index can be used directly as the cell's StyleIndex.
            stylePart.Stylesheet.CellFormats.AppendChild(new CellFormat());

            if ( cellFormats != null )
            {
                int index = 1;
                foreach ( var cellFormat in
                    cellFormats.OrderBy( o => o.Index ))
                {
                    // Formats are checked in Index order before any is added, so the stylesheet is
                    // never half filled. With three formats the indices must be exactly 1, 2 and
                    // 3; a gap such as 1, 3 or a repeat such as 1, 1, 2 throws.
                    if ( index != cellFormat.Index )
                    {
                        throw new OpenXmlException( eOpenXMLExceptionType.BadCellFormatList, "Cell formats must be indexed from 1 to count, no gaps and no duplicates" );
                    }
                    index++;
                }

                foreach ( var cellFormat in
                    cellFormats.OrderBy( o => o.Index ))
                {
                    // Index is the same number as the format's position in CellFormats because the
                    // check above enforces 1 to count and this loop runs in the same order. Add
                    // throws on a repeated Name. CellFormatsDict must already exist when this
                    // method is called on its own.
                    CellFormatsDict.Add( cellFormat.Name, (uint)cellFormat.Index );
                    stylePart.Stylesheet.CellFormats.AppendChild( cellFormat.CellFormat ).AppendChild( cellFormat.Alignment );
                }
            }

            stylePart.Stylesheet.Save();
        }

        /// <summary>
        /// Writes the rows in list order and collects merge ranges. RowIndex comes from each
        /// SimpleRow as given, so callers supply row numbers in ascending order.
        /// </summary>
        private void _CrackOnWithTheRowsThen(List<SimpleRow> rows, Worksheet worksheet, SheetData sheetData, SharedStringTablePart sharedStringPart, double? rowHeight, bool hasTitleRow)
        {
            MergeCells mergeCells = new MergeCells();
            
            bool firstRow = true;
            foreach ( var simpleRow in rows )
            {
                Row oxsRow;
                // Only the first row of the list is exempt from the custom height, whatever its
                // RowNumber. hasTitleRow is not read when making this choice.
                if (rowHeight != null && !firstRow)
                {
                    oxsRow = new Row() { RowIndex = simpleRow.RowNumber, CustomHeight = true, Height = rowHeight.Value };
                }
                else
                {
                    oxsRow = new Row() { RowIndex = simpleRow.RowNumber };
                }

                sheetData.Append( oxsRow );

                if (simpleRow.Cells != null)
                {
                    foreach ( var cell in simpleRow.Cells )
                    {
                        // When a cell has a Number, that value is written and Text is ignored.
                        if ( cell.Number.HasValue )
                        {
                            _InsertDecimalCell( cell.Column, oxsRow, cell.Number.Value, cell.Style );
                        }
                        else
                        {
                            _InsertTextCell( sharedStringPart, oxsRow, cell.Column, cell.Text, cell.Style, cell.MergeRange );
                        }

                        // Merge ranges are collected for numeric cells as well as text cells. The
                        // ranges are written as given and are not checked against the cell's own
                        // reference.
                        if ( !String.IsNullOrWhiteSpace(cell.MergeRange))
                        {
                            mergeCells.Append( new MergeCell() { Reference = new StringValue( cell.MergeRange ) } );
                        }
                    }
                }

                firstRow = false;
            }

            if ( mergeCells.Count() > 0 )
            {
                // MergeCells belongs after SheetData in the worksheet. It is inserted only when at
                // least one merge range was collected.
                worksheet.InsertAfter( mergeCells, sheetData );
            }

            worksheet.Save();
        }

        public string GetSharedString(Cell cell, SharedStringTable sst)
        {
            if ( cell?.DataType != null )
            {
                if ( cell?.DataType == CellValues.SharedString )
                {
                    // For shared string cells, CellValue holds a zero-based position in the table,
                    // not the text itself.
                    int ssid = int.Parse( cell.CellValue.Text );
                    return sst.ChildElements[ssid].InnerText;
                }
            }

            return null;
        }

        public decimal? GetCellValue(Row row, int cellIndex)
        {
            if (row == null)
                return null;

            // Cells are picked by their position in the row, not by column letter. A row without
            // an element for some column shifts every later index. Rows written by this class have
            // one element per SimpleCell, in list order.
            var cell = row.Elements<Cell>().ElementAtOrDefault(cellIndex);

            if (cell?.CellValue != null)
            {
                decimal d;
                // Any parseable CellValue is returned, whatever the cell's DataType.
                if (decimal.TryParse(cell.CellValue.Text, out d))
                {
                    return d;
                }
            }

            return null;
        }

        public string GetCellText(Row row, int cellIndex, SharedStringTable sst)
        {
            if (row == null)
                return null;

            var cell = row.Elements<Cell>().ElementAtOrDefault(cellIndex);

            return GetSharedString(cell, sst);
        }

        /// <summary>
        /// Get a column letter name from a one-based column number
        /// For example, 1 = A, 26 = Z, 27 = AA, etc
        /// </summary>
        /// <param name="columnNumber">One-based column number</param>
        /// <returns></returns>
        public string GetExcelColumnName(uint columnNumber)
        {
            uint dividend = columnNumber;
            string columnName = String.Empty;

            while ( dividend > 0 )
            {
                // This is bijective base 26, with no zero digit. For 28, modulo = 27 % 26 = 1
                // gives 'B', and dividend = (28 - 1) / 26 = 1. Then modulo = 0 gives 'A', so the
                // result is "AB". For 26, modulo = 25 gives 'Z' and dividend = 1 / 26 = 0, so the
                // result is "Z". A columnNumber of 0 returns an empty string.
                uint modulo = (dividend - 1) % 26;
                columnName = Convert.ToChar( 'A' + modulo ) + columnName;
                dividend = (dividend - modulo) / 26;
            }

            return columnName;
        }

        private int _InsertSharedStringItem(string text, SharedStringTablePart shareStringPart)
        {
            // If the part does not contain a SharedStringTable, create one.
            if (shareStringPart.SharedStringTable == null)
            {
                shareStringPart.SharedStringTable = new SharedStringTable();
            }

            int i = 0;

            // Iterate through all the items in the SharedStringTable. If the text already exists, return its index.
            foreach (SharedStringItem item in shareStringPart.SharedStringTable.Elements<SharedStringItem>())
            {
                // This is a linear search, so identical strings share one item and every cell
                // holding that text points to the same index. When no match is found, i equals the
                // item count, which is the index the appended item will get.
                if (item.InnerText == text)
                {
                    return i;
                }

                i++;
            }

            // The text does not exist in the part. Create the SharedStringItem and return its index.
            shareStringPart.SharedStringTable.AppendChild(new SharedStringItem(new Text(text)));

            return i;
        }

        private void _InsertDecimalCell(string column, Row oxsRow, decimal value, string style = null)
        {
            Cell refCell = new Cell();
            // The reference is the column letter followed by the row number, for example "C" and
            // row 5 give "C5".
            refCell.CellReference = String.Format("{0}{1}", column, oxsRow.RowIndex );

            refCell.CellValue = new CellValue(value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            if (style != null)
            {
                // An unknown or empty style name gives a null StyleIndex. A null StyleIndex writes
                // no style attribute, so the cell uses format 0.
                refCell.StyleIndex = GetStyleIndex(style);
            }

            oxsRow.AppendChild( refCell );
        }

        private void _InsertTextCell(SharedStringTablePart sharedStringPart, Row oxsRow, string column, string text, string style = null, string mergeRange = null)
        {
            Cell refCell = new Cell();
            refCell.CellReference = String.Format("{0}{1}", column, oxsRow.RowIndex);
            // Null, empty or whitespace text leaves a cell with a reference and style but no value
            // or data type.
            if (!String.IsNullOrWhiteSpace(text))
            {
                var index = _InsertSharedStringItem(text, sharedStringPart);
                refCell.CellValue = new CellValue(index.ToString());
                refCell.DataType = new EnumValue<CellValues>(CellValues.SharedString);
            }

            if (style != null)
            {
                refCell.StyleIndex = GetStyleIndex(style);
            }

            oxsRow.AppendChild( refCell );
        }

        private void _SetColumnWidths(Columns columns, IEnumerable<SimpleColumnWidth> colWidths)
        {
            if (colWidths == null)
                return;

            foreach ( var width in colWidths )
            {
                columns.Append( _CreateColumnData( width.StartColumnNumber, width.EndcolumnNumber, width.ColumnWidth ) );
            }
        }

        private DocumentFormat.OpenXml.Spreadsheet.Column _CreateColumnData(UInt32 StartColumnIndex, UInt32 EndColumnIndex, double ColumnWidth)
        {
            // Min and Max are one-based inclusive column numbers. For example, 2 and 4 set columns
            // B to D.
            return new DocumentFormat.OpenXml.Spreadsheet.Column {Min = StartColumnIndex, Max = EndColumnIndex, Width = ColumnWidth, CustomWidth = true};
        }
    }
}
