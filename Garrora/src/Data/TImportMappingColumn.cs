/*
 * Represents one stored row that maps a user column to a Garrora column inside an import mapping,
 * with a position and an optional list of From/To value conversions kept as XML text. Property
 * setters feed change tracking in the base class, and the parent mapping is loaded by ID on demand
 * and cached. The IsLink, IsLineItem, IsDuplicate, IsDuplicated and IsClashingLink checks consult
 * only an in-memory TImportMapping parent and return false without one. The conversion text is
 * parsed on first access to ValueConverters, and UpdateSpecific writes it back only after a
 * successful parse.
 */
#region "Using Statements"
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;
using Core;

using Core.Exceptions;

using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Reflection;
#endregion
namespace Garrora.Data
{
	public class TImportMappingColumn : TBase
	{
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TImportMappingColumn)].DatabaseTable;
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TImportMappingColumn)].FriendlyName;


	
		private int _ImportMappingID;
		private string _UserColumn;
		private string _GarroraColumn;
		private int _Position;
		private string _ValueConversions;

		private TImportMapping _ImportMapping;
	
		/// <summary>
		/// When false, the next ImportMapping read reloads the parent; the ImportMappingID setter
		/// clears it.
		/// </summary>
		public bool ImportMapping_CACHED;
		
		#region Properties
		
		protected override string GetDatabaseTableName{ get { return DatabaseTableName; } }

		protected override string GetObjectFriendlyName{ get { return FriendlyName; } }
		
		[DatabaseFieldName("ImportMappingID")]
		public int ImportMappingID  
		{
			get {  return _ImportMappingID;   }
			set {
				if (propertyChangeChecks(this, _ImportMappingID, value, nameof(ImportMappingID)))
				{
					_ImportMappingID = value; 
					// Invalidates the cached parent so the next read fetches the mapping for the
					// new ID.
					ImportMapping_CACHED = false; 									
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}		
		
		[DatabaseFieldName("UserColumn")]
		public string UserColumn  
		{
			get {  return _UserColumn;   }
			set {
				if (propertyChangeChecks(this, _UserColumn, value, nameof(UserColumn)))
				{
					_UserColumn = value; 
												
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}		
		
		[DatabaseFieldName("GarroraColumn")]
		public string GarroraColumn  
		{
			get {  return _GarroraColumn;   }
			set {
				if (propertyChangeChecks(this, _GarroraColumn, value, nameof(GarroraColumn)))
				{
					_GarroraColumn = value; 
												
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}		
		
		[DatabaseFieldName("Position")]
		public int Position  
		{
			get {  return _Position;   }
			set {
				if (propertyChangeChecks(this, _Position, value, nameof(Position)))
				{
					_Position = value; 
												
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}		
		
		[DatabaseFieldName("ValueConversions")]
		public string ValueConversions  
		{
			get {  return _ValueConversions;   }
			set {
				if (propertyChangeChecks(this, _ValueConversions, value, nameof(ValueConversions)))
				{
					_ValueConversions = value; 
												
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}		
		
		public TImportMapping ImportMapping 
		{
			get {
				// A non-positive ID or a missing record leaves null, and that null is cached too,
				// so no reload happens until the flag is cleared. For example, ImportMappingID 0
				// yields null on every read.
				if (!ImportMapping_CACHED)
				{
					_ImportMapping = null;
					if (this.ImportMappingID>0)
						try {
							 _ImportMapping = new TImportMapping(this.ImportMappingID, eReadOptions.Active);
						}
						catch (RecordNotFoundException) {}
					ImportMapping_CACHED = true;
				}
				return _ImportMapping; 
			}
		}
		#endregion
		
		
		public string GetDropDown()
		{
			// Prefers the in-memory parent and falls back to loading the mapping by ID.
			TImportMapping eg = this.ParentObject as TImportMapping;
			if (eg == null)
				eg = this.ImportMapping;

			// Returns the DropDownName of the first known column whose Name equals GarroraColumn,
			// or an empty string if none matches.
			if (eg.GarroraColumnNames.Exists(o => o.Name == GarroraColumn))
				return eg.GarroraColumnNames.First(o => o.Name == GarroraColumn).DropDownName;

			return string.Empty;
		}

		public string GetClassificationDropDown()
		{
			// Same lookup as GetDropDown, but returns ClassificationDropDownName.
			TImportMapping eg = ParentObject as TImportMapping;
			if (eg == null)
				eg = ImportMapping;

			if (eg.GarroraColumnNames.Exists(o => o.Name == GarroraColumn))
				return eg.GarroraColumnNames.First(o => o.Name == GarroraColumn).ClassificationDropDownName;

			return string.Empty;
		}

		#region Constructors
		/// <summary>
		/// ID -1 makes the main constructor skip the database read.
		/// </summary>
		public TImportMappingColumn() : this(-1, eReadOptions.none) {}

		public TImportMappingColumn(int ItemID, eReadOptions opt) : base(ItemID, opt)
		{
			UseLockingForThisObject = false;
			_databaseTableName  = DatabaseTableName;
			// Only positive IDs are read from the database; other IDs give an unsaved object.
			if (ItemID>0)
				ReadDatabase();
		}

		public static List<TImportMappingColumn> GetList(int importMappingID, TBase parent)
		{
			// Selects the rows of one mapping and passes the parent on to the generic loader.
			return GetList<TImportMappingColumn>(Sql.Format("select * from {0} where [ImportMappingID]={1} {!dad}", DatabaseTableName, importMappingID), parent);			
		}
		#endregion
		
		public bool IsDuplicated
		{
			get
			{
				// Only meaningful inside a TImportMapping parent; an empty GarroraColumn never
				// counts as a duplicate.
				if (string.IsNullOrEmpty(GarroraColumn) || ParentObject == null || !(ParentObject is TImportMapping))
					return false;

				// Other columns are matched by a different ID, so every column sharing the target
				// is flagged. For example, IDs 5 and 7 both mapped to "X" are each reported as
				// duplicated.
				if ((ParentObject as TImportMapping).MappingColumns.Exists(o => o.ID != ID && o.GarroraColumn == GarroraColumn))
					return true;

				return false;
			}
		}

		public bool IsClashingLink
        {
			get
            {
				if (!IsLink || ParentObject == null || !(ParentObject is TImportMapping))
					return false;

				// Each other column evaluates IsLink against its own parent, so with two link
				// columns both report a clash.
				if ((ParentObject as TImportMapping).MappingColumns.Exists(o => o.ID !=ID && o.IsLink))
					return true;

				return false;
			}
        }

		public bool IsLink
        {
			get
            {
				if (ParentObject == null || !(ParentObject is TImportMapping))
					return false;

				TImportMapping eg = (ParentObject as TImportMapping);

				// A GarroraColumn absent from the parent's known names is never a link.
				return eg.GarroraColumnNames.Exists(o => o.Name == GarroraColumn) && (eg.GarroraColumnNames.Find(o => o.Name == GarroraColumn)).ColumnType == TImportMapping.ImportColumnInfo.eColumnType.Link;

			}
        }

		public bool IsLineItem
		{
			get
			{
				if (ParentObject == null || !(ParentObject is TImportMapping))
					return false;

				TImportMapping eg = (ParentObject as TImportMapping);
				// Same lookup as IsLink, but tests for the LineItem column type.
				return eg.GarroraColumnNames.Exists(o => o.Name == GarroraColumn) && (eg.GarroraColumnNames.Find(o => o.Name == GarroraColumn)).ColumnType == TImportMapping.ImportColumnInfo.eColumnType.LineItem;

			}
		}

		public bool IsDuplicate
		{
			get
			{
				if (ParentObject == null || !(ParentObject is TImportMapping))
					return false;

				TImportMapping eg = (ParentObject as TImportMapping);
				// Tests the target's column type, unlike IsDuplicated, which tests for repeated
				// targets among sibling columns.
				return eg.GarroraColumnNames.Exists(o => o.Name == GarroraColumn) && (eg.GarroraColumnNames.Find(o => o.Name == GarroraColumn)).ColumnType == TImportMapping.ImportColumnInfo.eColumnType.Duplicate;

			}
		}

		public string HasValueConvertersText
        {
			get
            {
				if (!HasValueConverters)
					return string.Empty;

				// Any non-empty converter list shows "YES"; no converters shows an empty string.
				return "YES";
            }
        }

		public bool HasValueConverters 
		{
			// Reading this triggers parsing of the stored conversion text through ValueConverters.
			get => ValueConverters != null && ValueConverters.Count > 0;
		}

		/// <summary>
		/// Wraps the array so XmlSerializer writes one root element around the list.
		/// </summary>
		public class ValueConverterContainer
        {
			public TImportMappingColumn.ValueConverter[] ValueConverterList { get; set; }
        }

		/// <summary>
		/// Serialises the current in-memory list, including any edits made through ValueConverters.
		/// </summary>
		private string SerialiseValueConverters()
        {
			using (var stream = new MemoryStream())
            {
				ValueConverterContainer wrapper = new ValueConverterContainer() {
					ValueConverterList = ValueConverters.ToArray()
				};
				XmlSerializer serialiser = new XmlSerializer(typeof(ValueConverterContainer));
				serialiser.Serialize(stream, wrapper);
				// Bytes are decoded as UTF-8 to match the serialiser's default encoding; any
				// leading byte-order mark character is removed from the resulting string.
				return Encoding.UTF8.GetString(stream.ToArray()).TrimStart('\uFEFF');
            }
		}

		private ValueConverterContainer DeserialiseValueConverters()
        {
			try
			{ 
				// Null or empty text gives an empty container, not null.
				if (!string.IsNullOrEmpty(_ValueConversions))
				{
					XmlSerializer serialiser = new XmlSerializer(typeof(ValueConverterContainer));
					using (var reader = new StringReader(_ValueConversions.TrimStart('\uFEFF')))
					using (var xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
					{
						if (serialiser.Deserialize(xmlReader) is ValueConverterContainer valueConverters)
							return valueConverters;
					}
				}

				// Also reached when the deserialised object is not a container.
				return new ValueConverterContainer() { ValueConverterList = new ValueConverter[] { } };
			}
			catch 
			{
				// Any parse failure returns null, which ValueConverters treats as not yet
				// deserialised.
				return null;
			}
        }

		private bool ValueConverters_deserialised;
		private List<ValueConverter> _ValueConverters;
		public List<ValueConverter> ValueConverters
        {
			get
            {
				if (!ValueConverters_deserialised)
                {					
					// The parsed result is cached until the flag is set.
					ValueConverterContainer container = DeserialiseValueConverters();
					_ValueConverters = container?.ValueConverterList.ToList() ?? new List<ValueConverter>();
					// On failure the list is empty and the flag stays false. The next access
					// parses again and replaces the list, so edits to that empty list are lost,
					// and saving leaves the stored text out of the update.
					ValueConverters_deserialised = container != null;					
				}

                return _ValueConverters;
            }
        }

		/// <summary>
		/// Holds one From/To replacement pair and raises PropertyChanged on every set, even when
		/// the value is unchanged.
		/// </summary>
		public class ValueConverter : INotifyPropertyChanged
        {
			public event PropertyChangedEventHandler PropertyChanged;

			private string _From;
			public string From 
			{ 
				get => _From; 
				set
                {
					_From = value;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("From"));
                }
			}

			private string _To;
			public string To
			{
				get => _To;
				set
				{
					_To = value;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("To"));
				}
			}

			public ValueConverter Clone()
            {
				// Makes a shallow copy; the strings are shared but immutable, and the
				// PropertyChanged delegate field is copied with it.
				return this.MemberwiseClone() as ValueConverter;
            }
        }		

		protected override TBase.eDeleteMethod DeleteMethod()
		{
			// Deletion uses the Archive method of the base class.
			return TBase.eDeleteMethod.Archive;
		}
		
		protected override void LoadDataSpecific(DbDataReader dr)
		{
			try
			{
				// Assigns the fields directly, bypassing the setters, so loading raises no change
				// notifications.
				_ImportMappingID = AssignValue(_ImportMappingID, dr["ImportMappingID"]);
				_UserColumn = AssignValue(_UserColumn, dr["UserColumn"]);
				_GarroraColumn = AssignValue(_GarroraColumn, dr["GarroraColumn"]);
				_Position = AssignValue(_Position, dr["Position"]);
				_ValueConversions = AssignValue(_ValueConversions, dr["ValueConversions"]);			
			}
			catch (IndexOutOfRangeException ie)
			{
				// The reader indexer throws IndexOutOfRangeException for a column the query did
				// not return, and that is reported as a missing column.
				MissingColumnError(DatabaseTableName, ie.Message);
			}
		}
		
		protected override void UpdateSpecific(bool isDraft, int previousID)
		{
			var ci = new ArrayList();
			// The version number is passed by reference so DoUpdate can advance it before it is
			// stored back.
			int vn = VersionNumber;
			
			ci.Add(new columnInfo("ImportMappingID",ImportMappingID));
			ci.Add(new columnInfo("UserColumn",UserColumn));
			ci.Add(new columnInfo("GarroraColumn",GarroraColumn));
			ci.Add(new columnInfo("Position",Position));
			// Unless the list was parsed, ValueConversions is left out of the column list, so
			// unread or unparseable stored text is not replaced.
			if (ValueConverters_deserialised)
            {
				ci.Add(new columnInfo("ValueConversions", SerialiseValueConverters()));
			}
			
			// DoUpdate's result becomes the ID, so a new row gets its assigned key here.
			ID = DoUpdate(ci, ref vn, isDraft);
			VersionNumber = vn;
		}
	}
}
