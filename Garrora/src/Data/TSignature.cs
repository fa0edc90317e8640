/*
 * Models a stored signature: an image held as bytes, a name and date, a GPS position, and a link
 * to an owning row through ForeignTable and ForeignID. Its properties go through the base class's
 * change checks, and UpdateSpecific and LoadDataSpecific map them to and from the database.
 * Base64Representation takes image data in. On the way in it decodes the image, crops it with
 * PrepareImage and stores it as PNG. SignatureImage and the two watermark properties each decode a
 * fresh Bitmap from the stored bytes, so the stored data is never changed by reading them. The
 * static methods build SQL for the table and turn reader rows into instances, either in full,
 * through LoadData, or as light rows through GetListConversion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using Garrora.Interfaces;

namespace Garrora.Data
{
    /// <summary>
    /// Serialized with DataContract rules, so only members marked DataMember travel; IsSendToAll,
    /// SignatureImage and the two watermark properties are left out.
    /// </summary>
    [DataContract()]
    public class TSignature : TBase, IIsSyncable
    {
        /// <summary>
        /// The instance name and table overrides return the static values read from
        /// TConst.ObjectMetadata when the type is first used.
        /// </summary>
        protected override string GetObjectFriendlyName
        {
            get { return FriendlyName; }
        }
        protected override string GetDatabaseTableName
        {
            get { return DatabaseTableName; }
        }

        /// <summary>
        /// Plain auto-property: it has no change checks, is not a DataMember, and UpdateSpecific
        /// does not write it, so its value lives only in memory.
        /// </summary>
        public bool IsSendToAll
        {
            get;
            set;
        }

        /// <summary>
        /// Backing field for SignatureName; LoadDataSpecific and PreloadContact write it directly,
        /// which skips the setter's change checks.
        /// </summary>
        private string _SignautreName;

        [DataMember()]
        [DatabaseFieldName("SignatureName")]
        public string SignatureName
        {
            get
            {
                return _SignautreName;
            }

            set
            {
                // Each setter here follows one pattern: propertyChangeChecks decides whether the
                // new value is taken, and only then is the field set and afterPropertyChanged
                // called.
                if (propertyChangeChecks(this, _SignautreName, value, "SignatureName"))
                {
                    _SignautreName = value;
                    // Inside a setter, GetCurrentMethod().Name is the accessor's name,
                    // "set_SignatureName", not the plain property name given to
                    // propertyChangeChecks above.
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        private DateTime _SignatureDate;

        [DataMember()]
        public DateTime SignatureDate
        {
            get
            {
                return _SignatureDate;
            }

            set
            {
                if (propertyChangeChecks(this, _SignatureDate, value, "SignatureDate"))
                {
                    _SignatureDate = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        private byte[] _SignatureData;

        [DataMember()]
        public byte[] SignatureData
        {
            get
            {
                return _SignatureData;
            }

            set
            {
                if (propertyChangeChecks(this, _SignatureData, value, "SignatureData"))
                {
                    _SignatureData = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        private string _ForeignTable;

        [DataMember()]
        [DatabaseFieldName("ForeignTable")]
        public string ForeignTable
        {
            get
            {
                return _ForeignTable;
            }

            set
            {
                if (propertyChangeChecks(this, _ForeignTable, value, "ForeignTable"))
                {
                    _ForeignTable = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        private int _ForeignID;

        [DataMember()]
        public int ForeignID
        {
            get
            {
                return _ForeignID;
            }

            set
            {
                if (propertyChangeChecks(this, _ForeignID, value, "ForeignID"))
                {
                    _ForeignID = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        private bool _IsFromRemote;

        [DataMember()]
        public bool IsFromRemote
        {
            get
            {
                return _IsFromRemote;
            }

            set
            {
                if (propertyChangeChecks(this, _IsFromRemote, value, "IsFromRemote"))
                {
                    _IsFromRemote = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        private decimal _Latitude;

        /// <summary>
        /// Serialized under the name "LatitudeOfSig" rather than the property name; Longitude
        /// likewise uses "LongitudeOfSig".
        /// </summary>
        [DataMember(Name = "LatitudeOfSig")]
        public decimal Latitude
        {
            get
            {
                return _Latitude;
            }

            set
            {
                if (propertyChangeChecks(this, _Latitude, value, "Latitude"))
                {
                    _Latitude = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        private decimal _Longitude;
        [DataMember(Name = "LongitudeOfSig")]
        public decimal Longitude
        {
            get
            {
                return _Longitude;
            }

            set
            {
                if (propertyChangeChecks(this, _Longitude, value, "Longitude"))
                {
                    _Longitude = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Text form of the image. Reading it encodes the stored bytes as-is, but writing it also
        /// crops and re-encodes, so a read followed by a write gives PNG bytes that can differ from
        /// the originals.
        /// </summary>
        [DataMember()]
        public string Base64Representation
        {
            get
            {
                // Null data gives null rather than an empty string; empty data gives an empty
                // string from Convert.ToBase64String.
                if (SignatureData == null)
                {
                    return null;
                }
                else
                {
                    return Convert.ToBase64String(this.SignatureData);
                }
            }
            set
            {//convert back using ImageConverter 
                // Any failure in this block, such as null or malformed Base64 or bytes that are
                // not an image, is caught below, and SignatureData then keeps its previous value.
                try
                {
                    List<byte> byteData = new List<byte>();
                    byte[] convertedData = Convert.FromBase64String(value);
                    foreach (byte b in convertedData)
                    {
                        byteData.Add(b);
                    }
                    // ImageConverter turns the byte array into an Image. The Bitmap copy made from
                    // it then gives PrepareImage the GetPixel access it needs.
                    ImageConverter converter = new ImageConverter();
                    using (Image image = (Image)converter.ConvertFrom(byteData.ToArray()))
                    {
                        using (Bitmap source = new Bitmap(image))
                        {
                            // PrepareImage crops the copy to the bounds of its ink pixels before
                            // the result is stored.
                            using (Bitmap prepared = PrepareImage(source))
                            {

                                using (MemoryStream ms = new MemoryStream())
                                {
                                    prepared.Save(ms, ImageFormat.Png);
                                    // Assigned through the property rather than the field, so the
                                    // change checks and afterPropertyChanged run for the new
                                    // bytes.
                                    this.SignatureData = ms.ToArray();
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    //we are going to eat this error.
                }
            }
        }

        /// <summary>
        /// Builds a new Bitmap from the stored bytes on every read, so each caller gets its own
        /// instance and must dispose it. Returns null when the data is null or zero-length.
        /// </summary>
        public Bitmap SignatureImage
        {
            get
            {
                Bitmap _image = null;

                if ((this._SignatureData != null) && (this._SignatureData.Length > 0))
                {
                    // The stream is left open because GDI+ needs it for the bitmap's lifetime,
                    // so later pixel access or saving of this bitmap keeps working.
                    MemoryStream _memoryStream = new MemoryStream();
                    _memoryStream.Write(this._SignatureData, 0, this._SignatureData.Length);
                    _image = (Bitmap)Bitmap.FromStream(_memoryStream);
                }
                return _image;
            }
        }

        /// <summary>
        /// Gives a copy of the signature drawn over a white background, with a half-transparent
        /// "Signature Preview" label laid along the image's diagonal. Returns null when there is no
        /// image. The caller owns the returned bitmap.
        /// </summary>
        public Bitmap SignatureImageWithWaterMark
        {
            get
            {
                Bitmap inputImage = this.SignatureImage;
                Bitmap _outputImage = null;
                Font _stringFont = null;

                if (inputImage != null)
                {
                    // Covers the whole image; it is used below to flood the new canvas white.
                    Rectangle imgRectangle = new Rectangle(0, 0, inputImage.Width, inputImage.Height);

                    // A new 32-bit ARGB canvas of the same size. Transparent areas of the
                    // signature end up white on it rather than staying see-through.
                    using (Bitmap _outputBitmap = new Bitmap(inputImage.Width, inputImage.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
                    {
                        using (Graphics g = Graphics.FromImage(_outputBitmap))
                        {
                            // Angle of the top-left to bottom-right diagonal, in degrees. For a
                            // 400 x 300 image it is atan(300/400) = 36.87.
                            double angle = (Math.Atan((double)inputImage.Height / (double)inputImage.Width) * 180 / Math.PI);
                            // Half the diagonal length: for 400 x 300 it is sqrt(160000 + 90000) /
                            // 2 = 250. After the rotation below, the point (250, 0) falls at (200,
                            // 150), the centre of the image.
                            double hypotenuse = (Math.Sqrt((inputImage.Height * inputImage.Height) + (inputImage.Width * inputImage.Width))) / 2;

                            try
                            {
                                StringFormat sf = new System.Drawing.StringFormat();
                                sf.Alignment = StringAlignment.Center;
                                sf.LineAlignment = StringAlignment.Center;

                                // Tries font sizes from 26 down to 1 and keeps the first whose
                                // rotated text fits. If none fits, the loop ends with the size 1
                                // font.
                                for (int i = 26; i > 0; i--)   //arbitrary starting size
                                {
                                    _stringFont = new Font("Arial", i, FontStyle.Bold);

                                    SizeF textSize = g.MeasureString("Signature Preview", _stringFont, int.MaxValue);

                                    // Despite the names, "adjacent" holds the sine and "opposite"
                                    // the cosine of the diagonal angle. They size the box that the
                                    // rotated text takes up.
                                    double adjacent = Math.Sin(angle * Math.PI / 180);
                                    double opposite = Math.Cos(angle * Math.PI / 180);
                                    // The rotated text needs a height of width*sin + height*cos
                                    // and a width of height*sin + width*cos. Both must be strictly
                                    // less than the image's height and width.
                                    double oppositeW = adjacent * textSize.Width;
                                    double oppositeH = opposite * textSize.Height;
                                    double adjacentW = adjacent * textSize.Height;
                                    double adjacentH = opposite * textSize.Width;

                                    //break out if it fits
                                    if (((oppositeW + oppositeH) < inputImage.Height) &&
                                        ((adjacentW + adjacentH) < inputImage.Width))
                                    {
                                        break;
                                    }


                                }


                                //flood white background
                                g.FillRectangle(Brushes.White, imgRectangle);

                                //processed image
                                g.DrawImage(inputImage, new Point(0, 0));

                                //watermark
                                g.RotateTransform((float)angle);

                                // By here the canvas is flooded white, the signature sits at the
                                // origin unrotated, and only the later text is rotated. The fill
                                // has to come first or it would cover the signature. Alpha 128
                                // over black gives a half-transparent grey label.
                                using (SolidBrush _brush = new SolidBrush(Color.FromArgb(128, 0, 0, 0)))
                                {
                                    // With center alignment on both axes, the text is centred on
                                    // the point (hypotenuse, 0) in rotated coordinates, which is
                                    // the middle of the image.
                                    g.DrawString("Signature Preview", _stringFont, _brush, new Point((int)hypotenuse, 0), sf);
                                }
                                // Cloned because the using block disposes _outputBitmap; the clone
                                // is what the caller receives.
                                _outputImage = (Bitmap)_outputBitmap.Clone();
                            }
                            finally
                            {
                                // The decoded input from SignatureImage belongs to this getter, so
                                // it is disposed here even when drawing throws.
                                if (inputImage != null)
                                {
                                    inputImage.Dispose();
                                }
                            }
                        }
                    }
                }

                return _outputImage;
            }
        }

        /// <summary>
        /// Same watermark as SignatureImageWithWaterMark, but drawn straight onto the freshly
        /// decoded bitmap with no white fill, and returned as BMP-encoded bytes. Returns null when
        /// there is no image.
        /// </summary>
        public byte[] SignatureDataWithWaterMark
        {
            get
            {
                Bitmap inputImage = this.SignatureImage;
                byte[] _outputArray = null;
                Font _stringFont = null;
                MemoryStream _memoryStream = null;

                if (inputImage == null)
                {
                    return null;
                }

                // Draws on the decoded copy, not on SignatureData, so reading this property leaves
                // the stored signature unchanged.
                using (Graphics g = Graphics.FromImage(inputImage))
                {
                    // Same diagonal angle and half-diagonal as in SignatureImageWithWaterMark; for
                    // 400 x 300 that is 36.87 degrees and 250.
                    double angle = (Math.Atan((double)inputImage.Height / (double)inputImage.Width) * 180 / Math.PI);
                    double hypotenuse = (Math.Sqrt((inputImage.Height * inputImage.Height) + (inputImage.Width * inputImage.Width))) / 2;

                    try
                    {
                        StringFormat sf = new System.Drawing.StringFormat();
                        sf.Alignment = StringAlignment.Center;
                        sf.LineAlignment = StringAlignment.Center;

                        // Same fit search as in SignatureImageWithWaterMark: sizes 26 down to 1,
                        // keeping the first that fits the rotated box, else size 1.
                        for (int i = 26; i > 0; i--)   //arbitrary starting size
                        {
                            _stringFont = new Font("Arial", i, FontStyle.Bold);

                            SizeF textSize = g.MeasureString("Signature Preview", _stringFont, int.MaxValue);

                            double adjacent = Math.Sin(angle * Math.PI / 180);
                            double opposite = Math.Cos(angle * Math.PI / 180);
                            double oppositeW = adjacent * textSize.Width;
                            double oppositeH = opposite * textSize.Height;
                            double adjacentW = adjacent * textSize.Height;
                            double adjacentH = opposite * textSize.Width;

                            //break out if it fits
                            if (((oppositeW + oppositeH) < inputImage.Height) &&
                                ((adjacentW + adjacentH) < inputImage.Width))
                            {
                                break;
                            }
                        }

                        //watermark
                        g.RotateTransform((float)angle);

                        // Alpha 128 makes the label half-transparent over the signature pixels
                        // beneath it.
                        using (SolidBrush _brush = new SolidBrush(Color.FromArgb(128, 0, 0, 0)))
                        {
                            g.DrawString("Signature Preview", _stringFont, _brush, new Point((int)hypotenuse, 0), sf);
                        }

                        _memoryStream = new MemoryStream();
                        // Saved as BMP here, while Base64Representation stores PNG.
                        inputImage.Save(_memoryStream, System.Drawing.Imaging.ImageFormat.Bmp);
                        _outputArray = (byte[])_memoryStream.GetBuffer().Clone();
                    }
                    finally
                    {
                        // Both the decoded bitmap and the stream are released here, whether or not
                        // drawing and saving succeed.
                        if (inputImage != null)
                        {
                            inputImage.Dispose();
                        }
                        if (_memoryStream != null)
                        {
                            _memoryStream.Close();
                            _memoryStream.Dispose();
                        }
                    }
                }

                return _outputArray;
            }
        }

        /// <summary>
        /// Read once from TConst.ObjectMetadata when the type is set up; all SQL in this class uses
        /// it as the table name.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TSignature)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TSignature)].FriendlyName;

        /// <summary>
        /// Uses -1 and none, which the check in the other constructor never loads from the
        /// database, so this gives an empty, unsaved object.
        /// </summary>
        public TSignature() : this(-1, eReadOptions.none)
        {
        }

        public TSignature(int ItemID, eReadOptions opt): base(ItemID, opt)
        {
            // Turned off for this type before any read, so loading or saving keeps no history for
            // it.
            _keepHistory = false;
            // Loads when ItemID > 0 with any option, or when ItemID < -1 and the option is not
            // none. IDs -1 and 0 never load.
            if ((ItemID > 0 || opt != eReadOptions.none) && (ItemID < -1 || ItemID > 0))
            {
                ReadDatabase();
            }
        }

        public static List<TSignature> GetList()
        {
            // Every row that passes the {!dad} filter, with no order given.
            string sql = Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName);
            return GetList(sql);
        }

        /// <summary>
        /// Light list of ForeignID, ForeignTable, ID and the standard columns, with no image data
        /// or other signature fields, filled by GetListConversion.
        /// </summary>
        public static List<TSignature> GetListForSignautreInstanceCreation()
        {
            string sql = "select ForeignID,ForeignTable,ID, ";
            string[,] cols = standardColumns;
            // Takes the first entry of each row of standardColumns; cols.Length / 2 is the row
            // count when each row has two entries. Commas go between names, so rows "a", "b", "c"
            // give "a,b,c".
            for (int i = 0; i < cols.Length / 2; i++)
            {
                if (i < ((cols.Length / 2) - 1))
                    sql += cols[i, 0] + ",";
                else
                    sql += cols[i, 0];
            }
            sql += " from {0} where 1=1 {!dad}";
            sql = Sql.Format(sql, DatabaseTableName);
            // GetListConversion reads AddedUserID, Archived, Deleted and DateAdded by name, so
            // those must be among the standard columns selected here.
            return GetListConversion(sql);
        }

        /// <summary>
        /// Gets the signatures of contacts linked to ContactID through Linker rows with the reason
        /// 'SignatureToUser', plus the contact's own signature. Each result has its SignatureName
        /// replaced with the contact's salutation and name.
        /// </summary>
        public static List<TSignature> GetAccesibleSignaturesWithImageData(int ContactID)
        {
            // One {!dad} filter fragment per table is appended to the WHERE clauses below; the
            // contact fragment also excludes contacts marked NoLongerEmployed.
            string signAlias = Sql.Format(" {!dad} ", true, DatabaseTableName);
            string linkerAlias = Sql.Format(" {!dad} ", true, TLinker.DatabaseTableName);
            string contactAlias = Sql.Format(" {!dad} ", true, TContact.DatabaseTableName);
            contactAlias += "and NoLongerEmployed = 0";
            List<TSignature> signatures = new List<TSignature>();
            // Access runs the two queries on their own and appends the results, so a row found by
            // both appears twice. Other databases use UNION, which removes duplicate rows.
            if (TContext.Current.DbConfig.DatabaseType == Core.eDatabaseType.Access)
            {
                string sql = "select Signature.*, " +
                            "Contact.FirstName as Firstname, " +
                            "Contact.Surname as Surname, " +
                            "Contact.Salutation as Salutation " +
                "from ((Linker " +
                "left join Contact on (Contact.ID = Linker.ID1)) " +
                "left join Signature on (Signature.ForeignID = Contact.ID)) " +
                "where Linker.ID2 = {0} " +
                "and Linker.Table2 = '[Contact]' " +
                "and Linker.Reason = 'SignatureToUser' " +
                "and Signature.ForeignTable='[Contact]'";
                sql += linkerAlias;
                sql += contactAlias;
                sql += signAlias;
                signatures.AddRange(GetList(Sql.Format(sql, ContactID), true));
                // Second Access query: the contact's own signature. Only the signature filter is
                // appended here, not the Linker or contact filters.
                sql = "select Signature.*, " +
                             "Contact.FirstName as Firstname, " +
                             "Contact.Surname as Surname, " +
                             "Contact.Salutation as Salutation " +
                "from Signature " +
                "left join Contact on (Contact.ID = Signature.ForeignID)" +
                "where Signature.ForeignTable = '[Contact]' " +
                "AND Signature.ForeignID = {0}";
                sql += signAlias;
                signatures.AddRange(GetList(Sql.Format(sql, ContactID), true));
            }
            else
            {
                // Same two selects joined by UNION in one round trip; the four filter fragments
                // sit at the same places as in the Access branch.
                signatures = GetList(Sql.Format("select Signature.*, " +
                            "Contact.FirstName as Firstname, " +
                            "Contact.Surname as Surname, " +
                            "Contact.Salutation as Salutation " +
                            "from ((Linker " +
                            "left join Contact on (Contact.ID = Linker.ID1)) " +
                            "left join Signature on (Signature.ForeignID = Contact.ID)) " +
                            "where Linker.ID2 = {0} " +
                            "and Linker.Table2 = '[Contact]' " +
                            "and Linker.Reason = 'SignatureToUser' " +
                            "and Signature.ForeignTable='[Contact]'" +
                            linkerAlias +
                            contactAlias +
                            signAlias +
                " union " +
                            "select Signature.*, Contact.FirstName as Firstname, Contact.Surname as Surname, Contact.Salutation as Salutation  " +
                            "from (Contact left join Signature on (Signature.ForeignID = Contact.ID)) " +
                            "where Signature.ForeignTable = '[Contact]' " +
                            "AND Signature.ForeignID = {0}" +
                            signAlias, ContactID), true);
            }
            return signatures;
        }

        /// <summary>
        /// Finds the local ID of a queued signature that came from the given originator database
        /// with the given previously allocated ID.
        /// </summary>
        public static int GetSignatureFromPreviouslyAllocated(int previouslyAllocatedID, string originatorDBGUID)
        {
            // Single quotes in the GUID are doubled before it goes into the SQL literal.
            // GetValueOrDefault turns a missing value into 0, so 0 means no match.
            return Sql.ExecuteGetFirstValue(Sql.Format("select ID from {0} where Queued = 1 and OriginatorDBGUID = '{1}' and PreviouslyAllocatedID = {2}", DatabaseTableName, originatorDBGUID?.Replace("'", "''"), previouslyAllocatedID)).GetValueOrDefault();
        }

        /// <summary>
        /// Signatures attached to one owner row. Table is matched exactly as given, with quotes
        /// doubled; other queries here store the owner as a bracketed name such as '[Contact]'.
        /// </summary>
        public static List<TSignature> GetList(string Table, int ID)
        {
            string sql = Sql.Format("select * from {0} where 1=1 {!dad} AND ForeignTable = '{1}' AND ForeignID = {2}", DatabaseTableName, Table?.Replace("'", "''"), ID);
            return GetList(sql);
        }

        /// <summary>
        /// Returns the first matching row or null. With no ORDER BY, which row comes first when a
        /// contact has several is up to the database.
        /// </summary>
        public static TSignature GetSignatureForContact(int contactID)
        {
            List<TSignature> signatures = GetList(Sql.Format("select * from {0} where 1=1 {!dad} AND ForeignTable = '{1}' AND ForeignID = {2}", DatabaseTableName, TContact.DatabaseTableName, contactID));
            if (signatures.Count > 0)
            {
                return signatures[0];
            }
            return null;
        }

        /// <summary>
        /// Needs the Salutation, Firstname and Surname columns; only the joined queries in
        /// GetAccesibleSignaturesWithImageData alias them, and only those pass preloadContact.
        /// </summary>
        void PreloadContact(DbDataReader dr)
        {
            string Salutation = "";
            string Firstname = "";
            string Surname = "";
            Salutation = TBase.AssignValue(Salutation, dr["Salutation"]);
            Firstname = TBase.AssignValue(Firstname, dr["Firstname"]);
            Surname = TBase.AssignValue(Surname, dr["Surname"]);
            // Written to the field, so no change is recorded. Empty parts leave spaces: no
            // salutation with names "A" and "B" gives " A B".
            this._SignautreName = string.Format("{0} {1} {2}", Salutation, Firstname, Surname);
        }

        /// <summary>
        /// Returns every ID in the table with no filter, skipping any value that is not positive.
        /// </summary>
        public static List<int> GetSignatureIDs()
        {
            List<int> signatureIDs = new List<int>();

            DbContainer dbContainer = new DbContainer();
            // -1 turns off the row limit checked in the loop; any value of 0 or more would stop
            // after that many rows.
            int maximumRowsToProcess = -1;

            string sql = string.Format("select id from {0} ", DatabaseTableName);
            try
            {
                dbContainer = GetListStart(sql);
                // A container without a reader gives an empty list; the finally block still passes
                // it to GetListEnd.
                if (dbContainer.dataReader == null)
                {
                    return signatureIDs;
                }
                int counter = 0;
                while (dbContainer.dataReader.Read())
                {
                    counter++;
                    int signatureID = -1;
                    signatureID = TBase.AssignValue(signatureID, dbContainer.dataReader["ID"]);
                    if (signatureID > 0)
                    {
                        signatureIDs.Add(signatureID);
                    }

                    if (maximumRowsToProcess >= 0 && counter >= maximumRowsToProcess)
                        break;
                }

            }
            finally
            {
                // Runs on every exit, including the early return and exceptions, so the reader and
                // connection held by the container are always handed back.
                GetListEnd(dbContainer);
            }
            return signatureIDs;
        }

        /// <summary>
        /// Turns each reader row into a full TSignature through LoadData. With preloadContact,
        /// SignatureName is then replaced from the joined contact columns.
        /// </summary>
        private static List<TSignature> GetList(string sqlText, bool preloadContact = false)
        {
            TSignature newItem = new TSignature();
            List<TSignature> result = new List<TSignature>();

            DbContainer dbContainer = new DbContainer();
            int maximumRowsToProcess = -1;

            // Passed to LoadData for every row as false.
            const bool metadata = false;

            try
            {
                dbContainer = GetListStart(sqlText);
                if (dbContainer.dataReader == null)
                {
                    return result;
                }
                int counter = 0;
                while (dbContainer.dataReader.Read())
                {
                    counter++;
                    newItem = new TSignature();
                    newItem.LoadData(dbContainer.dataReader, metadata);
                    // Must run after LoadData, because LoadDataSpecific sets SignatureName from
                    // the row and this call overwrites it.
                    if (preloadContact)
                    {
                        newItem.PreloadContact(dbContainer.dataReader);
                    }
                    result.Add(newItem);

                    if (maximumRowsToProcess >= 0 && counter >= maximumRowsToProcess)
                        break;
                }

            }
            finally
            {
                GetListEnd(dbContainer);
            }
            return result;
        }

        /// <summary>
        /// Fills only the owner link, ID and the base bookkeeping fields for each row; every other
        /// field keeps its default.
        /// </summary>
        private static List<TSignature> GetListConversion(string sqlText, bool preloadContact = false)
        {
            TSignature newItem = new TSignature();
            List<TSignature> result = new List<TSignature>();

            DbContainer dbContainer = new DbContainer();
            int maximumRowsToProcess = -1;

            try
            {
                dbContainer = GetListStart(sqlText);
                if (dbContainer.dataReader == null)
                {
                    return result;
                }
                int counter = 0;
                while (dbContainer.dataReader.Read())
                {
                    counter++;
                    newItem = new TSignature();
                    // Set through properties, not backing fields, so propertyChangeChecks runs for
                    // these assignments, unlike in LoadDataSpecific.
                    newItem.ForeignTable = AssignValue(newItem.ForeignTable, dbContainer.dataReader["ForeignTable"]);
                    newItem.ForeignID = AssignValue(newItem.ForeignID, dbContainer.dataReader["ForeignID"]);
                    newItem.ID = AssignValue(newItem.ID, dbContainer.dataReader["ID"]);
                    newItem.AddedUserID = AssignValue(newItem.AddedUserID, dbContainer.dataReader["AddedUserID"]);
                    newItem.Archived = AssignValue(newItem.Archived, dbContainer.dataReader["Archived"]);
                    newItem.Deleted = AssignValue(newItem.Deleted, dbContainer.dataReader["Deleted"]);
                    newItem.DateAdded = AssignValue(newItem.DateAdded, dbContainer.dataReader["DateAdded"]);
                    result.Add(newItem);

                    if (maximumRowsToProcess >= 0 && counter >= maximumRowsToProcess)
                        break;
                }

            }
            finally
            {
                GetListEnd(dbContainer);
            }
            return result;
        }

        /// <summary>
        /// Tells the base class to delete signatures by archiving them.
        /// </summary>
        protected override eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        }

        /// <summary>
        /// Writes the eight signature columns through DoUpdate, but only when something changed or
        /// the save is a draft; otherwise nothing is sent.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList columnInfo = new ArrayList();
            // Properties can't be passed by ref in C#, so the version goes through this local and
            // is copied back after DoUpdate.
            int tempVersionNumber = VersionNumber;
            
            if (SomethingChanged || isDraft)
            {
                columnInfo.Add(new columnInfo("SignatureName", SignatureName));
                columnInfo.Add(new columnInfo("SignatureDate", SignatureDate));
                columnInfo.Add(new columnInfo("SignatureData", SignatureData));
                columnInfo.Add(new columnInfo("ForeignID", ForeignID));
                columnInfo.Add(new columnInfo("ForeignTable", ForeignTable));
                columnInfo.Add(new columnInfo("IsFromRemote", IsFromRemote));
                columnInfo.Add(new columnInfo("Latitude", Latitude));
                columnInfo.Add(new columnInfo("Longitude", Longitude));

                // DoUpdate returns the row's ID, which becomes the object's ID; this is how a new
                // signature receives its database ID.
                ID = DoUpdate(columnInfo, ref tempVersionNumber, isDraft);
                VersionNumber = tempVersionNumber;
            }
        }

        /// <summary>
        /// Copies row values straight into the backing fields, so loading triggers neither change
        /// checks nor afterPropertyChanged.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                // The reader's name indexer throws IndexOutOfRangeException for an unknown column;
                // fields read before the missing one keep their new values and later ones keep
                // their old values.
                _SignautreName = AssignValue(_SignautreName, dr["SignatureName"]);
                _SignatureDate = AssignValue(_SignatureDate, dr["SignatureDate"]);
                _SignatureData = AssignValue(_SignatureData, dr["SignatureData"]);
                _ForeignID = AssignValue(_ForeignID, dr["ForeignID"]);
            _ForeignTable = AssignValue(_ForeignTable, dr["ForeignTable"]);
                _IsFromRemote = AssignValue(_IsFromRemote, dr["IsFromRemote"]);
                _Latitude = AssignValue(_Latitude, dr["Latitude"]);
                _Longitude = AssignValue(_Longitude, dr["Longitude"]);

            }
            catch (IndexOutOfRangeException ex)
            {
                // Reports which table lacked a column instead of letting the exception escape.
                MissingColumnError(DatabaseTableName, ex.Message);
            }
        }

        /// <summary>
        /// Queued signatures attached to either of two job IDs under ForeignTable '[Job]', minus
        /// deleted, draft and archived rows, optionally limited to one originator.
        /// </summary>
        public static List<TSignature> GetListQueued(int queuedJobID, int originalJobID, string originatorGUID)
        {
            string sql;
            // A null or empty GUID leaves out the originator filter, so queued rows from any
            // originator match.
            if (string.IsNullOrEmpty(originatorGUID))
            {
                sql = Sql.Format("select * from {0} where (ForeignID = {1} OR ForeignID = {2}) and ForeignTable = '[Job]' and Queued = {true} {!deleted} {!draft} {!archived}", DatabaseTableName, queuedJobID, originalJobID);
            }
            else
            {
                sql = Sql.Format("select * from {0} where (ForeignID = {1} OR ForeignID = {2}) and ForeignTable = '[Job]' and Queued = {true} AND OriginatorDBGUID = '{3}' {!deleted} {!draft} {!archived}", DatabaseTableName, queuedJobID, originalJobID, originatorGUID.Replace("'", "''"));               
            }
            // Uses the base class's generic list loader, not the private GetList above, so no
            // contact preloading takes place.
            return TBase.GetList<TSignature>(sql);
        }

        /// <summary>
        /// Prepares the image.
        /// </summary>
        /// <param name="source">The source.</param>
        public static Bitmap PrepareImage(Bitmap source)
        {
            // Bounds of the ink pixels. Starting the minimums at int.MaxValue and the maximums at
            // 0 lets the first ink pixel set them.
            int xMin = int.MaxValue,
            yMin = int.MaxValue,
            xMax = 0,
            yMax = 0;

            // Reads every pixel with GetPixel, so the time grows with width times height.
            for (int y = 0; y < source.Height; y++)
            {
                for (int x = 0; x < source.Width; x++)
                {
                    Color pixelColor = source.GetPixel(x, y);
                    // Since && binds before ||, a pixel counts as ink when none of R, G and B is
                    // 255, or when it is not fully opaque. An opaque pixel with any channel at
                    // 255, such as pure red, is treated as background.
                    if (pixelColor.R != 255 && pixelColor.G != 255 && pixelColor.B != 255 || pixelColor.A < 255)
                    {
                        // A pixel can move both xMin and xMax, so the first ink pixel sets
                        // both horizontal bounds.
                        if (x < xMin)
                            xMin = x;
                        if (x > xMax)
                            xMax = x;

                        if (y < yMin)
                            yMin = y;

                        else if (y > yMax)
                            yMax = y;
                    }
                }
            }

            // +1 makes the bounds inclusive: ink spanning x = 10 to 19 gives a width of 10. With
            // no ink at all, xMin is int.MaxValue, and the width 0 - int.MaxValue + 1 wraps to
            // int.MinValue + 2, a negative number.
            Rectangle source_sel = new Rectangle(xMin, yMin, xMax - xMin + 1, yMax - yMin + 1);
            // Catches the no-ink case above, and the case where the ink is in one row and the
            // max bound never left 0. For example, yMin = 5 with yMax = 0 gives a height of -4.
            if (source_sel.Width < 0 || source_sel.Height < 0)
            {
                // Falls back to the whole image, uncropped.
                source_sel = new Rectangle(0, 0, source.Width, source.Height);
            }
            // Created with the default Bitmap pixel format. The caller owns it;
            // Base64Representation disposes it after saving.
            Bitmap toReturn = new Bitmap(source_sel.Width, source_sel.Height);
            using (Graphics g = Graphics.FromImage(toReturn))
            {
                // Copies only the source_sel region of the source to the new bitmap's origin,
                // pixel for pixel.
                g.DrawImage(source, new Rectangle(0, 0, source_sel.Width, source_sel.Height), source_sel, GraphicsUnit.Pixel);
            }
            return toReturn;
        }
    }
}
