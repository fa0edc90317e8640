using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Garrora.Data;

namespace Garrora
{
	/// <summary>
    /// A property that is marked with a Calculated Property will have a DB column in the Database, 
    /// but the calc in the BusinessObject will be calculated using a function.  Then the .Write() function will 
	/// ignore this property and not save it.
	/// The rest of the Garrora framework will look at this (since it descends from database) and show the readonly column in the grid and report
	/// It will be read-only
    /// </summary>
    public class CalculatedPropertyAttribute : Attribute
    {
        public CalculatedPropertyAttribute()
        {
        }
    }
	
	/// <summary>
	/// DisplayName base class.
	/// </summary>
	public abstract class AttributeWithDisplayName : Attribute
	{
		/// <summary>
		/// Gets or sets the string displayed in a grid heading, lookup page title, etc.
		/// By default the name of the property is used, but with first letter sflowing and underscores (_) removed.
		/// </summary>
		public virtual string DisplayName { get; set; }
		
	}

	/// <summary>
	/// This attribute is used to mark a property as available to be searched when generic search performed.
	/// At the moment it onlly applies to client searches.  And I don't know of any generic staff search going on.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class AvalibleToGenericSearch : AttributeWithDisplayName
	{
		/// <summary>
		/// if set to <c>true</c> the property is asearchable field.
		/// </summary>
		private bool isAbalible = false;
		
		/// <summary>
		/// if set to <c>true</c> the this is the first-default column searched.
		/// </summary>
		private bool isDefault = false;

		/// <summary>
		/// Gets a value indicating whether this instance is available.
		/// </summary>
		public bool IsAvailable
		{
			get
			{
				return isAbalible;
			}
		}

		/// <summary>
		/// Gets or sets the display name of the field.
		/// For example, inthe Generic client search you have choice oh "PP"
		/// which searches 'PostCode' or 'Phone'.

		/// This is set by the 'DisplayName' property thru the class, which defaults to the DBFieldName
		/// </summary>
		/// <value>
		/// The display name.
		/// </value>
		public override string DisplayName
		{
			get;set;
		}

		/// <summary>
		/// Gets the database field name.
		/// </summary>
		/// <value>
		/// The database field name.
		/// </value>
		public string DBFieldName
		{
			get
			{
				return dbFieldName;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this is the default.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is default; otherwise, <c>false</c>.
		/// </value>
		public bool IsDefault
		{
			get
			{
				return isDefault;
			}
		}
		
		/// <summary>
		/// The DB field name.
		/// </summary>
		private string dbFieldName = "";

		/// <summary>
		/// Initializes a new instance of the <see cref="AvalibleToGenericSearch"/> class.
		/// </summary>
		/// <param name="avalible">if set to <c>true</c> [avalible].</param>
		/// <param name="dbField">The database field.</param>
		public AvalibleToGenericSearch(bool avalible, string dbField)
		{
			// Both constructors copy the database field name into DisplayName, so a search option
			// shows the raw field name until something sets DisplayName after construction.
			isAbalible = avalible;
			this.dbFieldName = dbField;
			this.DisplayName = dbFieldName;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AvalibleToGenericSearch"/> class.
		/// </summary>
		/// <param name="avalible">if set to <c>true</c> [avalible].</param>
		/// <param name="dbField">The database field.</param>
		/// <param name="isDefault">if set to <c>true</c> [is default].</param>
		public AvalibleToGenericSearch(bool avalible, string dbField, bool isDefault)
		{
			// Same as the two-argument constructor, and it is the only way to set isDefault, which
			// cannot be changed after construction.
			isAbalible = avalible;
			this.dbFieldName = dbField;
			this.isDefault = isDefault;
			this.DisplayName = dbFieldName;
		}


	}
	
	/// <summary>
	/// Allow the conditional inclusian/exclusion of a field to the mail-merge list
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class AvalibleToPrint : Attribute
	{
		/// <summary>
		/// Gets a value indicating whether this instance is available.
		/// </summary>
		public bool IsAvailable
		{
			get
			{
				return isAbalible;
			}
		}
		
		/// <summary>
		/// The initialiser value is always overwritten by the only constructor, so every instance
		/// carries exactly the flag passed to it.
		/// </summary>
		private bool isAbalible = true;

		
		public AvalibleToPrint(bool avalible)
		{
			isAbalible = avalible;
		}
		
	}
	
	/// <summary>
	/// Don't USE - I think this is depricated.  Just left in for past compatability.
	/// AdditionalProperties only.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class DatabaseFieldName : AttributeWithDisplayName
	{
		/// <summary>
		/// The database column.
		/// </summary>
		public string Column;
		
		/// <summary>
		/// Gets or sets the name of the property displayed in Database Mapping Configuration
		/// </summary>
		public override string DisplayName
		{
			get;set;
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="DatabaseFieldName"/> class.
		/// </summary>
		/// <param name="column">The column.</param>
		public DatabaseFieldName(string column)
		{
			// DisplayName starts equal to the column name and only differs if it is set after
			// construction.
			Column = column;
			DisplayName = column;
		}
	}



	/// <summary>
	/// When demo data is loaded, Demo Dates are date stamped using today as a refernece.
	/// This attribute when applied to a date time will tell it to move the date back to a demo date.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class GarroraDemoDate : System.Attribute
	{
		public GarroraDemoDate()
		{
		}
	}

	/// <summary>
	/// Used to mark properties that can be added into emails and mail merge documents as merge fields
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class GarroraMailMerge : AttributeWithDisplayName
	{
		/// <summary>
		/// Gets sets the display name of the mail merge field.  By default the name of the property or what has
		/// been set with this attribute is used.
		/// </summary>
		public override string DisplayName{ get; set; }
		
		/// <summary>
		/// Gets or sets the name of the underlying property.
		/// </summary>
		public string PropertyName{get;set;}
		
		/// <summary>
		/// Gets or sets the is list property.
		/// </summary>
		/// <value>
		/// The is list property.
		/// </value>
		public bool IsListProperty { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [show by default].
		/// </summary>
		/// <value>
		///   <c>true</c> if [show by default]; otherwise, <c>false</c>.
		/// </value>
		public bool ShowByDefault { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="GarroraMailMerge"/> class for the property it
		/// marks, under the given display name.
		/// </summary>
		/// <param name="displayName">The display name.</param>
		/// <param name="showByDefault">if set to <c>true</c> [show by default].</param>
		public GarroraMailMerge(string displayName, bool showByDefault)
		{
			DisplayName = displayName;
			ShowByDefault = showByDefault;
			IsListProperty = false;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GarroraMailMerge"/> class.
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		/// <param name="displayName">The display name.</param>
		public GarroraMailMerge(string propertyName, string displayName)
		{
			// Mail-merge fields are shown by default and are not list properties unless a longer
			// constructor says otherwise.
			DisplayName = displayName;
			PropertyName = propertyName;
			ShowByDefault = true;
			IsListProperty = false;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GarroraMailMerge"/> class.
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		/// <param name="displayName">The display name.</param>
		/// <param name="isListProperty">if set to <c>true</c> [is list property].</param>
		public GarroraMailMerge(string propertyName, string displayName, bool isListProperty)
		{
			// Same defaults as the two-argument constructor, but the caller chooses whether the
			// field is a list property.
			DisplayName = displayName;
			PropertyName = propertyName;
			ShowByDefault = true;
			IsListProperty = isListProperty;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GarroraMailMerge"/> class.
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		/// <param name="displayName">The display name.</param>
		/// <param name="isListProperty">if set to <c>true</c> [is list property].</param>
		/// <param name="showByDefault">if set to <c>true</c> [show by default].</param>
		public GarroraMailMerge(string propertyName, string displayName, bool isListProperty, bool showByDefault)
		{
			// This is the only constructor that lets the caller hide the field by default.
			DisplayName = displayName;
			PropertyName = propertyName;
			ShowByDefault = showByDefault;
			IsListProperty = isListProperty;
		}
	}
	
	/// <summary>
	/// Describes a property of a class that can be directly populated from imported data.
	/// Deliberately retains old naming from Garrora 7 to facilitate migration
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
    public sealed class ImportField : System.Attribute
    {

        /// <summary>
        /// Both fields are readonly, so they can only be set through the constructors.
        /// </summary>
        public readonly string Name;
        public readonly bool ShowInMappingSetup;

        public ImportField(string name)
        {
            // A field is listed in the mapping setup unless the two-argument constructor turns it
            // off.
            this.ShowInMappingSetup = true;
            this.Name = name;
        }

        public ImportField(string name, bool showInMappingSetup)
        {
            this.ShowInMappingSetup = showInMappingSetup;
            this.Name = name;
        }
    }
	
	/// <summary>
	/// AllowMultiple is false, so a property maps to at most one CSV header.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public class CsvImportFieldAttribute : Attribute
	{
		/// <summary>
		/// The setter is private, so the header is fixed once the constructor has run.
		/// </summary>
		public string CsvHeader {get; private set;}

	    /// <summary>
		/// Initializes a new instance of the <see cref="CsvImportFieldAttribute"/> class.
		/// </summary>
		/// <param name="csvHeader">The header value of the column to map from the incoming CSV file.</param>
		public CsvImportFieldAttribute(string csvHeader)
		{
			// The header is stored exactly as given, with no trimming and no check for null or
			// empty.
			this.CsvHeader = csvHeader;
		}
	}	
	 
	/// <summary>
    /// Indicates if a property should be show in the reports module, and if it should be shown by default.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class GarroraReportOptions : Attribute
    {

		
		/// <summary>
		/// The _ can show
		/// </summary>
        private bool _CanShow;
		/// <summary>
		/// The _ show by default
		/// </summary>
        private bool _ShowByDefault;
		/// <summary>
		/// The _ column heading
		/// </summary>
        private string _ColumnHeading;
		/// <summary>
        /// Defines what Sage 200 defines as a filter.
		/// There is no relwevance in Garrora.
        /// </summary>
        private eSummaryType _SummaryType;

		/// <summary>
		/// The _ display format
		/// </summary>
        private eDisplayFormat _DisplayFormat;

		/// <summary>
		/// The report usage
		/// </summary>
		private eUsage _Usage;

		/// <summary>
		/// Alignment of text in heading and cell
		/// </summary>
		private eAlignment _Alignment;

		/// <summary>
		/// Gets the alignment.
		/// </summary>
		/// <value>
		/// The alignment.
		/// </value>
		public eAlignment Alignment
		{
			get { return _Alignment; }
		}

		/// <summary>
		/// Gets a value indicating whether column is shown in Reports Only.
		/// </summary>
		/// <value>
		/// The usage.
		/// </value>
		public eUsage Usage
		{
			get { return _Usage; }
		}

		/// <summary>
		/// Gets the format in which the value should be displayed.
		/// </summary>
		/// <value>
		/// The format of the display.
		/// </value>
		public eDisplayFormat DisplayFormat
		{
			get { return _DisplayFormat; }
		}

        /// <summary>
        /// Gets the type of the filter.
        /// </summary>
        /// <value>
        /// The type of the filter.
        /// </value>
        public eSummaryType SummaryType
        {
            get { return _SummaryType; }
        }

		/// <summary>
		/// Gets a value indicating whether this instance can show in a report..
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance can show; otherwise, <c>false</c>.
		/// </value>
		public bool CanShow
		{
			get { return _CanShow; }
		}

		/// <summary>
		/// Gets a value indicating whether [show by default].
		/// </summary>
		/// <value>
		///   <c>true</c> if [show by default]; otherwise, <c>false</c>.
		/// </value>
		public bool ShowByDefault
		{
			get { return _ShowByDefault; }
		}

		/// <summary>
		/// Gets the column heading to be used when the report is output. If empty, the column heading will 
		/// be generated from the property name.
		/// </summary>
		/// <value>
		/// The column heading.
		/// </value>
		public string ColumnHeading
		{
			get { return _ColumnHeading; }
		}
        
		/// <summary>
		/// Initializes a new instance of the <see cref="GarroraReportOptions"/> class.
		/// </summary>
		/// <param name="canShow">if set to <c>true</c> [can show].</param>
		/// <param name="showByDefault">if set to <c>true</c> [show by default].</param>
        public GarroraReportOptions(bool canShow, bool showByDefault)
            : this(canShow, showByDefault, "", eDisplayFormat.None, eSummaryType.None, eUsage.ListsAndReports, eAlignment.Default)
        {
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="GarroraReportOptions"/> class.
		/// </summary>
		/// <param name="canShow">if set to <c>true</c> [can show].</param>
		/// <param name="showByDefault">if set to <c>true</c> [show by default].</param>
		/// <param name="columnHeading">The column heading.</param>
		public GarroraReportOptions(bool canShow, bool showByDefault, string columnHeading)
            : this(canShow, showByDefault, columnHeading, eDisplayFormat.None, eSummaryType.None, eUsage.ListsAndReports, eAlignment.Default)
        {
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="GarroraReportOptions"/> class.
		/// </summary>
		/// <param name="canShow">if set to <c>true</c> [can show].</param>
		/// <param name="showByDefault">if set to <c>true</c> [show by default].</param>
		/// <param name="columnHeading">The column heading.</param>
		/// <param name="usage">The usage.</param>
		public GarroraReportOptions(bool canShow, bool showByDefault, string columnHeading, eUsage usage)
            : this(canShow, showByDefault, columnHeading, eDisplayFormat.None, eSummaryType.None, usage, eAlignment.Default)
        {
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="GarroraReportOptions"/> class.
		/// </summary>
		/// <param name="canShow">if set to <c>true</c> [can show].</param>
		/// <param name="showByDefault">if set to <c>true</c> [show by default].</param>
		/// <param name="columnHeading">The column heading.</param>
		/// <param name="displayFormat">The display format.</param>
		public GarroraReportOptions(bool canShow, bool showByDefault, string columnHeading, eDisplayFormat displayFormat)
            : this(canShow, showByDefault, columnHeading, displayFormat, eSummaryType.None, eUsage.ListsAndReports, eAlignment.Default)
        {
        }


		/// <summary>
		/// Initializes a new instance of the <see cref="GarroraReportOptions"/> class.
		/// </summary>
		/// <param name="canShow">if set to <c>true</c> [can show].</param>
		/// <param name="showByDefault">if set to <c>true</c> [show by default].</param>
		/// <param name="columnHeading">The column heading.</param>
		/// <param name="summaryType">Type of the summary.</param>
        public GarroraReportOptions(bool canShow, bool showByDefault, string columnHeading,    eSummaryType summaryType)
            : this(canShow, showByDefault, columnHeading, eDisplayFormat.None, summaryType, eUsage.ListsAndReports, eAlignment.Default)
        {
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="GarroraReportOptions"/> class.
		/// </summary>
		/// <param name="canShow">if set to <c>true</c> [can show].</param>
		/// <param name="showByDefault">if set to <c>true</c> [show by default].</param>
		/// <param name="columnHeading">The column heading.</param>
		/// <param name="displayFormat">The display format.</param>
		/// <param name="summaryType">Type of the summary.</param>
		/// <param name="usage">The usage.</param>
		/// <param name="alignment">The alignment.</param>
        public GarroraReportOptions(bool canShow, bool showByDefault, string columnHeading, eDisplayFormat displayFormat, eSummaryType summaryType, eUsage usage = eUsage.ListsAndReports, eAlignment alignment = eAlignment.Default)
        {
			// Every shorter constructor chains here, so this is the one place where the option
			// fields are assigned.
			_Alignment = alignment;
			_Usage = usage;
			_CanShow = canShow;
            _ShowByDefault = showByDefault;
            _ColumnHeading = columnHeading;
            _SummaryType = summaryType;
            _DisplayFormat = displayFormat;
        }

		/// <summary>
		/// Aligment of text
		/// </summary>
		public enum eAlignment
		{
			/// <summary>
			/// The default
			/// </summary>
			Default,
			/// <summary>
			/// The left
			/// </summary>
			Left,
			/// <summary>
			/// The right
			/// </summary>
			Right,
			/// <summary>
			/// The centre
			/// </summary>
			Centre
		}

		/// <summary>
		/// The format in which to render a property value.
		/// </summary>
		public enum eDisplayFormat
        {
			/// <summary>
			/// No special format, ToString is used.
			/// </summary>
			None,
			/// <summary>
			/// Money
			/// </summary>
			Money,
			/// <summary>
			/// Money in an object that has a currency on it..
			/// </summary>
			MoneyObjectCurrency,
			/// <summary>
			/// Percentage
			/// </summary>
			Percent,
			/// <summary>
			/// Percentage with no significant figures
			/// </summary>
			PercentNoSigFigs,
			/// <summary>
			/// Date and time
			/// </summary>
			DateAndTime,
			/// <summary>
			/// Datetime and seconds
			/// </summary>
			DateAndTimeSeconds,
			
			/// <summary>
            /// Date only (no time represented)
			/// </summary>
			DateOnly,
			/// <summary>
			/// Time only (No date represented)
			/// </summary>
			TimeOnly,
			/// <summary>
			/// The decimal2 00
			/// </summary>
			Decimal2_00,
			/// <summary>
			/// The decimal2
			/// </summary>
			Decimal2,
            /// <summary>
            /// A time span.
            /// </summary>
            TimeSpan,
            /// <summary>
            /// Boolean (yes/no)
            /// </summary>
            Boolean,

            /// <summary>
            /// URL that needs to be enabled (Requires export to Excel from Reports)
            /// </summary>
            Website,
            /// <summary>
            /// E-mail address that needs to be enabled (Requires export to Excel from Reports)
            /// </summary>
            Email
        }

		/// <summary>
		/// The Summary
		/// </summary>
		public enum eSummaryType
        {
			/// <summary>
			/// No summary.
			/// </summary>
			None,
			/// <summary>
			/// Summary is sum.
			/// </summary>
			Sum,
			/// <summary>
			/// Summary is average.
			/// </summary>
			Average,
			/// <summary>
			/// A custom summary.
			/// </summary>
			Custom
        }

		/// <summary>
		/// The usage
		/// </summary>
		public enum eUsage
		{
			/// <summary>
			/// The lists and reports
			/// </summary>
			ListsAndReports,//Also known as 'ALL'
			/// <summary>
			/// The reports only
			/// </summary>
			ReportsOnly
		}
    }
				
	/// <summary>
	/// Defines that a property can have advanced search filter performed on it.
	/// It's marked up with the filter of the SQL RHS, such as =, &gt;, Like etc.
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	public class GarroraCanFilterAttribute : System.Attribute
	{

	    /// <summary>
	    /// Field to determine if this field can be filtered by the generic filter
	    /// </summary>
	    private bool _canFilter;

        /// <summary>
        /// Field to determine if the field is internal
        /// </summary>
        private bool _internal;

	    /// <summary>
        /// Is this a classification?
        /// </summary>
	    private bool _isClassification;

        /// <summary>
        /// Is this a free classification?
        /// </summary>
	    private bool _isFreeClassification;

        /// <summary>
        /// What DB type does this support?
        /// </summary>
	    private List<Core.eDatabaseType> _dbTypes;

        /// <summary>
        /// The classification free type.
        /// </summary>
	    private eClassificationFreeType _classificationFreeType;

        /// <summary>
        /// This field is set only by the six-argument constructor, so every other constructor
        /// leaves it false.
        /// </summary>
        private bool _isDefault;

	    /// <summary>
	    /// Gets a value indicating supported database types; null/default indicates that all database are supported
	    /// </summary>

        public List<Core.eDatabaseType> DBTypes
	    {
            // This stays null unless a database type array was passed to the six-argument
            // constructor, and null means all databases are supported.
            get { return _dbTypes; }
	    }

        public bool IsDefault
        {
            get { return _isDefault; }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="GarroraCanFilterAttribute"/> is available.
        /// </summary>
        /// <value>
        ///   <c>true</c> if available; otherwise, <c>false</c>.
        /// </value>
        public bool CanFilter
        {
            get
            {
                return this._canFilter;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is internal.
        /// </summary>
        /// <value>
        ///   <c>true</c> if internal; otherwise, <c>false</c>.
        /// </value>
        public bool Internal
        {
            get
            {
                return this._internal;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is a classification.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is classification; otherwise, <c>false</c>.
        /// </value>
	    public bool IsClassification
	    {
	        get { return _isClassification; }
	    }

        /// <summary>
        /// Gets a value indiating whether this instance is free text classification
        /// </summary>
	    public bool IsFreeClassification
	    {
            get { return _isFreeClassification; }
	    }

        public eClassificationFreeType FreeType
        {
            get { return _classificationFreeType; }
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="GarroraCanFilterAttribute"/> class.
		/// </summary>
	    public GarroraCanFilterAttribute()
		{
			this._canFilter = true;
            this._internal = false;
		    _isClassification = false;
            _isFreeClassification = false;
            // Text is the free-classification type used whenever the caller does not supply one.
            _classificationFreeType = eClassificationFreeType.Text;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GarroraCanFilterAttribute"/> class.
		/// </summary>
		/// <param name="isClassificationField">if set to <c>true</c> [is classification].</param>
		public GarroraCanFilterAttribute(bool isClassificationField)
		{
            // The classification flag comes from the caller, but the attribute is never internal
            // and never a free classification.
            _internal = false;
            this._canFilter = true;
            this._isClassification = isClassificationField;
            _isFreeClassification = false;
            _classificationFreeType = eClassificationFreeType.Text;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GarroraCanFilterAttribute"/> class.
		/// </summary>
		/// <param name="isClassification">if set to <c>true</c> [is classification].</param>
		/// <param name="isInternal">if set to <c>true</c> [is internal].</param>
		public GarroraCanFilterAttribute(bool isClassification, bool isInternal)
		{
            // This matches the one-argument constructor, except that the caller also decides
            // whether the field is internal.
            _internal = isInternal;
            this._canFilter = true;
            this._isClassification = isClassification;
            _isFreeClassification = false;
            _classificationFreeType = eClassificationFreeType.Text;
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="GarroraCanFilterAttribute"/> class.
        /// </summary>
        /// <param name="isClassification">if set to <c>true</c> [is classification].</param>
        /// <param name="isInternal">if set to <c>true</c> [is internal].</param>
        /// <param name="isFreeClassification">if set to <c>true</c> [is free classification].</param>
        /// <param name="classificationFreeType">Type of the classification free.</param>
        public GarroraCanFilterAttribute(bool isClassification, bool isInternal, bool isFreeClassification, eClassificationFreeType classificationFreeType)
		{
            // This constructor leaves _isDefault false and _dbTypes null.
            _internal = isInternal;
            this._canFilter = true;
            _isClassification = isClassification;
            _isFreeClassification = isFreeClassification;
            _classificationFreeType = classificationFreeType;
        }

        /// <summary>
        /// Passing null for dbTypes leaves DBTypes null, which means all databases are supported.
        /// </summary>
        public GarroraCanFilterAttribute(bool isClassification, bool isInternal, bool isFreeClassification, eClassificationFreeType classificationFreeType, bool isDefault) : this(isClassification, isInternal, isFreeClassification, classificationFreeType, isDefault, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GarroraCanFilterAttribute"/> class.
        /// </summary>
        /// <param name="isClassification">if set to <c>true</c> [is classification].</param>
        /// <param name="isInternal">if set to <c>true</c> [is internal].</param>
        /// <param name="dbTypes">Database types which are supported or null for all/default</param>
        public GarroraCanFilterAttribute(bool isClassification, bool isInternal, params eDatabaseType[] dbTypes)
            : this(isClassification, isInternal, false, eClassificationFreeType.Text, false, dbTypes)
        {
            
        }

        /// <summary>
        /// Named form of the field classes that say whether a field can be filtered and shown:
        /// canFilter false keeps the field off the filter lists; canDisplay is not consulted.
        /// </summary>
        public GarroraCanFilterAttribute(bool canFilter, bool canDisplay, bool isClassificationField)
            : this(isClassificationField, false, false, eClassificationFreeType.Text, false, null)
        {
            _canFilter = canFilter;
        }

        /// <summary>
        /// Named form of the newer field classes. hidden (or isHidden) marks the field internal; a
        /// classification field named here holds the free value of the given classificationFreeType
        /// (the plain classification fields use the one- and three-argument forms). required,
        /// readOnly, canDisplay and canBeSelected are not consulted by the filter lists.
        /// </summary>
        public GarroraCanFilterAttribute(bool hidden = false, bool required = false, bool isClassificationField = false,
            eClassificationFreeType classificationFreeType = eClassificationFreeType.Text, bool canFilter = true,
            bool canDisplay = true, bool canBeSelected = true, bool isHidden = false, bool readOnly = false)
            : this(isClassificationField, hidden || isHidden, isClassificationField, classificationFreeType, false, null)
        {
            _canFilter = canFilter;
        }

        /// <summary>
        /// Every other constructor either chains here or sets the same fields by hand, so a new
        /// field must be assigned in each of them.
        /// </summary>
        public GarroraCanFilterAttribute(bool isClassification, bool isInternal, bool isFreeClassification, eClassificationFreeType classificationFreeType, bool isDefault, eDatabaseType[] dbTypes)
        {
            _internal = isInternal;
            this._canFilter = true;
            _isClassification = isClassification;
            _isFreeClassification = isFreeClassification;
            _classificationFreeType = classificationFreeType;
            _isDefault = isDefault;
            // A null array is kept as a null list rather than an empty one, because an empty list
            // would instead read as supporting no database at all.
            if (dbTypes != null)
            {
                // The array is copied into a new list, so later changes to the caller's array do
                // not affect this attribute.
                _dbTypes = new List<eDatabaseType>(dbTypes);
            }
        }
	}
	
    /// <summary>
    /// A static attribute has special referential significane within the lookup lists and search speed
    /// For COM, etc - it's also useful to be able to label which fields are going to be static as most lists are static
    /// </summary>
	[AttributeUsage(AttributeTargets.Field)]
    public class GarroraCacheFlag : Attribute
    {
        public GarroraCacheFlag()
        {

        }
	}
	

	
	    /// <summary>
    /// Any property on a database class that represents a blob or binary data
    /// must be marked with this attribute
    /// </summary>
    public class GarroraFileFlag : Attribute
    {

        /// <summary>
        /// The string argument is never read or stored, so any value can be passed.
        /// </summary>
        public GarroraFileFlag(string test)
        {
        }
    }
	
	/// <summary>
	/// Displays a name for an action recipient e.g. 'Author'
	/// Also Specifies an interface type that the recepient must support 
	/// (e.g. IStaff or IContact) - if the interfaceType is IStaff then 'Internal staff only' is 'true'
	/// </summary>
	public sealed class ActionRecipient : AttributeWithDisplayName
	{

		/// <summary>
		/// Gets or sets the display name.
		/// </summary>
		/// <value>
		/// The name of the display.
		/// </value>
		public override string DisplayName
		{
			get;
			set;
		}

		///<summary>
		/// Gets or sets the type of the interface.
		/// </summary>
		/// <value>
		/// The type of the interface.
		/// </value>
		public System.Type InterfaceType
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is staff.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is staff; otherwise, <c>false</c>.
		/// </value>
		public bool IsStaff { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ActionRecipient"/> class.
		/// </summary>
		/// <param name="displayName">The name of the display.</param>
		public ActionRecipient(string displayName)
		{
			DisplayName = displayName;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ActionRecipient"/> class.
		/// </summary>
		/// <param name="displayName">The name of the display.</param>
		/// <param name="interfaceType">Type of the interface.</param>
		public ActionRecipient(string displayName, System.Type interfaceType)
		{
			// IsStaff is not derived from interfaceType here; it stays false unless it is set
			// separately.
			DisplayName = displayName;
			InterfaceType = interfaceType;
		}
	}
	
	    /// <summary>
    /// See 'DisplayInbox' for more detail
    /// </summary>
    public sealed class UserVisibleAttribute : AttributeWithDisplayName
    {
		
		/// <summary>
		/// Gets or sets the string displayed in a grid heading, lookup page title, etc.
		/// By default the name of the property is used, but with first letter sflowing and underscores (_) removed.
		/// </summary>
		public override string DisplayName
		{
			get;set;
		}

        /// <summary>
        /// Indicator that property represents a classification field
        /// </summary>
        public readonly bool IsClassification;

        /// <summary>
        /// The type of the property (always decorate) - required for some subsystems
        /// </summary>
	    public readonly System.Type PropertyType;

        /// <summary>
        /// Indicator that property should be editable in grid (only valid for simple column in grid)
        /// </summary>
	    public readonly bool Editable;

        /// <summary>
        /// Value that should be used to force property
        /// </summary>
        public readonly object ForcedValue;

        /// <summary>
        /// Create a new attribute; type should always be supplied, even when columns created by query database 
        /// </summary>
        /// <param name="displayName">The title of the column</param>
        /// <param name="propertyType">The type of the property</param>
        /// <param name="isClassification">Indicator that the value represents a classification ancestor id</param>
        public UserVisibleAttribute(string displayName, Type propertyType, bool isClassification = false)
        {        
            // This overload always makes the column editable, with no forced value.
            DisplayName = displayName;
            IsClassification = isClassification;    
            PropertyType = propertyType;
            Editable = true;
            ForcedValue = null;
        }

        /// <summary>
        /// Create a new attribute; type should always be supplied, even when columns created by query database
        /// </summary>
        /// <param name="displayName">The title of the column</param>
        /// <param name="isClassification">Indicator that the value represents a classification ancestor id</param>
        /// <param name="propertyType">The type of the property</param>
        /// <param name="editable">Is the cell editable on the grid?</param>
        /// <param name="forcedValue">The value of the cell - if set to null, will not force</param>
        public UserVisibleAttribute(string displayName, Type propertyType, bool editable, object forcedValue, bool isClassification = false)
        {
            // A null forcedValue means no value is forced on the cell.
            DisplayName = displayName;
            IsClassification = isClassification;
            PropertyType = propertyType;
            ForcedValue = forcedValue;
            Editable = editable;
        }
    }
	
	/// <summary>
	/// This class applied to a class, marks it as being innapropriate to delete.  In this case a different delete
	/// operation is used - which sets the deletion tag to true
	/// </summary>
	public sealed class PermanentAuditingAttribute : AttributeWithDisplayName
	{

        /// <summary>
        /// Initializes a new instance of the <see cref="PermanentAuditingAttribute"/> class.
        /// </summary>
        public PermanentAuditingAttribute()
        {
        }
	}
	
	/// <summary>
	/// Developer can declare classes/properties as being accessible via the call list
	/// and give the class a short name as it would be referred to by action rules
	/// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = true)]
	public sealed class CallListAccessibleAttribute : System.Attribute
	{

		/// <summary>
		/// The _ name
		/// </summary>
        private string _Name = string.Empty;

		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <value>
		/// The name.
		/// </value>
		public string Name
		{
			get { return _Name; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CallListAccessibleAttribute"/> class.
		/// </summary>
		/// <param name="name">The short name.</param>
		public CallListAccessibleAttribute(string name)
		{
			// The name is stored without any check, so null is accepted even though the field
			// starts as an empty string.
			this._Name = name;
		}
	}

    /// <summary>
    /// Attributes to indicate sequential number for data
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class GarroraObjectNumberAttribute : Attribute
    {
        public GarroraObjectNumberAttribute()
        {
        }
    }
}
