/*
 * Holds one document row read through a DbDataReader. LoadData lets ModelBase read its own columns
 * first, then copies each named column into the matching property. Each call passes the property's
 * current value along with the column value, and the first argument fixes the type AssignValue
 * hands back.
 */
using System.Data.Common;


namespace Garrora.MSGraph.DBHelper
{
    public class DocumentModel : ModelBase
    {
        public int ForeignID { get; set; }
        public int ForeignGrouping { get; set; }
        public string ForeignTable { get; set; }
        public string Filename { get; set; }
        public string Description { get; set; }
        public int EmbeddedFileSize { get; set; }
        /// <summary>
        /// Raw bytes from the "Data" column; EmbeddedFileSize is read from its own column, so
        /// nothing here keeps the two in step.
        /// </summary>
        public byte[] Data { get; set; }
        public string FileLocation { get; set; }
        public bool IsDefault { get; set; }
        public bool IsFolder { get; set; }
        public bool AvailableInRemote { get; set; }
        public int Reads { get; set; }

        public override void LoadData(DbDataReader dr)
        {
            base.LoadData(dr);

            ForeignID = AssignValue(ForeignID, dr["ForeignID"]);
            ForeignTable = AssignValue(ForeignTable, dr["ForeignTable"]);
            // The column is spelled "FileName" while the property is Filename; the reader's column
            // name must match the query's alias.
            Filename = AssignValue(Filename, dr["FileName"]);
            FileLocation = AssignValue(FileLocation, dr["FileLocation"]);
            Description = AssignValue(Description, dr["Description"]);
            Data = AssignValue(Data, dr["Data"]);
            EmbeddedFileSize = AssignValue(EmbeddedFileSize, dr["EmbeddedFileSize"]);
            IsDefault = AssignValue(IsDefault, dr["IsDefault"]);
            IsFolder = AssignValue(IsFolder, dr["IsFolder"]);
            AvailableInRemote = AssignValue(AvailableInRemote, dr["AvailableInRemote"]);

            Reads = AssignValue(Reads, dr["Reads"]);
        }
    }
}
