/*
 * Lists the sheets of an Excel workbook through OLE DB so each can be imported. The constructor
 * sets the header flag, builds a connection string whose provider follows the file extension and
 * whose HDR value follows that flag, and then, only if the file exists, opens a connection to list
 * the sheets. Each sheet becomes a worksheet object that shares the same connection string. A
 * later change to the header flag reaches the string only after BuildConnectionString runs again.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data;
using System.IO;

namespace Garrora.Import
{

    public class TExcelImport : TImportBase
    {
        private const string ACE_CONNECTION_STRING = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source={0};Extended Properties=\"Excel 12.0;HDR={1};IMEX=0\"";
        private const string JET_CONNECTION_STRING = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};Extended Properties=\"Excel 8.0;HDR={1};IMEX=0\"";

        private List<TExcelWorksheet> _WorksheetNames;
        private string _ConnectionStringHDR;

        public List<TExcelWorksheet> WorksheetNames
        {
            get { return _WorksheetNames; }
            set { _WorksheetNames = value; }
        }

        /// <summary>
        /// The setter stores "Yes" or "No" for the HDR placeholder, which is read only when the
        /// connection string is built.
        /// </summary>
        public new Boolean FirstRowIsHeader
        {
            get { return _FirstRowIsHeader; }
            set {
                _FirstRowIsHeader = value;
                if (value)
                {
                    _ConnectionStringHDR = "Yes";
                }
                else
                {
                    _ConnectionStringHDR = "No";
                }
            }
        }

        private bool _FirstRowIsHeader = true;
        public TExcelImport(string excelFilename) : this(excelFilename, false)
        {
        }

        public TExcelImport(string excelFilename, Boolean headerInForstRow) : base(excelFilename)
        {
            ImportType = eImportType.Excel;
            // This must come before BuildConnectionString, since the HDR slot is filled from the
            // field this setter writes.
            FirstRowIsHeader = headerInForstRow;
            BuildConnectionString();

            if (System.IO.File.Exists(excelFilename))
            {
                PrepareTables();
            }
        }
 

        private void PrepareTables()
        {
            string sheetName;
            _WorksheetNames = new List<TExcelWorksheet>();
            //set the connectionstring
            using (OleDbConnection excelConn = new OleDbConnection(ConnectionString))
            {
                // Opening can throw if the chosen OLE DB provider is not installed.
                excelConn.Open();

                //Get the list of sheets
                DataTable excelSheetList = excelConn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });

                foreach (DataRow sheetRow in excelSheetList.Rows)
                {
                    sheetName = sheetRow["TABLE_NAME"].ToString();

                    // Tables whose names end in "_" are left out of the list.
                    if (!sheetName.EndsWith("_"))
                    {
                        _WorksheetNames.Add(new TExcelWorksheet(sheetName,ConnectionString));
                    }
                }
            }
        }

        public override void BuildConnectionString()
        {
            //Build the correct conection string based on the file extension
            if (ImportFilename.Substring(ImportFilename.LastIndexOf('.')).ToLower() == ".xlsx")
            {
                ConnectionString = string.Format(ACE_CONNECTION_STRING, ImportFilename, _ConnectionStringHDR);
            }
            else
            {
                ConnectionString = string.Format(JET_CONNECTION_STRING, ImportFilename, _ConnectionStringHDR);
            }
            base.BuildConnectionString();
        }
    }
}
