/*
 * Holds a read-only description of a document or folder attached to a record in another table,
 * filled from a database reader for reporting and search. The base class passes LoadDataSpecific
 * the columns it does not handle itself, and each known column name is copied into the matching
 * property. BuildResultSpecific reads the related user into Owner. The remaining properties are
 * computed from the loaded fields, and their XPropertyDependency attributes name the fields each
 * one relies on. The icon is computed once and then reused while IconBitmap_CACHED stays true.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Drawing;
using Garrora.Printing;
using Garrora.Search;
using Garrora.Data;

namespace Garrora.Data.X
{
    public class XDocument : XBase
    {
        #region Database Maintenance

        /// <summary>
        /// The table name comes from the metadata registered for TDocument, so both types read the
        /// same table.
        /// </summary>
        protected override string GetDatabaseTableName
        {
            get { return TConst.ObjectMetadata[typeof (TDocument)].DatabaseTable; }
        }

        public override TSearch GetSearchObject()
        {
            return new TDocumentSearch();
        }
        #endregion

        #region Data

        [XField("ForeignID")]
        public int ForeignID { get; private set; }

        [XField("ForeignGrouping")]
        public int ForeignGrouping { get; private set; }

        [XField("ForeignTable")]
        public string ForeignTable { get; private set; }

        [GarroraReportOptions(true, true, "Filename")]
        [XField("Filename")]
        public string Filename { get; private set; }

        [GarroraReportOptions(true, true, "Description")]
        [XField("Description")]
        public string Description { get; private set; }

        [XField("IsFolder")]
        [GarroraReportOptions(true, true, "Is Folder")]
        public bool IsFolder { get; private set; }

        [XField("IsDefault")]
        [GarroraReportOptions(true, true, "Default")]
        public bool IsDefault { get; private set; }

        [XField("FileLocation")]
        public string FileLocation { get; private set; }

        [XField("DocumentType")]
        public int DocumentType { get; private set; }

        [XPropertyDependency("DocumentType", new string[] {})]
        public string DocumentTypeString
        {
            get
            {
                try
                {
                    // Casting an int to an enum does not check that the value is defined, so an
                    // unknown code such as 99 comes back as the text "99" rather than a name.
                    TDocument.eDocumentType dt = (TDocument.eDocumentType) DocumentType;
                    return dt.ToString();
                }
                catch
                {
                }

                return null;
            }
        }

        [GarroraReportOptions(true, true, "Location")]
        [XPropertyDependency("this", new string[] {"FileLocation", "EmbeddedFileSize"})]
        public string FileLocationForDisplay
        {
            get
            {
                // A positive size means the content is stored in the database, so the path text is
                // replaced. A size of zero or less falls back to FileLocation.
                if (EmbeddedFileSize > 0)
                    return "(stored in database)";
                return FileLocation;
            }
        }

        [XField("EmbeddedFileSize")]
        public int EmbeddedFileSize { get; private set; }

        [XPropertyDependency("this", new string[] {"EmbeddedFileSize"})]
        public bool FileInDatabase
        {
            get { return EmbeddedFileSize > 0; }
        }

        [GarroraReportOptions(true, false, "Garrora Remote")]
        [XField("AvailableInRemote")]
        public bool AvailableInRemote { get; private set; }

        /// <summary>
        /// FileIsLink is the inverse of FileInDatabase, so it is true when EmbeddedFileSize is zero
        /// or less.
        /// </summary>
        [XPropertyDependency("this", new string[] {"FileInDatabase"})]
        public bool FileIsLink
        {
            get { return !FileInDatabase; }
        }

        /// <summary>
        /// The flag is public. Setting it back to false makes the next read of IconBitmap look the
        /// icon up again, for example after Filename or FileLocation changes.
        /// </summary>
        public bool IconBitmap_CACHED;
        Bitmap _IconBitmap;

        [XPropertyDependency("this", new string[] {"Filename", "FileLocation"})]
        public Bitmap IconBitmap
        {
            get
            {
                if (!IconBitmap_CACHED)
                {
                    _IconBitmap = null;
                    // Any exception leaves the bitmap null. The flag is still set below, so a
                    // failed lookup is cached as null and is not retried until the flag is
                    // cleared.
                    try
                    {
                        _IconBitmap = FileTypeAndIcon.RegisteredFileType.GetIconBitmap(Filename, FileLocation, false);
                    }
                    catch
                    {
                    }
                    IconBitmap_CACHED = true;
                }

                return _IconBitmap;
            }
        }


        /// <summary>
        /// The attribute links this property to User rows through ID and AddedUserID. The object
        /// itself is filled in by BuildResultSpecific.
        /// </summary>
        [XForeignKey("User", "ID", "AddedUserID")]
        public XUser Owner { get; private set; }

        [XPropertyDependency("Owner", new string[] {"DisplayName"})]
        [GarroraReportOptions(true, false, "Owner")]
        public string OwnerName
        {
            get
            {
                // An empty string, not null, is returned when no owner was loaded.
                if (Owner != null)
                    return Owner.DisplayName;
                else
                    return string.Empty;
            }
        }
        #endregion

        #region Managed Code

        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            // Reads the single related XUser for the "Owner" property at the given result path.
            ReadSingleton<XDocument, XUser>(path, stuff, "Owner", true);
        }

        /// <summary>
        /// Only the columns listed in nonXBaseFieldItems are read, and each is matched by name
        /// through the column's ordinal. Unknown names fall through the switch. Properties whose
        /// columns are absent keep their current values.
        /// </summary>
        protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (FieldItem item in nonXBaseFieldItems)
            {
                switch (item.FieldName)
                {
                case "ForeignID":
                    ForeignID = XAssignValue(ForeignID, dr[item.Ordinal]);
                    break;
                case "ForeignGrouping":
                    ForeignGrouping = XAssignValue(ForeignGrouping, dr[item.Ordinal]);
                    break;
                case "ForeignTable":
                    ForeignTable = XAssignValue(ForeignTable, dr[item.Ordinal]);
                    break;
                case "Filename":
                    Filename = XAssignValue(Filename, dr[item.Ordinal]);
                    break;
                case "Description":
                    Description = XAssignValue(Description, dr[item.Ordinal]);
                    break;
                case "IsFolder":
                    IsFolder = XAssignValue(IsFolder, dr[item.Ordinal]);
                    break;
                case "IsDefault":
                    IsDefault = XAssignValue(IsDefault, dr[item.Ordinal]);
                    break;
                case "FileLocation":
                    FileLocation = XAssignValue(FileLocation, dr[item.Ordinal]);
                    break;
                case "DocumentType":
                    DocumentType = XAssignValue(DocumentType, dr[item.Ordinal]);
                    break;
                case "EmbeddedFileSize":
                    EmbeddedFileSize = XAssignValue(EmbeddedFileSize, dr[item.Ordinal]);
                    break;
                case "AvailableInRemote":
                    AvailableInRemote = XAssignValue(AvailableInRemote, dr[item.Ordinal]);
                    break;
                }
            }
        }
        #endregion
    }
}
