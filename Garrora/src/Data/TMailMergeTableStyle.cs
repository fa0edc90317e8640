/*
 * Models a mail-merge table style stored in the database: one Word table format plus seven on/off
 * style flags, tagged with the kind of object it applies to. Each property setter passes the
 * change through propertyChangeChecks before storing it and calling afterPropertyChanged. Rows
 * come in through the ID constructor or GetList, and LoadDataSpecific decodes them; UpdateSpecific
 * writes them back, saving the format as its member name. GetWdTableFormat and GetStyleValue turn
 * the stored choices into a Word format constant and a flag bitmask. InsertDefaults seeds one
 * record each for equipment and contracts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Reflection;
using Microsoft.Office.Interop.Word;

namespace Garrora.Data
{
    // ReSharper disable once InconsistentNaming
    public class TMailMergeTableStyle : TBase {
        /// <summary>
        /// Both names are read once from the shared metadata keyed by this type. They feed the two
        /// overrides below and the list query.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TMailMergeTableStyle)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TMailMergeTableStyle)].FriendlyName;

        /// <summary>
        /// UpdateSpecific stores the member name, not the number, and LoadDataSpecific parses that
        /// name back. Renaming a member therefore breaks existing rows, which then load as
        /// CLASSIC_1.
        /// </summary>
        [TypeConverter(typeof(Utilities.EnumTypeConverter))]
        // Do not change numerical values - these are hard bound into values stored in Garrora DB
        public enum Format {
            [System.ComponentModel.Description("Simple 1")]
            SIMPLE1 = 0,
            [System.ComponentModel.Description("Simple 2")]
            SIMPLE2 = 1,
            [System.ComponentModel.Description("Simple 3")] SIMPLE3 = 2,
            [System.ComponentModel.Description("Subtle 1")] SUBTLE1 = 3,
            [System.ComponentModel.Description("Subtle 2")] SUBTLE2 = 4,
            [System.ComponentModel.Description("3D Effects 1")] THREE_D_EFFECTS_1 = 5,
            [System.ComponentModel.Description("3D Effects 2")] THREE_D_EFFECTS_2 = 6,
            [System.ComponentModel.Description("3D Effects 3")] THREE_D_EFFECTS_3 = 7,
            [System.ComponentModel.Description("Classic 1")] CLASSIC_1 = 8,
            [System.ComponentModel.Description("Classic 2")] CLASSIC_2 = 9,
            [System.ComponentModel.Description("Classic 3")] CLASSIC_3 = 10,
            [System.ComponentModel.Description("Classic 4")] CLASSIC_4 = 11,
            [System.ComponentModel.Description("Colourful 1")] COLOURFUL_1 = 12,
            [System.ComponentModel.Description("Colourful 2")] COLOURFUL_2 = 13,
            [System.ComponentModel.Description("Colourful 3")] COLOURFUL_3 = 14,
            [System.ComponentModel.Description("Contemporary")] CONTEMPORARY = 15,
            [System.ComponentModel.Description("Elegant")] ELEGANT = 16,
            [System.ComponentModel.Description("Professional")] PROFESSIONAL = 17,
        }

        protected override string GetObjectFriendlyName {
            get {
                return FriendlyName;
            }
        }
        protected override string GetDatabaseTableName {
            get {
                return DatabaseTableName;
            }
        }

        /// <summary>
        /// Any failure of the lookup returns Classic 1. Every Format member has an entry in
        /// FormatMap, so the fallback only applies to values outside 0–17, such as a number parsed
        /// from the table column.
        /// </summary>
        public WdTableFormat GetWdTableFormat() {
            try {
                return FormatMap[TableFormat];
            } catch {
                return WdTableFormat.wdTableFormatClassic1;
            }
        }

        /// <summary>
        /// Packs the seven flags into a bitmask with one bit each, from Borders (1) up to LastRow
        /// (64), so the result lies between 0 and 127. For example, Borders, Font and HeadingRows
        /// give 1 + 4 + 32 = 37.
        /// </summary>
        public int GetStyleValue() {
            int styleVal = 0;
            if (Borders) styleVal += 1;
            if (Shading) styleVal += 2;
            if (Font) styleVal += 4;
            if (Colour) styleVal += 8;
            if (AutoFit) styleVal += 16;
            if (HeadingRows) styleVal += 32;
            if (LastRow) styleVal += 64;
            return styleVal;
        }

        /// <summary>
        /// A new dictionary is built on every access. Each Format is paired with the Word constant
        /// of the same name, and Word spells Colourful as Colorful.
        /// </summary>
        public Dictionary<Format, WdTableFormat> FormatMap {
            get {
                return new Dictionary<Format, WdTableFormat>() {
                    { Format.THREE_D_EFFECTS_1, WdTableFormat.wdTableFormat3DEffects1 },
                    { Format.THREE_D_EFFECTS_2, WdTableFormat.wdTableFormat3DEffects2 },
                    { Format.THREE_D_EFFECTS_3, WdTableFormat.wdTableFormat3DEffects3 },
                    { Format.CLASSIC_1, WdTableFormat.wdTableFormatClassic1 },
                    { Format.CLASSIC_2, WdTableFormat.wdTableFormatClassic2 },
                    { Format.CLASSIC_3, WdTableFormat.wdTableFormatClassic3 },
                    { Format.CLASSIC_4, WdTableFormat.wdTableFormatClassic4 },
                    { Format.COLOURFUL_1, WdTableFormat.wdTableFormatColorful1 },
                    { Format.COLOURFUL_2, WdTableFormat.wdTableFormatColorful2 },
                    { Format.COLOURFUL_3, WdTableFormat.wdTableFormatColorful3 },
                    { Format.CONTEMPORARY, WdTableFormat.wdTableFormatContemporary },
                    { Format.ELEGANT, WdTableFormat.wdTableFormatElegant },
                    { Format.PROFESSIONAL, WdTableFormat.wdTableFormatProfessional },
                    { Format.SIMPLE1, WdTableFormat.wdTableFormatSimple1 },
                    { Format.SIMPLE2, WdTableFormat.wdTableFormatSimple2 },
                    { Format.SIMPLE3, WdTableFormat.wdTableFormatSimple3 },
                    { Format.SUBTLE1, WdTableFormat.wdTableFormatSubtle1 },
                    { Format.SUBTLE2, WdTableFormat.wdTableFormatSubtle2 },
                };
            }
        }
        
        
#region Properties
        

        /// <summary>
        /// Every setter here follows one pattern. propertyChangeChecks receives the object, the old
        /// value, the new value and the property name (the setter's method name with the set_
        /// prefix removed). Only when it returns true is the field assigned and
        /// afterPropertyChanged called, and that call receives the unstripped set_ name.
        /// </summary>
        private Format _TableFormat;
        [Category("Format")]
        [Browsable(true)]
        [DisplayName("Table Format")]
        public Format TableFormat {
            get { return _TableFormat; }
            set {
                if (propertyChangeChecks(this, _TableFormat, value, MethodBase.GetCurrentMethod().Name.Replace("set_", ""))) {
                    _TableFormat = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }


		/// <summary>
		/// InsertDefaultsForType fills this with a type name minus its first character, for example
		/// "Equipment". It is hidden from property grids.
		/// </summary>
		private string _BaseObject;
		[Browsable(false)]
		public string BaseObject
		{
			get { return _BaseObject; }
			set
			{
				if (propertyChangeChecks(this, _BaseObject, value, MethodBase.GetCurrentMethod().Name.Replace("set_", "")))
				{
					_BaseObject = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}



		/// <summary>
		/// Sets bit 1 in GetStyleValue. Shading, Font, Colour, AutoFit, HeadingRows and LastRow
		/// follow with 2, 4, 8, 16, 32 and 64, in declaration order.
		/// </summary>
		private bool _Borders;
		[Category("Style")]
		public bool Borders
		{
			get { return _Borders; }
			set
			{
				if (propertyChangeChecks(this, _Borders, value, MethodBase.GetCurrentMethod().Name.Replace("set_", "")))
				{
					_Borders = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}



		private bool _Shading;
		[Category("Style")]
		public bool Shading
		{
			get { return _Shading; }
			set
			{
				if (propertyChangeChecks(this, _Shading, value, MethodBase.GetCurrentMethod().Name.Replace("set_", "")))
				{
					_Shading = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}



		private bool _Font;
		[Category("Style")]
		public bool Font
		{
			get { return _Font; }
			set
			{
				if (propertyChangeChecks(this, _Font, value, MethodBase.GetCurrentMethod().Name.Replace("set_", "")))
				{
					_Font = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

        private bool _Colour;
        [Category("Style")]
        public bool Colour {
            get { return _Colour; }
            set {
                if (propertyChangeChecks(this, _Colour, value, MethodBase.GetCurrentMethod().Name.Replace("set_", ""))) {
                    _Colour = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        private bool _AutoFit;
        [Category("Style")]
        [DisplayName("Auto Fit")]
        public bool AutoFit {
            get { return _AutoFit; }
            set {
                if (propertyChangeChecks(this, _AutoFit, value, MethodBase.GetCurrentMethod().Name.Replace("set_", ""))) {
                    _AutoFit = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        private bool _HeadingRows;
        [Category("Style")]
        [DisplayName("Heading Rows")]
        public bool HeadingRows {
            get { return _HeadingRows; }
            set {
                if (propertyChangeChecks(this, _HeadingRows, value, MethodBase.GetCurrentMethod().Name.Replace("set_", ""))) {
                    _HeadingRows = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        private bool _LastRow;
        [Category("Style")]
        [DisplayName("Last Row")]
        public bool LastRow {
            get { return _LastRow; }
            set {
                if (propertyChangeChecks(this, _LastRow, value, MethodBase.GetCurrentMethod().Name.Replace("set_", ""))) {
                    _LastRow = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }


        #endregion
        

        /// <summary>
        /// Passing -1 makes the constructor below skip the database read, which gives an object
        /// that has not been saved.
        /// </summary>
        public TMailMergeTableStyle() : this(-1, TBase.eReadOptions.none) { }
        
        /// <summary>
        /// If the ItemID is greater than zero then the object is read from the database using the provided transaction. 
        /// </summary>
        /// <param name="ItemID">The ID of the item to read. If the ItemID is zero then a new object is created.</param>
        /// <param name="opt">The read options to use</param>
        public TMailMergeTableStyle(int ItemID, TBase.eReadOptions opt) : base(ItemID, opt) {
            _keepHistory = false;
            UseLockingForThisObject = false;
            // Only a positive ID reads from the database. With zero or a negative ID the fields
            // keep their defaults: TableFormat is SIMPLE1 (value 0), every flag is false and
            // BaseObject is null.
            if (ItemID > 0) ReadDatabase();
        }
        
        /// <summary>
        /// MemberwiseClone copies every field, including those inherited from TBase. Fields of
        /// reference type end up shared between the original and the copy.
        /// </summary>
        public TMailMergeTableStyle CloneShallow() {
            return (TMailMergeTableStyle)this.MemberwiseClone();
        }
        
        /// <summary>
        /// Each call inserts one record for TEquipment and one for TContract.
        /// </summary>
        public static void InsertDefaults() {
            InsertDefaultsForType(typeof(TEquipment));
            InsertDefaultsForType(typeof(TContract));
        }

        private static void InsertDefaultsForType(Type type) {
            // Drops the leading character of the type name, so TEquipment becomes "Equipment".
            string objectType = type.Name.Remove(0, 1);
            TMailMergeTableStyle tms = new TMailMergeTableStyle();
            tms.Add();
            // Forcing SomethingChanged makes the gate in UpdateSpecific pass, so all the columns
            // are written when Update runs.
            tms.SomethingChanged = true;
            tms.BaseObject = objectType;
            // The defaults are Classic 1 with borders only, so GetStyleValue returns 1 for these
            // records.
            tms.TableFormat = Format.CLASSIC_1;
            tms.Borders = true;
            tms.Colour = false;
            tms.Shading = false;
            tms.Font = false;
            tms.AutoFit = false;
            tms.HeadingRows = false;
            tms.LastRow = false;
            tms.Update();
        }

        /// <summary>
        /// Only this object's own flag counts; no contained objects are consulted.
        /// </summary>
        public override bool SomethingChangedDeep {
            get {
                bool res = false;
                if (SomethingChanged) res = true;
                return res;
            }
        }
        
        public override TBase Root {
            get { 
                return FindRoot(typeof(TMailMergeTableStyle));
            }
        }

        public static List<TMailMergeTableStyle> GetList() {
            // Sql.Format fills in the table name. The query sets no ordering, so the list comes
            // back in whatever order the database returns rows.
            return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
        }
        
        static List<TMailMergeTableStyle> GetList(string sqlText) {
            TMailMergeTableStyle s = new TMailMergeTableStyle();
            List<TMailMergeTableStyle> ret = new List<TMailMergeTableStyle>();
            DbContainer dbc = new DbContainer();
            // A negative limit means no cap. A value n of 0 or more stops after n rows, except
            // that 0 still yields one row because the check runs after the first Add.
            int testLimit = -1;

            try {

                dbc = GetListStart(sqlText);
                // A null reader gives an empty list, and the finally block still runs GetListEnd.
                if (dbc.dataReader == null) return ret;

                int i = 0;
                while (dbc.dataReader.Read()) {
                    i++;
                    s = new TMailMergeTableStyle();
                    s.LoadData(dbc.dataReader);
                    ret.Add(s);
                    if (testLimit >= 0 && i >= testLimit) break;
                }

            } finally {
                // Runs on every exit from the try block, including the early return and any
                // exception thrown by LoadData.
                GetListEnd(dbc);
            }

            return ret;
        }
        
        
        protected override eDeleteMethod DeleteMethod() {
            // Returns Archive as the delete method for this type.
            return eDeleteMethod.Archive;
        }
        
        /// <summary>
        /// All nine columns are written only when something changed or a draft is being saved.
        /// Otherwise nothing is written, and ID and VersionNumber stay as they are.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID) {
            ArrayList values = new System.Collections.ArrayList();
            int vNum = VersionNumber;

            if (SomethingChanged | isDraft) {
                values.Add(new columnInfo("BaseObject", _BaseObject));
                values.Add(new columnInfo("TableFormat", _TableFormat.ToString()));
                values.Add(new columnInfo("Borders", _Borders));
                values.Add(new columnInfo("Shading", _Shading));
                values.Add(new columnInfo("Font", _Font));
                values.Add(new columnInfo("Colour", _Colour));
                values.Add(new columnInfo("AutoFit", _AutoFit));
                values.Add(new columnInfo("HeadingRows", _HeadingRows));
                values.Add(new columnInfo("LastRow", _LastRow));

                // DoUpdate returns the row ID and changes vNum through ref. Copying vNum back
                // keeps VersionNumber in step with the stored row.
                this.ID = DoUpdate(values, ref vNum, isDraft);
                VersionNumber = vNum;
            }

        }

        protected override void LoadDataSpecific(DbDataReader dr) {
            // A missing column makes the reader indexer throw IndexOutOfRangeException, and
            // MissingColumnError reports it instead of letting it propagate. Fields read before
            // the missing column keep their new values; the fields after it keep their old ones.
            try {
                _BaseObject = AssignValue(_BaseObject, dr["BaseObject"]);
                // CLASSIC_1 is the fallback whenever the stored text does not parse as a Format.
                _TableFormat = Format.CLASSIC_1;
                string formatValue = "";
                formatValue = AssignValue(formatValue, dr["TableFormat"]);
                try {
                    // The parse ignores case and also accepts numeric strings, so "classic_1" and
                    // "8" both give CLASSIC_1. A number outside 0–17 parses without error and
                    // falls to the fallback in GetWdTableFormat later. An empty string throws
                    // ArgumentException and lands on CLASSIC_1.
                    _TableFormat = (Format)Enum.Parse(typeof(Format), formatValue, true);
                } catch (ArgumentException) {
                    _TableFormat = Format.CLASSIC_1;
                }
                _Borders = AssignValue(_Borders, dr["Borders"]);
                _Shading = AssignValue(_Shading, dr["Shading"]);
                _Font = AssignValue(_Font, dr["Font"]);
                _Colour = AssignValue(_Colour, dr["Colour"]);
                _AutoFit = AssignValue(_AutoFit, dr["AutoFit"]);
                _HeadingRows = AssignValue(_HeadingRows, dr["HeadingRows"]);
                _LastRow = AssignValue(_LastRow, dr["LastRow"]);
            }
            catch (IndexOutOfRangeException e) {
                TBase.MissingColumnError(DatabaseTableName, e.Message);
            }
        }

    }
}
