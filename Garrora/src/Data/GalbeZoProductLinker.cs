/*
 * Maps one database row that links a product ID to an icon and a pair of major and minor flavour
 * enums, and loads and saves it through the TBase persistence hooks. LoadDataSpecific fills the
 * backing fields straight from a reader, while every public setter goes through
 * propertyChangeChecks and afterPropertyChanged. UpdateSpecific hands the current values back to
 * DoUpdate as named columns. The flavours are stored as their enum names and parsed back ignoring
 * case, and the icon is kept as raw bytes with an Image view converted on each access.
 * GarroraProduct loads the linked TProduct on demand and caches it behind a public flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Garrora.Data
{
    /// <summary>
    /// The table name and friendly name both come from TConst.ObjectMetadata for this type, and the
    /// overridden Get* properties below expose them to TBase.
    /// </summary>
    public class GalbeZoProductLinker : TBase
    {
        #region Private Properties
        private int? _GarroraProductID;
        private byte[] _ProductIcon;
        private Core.eMajorFlavour _ApplicationMajor;
        private Core.eMinorFlavour _ApplicationMinor;

        /// <summary>
        /// Holds the TProduct loaded by the GarroraProduct getter or assigned through its setter,
        /// while GarroraProductID remains the persisted value.
        /// </summary>
        private TProduct _GarroraProduct;
        #endregion Private Properties

        #region Cache Variables
        /// <summary>
        /// Once true, GarroraProduct returns the cached value and does not read the database
        /// again.
        /// </summary>
        [GarroraCacheFlag]
        public bool GarroraProduct_CACHED;
        #endregion Cache Variables

        #region Parents
        protected override string GetObjectFriendlyName
        {
            get
            {
                return FriendlyName;
            }
        }
        protected override string GetDatabaseTableName
        {
            get
            {
                return DatabaseTableName;
            }
        }
        #endregion Parents
        #region Constructors
        /// <summary>
        /// Passing -1 makes the constructor below skip ReadDatabase, which yields an unsaved
        /// object.
        /// </summary>
        public GalbeZoProductLinker() : this(-1, eReadOptions.none) { }
        public GalbeZoProductLinker(int ItemID, eReadOptions opt) : base(ItemID, opt)
        {
            // _keepHistory is cleared before ReadDatabase runs, so it is already false during the
            // load.
            _keepHistory = false;
            // Only positive IDs hit the database; 0 and negatives leave every field at its
            // default.
            if (ItemID > 0) ReadDatabase();
        }
        #endregion Constructors

        #region Public Properties
        public int? GarroraProductID
        {
            get { return _GarroraProductID; }
            set
            {
                // propertyChangeChecks decides whether the new value is stored. When it is,
                // afterPropertyChanged receives the accessor's own method name, which for this
                // setter is set_GarroraProductID. The other setters in this class follow the same
                // pattern.
                const string me = propertyPrefix + "GarroraProductID"; if (propertyChangeChecks(this, _GarroraProductID, value, me)) { _GarroraProductID = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); }
            }
        }

        public byte[] ProductIcon
        {
            get { return _ProductIcon; }
            set
            {
                const string me = propertyPrefix + "ProductIcon"; if (propertyChangeChecks(this, _ProductIcon, value, me)) { _ProductIcon = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); }
            }
        }
        /// <summary>
        /// Converts between the stored ProductIcon bytes and a System.Drawing Image. Each get
        /// decodes a new Image, so callers receive a separate object every time.
        /// </summary>
        public Image ProductIconImage
        {
            get
            {
                Image image = null;
                // Missing icon bytes give a null image rather than an exception.
                if (ProductIcon == null)
                    return image;
                // The stream stays open for the image's lifetime, as Image.FromStream requires.
                var stream = new MemoryStream(ProductIcon);
                image = Image.FromStream(stream);
                return image;
            }
            set
            {
                Byte[] imageData = null;
                if (value != null)
                {
                    using (var stream = new MemoryStream())
                    {
                        // Saves in the image's own RawFormat, so the stored bytes keep the format
                        // the image was loaded from; a format with no encoder is saved as PNG.
                        var format = Array.Exists(ImageCodecInfo.GetImageEncoders(), c => c.FormatID == value.RawFormat.Guid) ? value.RawFormat : ImageFormat.Png;
                        value.Save(stream, format);
                        imageData = stream.ToArray();
                    }
                    // Assigning through ProductIcon instead of the field runs the change checks
                    // and notification for the byte array.
                    ProductIcon = imageData;
                }
                else
                {
                    // A null image clears the stored bytes through the same property path.
                    ProductIcon = null;
                }
            }
        }

        public Core.eMajorFlavour ApplicationMajor
        {
            get { return _ApplicationMajor; }
            set
            {
                // The enum value is held in memory; UpdateSpecific writes it as its name, and
                // LoadDataSpecific parses that name back.
                const string me = propertyPrefix + "ApplicationMajor"; if (propertyChangeChecks(this, _ApplicationMajor, value, me)) { _ApplicationMajor = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); }
            }
        }
        public Core.eMinorFlavour ApplicationMinor
        {
            get { return _ApplicationMinor; }
            set
            {
                const string me = propertyPrefix + "ApplicationMinor"; if (propertyChangeChecks(this, _ApplicationMinor, value, me)) { _ApplicationMinor = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); }
            }
        }

        /// <summary>
        /// Lazy accessor for the linked product record.
        /// </summary>
        public TProduct GarroraProduct
        {
            get
            {
                // Once the flag is set, the cached object is returned even if GarroraProductID has
                // changed since then.
                if (GarroraProduct_CACHED) return _GarroraProduct;
                // A null, zero or negative ID loads nothing and leaves the flag false, so the
                // getter returns whatever _GarroraProduct already holds, which is null for a fresh
                // object.
                if (GarroraProductID.HasValue && GarroraProductID > 0)
                {
                    // Reads the product with eReadOptions.Active. For example, GarroraProductID 42
                    // constructs TProduct(42, Active) once and then caches it.
                    _GarroraProduct = new TProduct(GarroraProductID.Value, eReadOptions.Active);
                    GarroraProduct_CACHED = true;
                }
                return _GarroraProduct;
            }
            set
            {
                // A null value, or a product whose ID already matches, is ignored. Otherwise
                // setting GarroraProductID runs its own change checks and notification, and then a
                // second notification is raised for this property. The cache flag is not touched
                // here, so while the flag is still false the next get replaces the assigned object
                // by reading a TProduct from the ID.
                if (value != null && value.ID != GarroraProductID) { _GarroraProduct = value; GarroraProductID = value.ID; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); }
            }
        }
        #endregion Public Properties
        #region Class Methods
        public static List<GalbeZoProductLinker> GetList()
        {
            // Selects every row of this type's table, with the table name substituted by
            // Sql.Format, and lets the generic base GetList build one object per row.
            return GetList<GalbeZoProductLinker>(Sql.Format("Select * From {0} where 1=1 {!dad}", DatabaseTableName));
        }


        #endregion Class Methods

        #region Static Methods
        public static int? GetProductLinkerIDFromMinorVersion(Core.eMinorFlavour minorFlavour)
        {
            // Returns the ID of the first row whose ApplicationMinor text matches the given
            // flavour; UpdateSpecific fills that same column with ApplicationMinor.ToString(). The
            // result is an int?, so callers must handle the case where no value comes back.
            return Data.Sql.ExecuteGetFirstValue(Sql.Format("Select ID From {0} where ApplicationMinor = '{1}' {!dad}", DatabaseTableName, minorFlavour));
        }
        #endregion Static Methods
        #region Database Methods
        protected override eDeleteMethod DeleteMethod()
        {
            // Deletion is reported to TBase as archiving.
            return eDeleteMethod.Archive;
        }

        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                _GarroraProductID = AssignValue(_GarroraProductID, dr["GarroraProductID"]);
                _ProductIcon = AssignValue(_ProductIcon, dr["ProductIcon"]);


                var applicationMajor = "";
                // The flavour columns hold text, so the value is read into a string first and then
                // parsed by member name, ignoring case.
                applicationMajor = AssignValue(applicationMajor, dr["ApplicationMajor"]);
                try
                {
                    _ApplicationMajor = (Core.eMajorFlavour)Enum.Parse(typeof(Core.eMajorFlavour), applicationMajor, true);
                }
                catch (ArgumentNullException)
                {
                    // If Enum.Parse throws ArgumentNullException, the flavour falls back to the
                    // enum's default value instead of aborting the load.
                    _ApplicationMajor = default(Core.eMajorFlavour);
                }
                // The same local string is reused to hold the ApplicationMinor column before it is
                // parsed as eMinorFlavour.
                applicationMajor = AssignValue(applicationMajor, dr["ApplicationMinor"]);
                try
                {
                    _ApplicationMinor = (Core.eMinorFlavour)Enum.Parse(typeof(Core.eMinorFlavour), applicationMajor, true);
                }
                catch (ArgumentNullException)
                {
                    _ApplicationMinor = default(Core.eMinorFlavour);
                }
            }
            catch (IndexOutOfRangeException ex)
            {
                // A missing column makes the reader indexer throw IndexOutOfRangeException. Fields
                // assigned before that column keep their new values, later fields keep their
                // previous ones, and the error is reported through MissingColumnError.
                MissingColumnError(GalbeZoProductLinker.DatabaseTableName, ex.Message);
            }

        }
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList arrayList = new ArrayList();
            // The version number is copied into a local so DoUpdate can change it by reference; it
            // is written back afterwards.
            int iVersionNumber = VersionNumber;

            arrayList.Add(new columnInfo("GarroraProductID", GarroraProductID));
            arrayList.Add(new columnInfo("ProductIcon", ProductIcon));
            // Enums are stored by name, which matches the case-insensitive Enum.Parse in
            // LoadDataSpecific.
            arrayList.Add(new columnInfo("ApplicationMajor", ApplicationMajor.ToString()));
            arrayList.Add(new columnInfo("ApplicationMinor", ApplicationMinor.ToString()));


            // There is no SomethingChanged check here, so every column is sent on each save.
            // DoUpdate's return value becomes ID, and its updated version number becomes
            // VersionNumber.
            ID = DoUpdate(arrayList, ref iVersionNumber, isDraft);
            VersionNumber = iVersionNumber;
        }

        /// <summary>
        /// Resolved from TConst.ObjectMetadata when the class is first initialized. These fields
        /// are used by the Get* overrides, the queries and MissingColumnError.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(GalbeZoProductLinker)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(GalbeZoProductLinker)].FriendlyName;
        #endregion Database Methods
    }
}
