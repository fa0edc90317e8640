/*
 * Builds GDPR data-export workbooks. Each export creates a workbook through OpenXmlHelper, adds
 * one worksheet per kind of record, then saves and closes the document. Every sheet goes through
 * AddSheet, which turns a sequence of objects and a list of ColumnDef entries into an optional
 * header row and one data row per object. Each cell is read either from a public property found by
 * reflection or from a column function. The Export overload taking eExport loads records for a
 * company, a company contact or a staff member by ID and adds their sheets in a fixed order, and
 * some sheets appear only for the JOB minor flavour.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.IO;
using DocumentFormat.OpenXml.Drawing.Spreadsheet;
using DocumentFormat.OpenXml.Office2010.Excel;
using DocumentFormat.OpenXml.Office2016.Drawing;
using Garrora.OpenXML;

namespace Garrora.GDPR
{
    /// <summary>
    /// Holds no state of its own. Each Export call creates its own OpenXmlHelper and
    /// SpreadsheetDocument and passes both to every sheet it adds, so a document lives only for one
    /// export.
    /// </summary>
    public static class GDPROpenXMLHelper
    {
        /// <summary>
        /// removes characters that are invalid for paths
        /// </summary>
        public static string CleanFilename(string filename)
        {
            // The set comes from the current platform, and the kept characters stay in order. For
            // example, on Windows "Smith: GDPR?.xlsx" becomes "Smith GDPR.xlsx". Path separators
            // are in the set too, so give it a bare file name rather than a full path. A null name
            // throws from the LINQ call.
            char[] invalidChars = Path.GetInvalidFileNameChars();
            return new string(filename.Where(x => !invalidChars.Contains(x)).ToArray());
        }

        /// <summary>
        /// Describes one output column: either a property name that AddSheet reads by reflection or
        /// a function applied to each item, plus a header title and a width. Each constructor sets
        /// only one of Property and Func. AddSheet checks Func first.
        /// </summary>
        public class ColumnDef
        {
            public string Title { get; private set; }
            public string Property { get; private set; }
            /// <summary>
            /// Passed unchanged into SimpleColumnWidth. AddSheet merges neighbouring columns of
            /// equal width into one range.
            /// </summary>
            public uint Width { get; private set; }
            /// <summary>
            /// Receives the row item typed as object, so it must cast. The "Deleted" columns cast
            /// to TBase, and an item of another type would make that cast throw.
            /// </summary>
            public Func<object, string> Func { get; private set; }

            public ColumnDef(string property, string title, uint width)
            {
                Property = property;
                Title = title;
                Width = width;
            }

            /// <summary>
            /// Property stays null here. AddSheet only looks a column up by Property when Func is
            /// null.
            /// </summary>
            public ColumnDef(Func<object, string> func, string title, uint width)
            {
                Func = func;
                Title = title;
                Width = width;
            }
        }

        /// <summary>
        /// All three formats use FormatId 0, BorderId 1 and left alignment. "BorderWrapText" also
        /// wraps text, and "Title" uses a different font id. The names "Border", "BorderWrapText"
        /// and "Title" are the style strings the export methods pass as titleStyle and style.
        /// </summary>
        private static List<OpenXmlHelper.CellFormatDef> GetGDPRXLSXCellFormats()
        {
            return new List<OpenXmlHelper.CellFormatDef>()
            {
                new OpenXmlHelper.CellFormatDef(1, "Border",
                    new CellFormat() { FormatId = 0,FontId = 0,BorderId = 1 },new Alignment { Horizontal = HorizontalAlignmentValues.Left }),
                new OpenXmlHelper.CellFormatDef(2, "BorderWrapText",
                    new CellFormat() { FormatId = 0,FontId = 0,BorderId = 1},new Alignment { Horizontal = HorizontalAlignmentValues.Left, WrapText = true }) ,
                new OpenXmlHelper.CellFormatDef(3, "Title",
                    new CellFormat() { FormatId = 0, FontId = 2, BorderId = 1 } ,new Alignment { Horizontal = HorizontalAlignmentValues.Left })
            };
        }

        /// <summary>
        /// Reads the member name from a lambda body such as () =&gt; call.Notes_PlainText, which
        /// gives "Notes_PlainText". The expression is only inspected, never compiled or run, so the
        /// instance it names is never read. A body that is not a member access, such as () =&gt;
        /// x.ToString(), throws ArgumentException.
        /// </summary>
        public static string GetPropertyName<T>(Expression<Func<T>> propertyLambda)
        {
            if (propertyLambda.Body is MemberExpression memberExpression)
                return memberExpression.Member.Name;

            throw new ArgumentException("You must pass a lambda of the form: '() => Class.Property' or '() => object.Property'");
        }

        /// <summary>
        /// Removes backslash, slash, question mark, asterisk and both square brackets, and leaves
        /// every other character and the length alone. For example, "Addresses -/[* Sites" becomes
        /// "Addresses - Sites", and an empty name stays empty.
        /// </summary>
        private static string SanitiseWorksheetName(string name)
        {
            List<char> strippedChars = new List<char>();
            strippedChars.Add('\\');
            strippedChars.Add('/');
            strippedChars.Add('?');
            strippedChars.Add('*');
            strippedChars.Add('[');
            strippedChars.Add(']');
            foreach (char strippedChar in strippedChars)
            {
                name = name.Replace(strippedChar.ToString(), "");
            }
            return name;
        }

        /// <summary>
        /// Writes an optional title row, then one row per item in the order the sequence yields
        /// them, so callers sort before passing data in. All data cells get the style named by
        /// style and all header cells the one named by titleStyle. Only the built rows, width
        /// ranges, optional row height and header flag reach oxml.AddSheet, which writes them into
        /// doc.
        /// </summary>
        private static void AddSheet<T>(OpenXmlHelper oxml, SpreadsheetDocument doc, IEnumerable<T> data, List<ColumnDef> columns, string sheetName, string titleStyle, string style, double? rowheight = null) where T : new()
        {
            sheetName = SanitiseWorksheetName(sheetName);

            // Width ranges are numbered by position in columns, starting at 1. For example, the
            // staff Notes sheet has widths 200 and 20, which give ranges (1–1, 200) and (2–2, 20).
            // Nine columns all 20 wide give one range, 1–9.
            List<OpenXmlHelper.SimpleColumnWidth> simplecols = new List<OpenXmlHelper.SimpleColumnWidth>();
            uint colnum = 1;
            uint? lastwidth = null;
            foreach(ColumnDef coldef in columns)
            {
                // A new range starts at the first column or whenever the width changes. Otherwise
                // the previous range's end column grows by one.
                if (!lastwidth.HasValue || lastwidth.Value != coldef.Width)
                {
                    simplecols.Add(new OpenXmlHelper.SimpleColumnWidth(colnum, colnum, coldef.Width));
                }
                else
                {
                    simplecols[simplecols.Count - 1].EndcolumnNumber++;
                }

                lastwidth = coldef.Width;

                colnum++;
            }
            
            // Maps each public property of T to its getter. The lookup is by exact, case-sensitive
            // name, and it is built from the static type T rather than each item's runtime type.
            Dictionary<string, MethodInfo> propertymethods = typeof(T).GetProperties().ToDictionary(o => o.Name, o => o.GetMethod);

            uint rownum = 1;
            List<OpenXmlHelper.SimpleRow> rows = new List<OpenXmlHelper.SimpleRow>();

            // True only when a title row is written. It is passed on to oxml.AddSheet.
            bool titles = false;

            // Title Row
            char col = 'A';
            // col holds the last letter of the cell reference and surr the optional leading
            // letter. Together they count A…Z, then AA…AZ, BA and so on. The 27th written column
            // gets "AA" and the 53rd gets "BA".
            char? surr = null;
            // The title row is written when at least one column has a non-empty title. Columns
            // without one then get an empty header cell.
            if (columns.Exists(o => !string.IsNullOrEmpty(o.Title)))
            {
                titles = true;
                List<OpenXmlHelper.SimpleCell> titlecells = new List<OpenXmlHelper.SimpleCell>();
                foreach (ColumnDef exp in columns)
                {
                    // A column with no function and no matching property of T gets no cell and
                    // does not use up a letter, so later columns move one letter left. The data
                    // loop applies the same test, which keeps headers and values aligned.
                    if (exp.Func != null || propertymethods.ContainsKey(exp.Property))
                    {
                        string header = exp.Title;
                        string column = "";
                        if (surr.HasValue)
                        {
                            column = surr.ToString();
                        }
                        column += col.ToString();

                        titlecells.Add(new OpenXmlHelper.SimpleCell() { Column = column, Text = header, Style = titleStyle });

                        // After Z the letter goes back to A, and the leading letter either starts
                        // at A or moves to the next letter.
                        if (col >= 'Z')
                        {
                            col = 'A';
                            if (surr.HasValue)
                            {
                                surr = (char)(surr.Value + 1);
                            }
                            else
                            {
                                surr = 'A';
                            }
                        }
                        else
                        {
                            col++;
                        }
                    }
                }
                // The title row takes row 1, so data starts at row 2. Without titles, data starts
                // at row 1.
                rows.Add(new OpenXmlHelper.SimpleRow(rownum++, titlecells));
            }

            // Data
            foreach (T o in data)
            {
                // Letters restart for every data row, so each row begins at column A.
                col = 'A';
                surr = null;
                List<OpenXmlHelper.SimpleCell> rowcells = new List<OpenXmlHelper.SimpleCell>();
                foreach (ColumnDef exp in columns)
                {
                    if (exp.Func != null || propertymethods.ContainsKey(exp.Property))
                    {
                        string text;

                        if(exp.Func != null)
                        {
                            // The function's string is used as the cell text without further
                            // change.
                            text = exp.Func.Invoke(o);
                        }
                        else
                        {
                            // Calls the getter on the item with no arguments. A null value becomes
                            // an empty string, and anything else uses its ToString, so dates and
                            // numbers take that method's culture-dependent format.
                            text = propertymethods[exp.Property].Invoke(o, null)?.ToString() ?? string.Empty;
                        }
                        
                        string column = "";
                        if (surr.HasValue)
                        {
                            column = surr.ToString();
                        }
                        column += col.ToString();

                        rowcells.Add(new OpenXmlHelper.SimpleCell() { Column = column, Text = text, Style = style });

                        if (col >= 'Z')
                        {
                            col = 'A';
                            if (surr.HasValue)
                            {
                                surr = (char)(surr.Value + 1);
                            }
                            else
                            {
                                surr = 'A';
                            }
                        }
                        else
                        {
                            col++;
                        }
                    }
                }
                rows.Add(new OpenXmlHelper.SimpleRow(rownum++, rowcells));
            }

            // Only here do the built rows and widths reach the document; before this point nothing
            // in doc has changed.
            oxml.AddSheet(doc, sheetName, rows, simplecols, rowheight, titles);
        }

        private static void Validate(string file)
        {
        }

        /// <summary>
        /// Selects which routine Export(eExport, …) runs, with the numeric values fixed explicitly.
        /// </summary>
        public enum eExport
        {
            Company = 0, CompanyContact = 1, Staff = 2
        }

        /// <summary>
        /// Creates the file at filename with the GDPR cell formats and writes data to a single
        /// sheet. Save runs before Close so the workbook changes are written to the package before
        /// it is closed.
        /// </summary>
        public static void Export<T>(List<T> data, List<ColumnDef> columns, string sheetname, string titleStyle, string style, string filename) where T : new()
        {
            OpenXmlHelper oxml = new OpenXmlHelper();

            SpreadsheetDocument doc = oxml.CreateAndInitDocument(filename, GetGDPRXLSXCellFormats());
            ExportData(sheetname, titleStyle, style, data, columns, doc, oxml);
            doc.WorkbookPart.Workbook.Save();
            doc.Close();

            Validate(filename);
        }

        /// <summary>
        /// ID is the company ID for Company and the contact ID for the other two types. The file
        /// gets whatever sheets the chosen routine adds. An eExport value outside the switch adds
        /// none, but the workbook is still saved and closed.
        /// </summary>
        public static void Export(eExport exportType, int ID, string filename, Core.eMajorFlavour majorflavour, Core.eMinorFlavour minorFlavour)
        {
            OpenXmlHelper oxml = new OpenXmlHelper();

            SpreadsheetDocument doc = oxml.CreateAndInitDocument(filename, GetGDPRXLSXCellFormats());

            // Each case hands the open document and helper to one routine, which adds its sheets
            // directly to them.
            switch (exportType)
            {
                case eExport.Company:
                    ExportCompany(ID, doc, oxml, majorflavour, minorFlavour);
                    break;
                case eExport.CompanyContact:
                    ExportCompanyContact(ID, doc, oxml, majorflavour, minorFlavour);
                    break;
                case eExport.Staff:
                    ExportStaffData(ID, doc, oxml, majorflavour, minorFlavour);
                    break;
            }

            doc.WorkbookPart.Workbook.Save();
            doc.Close();

            Validate(filename);
        }
          
        /// <summary>
        /// Forwards to AddSheet without a row height.
        /// </summary>
        private static void ExportData<T>(string sheetname, string titleStyle, string style, List<T> data, List<ColumnDef> columns, SpreadsheetDocument doc, OpenXmlHelper oxml) where T : new()
        {
            T row = new T();
            AddSheet(oxml, doc, data, columns, sheetname, titleStyle, style);
        }

        /*************************************************************************************************************************************************************************
    * Contact Exports
    *************************************************************************************************************************************************************************/

        private static void ExportCompanyContact(int contactID, SpreadsheetDocument doc, OpenXmlHelper oxml, Core.eMajorFlavour majorflavour, Core.eMinorFlavour minorFlavour)
        {
            // get all contact subsidiary data
            List<Garrora.Data.TCall> calls = Data.TCall.GetList(@"select * FROM [Call] WHERE [ContactID]=" + contactID.ToString());
            // Sheets are added in this order: Call History, Addresses, Contact Items. Only calls
            // whose CallType is Call reach the Call History sheet, newest first. The TCall
            // instance serves only as the target of the GetPropertyName lambdas. Each sheet's
            // "Deleted" column shows "Yes" for archived or deleted records and is blank otherwise.
            using (Garrora.Data.TCall call = new Garrora.Data.TCall())
            {
                AddSheet(oxml, doc, calls.FindAll(o => o.CallType == Garrora.Data.TCall.eCallType.Call).OrderByDescending(o => o.CallDateAndTime),
                        new List<ColumnDef>()
                        {
                            new ColumnDef(GetPropertyName(() => call.ContactDisplayName),"Contact",20),
                            new ColumnDef(GetPropertyName(() => call.CallDateAndTime),"Date/Time",20),
                            new ColumnDef(GetPropertyName(() => call.CreatedByUserName),"Created By",20),
                            new ColumnDef(GetPropertyName(() => call.Notes_PlainText),"Notes",20),
                            new ColumnDef((o) => ((Garrora.Data.TBase)o).ArchivedOrDeleted ? "Yes": "","Deleted",20)
                        }
                    , "Call History", "Title", "Border");
            }

            // Loads addresses tied to this contact through ForeignTable set to the contact table
            // name. The sheet lists the most recently added address first.
            List<Garrora.Data.TAddress> addresses = Data.TAddress.GetListSQL(@"select * from address where ForeignID = " + contactID.ToString() + " and ForeignTable = '" + Garrora.Data.TContact.DatabaseTableName + "' ");
            using (Garrora.Data.TAddress address = new Garrora.Data.TAddress())
            {
                AddSheet(oxml, doc, addresses.OrderByDescending(o => o.DateAdded),
                    new List<ColumnDef>()
                    {
                            new ColumnDef(GetPropertyName(() => address.Description),"Description",20),
                            new ColumnDef(GetPropertyName(() => address.Line1),"Line 1",20),
                            new ColumnDef(GetPropertyName(() => address.Line2),"Line 2",20),
                            new ColumnDef(GetPropertyName(() => address.Line3),"Line 3",20),
                            new ColumnDef(GetPropertyName(() => address.Town),"Town/City",20),
                            new ColumnDef(GetPropertyName(() => address.County),"County",20),
                            new ColumnDef(GetPropertyName(() => address.Postcode),"Postcode",20),
                            new ColumnDef(GetPropertyName(() => address.CountryCode),"Country",20),
                            new ColumnDef((o) => ((Garrora.Data.TBase)o).ArchivedOrDeleted ? "Yes": "","Deleted",20)
                    }
                    , "Addresses", "Title", "Border");
            }

            // Loads contact items whose foreign table is [Contact] and whose foreign ID is this
            // contact. The sheet lists them from highest ID to lowest.
            List<Data.TContactItem> contactItems = Data.TBase.GetList<Garrora.Data.TContactItem>(@"select * from contactitem where foreigntable='[Contact]' AND foreignID=" + contactID.ToString());
            using (Garrora.Data.TContactItem ci = new Garrora.Data.TContactItem())
            {
                AddSheet(oxml, doc, contactItems.OrderByDescending(o => o.ID), new List<ColumnDef>()
                {
                    new ColumnDef(GetPropertyName(() => ci.ContactType),"Type",20),
                    new ColumnDef(GetPropertyName(() => ci.Value),"Value",20),
                    new ColumnDef(GetPropertyName(() => ci.Value2),"Value 2",20),
                    new ColumnDef((o) => ((Garrora.Data.TBase)o).ArchivedOrDeleted ? "Yes": "", "Deleted",20)
                }
                , "Contact Items", "Title", "Border");
            }
        }

        /*************************************************************************************************************************************************************************
    * Staff Exports
    *************************************************************************************************************************************************************************/

        private static void ExportStaffData(int contactID, SpreadsheetDocument doc, OpenXmlHelper oxml, Core.eMajorFlavour majorflavour, Core.eMinorFlavour minorFlavour)
        {
            // Sheets are added in this order: Records (JOB minor flavour only), Addresses, Contact
            // Items, Notes, Absenteeism, Holidays. contactID is the staff member's contact record
            // ID.
            if (minorFlavour == Core.eMinorFlavour.JOB)
            {
                // Staff records for this contact, shown newest RecordDate first.
                List<Garrora.Data.TStaffRecord> records = Garrora.Data.TStaffRecord.GetList(contactID);
                using (Garrora.Data.TStaffRecord record = new Garrora.Data.TStaffRecord())
                {
                    AddSheet(oxml, doc, records.OrderByDescending(o => o.RecordDate), new List<ColumnDef>()
                        {
                            new ColumnDef(GetPropertyName(() => record.RecordTypeString),"Type",20),
                            new ColumnDef(GetPropertyName(() => record.RecordDate),"Date",20),
                            new ColumnDef(GetPropertyName(() => record.Notes_PlainText),"Notes",20),
                            new ColumnDef((o) => ((Garrora.Data.TBase)o).ArchivedOrDeleted ? "Yes": "","Deleted",20)
                        }
                        , "Records", "Title", "Border");
                }
            }

            // Loads and sorts addresses the same way as the company contact export.
            List<Garrora.Data.TAddress> addresses = Data.TAddress.GetListSQL(@"select * from address where ForeignID = " + contactID.ToString() + " and ForeignTable = '" + Garrora.Data.TContact.DatabaseTableName + "' ");
            using (Garrora.Data.TAddress address = new Garrora.Data.TAddress())
            {
                AddSheet(oxml, doc, addresses.OrderByDescending(o => o.DateAdded),
                    new List<ColumnDef>()
                    {
                            new ColumnDef(GetPropertyName(() => address.Description),"Description",20),
                            new ColumnDef(GetPropertyName(() => address.Line1),"Line 1",20),
                            new ColumnDef(GetPropertyName(() => address.Line2),"Line 2",20),
                            new ColumnDef(GetPropertyName(() => address.Line3),"Line 3",20),
                            new ColumnDef(GetPropertyName(() => address.Town),"Town/City",20),
                            new ColumnDef(GetPropertyName(() => address.County),"County",20),
                            new ColumnDef(GetPropertyName(() => address.Postcode),"Postcode",20),
                            new ColumnDef(GetPropertyName(() => address.CountryCode),"Country",20),
                            new ColumnDef((o) => ((Garrora.Data.TBase)o).ArchivedOrDeleted ? "Yes": "","Deleted",20)
                    }
                    , "Addresses", "Title", "Border");
            }

            // Loads contact items with the same query shape as the company contact export, highest
            // ID first.
            List<Data.TContactItem> contactItems = Garrora.Data.TBase.GetList<Garrora.Data.TContactItem>(@"select * from contactitem where foreigntable='[Contact]' AND foreignID=" + contactID.ToString());
            using (Garrora.Data.TContactItem ci = new Garrora.Data.TContactItem())
            {
                AddSheet(oxml, doc, contactItems.OrderByDescending(o => o.ID), new List<ColumnDef>()
                {
                    new ColumnDef(GetPropertyName(() => ci.ContactType),"Type",20),
                    new ColumnDef(GetPropertyName(() => ci.Value),"Value",20),
                    new ColumnDef(GetPropertyName(() => ci.Value2),"Value 2",20),
                    new ColumnDef((o) => ((Garrora.Data.TBase)o).ArchivedOrDeleted ? "Yes": "", "Deleted",20)
                }
                , "Contact Items", "Title", "Border");
            }

            // Only RecordNotFoundException is caught. Any other failure while loading the contact
            // leaves the try and stops the remaining sheets.
            try
            {
                // The contact is read with the Any_USE_WITH_CARE option. If it is not found, the
                // catch below skips the Notes sheet and the later sheets are still added.
                Garrora.Data.TContact contact = new Garrora.Data.TContact(contactID, Garrora.Data.TBase.eReadOptions.Any_USE_WITH_CARE);
                // notes are a seperate object
                List<Garrora.Data.TContact> staffnotescol = new List<Garrora.Data.TContact>() { contact };
                // Wrapping the contact in a one-item list gives a Notes sheet with a single data
                // row. The 200-wide column, 400 row height and BorderWrapText style leave room for
                // long wrapped notes.
                AddSheet(oxml, doc, staffnotescol,
                    new List<ColumnDef>()
                    {
                            new ColumnDef(GetPropertyName(() => contact.Notes_PlainText),"Notes",200),
                            new ColumnDef((o) => ((Garrora.Data.TBase)o).ArchivedOrDeleted ? "Yes": "", "Deleted",20)
                    }
                    , "Notes", "Title", "BorderWrapText", 400);
            }
            catch (Core.Exceptions.RecordNotFoundException)
            {
                //no note
            }

            // Absence entries for this contact, newest AbsentDate first.
            List<Garrora.Data.TStaffAbsent> absents = Garrora.Data.TStaffAbsent.GetList(contactID);
            using (Garrora.Data.TStaffAbsent absent = new Garrora.Data.TStaffAbsent())
            {
                AddSheet(oxml, doc, absents.OrderByDescending(o => o.AbsentDate),
                    new List<ColumnDef>()
                    {
                            new ColumnDef(GetPropertyName(() => absent.AbsentDate),"Date",20),
                            new ColumnDef(GetPropertyName(() => absent.AbsentDurationFormatted),"Duration",20),
                            new ColumnDef(GetPropertyName(() => absent.AbsentType),"Type",20),
                            new ColumnDef((o) => ((Garrora.Data.TBase)o).ArchivedOrDeleted ? "Yes": "","Deleted",20)
                    }
                    , "Absenteeism", "Title", "Border");
            }

            // Holiday entries for this contact, newest VacationDate first.
            List<Garrora.Data.TStaffVacation> holidays = Garrora.Data.TStaffVacation.GetList(contactID);
            using (Garrora.Data.TStaffVacation holiday = new Garrora.Data.TStaffVacation())
            {
                AddSheet(oxml, doc, holidays.OrderByDescending(o => o.VacationDate),
                    new List<ColumnDef>()
                    {
                            new ColumnDef(GetPropertyName(() => holiday.VacationDate),"Date",20),
                            new ColumnDef(GetPropertyName(() => holiday.VacationDurationFormatted),"Duration",20),
                            new ColumnDef((o) => ((Garrora.Data.TBase)o).ArchivedOrDeleted ? "Yes": "","Deleted",20)
                    }
                    , "Holidays", "Title", "Border");
            }
        }

        /*************************************************************************************************************************************************************************
    * Company Exports
    *************************************************************************************************************************************************************************/

        private static void ExportCompany(int companyID, SpreadsheetDocument doc, OpenXmlHelper oxml, Core.eMajorFlavour majorflavour, Core.eMinorFlavour minorFlavour)
        {
            // A companyID of zero or less adds no sheets, and Export still saves an empty
            // workbook. Otherwise sheets are added in this order: Call History (JOB only),
            // Addresses, Contacts, then for JOB only Invoices, Credits, Tech Incidents, Sales
            // Enquiries and General Incidents.
            if (companyID > 0)
            {
                // get all company subsidart data
                if (minorFlavour == Core.eMinorFlavour.JOB)
                {
                    // Calls are matched on CompanyID here, then filtered to the Call type and
                    // sorted newest first, as in the contact export.
                    List<Garrora.Data.TCall> calls = Data.TCall.GetList(@"select * FROM [Call] WHERE [CompanyID]=" + companyID.ToString());
                    using (Garrora.Data.TCall call = new Garrora.Data.TCall())
                    {
                        AddSheet(oxml, doc, calls.FindAll(o => o.CallType == Garrora.Data.TCall.eCallType.Call).OrderByDescending(o => o.CallDateAndTime),
                            new List<ColumnDef>()
                            {
                                new ColumnDef(GetPropertyName(() => call.ContactDisplayName),"Contact",20),
                                new ColumnDef(GetPropertyName(() => call.CallDateAndTime),"Date/Time",20),
                                new ColumnDef(GetPropertyName(() => call.CreatedByUserName),"Created By",20),
                                new ColumnDef(GetPropertyName(() => call.Notes_PlainText),"Notes",20),
                                new ColumnDef((o) => ((Garrora.Data.TBase)o).ArchivedOrDeleted ? "Yes": "","Deleted",20)
                            }
                    , "Call History", "Title", "Border");
                    }
                }

                // Company addresses are those whose ForeignTable is [Company]. The list is also
                // reused below to find the linked contacts.
                List<Garrora.Data.TAddress> addresses = Garrora.Data.TAddress.GetListSQL(Data.Sql.Format(@"select * from address where ForeignID = " + companyID.ToString() + " and ForeignTable = '[Company]'"));
                using (Garrora.Data.TAddress address = new Garrora.Data.TAddress())
                {
                    // Sorted by ID, highest first. SanitiseWorksheetName turns "Addresses -/[*
                    // Sites" into "Addresses - Sites".
                    AddSheet(oxml, doc, addresses.OrderByDescending(o => o.ID),
                        new List<ColumnDef>()
                        {
                            new ColumnDef(GetPropertyName(() => address.Description),"Description",20),
                            new ColumnDef(GetPropertyName(() => address.Line1),"Line 1",20),
                            new ColumnDef(GetPropertyName(() => address.Line2),"Line 2",20),
                            new ColumnDef(GetPropertyName(() => address.Line3),"Line 3",20),
                            new ColumnDef(GetPropertyName(() => address.Town),"Town/City",20),
                            new ColumnDef(GetPropertyName(() => address.County),"County",20),
                            new ColumnDef(GetPropertyName(() => address.Postcode),"Postcode",20),
                            new ColumnDef(GetPropertyName(() => address.CountryCode),"Country",20),
                            new ColumnDef((o) => ((Garrora.Data.TBase)o).ArchivedOrDeleted ? "Yes": "","Deleted",20)
                        }
                    , "Addresses -/[* Sites", "Title", "Border");
                }
                
                // Contacts are collected through contact links whose AddressGrouping equals each
                // address's Grouping, with one query per address. Every link adds its own entry,
                // so a contact reached through two links appears twice.
                List<Data.TContact> contacts = new List<Data.TContact>();
                foreach (Garrora.Data.TAddress ad in addresses)
                {
                    List<Garrora.Data.TContactLink> links = Garrora.Data.TContactLink.GetListSQL(Garrora.Data.Sql.Format("select * from {0} where {0}.[AddressGrouping]={1}", Garrora.Data.TContactLink.DatabaseTableName, ad.Grouping));
                    foreach (Garrora.Data.TContactLink cl in links)
                    {
                        // Links with a ContactID of zero or less are skipped. A contact that
                        // cannot be read is skipped by the catch below, and collection continues.
                        if (cl.ContactID > 0)
                        {
                            try
                            {
                                contacts.Add(new Data.TContact(cl.ContactID, Garrora.Data.TBase.eReadOptions.Any_USE_WITH_CARE));
                            }
                            catch (Core.Exceptions.RecordNotFoundException)
                            {
                                //jsut doesnt exist
                            }
                        }
                    }
                }
                // The Contacts sheet lists each collected contact's full name and deleted flag,
                // highest ID first.
                using (Data.TContact contact = new Data.TContact())
                {
                    AddSheet(oxml, doc, contacts.OrderByDescending(o => o.ID),
                    new List<ColumnDef>()
                    {
                        new ColumnDef(GetPropertyName(() => contact.FullName),"Name",20),
                        new ColumnDef((o) => ((Garrora.Data.TBase)o).ArchivedOrDeleted ? "Yes": "","Deleted",20)
                    }
                    , "Contacts", "Title", "Border");
                }

                if (minorFlavour == Core.eMinorFlavour.JOB)
                {
                    // Only invoices read with the Active option are listed, newest InvoiceDate
                    // first. Unlike the other sheets, this one has no Deleted column.
                    List<Data.TInvoice> invoices = Garrora.Data.TInvoice.GetList(companyID, Garrora.Data.TBase.eReadOptions.Active);
                    using (Garrora.Data.TInvoice inv = new Garrora.Data.TInvoice())
                    {
                        AddSheet(oxml, doc, invoices.OrderByDescending(o => o.InvoiceDate),
                            new List<ColumnDef>()
                            {
                                new ColumnDef(GetPropertyName(() => inv.InvoiceNumber),"Invoice No",20),
                                new ColumnDef(GetPropertyName(() =>  inv.InvoiceDate),"Invoice Date",20),
                                new ColumnDef(GetPropertyName(() =>  inv.InvoiceCategoryText),"Category",20),
                                new ColumnDef(GetPropertyName(() =>  inv.TotalNettStoredFormatted),"Total",20),
                                new ColumnDef(GetPropertyName(() =>  inv.TotalTaxStoredFormatted),"Tax",20),
                                new ColumnDef(GetPropertyName(() =>  inv.TotalGrossStoredFormatted),"Gross",20)
                            }
                        , "Invoices", "Title", "Border");
                    }
                }

                if (minorFlavour == Core.eMinorFlavour.JOB)
                {
                    // Credits use the Active option too, newest CreditDate first, with the same
                    // money columns as the invoices.
                    List<Data.TCredit> credits = Garrora.Data.TCredit.GetList(companyID, Garrora.Data.TBase.eReadOptions.Active);
                    using (Garrora.Data.TCredit credit = new Garrora.Data.TCredit())
                    {
                        AddSheet(oxml, doc, credits.OrderByDescending(o => o.CreditDate),
                            new List<ColumnDef>()
                            {
                                new ColumnDef(GetPropertyName(() =>  credit.CreditNumber),"Credit No",20),
                                new ColumnDef(GetPropertyName(() =>  credit.CreditDate),"Credit Date",20),
                                new ColumnDef(GetPropertyName(() =>  credit.InvoiceCategoryText),"Category",20),
                                new ColumnDef(GetPropertyName(() =>  credit.TotalNettStoredFormatted),"Total",20),
                                new ColumnDef(GetPropertyName(() =>  credit.TotalTaxStoredFormatted),"Tax",20),
                                new ColumnDef(GetPropertyName(() =>  credit.TotalGrossStoredFormatted),"Gross",20)
                            }
                        , "Credits", "Title", "Border");
                    }
                }

                if (minorFlavour == Core.eMinorFlavour.JOB)
                {
                    // Tech incidents for the company, newest DateCreated first. This sheet adds
                    // type, fault code, closing and description columns that the two incident
                    // sheets below leave out.
                    List<Data.TIncidentItem> incidents = Data.TIncidentItem.GetList(Data.TIncidentItem.eIncidentType.Tech, companyID);
                    using (Garrora.Data.TIncidentItem incident = new Garrora.Data.TIncidentItem())
                    {
                        AddSheet(oxml, doc, incidents.OrderByDescending(o => o.DateCreated),
                            new List<ColumnDef>()
                            {
                                new ColumnDef(GetPropertyName(() => incident.IncidentNo),"Type",20),
                                new ColumnDef(GetPropertyName(() => incident.TypeClassificationString),"Type",20),
                                new ColumnDef(GetPropertyName(() => incident.StatusClassificationString),"Status",20),
                                new ColumnDef(GetPropertyName(() => incident.FaultCodeString),"Fault Code",20),
                                new ColumnDef(GetPropertyName(() => incident.CreatedDate),"Created",20),
                                new ColumnDef(GetPropertyName(() => incident.ClosedDate),"Closed",20),
                                new ColumnDef(GetPropertyName(() => incident.CloseInfo),"Closed Info",20),
                                new ColumnDef(GetPropertyName(() => incident.ContactName),"Contact",20),
                                new ColumnDef(GetPropertyName(() => incident.ContactTelephone),"Contact Tel",20),
                                new ColumnDef(GetPropertyName(() => incident.Description_PlainText),"Description",20),
                                new ColumnDef(GetPropertyName(() => incident.ResponsibleContactString),"Assigned User",20)
                            }
                        , "Tech Incidents", "Title", "Border");
                    }
                }


                if (minorFlavour == Core.eMinorFlavour.JOB)
                {
                    // Sales incidents for the company, using the shorter incident column set and
                    // newest DateCreated first.
                    List<Data.TIncidentItem> incidents = Data.TIncidentItem.GetList(Data.TIncidentItem.eIncidentType.Sales, companyID);
                    using (Garrora.Data.TIncidentItem incident = new Garrora.Data.TIncidentItem())
                    {
                        AddSheet(oxml, doc, incidents.OrderByDescending(o => o.DateCreated),
                            new List<ColumnDef>()
                            {
                                new ColumnDef(GetPropertyName(() => incident.IncidentNo),"Type",20),
                                new ColumnDef(GetPropertyName(() => incident.StatusClassificationString),"Status",20),
                                new ColumnDef(GetPropertyName(() => incident.CreatedDate),"Created",20),
                                new ColumnDef(GetPropertyName(() => incident.ContactName),"Contact",20),
                                new ColumnDef(GetPropertyName(() => incident.ContactTelephone),"Contact Tel",20),
                                new ColumnDef(GetPropertyName(() => incident.Description_PlainText),"Description",20),
                                new ColumnDef(GetPropertyName(() => incident.ResponsibleContactString),"Assigned User",20)
                            }
                        , "Sales Enquiries", "Title", "Border");
                    }
                }


                if (minorFlavour == Core.eMinorFlavour.JOB)
                {
                    // General incidents for the company, using the same column set and order as
                    // the sales sheet.
                    List<Data.TIncidentItem> incidents = Data.TIncidentItem.GetList(Data.TIncidentItem.eIncidentType.General, companyID);
                    using (Garrora.Data.TIncidentItem incident = new Garrora.Data.TIncidentItem())
                    {
                        AddSheet(oxml, doc, incidents.OrderByDescending(o => o.DateCreated),
                            new List<ColumnDef>()
                            {
                                new ColumnDef(GetPropertyName(() => incident.IncidentNo),"Type",20),
                                new ColumnDef(GetPropertyName(() => incident.StatusClassificationString),"Status",20),
                                new ColumnDef(GetPropertyName(() => incident.CreatedDate),"Created",20),
                                new ColumnDef(GetPropertyName(() => incident.ContactName),"Contact",20),
                                new ColumnDef(GetPropertyName(() => incident.ContactTelephone),"Contact Tel",20),
                                new ColumnDef(GetPropertyName(() => incident.Description_PlainText),"Description",20),
                                new ColumnDef(GetPropertyName(() => incident.ResponsibleContactString),"Assigned User",20)
                            }
                        , "General Incidents", "Title", "Border");
                    }
                }
            }
        }
    }
}
