/*
 * Stores one rule record that ties a named property of a business object type (BaseObject) to a
 * target value, a comparison operator and a list of TPropertyAction children, and loads and saves
 * it through the TBase record methods. Most setters store a value only when propertyChangeChecks
 * accepts it and then report the change, while several getters load related data on first read
 * (the deserialised Condition, the root and target classifications, the action list) and remember
 * it through public _CACHED flags. UserValue, UserValue2 and UserValue_Display merge the separate
 * typed target columns into one value or text, chosen by PropertyType, the root classification's
 * free type and Operator. Saving writes this row first and then adds, updates or deletes each
 * child action against the row's ID, and LoadDataSpecific reads the same columns back. Static
 * helpers query the table, split rows into V2 and non-V2 sets by the IsPCNV2 column, and
 * InsertDefaults seeds two job rules.
 */
using System;
using System.Data.Common;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using Garrora.Data;
using Core.Exceptions;
using Core;
using Garrora.Utilities;
using Garrora.Search;

namespace Garrora.Data
{
    public class TPropertyChange : TBase
    {
        private string _propertyName;
        private Type _propertyType;
        private string _displayName;
        private string _baseObject;
        private bool _useChanges;
        private bool _isClassification;
        private int _classificationID;
        private bool _editable;
        private int _classificationToID;
        private DateTime? _dateTargetTo;
        private string _targetToText;
        private decimal? _TargetToNumber;
        private decimal? _TargetToNumber2;
        private DateTime? _dateTargetTo2;
        /// <summary>
        /// Byte form of Condition; the Condition getter deserialises it on first read, and
        /// UpdateSpecific saves these bytes rather than the object.
        /// </summary>
        private byte[] _SerialisedCondition;
        private bool _IsActionList;
        private string _ActionListParentType;
        private int _ActionListQuestionLinkID;
        private int _TargetToActionListAnswerLinkID;
        private int _ActionListTemplateID;
        private bool _IsPCNV2;
        /// <summary>
        /// HAS_CHANGED, HAS_INCREASED and HAS_DECREASED need no target value: UserValue then
        /// returns true and UserValue_Display shows only the operator text.
        /// </summary>
        private eSearchOperator _Operator;

        /// <summary>
        /// Also used when RootClassification cannot load by ClassificationID: the classification
        /// whose Description equals this text is taken instead.
        /// </summary>
        public override string DisplayName
        {
            get { return _displayName; }
            set
            {
                // Like the other plain setters here, the new value is stored and reported only
                // when propertyChangeChecks returns true for the old and new values; otherwise the
                // field keeps its old value.
                if (propertyChangeChecks(this, _displayName, value))
                {
                    _displayName = value;
                    // GetCurrentMethod().Name inside a setter is the accessor's name, so this
                    // passes "set_DisplayName"; the afterPropertyChangedCMN setters further down
                    // pass the bare property name instead.
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public string PropertyName
        {
            get { return _propertyName; }
            set
            {
                if (propertyChangeChecks(this, _propertyName, value))
                {
                    _propertyName = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Decides which target column UserValue and UserValue_Display read; it is saved as
        /// Type.ToString() and read back with Type.GetType.
        /// </summary>
        public Type PropertyType
        {
            get { return _propertyType; }
            set
            {
                if (propertyChangeChecks(this, _propertyType, value))
                {
                    _propertyType = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Friendly name of the watched object type; ParentType resolves it through PCNModules and
        /// GetTypeFromPropertyChange turns it into a type.
        /// </summary>
        public string BaseObject
        {
            get { return _baseObject; }
            set
            {
                if (propertyChangeChecks(this, _baseObject, value))
                {
                    _baseObject = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public bool UseChanges
        {
            get { return _useChanges; }
            set
            {
                if (propertyChangeChecks(this, _useChanges, value))
                {
                    _useChanges = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// First date target; UserValue returns it for date types and UserValue_Display prints it
        /// before DateTargetTo2.
        /// </summary>
        public DateTime? DateTargetTo
        {
            get { return _dateTargetTo; }
            set
            {
                if (propertyChangeChecks(this, _dateTargetTo, value))
                {
                    _dateTargetTo = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public DateTime? DateTargetTo2
        {
            get { return _dateTargetTo2; }
            set
            {
                if (propertyChangeChecks(this, _dateTargetTo2, value))
                {
                    _dateTargetTo2 = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public string TargetToText
        {
            get { return _targetToText; }
            set
            {
                if (propertyChangeChecks(this, _targetToText, value))
                {
                    _targetToText = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public decimal? TargetToNumber
        {
            get { return _TargetToNumber; }
            set
            {
                if (propertyChangeChecks(this, _TargetToNumber, value))
                {
                    _TargetToNumber = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public decimal? TargetToNumber2
        {
            get { return _TargetToNumber2; }
            set
            {
                if (propertyChangeChecks(this, _TargetToNumber2, value))
                {
                    _TargetToNumber2 = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public eSearchOperator Operator
        {
            get { return _Operator; }
            set
            {
                if (propertyChangeChecks(this, _Operator, value))
                {
                    _Operator = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public bool Editable
        {
            get { return _editable; }
            set
            {
                if (propertyChangeChecks(this, _editable, value))
                {
                    _editable = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Set once Condition has been read or assigned; while true, Condition returns the held
        /// object without looking at SerialisedCondition again.
        /// </summary>
        [GarroraCacheFlag]
        public bool _Condition_CACHED = false;

        private TPropertyCriteriaGroup _Condition;

        public TPropertyCriteriaGroup Condition
        {
            get
            {
                if (!_Condition_CACHED)
                {
                    // With no stored bytes _Condition stays as it is (null on a fresh object), yet
                    // the flag is still set, so later reads do not try again.
                    if (SerialisedCondition != null)
                    {
                        _Condition = Utils.BasicSerilizer.Deserilize<TPropertyCriteriaGroup>(SerialisedCondition);
                    }
                    _Condition_CACHED = true;

                }
                return _Condition;
            }
            set
            {
                _Condition = value;
                // Serialising here keeps the byte column in step with the object so UpdateSpecific
                // saves the new condition; the byte setter's change checks decide whether the
                // record is reported as changed.
                SerialisedCondition = Utils.BasicSerilizer.Serilize<TPropertyCriteriaGroup>(_Condition);
                _Condition_CACHED = true;
            }
        }

        public byte[] SerialisedCondition
        {
            get { return _SerialisedCondition; }
            set
            {
                // Assigning bytes directly does not clear _Condition_CACHED, so once Condition has
                // been read it keeps returning the earlier object until the flag is reset.
                if (propertyChangeChecks(this, _SerialisedCondition, value))
                {
                    _SerialisedCondition = value;
                    afterPropertyChangedCMN("SerialisedCondition");
                }
            }
        }

        public bool IsActionList
        {
            get { return _IsActionList; }
            set
            {
                if (propertyChangeChecks(this, _IsActionList, value))
                {
                    _IsActionList = value;
                    afterPropertyChangedCMN("IsActionList");
                }
            }
        }

        public string ActionListParentType
        {
            get { return _ActionListParentType; }
            set
            {
                if (propertyChangeChecks(this, _ActionListParentType, value))
                {
                    _ActionListParentType = value;
                    afterPropertyChangedCMN("ActionListParentType");
                }
            }
        }

        public int ActionListQuestionLinkID
        {
            get { return _ActionListQuestionLinkID; }
            set
            {
                if (propertyChangeChecks(this, _ActionListQuestionLinkID, value))
                {
                    _ActionListQuestionLinkID = value;
                    afterPropertyChangedCMN("ActionListQuestionLinkID");
                }
            }
        }

        public int TargetToActionListAnswerLinkID
        {
            get { return _TargetToActionListAnswerLinkID; }
            set
            {
                if (propertyChangeChecks(this, _TargetToActionListAnswerLinkID, value))
                {
                    _TargetToActionListAnswerLinkID = value;
                    afterPropertyChangedCMN("TargetToActionListAnswerLinkID");
                }
            }
        }

        public int ActionListTemplateID
        {
            get { return _ActionListTemplateID; }
            set
            {
                if (propertyChangeChecks(this, _ActionListTemplateID, value))
                {
                    _ActionListTemplateID = value;
                    afterPropertyChangedCMN("ActionListTemplateID");
                }
            }
        }

        /// <summary>
        /// Splits rows into two sets: the GetListV2 overloads return only rows where this is true,
        /// while the GetList overloads that take a property name treat false and null alike as the
        /// other set.
        /// </summary>
        public bool IsPCNV2
        {
            get { return _IsPCNV2; }
            set
            {
                if (propertyChangeChecks(this, _IsPCNV2, value))
                {
                    _IsPCNV2 = value;
                    afterPropertyChangedCMN("IsPCNV2");
                }
            }
        }

        public PCNTypeWrapper ParentType
        {
            get
            {
                // Resolved on every read with no caching, so each access repeats the lookup by
                // BaseObject.
                return PropertyChangeUtilsV2.PCNModules.ResolveByFriendlyName(BaseObject);
            }
        }

        public PCNActionListTable ActionListParentType_Type
        {
            get
            {
                // Same uncached lookup as ParentType, keyed on ActionListParentType.
                return PropertyChangeUtilsV2.PCNModules.ResolveActionListByFriendlyName(ActionListParentType);
            }
        }

        public bool IsClassification
        {
            get { return _isClassification; }
            set
            {
                if (propertyChangeChecks(this, _isClassification, value))
                {
                    // The field is assigned before RootClassification is read, because that getter
                    // only loads while IsClassification is true.
                    _isClassification = value;
                    if (_isClassification && RootClassification != null)
                    {
                        // Replaces the current ID with the ID of the classification
                        // RootClassification returned, whether that came from ClassificationID
                        // itself or from the DisplayName match.
                        ClassificationID = RootClassification.ID;
                    }
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public int ClassificationID
        {
            get { return _classificationID; }
            set
            {
                if (propertyChangeChecks(this, _classificationID, value))
                {
                    _classificationID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public int ClassificationToID
        {
            get { return _classificationToID; }
            set
            {
                if (propertyChangeChecks(this, _classificationToID, value))
                {
                    _classificationToID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Set after the first load attempt while IsClassification is true, even when nothing was
        /// found, so a null result is kept rather than looked up again.
        /// </summary>
        [GarroraCacheFlag]
        public bool RootClassification_CACHED = false;

        private TClassification _RootClassification;

        public TClassification RootClassification
        {
            get
            {
                // When IsClassification is false nothing is loaded and the held field is returned
                // as it is.
                if (!RootClassification_CACHED && IsClassification)
                {
                    try
                    {
                        // Reads with Archived options so archived classifications still resolve,
                        // then takes that classification's RootClassification; an ID of 0 or less
                        // skips straight to the match by name.
                        if (ClassificationID > 0)
                            _RootClassification = new TClassification(ClassificationID, eReadOptions.Archived).RootClassification;
                    }
                    catch (RecordNotFoundException)
                    {
                    }
                    // An absent record also arrives here with a null field, because the
                    // RecordNotFoundException above is swallowed.
                    if (_RootClassification == null)
                    {
                        //Try get it by display name instead
                        _RootClassification = TClassification.GetList().Find(o => o.Description == DisplayName);
                    }
                    RootClassification_CACHED = true;
                }
                return _RootClassification;
            }

        }

        /// <summary>
        /// Used by PropertyActionsIncludingDeleted, not by ToClassification below it; once true,
        /// the action list is served from memory.
        /// </summary>
        [GarroraCacheFlag]
        public bool PropertyActions_CACHED = false;

        private TClassification _toClassification;

        public TClassification ToClassification
        {
            get
            {
                // No flag guards this load: when the record is absent the field stays null, so
                // each later read queries the database again while _classificationToID is above 0.
                if (_toClassification == null && _classificationToID > 0)
                {
                    try
                    {
                        // Reads with Active options, unlike RootClassification, which also reads
                        // archived records.
                        _toClassification = new TClassification(_classificationToID, eReadOptions.Active);
                    }
                    catch (RecordNotFoundException)
                    {

                    }
                }
                return _toClassification;
            }
            set
            {
                _toClassification = value;
                // Keeps the saved ID in step; assigning null stores 0, which the getter treats as
                // no target.
                ClassificationToID = _toClassification != null ? _toClassification.ID : 0;
            }
        }

        //Transient Property
        private object _userValue;

        private object _userValue2;

        /// <summary>
        /// Merges the typed target columns into one value. The getter writes its pick into
        /// _userValue before returning it, and a branch that assigns nothing returns whatever that
        /// field last held.
        /// </summary>
        public object UserValue
        {
            get
            {
                //Assign based on type
                if (Operator == eSearchOperator.HAS_INCREASED || Operator == eSearchOperator.HAS_DECREASED || Operator == eSearchOperator.HAS_CHANGED)
                {
                    // A boxed true is returned and _userValue is left untouched.
                    return true;
                }
                else
                {
                    // A chosen classification is used only for non-free classification types; free
                    // types fall through to the date, yes/no and number checks based on FreeType.
                    if (PropertyType == typeof(TClassification)
                        && ToClassification != null
                        && RootClassification != null
                        && RootClassification.ClassificationType != eClassificationType.Free
                        && RootClassification.ClassificationType != eClassificationType.FreeMulti)
                    {
                        _userValue = ToClassification;
                    }
                    else if (PropertyType == typeof(DateTime) ||
                            PropertyType == typeof(DateTime?)
                            || (RootClassification != null && RootClassification.FreeType == eClassificationFreeType.DateTime)) //Populate with first date that has timestamp
                    {
                        // With no DateTargetTo the field keeps its previous value, which may be
                        // something set earlier through the setter.
                        if(DateTargetTo.HasValue)
                        _userValue = DateTargetTo.Value;
                    }
                    else if ((PropertyType == typeof(bool)
                        || (RootClassification != null && RootClassification.FreeType == eClassificationFreeType.YesNo))
                        && !string.IsNullOrEmpty(TargetToText))
                    {
                        bool parseResult;
                        // bool.TryParse accepts only True or False, ignoring case and surrounding
                        // white space, so "True" gives true while text such as "yes" gives false.
                        if (bool.TryParse(TargetToText, out parseResult))
                        {
                            _userValue = parseResult;
                        }
                        else
                        {
                            _userValue = false;
                        }
                    }
                    else if ((PropertyType == typeof(decimal)
                        || (RootClassification != null && RootClassification.FreeType == eClassificationFreeType.Number))
                        && TargetToNumber > 0)
                    {
                        // TargetToNumber > 0 is false for null, so a null, zero or negative number
                        // skips this branch and the last branch returns TargetToText instead.
                        _userValue = TargetToNumber;
                    }
                    else if (PropertyType == typeof(int) && TargetToNumber > 0) //Just reading a list index
                    {
                        // decimal.ToInt32 truncates toward zero, so a stored 2.7 gives 2; a value
                        // beyond the int range throws OverflowException.
                        _userValue = decimal.ToInt32(TargetToNumber.Value);
                    }
                    else
                    {
                        _userValue = TargetToText;
                    }
                }
                return _userValue;
            }
            set
            {
                // Each runtime type writes its own target column and leaves the others as they
                // were; null clears all four first-value columns but not the second-value ones.
                _userValue = value;
                if (_userValue == null)
                {
                    ToClassification = null;
                    DateTargetTo = null;
                    TargetToText = null;
                    TargetToNumber = null;
                }
                else if (_userValue is TClassification)
                {
                    ToClassification = (TClassification)_userValue;
                }
                else if (_userValue is DateTime)
                {
                    DateTargetTo = (DateTime)_userValue;
                }
                else if (_userValue is int)
                {
                    int t = (int)_userValue;
                    // An int such as 3 is stored as 3m in TargetToNumber, and the getter turns it
                    // back into 3 when PropertyType is int.
                    TargetToNumber = (decimal)t;
                }
                else if (_userValue is decimal)
                {
                    TargetToNumber = (decimal)_userValue;
                }
                else
                {
                    // Any other type is kept as text; a bool true becomes "True", which the
                    // getter's bool.TryParse reads back as true.
                    TargetToText = value.ToString();
                }
            }
        }

        /// <summary>
        /// Second value of a pair, read like UserValue but only for date and number types; it has
        /// no operator, classification or text branch.
        /// </summary>
        public object UserValue2
        {
            get
            {
                //Assign based on type
                if (PropertyType == typeof(DateTime) ||
                    PropertyType == typeof(DateTime?)
                    || (RootClassification != null && RootClassification.FreeType == eClassificationFreeType.DateTime)) //Populate with first date that has timestamp
                {
                    if (DateTargetTo2.HasValue)
                        _userValue2 = DateTargetTo2.Value;
                }
                // This is a separate if rather than an else, so with a decimal or int PropertyType
                // and a DateTime free root classification, a date picked above can be replaced by
                // the number.
                if (PropertyType == typeof(decimal))
                {
                    // When the number is null or not above 0, the previous _userValue2 is returned
                    // unchanged.
                    if (TargetToNumber2 > 0)
                        _userValue2 = TargetToNumber2;
                }
                else if (PropertyType == typeof(int)) //Just reading a list index
                {
                    if (TargetToNumber2 > 0)
                        _userValue2 = decimal.ToInt32(TargetToNumber2.Value);
                }

                return _userValue2;
            }
            set
            {
                _userValue2 = value;
                // Null clears both second-value columns. Types other than DateTime, int and
                // decimal stay only in _userValue2 and are written to no column, so they are not
                // saved.
                if (_userValue2 == null)
                {
                    DateTargetTo2 = null;
                    TargetToNumber2 = null;
                }
                else if (_userValue2 is DateTime)
                {
                    DateTargetTo2 = (DateTime)_userValue2;
                }
                else if (_userValue2 is int)
                {
                    int t = (int)_userValue2;
                    TargetToNumber2 = (decimal)t;
                }
                else if (_userValue2 is decimal)
                {
                    TargetToNumber2 = (decimal)_userValue2;
                }
            }

        }

        //Transient Property
        public string UserValue_Display
        {
            get
            {
                //Assign based on type
                string displayString = "";
                // The operator text from TSearchItem starts the string with one trailing space, so
                // a decimal target of 12 shows as that text followed by " 12".
                if (Operator != eSearchOperator.NONE)
                {
                    displayString = TSearchItem.GetSearchOperatorString(Operator) + " ";
                    if (Operator == eSearchOperator.HAS_CHANGED || Operator == eSearchOperator.HAS_INCREASED || Operator == eSearchOperator.HAS_DECREASED)
                    {
                        // Trim drops the trailing space added above.
                        return displayString.Trim();
                    }
                }
                if (PropertyType == typeof(TClassification)
                    && ToClassification != null
                    && RootClassification != null
                    && RootClassification.ClassificationType != eClassificationType.Free
                    && RootClassification.ClassificationType != eClassificationType.FreeMulti)
                {
                    // Plain assignment rather than +=, so in this branch the result is only the
                    // classification description, without the operator text.
                    displayString = ToClassification.Description;
                }
                else if (PropertyType == typeof(DateTime) ||
                        PropertyType == typeof(DateTime?)
                        || (RootClassification != null && RootClassification.FreeType == eClassificationFreeType.DateTime)) //Populate with first date that has timestamp
                {
                    
                    // Dates use the day/month/year pattern; with both set the text reads first
                    // date, " and ", second date, and a second date alone gives " and " followed
                    // by that date.
                    if (DateTargetTo.HasValue)
                        displayString += DateTargetTo.Value.ToString("dd/MM/yyyy");
                    if (DateTargetTo2.HasValue)
                        displayString += " and " + DateTargetTo2.Value.ToString("dd/MM/yyyy");
                }
                else if (PropertyType == typeof(TClassification) && RootClassification != null &&
                    (RootClassification.ClassificationType == eClassificationType.Free || RootClassification.ClassificationType == eClassificationType.FreeMulti))
                {
                    //Was yes/no
                    bool parseResult;
                    // For free classifications only the YesNo free type shows a value, printed as
                    // True or False; any other free type leaves just the operator text.
                    if (RootClassification.FreeType == eClassificationFreeType.YesNo && bool.TryParse(TargetToText, out parseResult))
                    {
                        displayString += parseResult.ToString();
                    }
                }
                else if(PropertyType == typeof(bool) && !string.IsNullOrEmpty(TargetToText))
                {
                    displayString += TargetToText;
                }
                else if(PropertyType == typeof(int) && TargetToNumber > 0)
                {
                    //Was a list
                    if (!string.IsNullOrEmpty(TargetToText))
                        displayString += TargetToText;
                    else
                    {
                        int parseResult;
                        // The decimal's own text is parsed, so 4 gives "4", while 4.5 fails to
                        // parse and adds nothing.
                        if (int.TryParse(TargetToNumber.ToString(), out parseResult))
                        {
                            displayString += parseResult.ToString();
                        }
                        // The second number is appended straight after the first with no
                        // separator, so 3 and 5 give "35"; a null TargetToNumber2 yields empty
                        // text, which fails to parse and adds nothing.
                        if (int.TryParse(TargetToNumber2.ToString(), out parseResult))
                        {
                            displayString += parseResult.ToString();
                        }
                    }
                }
                else if (PropertyType == typeof(decimal) && TargetToNumber > 0)
                {
                    displayString += TargetToNumber.ToString();
                    // Example: 10 and 20 give "10 and 20" after the operator text; a second value
                    // of 0 or null shows only the first.
                    if (TargetToNumber2.HasValue && TargetToNumber2.Value > 0)
                    {
                        displayString += " and " + TargetToNumber2.ToString();
                    }
                }
                else
                {
                    displayString += TargetToText;
                }
                return displayString;
            }

        }

        /// <summary>
        /// Holds every loaded action, including those flagged InMemoryDeleted, so UpdateSpecific
        /// can still delete them from the database.
        /// </summary>
        List<TPropertyAction> _propertyActionsIncludingDeleted;

        public List<TPropertyAction> PropertyActions
        {
            get
            {
                // FindAll builds a new list on each read, so adding to the returned list does not
                // add to the stored actions; add to PropertyActionsIncludingDeleted instead.
                return PropertyActionsIncludingDeleted.FindAll(o => !o.InMemoryDeleted);
            }
        }

        public List<TPropertyAction> PropertyActionsIncludingDeleted
        {
            get
            {
                if (_propertyActionsIncludingDeleted == null) _propertyActionsIncludingDeleted = new List<TPropertyAction>();
                if (PropertyActions_CACHED) return _propertyActionsIncludingDeleted;
                // Loaded once from TPropertyAction.GetList using this record's ID, then served
                // from memory until PropertyActions_CACHED is cleared.
                _propertyActionsIncludingDeleted = TPropertyAction.GetList(ID);
                PropertyActions_CACHED = true;
                return _propertyActionsIncludingDeleted;
            }
            // Assigning does not set PropertyActions_CACHED, so unless the flag is already true,
            // the next read reloads from the database and replaces the assigned list.
            set { _propertyActionsIncludingDeleted = value; }
        }

        #region Static Methods and Constructors
        public TPropertyChange()
            : this(-1, eReadOptions.none)
        {

        }

        /// <summary>
        /// Both statics are read from TConst.ObjectMetadata when the class is first used and feed
        /// the list queries and the overrides below.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TPropertyChange)].DatabaseTable;

        public static string FriendlyName = TConst.ObjectMetadata[typeof(TPropertyChange)].FriendlyName;

        public TPropertyChange(int itemID, TBase.eReadOptions opt)
            : base(itemID, opt)
        {
            // Turns off history keeping and locking for this type; a positive ID is read at once,
            // while -1 leaves a blank unsaved object.
            _keepHistory = false;
            UseLockingForThisObject = false;
            if (itemID > 0)
                ReadDatabase();
        }


        /// <summary>
        /// Returns the ID of the row for a property name and base object. When no row exists, this
        /// instance is added and saved with only those two fields, and its own new ID is returned.
        /// </summary>
        public int GetID(string propertyName, string baseObject)
        {
            // Both values go through SqlEscapeSingleQuotes before being placed inside the quoted
            // literals.
            string sql = Sql.Format("select ID from PropertyChange where PropertyName = '{0}' AND BaseObject = '{1}'", propertyName.SqlEscapeSingleQuotes(), baseObject?.SqlEscapeSingleQuotes());
            int? result = Sql.ExecuteGetFirstValue(sql);
            if (result == null)
            {
                // record not found,  create it
                try
                {
                    Add(false);
                    PropertyName = propertyName;
                    BaseObject = baseObject;
                    this.Update();
                    return ID;
                }
                catch (GarroraKeyViolation)
                {
                    //Two people seem to have tried to create the same record at the same time!!
                    result = Sql.ExecuteGetFirstValue(sql);
                    // A key violation means another insert for the same pair got there first; the
                    // repeated query returns that row's ID, or 0 if it still finds none.
                    if (result == null) return 0;
                    else return result.Value;
                }
            }
            else
                return result.Value;
        }

        public TPropertyChange(string propertyName, string baseObject)
            : this(-1, eReadOptions.Archived)
        {
            // GetID may insert a new row, so constructing by name can leave a newly saved record;
            // ReadDatabase then loads its columns.
            ID = GetID(propertyName, baseObject);
            if (_ID > 0)
                ReadDatabase();
        }

        public TPropertyChange CloneShallow()
        {
            // MemberwiseClone copies fields only, so the clone shares the action list, condition,
            // classification objects and condition byte array with this instance.
            return (TPropertyChange)this.MemberwiseClone();
        }

        protected override string GetObjectFriendlyName
        {
            get { return FriendlyName; }
        }

        protected override string GetDatabaseTableName
        {
            get { return DatabaseTableName; }
        }

        public override TBase Root
        {
            get { return FindRoot(typeof(TPropertyChange)); }
        }

        public static List<TPropertyChange> GetList()
        {
            // Returns V2 and non-V2 rows alike, with no filter on IsPCNV2.
            return TBase.GetList<TPropertyChange>(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName), null, null);
        }

        public static List<TPropertyChange> GetListV2()
        {
            return TBase.GetList<TPropertyChange>(Sql.Format("select * from {0} where IsPCNV2 = {true} {!dad}", DatabaseTableName), null, null);
        }

        public static List<TPropertyChange> GetListV2(string propertyName, string baseObject)
        {
            return TBase.GetList<TPropertyChange>(Sql.Format("select * from [PropertyChange] where PropertyName = '{0}' AND BaseObject = '{1}' AND IsPCNV2 = {true} {!dad}", propertyName.SqlEscapeSingleQuotes(), baseObject?.SqlEscapeSingleQuotes()), null, null);
        }

        public static List<TPropertyChange> GetList(string propertyName, string baseObject)
        {
            // Non-V2 rows are those with IsPCNV2 false or null, so a null column counts as non-V2.
            return TBase.GetList<TPropertyChange>(Sql.Format("select * from [PropertyChange] where PropertyName = '{0}' AND BaseObject = '{1}' AND (IsPCNV2 = {false} or IsPCNV2 is null) {!dad}", propertyName.SqlEscapeSingleQuotes(), baseObject?.SqlEscapeSingleQuotes()), null, null);
        }
        public static List<TPropertyChange> GetListV2(string propertyName, string baseObject, Type propertyType)
        {
            // propertyType.ToString() gives the full type name, the same form UpdateSpecific
            // writes, so the comparison matches stored values.
            return TBase.GetList<TPropertyChange>(Sql.Format("select * from [PropertyChange] where PropertyName = '{0}' AND BaseObject = '{1}' AND PropertyType = '{2}' AND IsPCNV2 = {true} {!dad}", propertyName.SqlEscapeSingleQuotes(), baseObject?.SqlEscapeSingleQuotes(), propertyType.ToString()), null, null);
        }

        public static List<TPropertyChange> GetList(string propertyName, string baseObject, Type propertyType)
        {
            return TBase.GetList<TPropertyChange>(Sql.Format("select * from [PropertyChange] where PropertyName = '{0}' AND BaseObject = '{1}' AND PropertyType = '{2}' AND (IsPCNV2 = {false} or IsPCNV2 is null) {!dad}", propertyName.SqlEscapeSingleQuotes(), baseObject?.SqlEscapeSingleQuotes(), propertyType.ToString()), null, null);
        }

        public static List<TPropertyChange> GetList(string propertyName, string baseObject, int classificationToID)
        {
            // Narrows the non-V2 match to rules targeting one classification ID.
            return TBase.GetList<TPropertyChange>(Sql.Format("select * from [PropertyChange] where PropertyName = '{0}' AND BaseObject = '{1}' AND ClassificationToID = {2} AND (IsPCNV2 = {false} or IsPCNV2 is null) {!dad}", propertyName.SqlEscapeSingleQuotes(), baseObject?.SqlEscapeSingleQuotes(), classificationToID), null, null);
        }

        public static List<TPropertyChange> GetListDeletedOrArchived(string propertyName, string baseObject)
        {
            // Unlike the other queries this has no {!dad} token and asks only for rows with
            // Archived or deleted set, which is where the archiving in DeleteMethod leaves removed
            // rules.
            return TBase.GetList<TPropertyChange>(Sql.Format("select * from [PropertyChange] where (PropertyName = '{0}' AND BaseObject = '{1}' AND (IsPCNV2 = {false} or IsPCNV2 is null)) AND (Archived = 1 OR deleted = 1)", propertyName.SqlEscapeSingleQuotes(), baseObject?.SqlEscapeSingleQuotes()), null, null);
        }

        /// <summary>
        /// BaseObject maps to a type name by removing spaces and adding a "T" prefix, so "Job"
        /// gives "Garrora.Data.TJob". The lookup ignores case and returns null when no such type
        /// exists in the TBase assembly.
        /// </summary>
        public Type GetTypeFromPropertyChange()
        {
			Assembly OurAssembly = Assembly.GetAssembly(typeof(TBase));
			Type t = null;
			if(BaseObject.Contains(" "))
			{
				t = OurAssembly.GetType("Garrora.Data.T" + BaseObject.Replace(" ", ""), false, true);
			}
			else
			{
				t = OurAssembly.GetType("Garrora.Data.T" + BaseObject, false, true);
			}
			return t;
        }
        

        #endregion

        #region Overidden 'change aware' methods
        /// <summary>
        /// Reading PropertyActions here loads the actions from the database if they are not yet
        /// loaded, and actions flagged InMemoryDeleted are not counted.
        /// </summary>
        public override bool SomethingChangedDeep
        {
            get
            {
                if (SomethingChanged)
                    return true;
                if (PropertyActions.Any(a => a.SomethingChangedDeep || a.SomethingChanged))
                    return true;
                return false;
            }
        }

        protected override TBase.eDeleteMethod DeleteMethod()
        {
            // Deleting archives the row rather than removing it, so GetListDeletedOrArchived can
            // still find it.
            return eDeleteMethod.Archive;
        }

        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList columns = new ArrayList();
            int versionNumber = this.VersionNumber;
            // Columns are written only when this record changed or a draft is saved; the child
            // actions below are saved either way.
            if (this.SomethingChanged || isDraft)
            {
                columns.Add(new columnInfo("PropertyName", PropertyName));
                // Type.ToString() writes the full name, such as System.Boolean or the Nullable
                // form for DateTime?, which LoadDataSpecific resolves with Type.GetType.
                columns.Add(new columnInfo("PropertyType", PropertyType == null ? null : PropertyType.ToString()));
                columns.Add(new columnInfo("DisplayName", DisplayName));
                columns.Add(new columnInfo("BaseObject", BaseObject));
                columns.Add(new columnInfo("UseChanges", UseChanges));
                columns.Add(new columnInfo("IsClassification", IsClassification));
                columns.Add(new columnInfo("ClassificationID", ClassificationID));
                columns.Add(new columnInfo("ClassificationToID", ClassificationToID));
                columns.Add(new columnInfo("DateTargetTo", DateTargetTo));
                columns.Add(new columnInfo("TargetToText", TargetToText));
                columns.Add(new columnInfo("Editable", Editable));
                columns.Add(new columnInfo("DateTargetTo2", DateTargetTo2));
                columns.Add(new columnInfo("TargetToNumber", TargetToNumber));
                columns.Add(new columnInfo("TargetToNumber2", TargetToNumber2));
                columns.Add(new columnInfo("SerialisedCondition", SerialisedCondition));
                columns.Add(new columnInfo("IsActionList", IsActionList));
                columns.Add(new columnInfo("ActionListParentType", ActionListParentType == null ? null : ActionListParentType.ToString()));
                columns.Add(new columnInfo("ActionListQuestionLinkID", ActionListQuestionLinkID));
                columns.Add(new columnInfo("TargetToActionListAnswerLinkID", TargetToActionListAnswerLinkID));
                // Operator is saved as its enum name and read back by name in LoadDataSpecific.
                columns.Add(new columnInfo("Operator", Operator.ToString()));
                columns.Add(new columnInfo("IsPCNV2", IsPCNV2));
                columns.Add(new columnInfo("ActionListTemplateID", ActionListTemplateID));

                // DoUpdate hands back the ID and, through the ref argument, the new version
                // number; the ID must be set before the children below copy it into
                // PropertyChangeID.
                ID = DoUpdate(columns, ref versionNumber, isDraft);
                this.VersionNumber = versionNumber;
            }

            // save sub objects
            if (PropertyActions != null)
            {
                foreach (TPropertyAction pa in PropertyActionsIncludingDeleted)
                {
                    // Actions without a positive ID are added before they are updated.
                    if (pa.ID <= 0)
                    {
                        pa.Add(false);
                    }
                    // update the parent field
                    pa.PropertyChangeID = this.ID;

                    // Live actions are saved; flagged ones are deleted only when they already have
                    // a positive ID, so an action added and flagged before saving is never written
                    // by Update.
                    if (!pa.InMemoryDeleted)
                        pa.Update();
                    if (pa.ID > 0 && pa.InMemoryDeleted)
                        pa.Delete();
                }
            }
        }

        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                // Fields are assigned directly, bypassing the setters, so loading does not run
                // propertyChangeChecks or report changes.
                this._propertyName = AssignValue(this._propertyName, dr["PropertyName"]);
                string typeString = "";
                typeString = AssignValue(typeString, dr["PropertyType"]);
                // Type.GetType with a plain full name resolves only types in the core library or
                // this assembly; any other type name gives null.
                this._propertyType = Type.GetType(typeString);
                this._displayName = AssignValue(this._displayName, dr["DisplayName"]);
                this._baseObject = AssignValue(this._baseObject, dr["BaseObject"]);
                this._useChanges = AssignValue(this._useChanges, dr["UseChanges"]);
                this._isClassification = AssignValue(this._isClassification, dr["IsClassification"]);
                this._classificationID = AssignValue(this._classificationID, dr["ClassificationID"]);
                this._classificationToID = AssignValue(this._classificationToID, dr["ClassificationToID"]);
                this._dateTargetTo = AssignValue(this._dateTargetTo, dr["DateTargetTo"]);
                this._targetToText = AssignValue(this._targetToText, dr["TargetToText"]);
                this._editable = AssignValue(this._editable, dr["Editable"]);
                this._dateTargetTo2 = AssignValue(this._dateTargetTo2, dr["DateTargetTo2"]);
                this._TargetToNumber = AssignValue(this._TargetToNumber, dr["TargetToNumber"]);
                this._TargetToNumber2 = AssignValue(this._TargetToNumber2, dr["TargetToNumber2"]);
                this._SerialisedCondition = AssignValue(this._SerialisedCondition, dr["SerialisedCondition"]);
                this._IsActionList = AssignValue(this._IsActionList, dr["IsActionList"]);
                this._ActionListTemplateID = AssignValue(this._ActionListTemplateID, dr["ActionListTemplateID"]);
                this._ActionListParentType = AssignValue(this._ActionListParentType, dr["ActionListParentType"]);
                this._ActionListQuestionLinkID = AssignValue(this._ActionListQuestionLinkID, dr["ActionListQuestionLinkID"]);
                this._TargetToActionListAnswerLinkID = AssignValue(this._TargetToActionListAnswerLinkID, dr["TargetToActionListAnswerLinkID"]);
                // The stored enum name is read back with EQUALS passed as the fallback value.
                this._Operator = AssignEnumValue(dr["Operator"], eSearchOperator.EQUALS);
                _IsPCNV2 = AssignValue(_IsPCNV2, dr["IsPCNV2"]);
            }
            catch (IndexOutOfRangeException ex)
            {
                // A column absent from the reader throws from the indexer; fields listed after it
                // keep their previous values, and MissingColumnError receives the table name and
                // message.
                MissingColumnError(DatabaseTableName, ex.Message);
            }

        }

        #endregion

        #region AutoLoad
        //InsertDefaults is a reserved name for CLS generation
        public static void InsertDefaults()
        {
            // The IsDraft rule is created on every call with no check for an existing row, while
            // the Complete rule below is created only when none exists.
            TPropertyChange pc = new TPropertyChange();
            // Add is called before the fields are set, and Update must run before
            // pa.PropertyChangeID reads pc.ID.
            pc.Add(false);
            pc.PropertyName = "IsDraft";
            pc.BaseObject = "Job";
            pc.PropertyType = typeof(bool);
            pc.DisplayName = "Created By Remote User";
            pc.Editable = false;
            pc.Update();
            TPropertyAction pa = new TPropertyAction();
            pa.Add(false);
            pa.PropertyActionType = ePropertyActionType.Internal;
            pa.MessagePlainText = "A new job (#JobNumber#) has been created by a Garrora Remote user.  Customer: #CompanyName# Site: #LocationAddressAsString#";
            pa.PropertyChangeID = pc.ID;
            // Both seeded actions start disabled.
            pa.ActionEnabled = false;
            pa.Update();

            // Uses the non-V2 GetList, so only non-V2 rows for Complete on Job count as existing.
            List<TPropertyChange> completePropertyChanges = TPropertyChange.GetList("Complete", "Job");
            if (completePropertyChanges == null || completePropertyChanges.Count <= 0)
            {
                // Completed job needs to be against true otherwise the job finish admailer doesn't work
                TPropertyChange pc2 = new TPropertyChange();
                pc2.Add(false);
                pc2.PropertyName = "Complete";
                pc2.BaseObject = "Job";
                pc2.PropertyType = typeof(bool);
                // "True" is the text that UserValue's bool parse reads as true.
                pc2.TargetToText = "True";
                pc2.DisplayName = "Complete";
                pc2.Editable = true;
                pc2.Update();
                TPropertyAction pa2 = new TPropertyAction();
                pa2.Add(false);
                pa2.PropertyActionType = ePropertyActionType.Internal;
                pa2.MessagePlainText = "Job: #JobNumber# has been completed";
                pa2.PropertyChangeID = pc2.ID;
                pa2.ActionEnabled = false;
                pa2.Update();
            }
        }
        #endregion

        public enum ePropertyChangeRestriction
        {
            CompanyRestriction,
            dd,
            None
        }
    }
}
