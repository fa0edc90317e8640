// DO NOT DELETE THE BELOW GUID IT IS USED BY VISUAL STUDIO CODE GENERATOR
// ##UNIQUEGUID##E6950E56-3ABF-44A8-A3C8-A93CC55A2BF2
using System;
using System.Collections.Generic;
using System.Data.Common;
using Garrora.HTMLParser;
using Garrora.Interfaces;

namespace Garrora.Data
{
  /// <summary>
  /// Links one record of a foreign table to a classification and, when the root classification is
  /// Free or FreeMulti, holds a value the user typed. Classification, ParentClassification and
  /// ClassificationTable are each cached behind a public flag marked GarroraCacheFlag, and clearing
  /// a flag makes the next read rebuild that object. Five user value fields exist, but the root's
  /// FreeType picks the one that counts: the typed getters hide the others, and UpdateSpecific
  /// writes null to them.
  /// </summary>
  [System.Runtime.Serialization.DataContract]
  public class TClassificationLink : TBase, IClassificationControlFields, IIsSyncable
  {
        /// <summary>The names of this table's columns, for SQL built from them.</summary>
        public static class TableColumns
        {
            /// <summary>
            /// These match columns written by UpdateSpecific and read by LoadDataSpecific; the
            /// memo, Key and foreign key columns are named inline in those methods instead.
            /// </summary>
            public const string UserValueDateTime = "UserValueDateTime";
            public const string UserValueNumber = "UserValueNumber";
            public const string UserValueText = "UserValueText";
            public const string UserValueYesNo = "UserValueYesNo";
        }

    #region Attributes & Properties
    /// <summary>
    /// Read once, when the type is first used, from the metadata entry for this type. Most queries
    /// below build on this name, but GetValue, GetLinkValueForGrid and the join in
    /// GetClassificationInfo spell the table out directly.
    /// </summary>
    public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TClassificationLink)].DatabaseTable;
    public static string FriendlyName = TConst.ObjectMetadata[typeof(TClassificationLink)].FriendlyName;
    protected override string GetObjectFriendlyName { get { return FriendlyName; } }
    protected override string GetDatabaseTableName { get { return DatabaseTableName; } }

    private int _ForeignID; // DataMember
    private int _ForeignGrouping; // DataMember
    /// <summary>
    /// Held as the enum but stored as its ToString() text, and turned back with
    /// TClassification.ConvertStringToeClassificationTableName when loaded.
    /// </summary>
    private eClassificationTableName _ForeignTable;
    /// <summary>
    /// The selected classification node; for Single and Multi roots, a value equal to the root's
    /// own ID means nothing is selected (see UserValue and the AsText setter).
    /// </summary>
    private int _ClassificationID;	// Has no cached GARRORARecord object (CacheCommon = 1) - do not use "_ClassificationID_CACHED"
    /// <summary>
    /// Holds HTML; UpdateSpecific also stores a plain text copy made from it.
    /// </summary>
    private string _UserValueMemo_HTML;
    private string _UserValueText;
    private decimal? _UserValueNumber;
    private bool? _UserValueYesNo;
    private DateTime? _UserValueDateTime;
    /// <summary>
    /// Set only from the Key column on load; UpdateSpecific works out the Key it writes but does
    /// not copy it back into this field.
    /// </summary>
    private string _Key;

    public bool IsSendToAll { get; set; }

    private TClassificationTable _ClassificationTable;
    /// <summary>
    /// When no table record exists, the RecordNotFoundException is swallowed and the flag is still
    /// set, so null is cached and the lookup is not tried again until the flag is cleared.
    /// </summary>
    [GarroraCacheFlag]public bool ClassificationTable_CACHED;
    public TClassificationTable ClassificationTable // This feels like it was made for the original classification system
    {
      get
      {
        if (!ClassificationTable_CACHED)
        {
          _ClassificationTable = null;
          try
          {
            // Goes through Classification.RootClassification, so this first loads the
            // Classification cache if it is not already loaded.
            _ClassificationTable = new TClassificationTable(this.Classification.RootClassification.ID, _ForeignTable, false);
          }
          catch (Core.Exceptions.RecordNotFoundException)
          { }
          ClassificationTable_CACHED = true;
        }
        return _ClassificationTable;
      }
    }

    /// <summary>
    /// Falls back to 0 when there is no classification table record.
    /// </summary>
    public int Order
    {
      get
      {
        if (ClassificationTable == null)
          return 0;
        return ClassificationTable.Order;
      }
    }

    /// <summary>
    /// True when Order_AssignedFirst added no 100000 offset, which holds only while Order itself
    /// stays below 100000.
    /// </summary>
    public bool IsAssigned
    {
      get
      {
        return this.Order_AssignedFirst < 100000;
      }
    }

    /// <summary>
    /// Sort key that moves unfilled links behind filled ones by adding 100000. A link on a
    /// root-level Single or Multi classification (nothing picked) is offset. So is a Free or
    /// FreeMulti link whose value text is empty. Example: Order 5 with text "abc" gives 5, and with
    /// empty text it gives 100005. A YesNo false shows as "False", so it counts as filled.
    /// </summary>
    public int Order_AssignedFirst
    {
      get
      {
        if (this.Classification.ParentID == 0 
          && (this.Classification.ClassificationType == eClassificationType.Multi || this.Classification.ClassificationType == eClassificationType.Single))
          return 100000 + this.Order;
        
        if (this.Classification.ClassificationType == eClassificationType.Free 
            || this.Classification.ClassificationType == eClassificationType.FreeMulti)
        {
          if (this.UserValueAsText == "")
            return 100000 + this.Order;
        }
        return this.Order;
      }
    }

    [System.Runtime.Serialization.DataMember]
    public int ForeignID
    {
      get { return this._ForeignID; }
      set
      {
        // The field changes, and afterPropertyChanged runs, only when propertyChangeChecks allows
        // it. The name passed is the running accessor's, which for a setter is "set_ForeignID".
        if (propertyChangeChecks(this, _ForeignID, value))
        {
          this._ForeignID = value;
          afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }
      }
    }
    [System.Runtime.Serialization.DataMember]
    public int ForeignGrouping
    {
      get { return this._ForeignGrouping; }
      set
      {
        if (propertyChangeChecks(this, _ForeignGrouping, value))
        {
          this._ForeignGrouping = value;
          afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }
      }
    }
    [System.Runtime.Serialization.DataMember]
    public eClassificationTableName ForeignTable
    {
      get { return this._ForeignTable; }
      set
      {
        if (propertyChangeChecks(this, _ForeignTable, value))
        {
          this._ForeignTable = value;
          afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    // This fudge is needed to be able to do _ClassificationID = <something> without messing around
    // with the overlaying logic
    public void SetInitialClassificationID(int id)
    {
      // Skips propertyChangeChecks and UpdatePropertyChangeValues. It clears only the
      // Classification cache, so a ParentClassification that is already cached is kept. The change
      // is reported under the name "SetInitialClassificationID".
      this._ClassificationID = id;
      this._Classification_CACHED = false;
      afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
    }

    [System.Runtime.Serialization.DataMember]
    public int ClassificationID
    {
      get { return _ClassificationID; }
      set
      {
        if (propertyChangeChecks(this, System.Reflection.MethodBase.GetCurrentMethod().Name, _ClassificationID, value, true))
        {
          _ClassificationID = value;
          // force cache updates on next use
          _Classification_CACHED = false;
          // ParentClassification comes from Classification, so both caches must be cleared, or the
          // root of the old classification would still be used.
          ParentClassification_CACHED = false;
          // Both caches were just cleared, so reading ParentClassification here reloads them from
          // the new ID, and the description recorded is the new root's.
          UpdatePropertyChangeValues( ParentClassification.Description, _ClassificationID, value);
          afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }
      }
    }
    [System.Runtime.Serialization.DataMember]
    public string UserValueText
    {
      get
      {
        // tired of giving havoc in grids
        if (!this.ParentClassificationValid())
          return null;

        // Stays null unless the root is Free or FreeMulti with FreeType Text; the stored field is
        // kept either way.
        return ParentClassification.FreeType == eClassificationFreeType.Text ? _UserValueText : null;
      }
      set
      {
        if (propertyChangeChecks(this, System.Reflection.MethodBase.GetCurrentMethod().Name, _UserValueText, value, true))
        {
          _UserValueText = value;
          afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }
      }
    }
    [System.Runtime.Serialization.DataMember]
    public decimal? UserValueNumber
    {
      get
      {
        // tired of giving havoc in grids
        if (!this.ParentClassificationValid())
          return null;

        // With None or Decimal format, the stored value comes back as a decimal. With any other
        // number format, such as WholeNumber, it comes back as stored. For a non-Number FreeType
        // the result is null.
        return ParentClassification.FreeType == eClassificationFreeType.Number
               && (ParentClassification.FreeNumericFormat == eClassificationFreeNumberFormat.None || ParentClassification.FreeNumericFormat == eClassificationFreeNumberFormat.Decimal)
                 ? !_UserValueNumber.HasValue ? (decimal?)null : (decimal?)Convert.ToDecimal(_UserValueNumber)
                 : ParentClassification.FreeType == eClassificationFreeType.Number ? _UserValueNumber
                   : (decimal?)null;
      }
      set
      {
        // None of the typed setters look at FreeType. A value stored under the wrong type stays in
        // memory, but the getters hide it and UpdateSpecific does not save it.
        if (propertyChangeChecks(this, System.Reflection.MethodBase.GetCurrentMethod().Name, _UserValueNumber, value, true))
        {
          _UserValueNumber = value;
          afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }
      }
    }
    [System.Runtime.Serialization.DataMember]
    public bool? UserValueYesNo
    {
      get
      {
        // tired of giving havoc in grids
        if (!this.ParentClassificationValid())
          return null;

        return ParentClassification.FreeType == eClassificationFreeType.YesNo ? _UserValueYesNo : (bool?)null;
      }
      set
      {
        if (propertyChangeChecks(this, System.Reflection.MethodBase.GetCurrentMethod().Name, _UserValueYesNo, value, true))
        {
          _UserValueYesNo = value;
          afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }
      }
    }
    [System.Runtime.Serialization.DataMember]
    public DateTime? UserValueDateTime
    {
      get
      {
        // tired of giving havoc in grids
        if (!this.ParentClassificationValid())
          return null;

        return ParentClassification.FreeType == eClassificationFreeType.DateTime ? _UserValueDateTime : (DateTime?)null;
      }
      set
      {
        if (propertyChangeChecks(this, System.Reflection.MethodBase.GetCurrentMethod().Name, _UserValueDateTime, value, true))
        {
          _UserValueDateTime = value;
          afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }
      }
    }
    [System.Runtime.Serialization.DataMember]
    public string UserValueMemo
    {
      get
      {
        // tired of giving havoc in grids
        if (!this.ParentClassificationValid())
          return null;

        return ParentClassification.FreeType == eClassificationFreeType.MemoText
                 ? _UserValueMemo_HTML : (string)null;
      }
      set
      {
        if (propertyChangeChecks(this, System.Reflection.MethodBase.GetCurrentMethod().Name, _UserValueMemo_HTML, value, true))
        {
          _UserValueMemo_HTML = value;
          afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }
      }
    }
    /// <summary>
    /// The typed getters use this so that links on Single or Multi roots return null instead of
    /// reading FreeType.
    /// </summary>
    private bool ParentClassificationValid()
    {
      return (this.ParentClassification != null 
              && (ParentClassification.ClassificationType == eClassificationType.Free 
                  || ParentClassification.ClassificationType == eClassificationType.FreeMulti));
    }

    public object UserValue
    {
      // For Single and Multi roots, this returns "" when the link points at the root (nothing
      // picked), and otherwise the description of the picked classification. For free roots it
      // returns the field chosen by FreeType, boxed. With WholeNumber format, Convert.ToInt32
      // rounds half to even, so a stored 12.5 gives 12 and 13.5 gives 14. Any FreeType not named
      // here falls through to the text field.
      get
      {
        var temp = (object)null;
        if (this.ParentClassification == null)
          return temp;
        if (this.ParentClassification.ClassificationType != eClassificationType.Free
            && this.ParentClassification.ClassificationType != eClassificationType.FreeMulti)
        {
          if (this.ClassificationID == this.ParentClassification.ID)
            return "";
          return Classification.Description;
        }
        if (this.ParentClassification.FreeType == eClassificationFreeType.DateTime)
          temp = _UserValueDateTime;
        else if (this.ParentClassification.FreeType == eClassificationFreeType.Number)
        {
          if (this.ParentClassification.FreeNumericFormat == eClassificationFreeNumberFormat.None)
          {
            if (!_UserValueNumber.HasValue)
              temp = null;
            else
              temp = Convert.ToDecimal(_UserValueNumber);
          }
          else if (this.ParentClassification.FreeNumericFormat == eClassificationFreeNumberFormat.Decimal)
          {
            if (!_UserValueNumber.HasValue)
              temp = null;
            else
              temp = Convert.ToDecimal(_UserValueNumber);
          }
          else if (this.ParentClassification.FreeNumericFormat == eClassificationFreeNumberFormat.WholeNumber)
          {
            if (!_UserValueNumber.HasValue)
              temp = null;
            else
              temp = Convert.ToInt32(_UserValueNumber);
          }
          else
            temp = _UserValueNumber;
        }
        else if (this.ParentClassification.FreeType == eClassificationFreeType.YesNo)
          temp = _UserValueYesNo;
        else if (this.ParentClassification.FreeType == eClassificationFreeType.MemoText)
          temp = _UserValueMemo_HTML;
        else
          temp = _UserValueText;
        return temp;
      }
      set
      {
        // The privilege check runs on ParentObject under the name "Classification". A refusal
        // drops the value with no error.
        if ((ParentObject != null) && !ParentObject.CheckPrivilgesOnPropertyChange(ParentObject, "Classification", value))
          return;

        // Null clears only the field that matches FreeType, and only if that field holds a value.
        // Otherwise nothing changes and no event fires. The null path uses the
        // propertyChangeChecks overload with no arguments and records no old or new value.
        if (value == null)
        {
          if (ParentClassification.FreeType == eClassificationFreeType.DateTime && _UserValueDateTime != null)
          {
            // The result of this call is not checked; the clear goes ahead either way.
            propertyChangeChecks();
            _UserValueDateTime = null;
            afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
            return;
          }
          else if (ParentClassification.FreeType == eClassificationFreeType.Number && _UserValueNumber != null)
          {
            propertyChangeChecks();
            _UserValueNumber = null;
            afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
            return;
          }
          else if (ParentClassification.FreeType == eClassificationFreeType.YesNo && _UserValueYesNo != null)
          {
            propertyChangeChecks();
            _UserValueYesNo = null;
            afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
            return;
          }
          else if (ParentClassification.FreeType == eClassificationFreeType.Text && _UserValueText != null)
          {
            propertyChangeChecks();
            _UserValueText = null;
            afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
            return;
          }
          else if (ParentClassification.FreeType == eClassificationFreeType.MemoText && _UserValueMemo_HTML != null)
          {
            propertyChangeChecks();
            _UserValueMemo_HTML = null;
            afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
            return;
          }
        }
        else if (propertyChangeChecks(this, null, value))
        {
          if (ParentClassification != null)
          {
            if (ParentClassification.FreeType == eClassificationFreeType.DateTime)
            {
              // Accepts a DateTime or a non-empty string. Convert.ToDateTime reads the string in
              // the current culture and throws FormatException out of the setter when it cannot
              // parse it. Empty strings and other types leave the field as it was.
              string s = value as string;
              if (s != null)
              {
                if (!String.IsNullOrEmpty(s))
                {
                  UpdatePropertyChangeValues(ParentClassification.Description, _UserValueDateTime, Convert.ToDateTime((string)value));
                  _UserValueDateTime = Convert.ToDateTime((string)value);
                }
              }
              else if(value is DateTime)
              {
                UpdatePropertyChangeValues(ParentClassification.Description, _UserValueDateTime, (DateTime)value);
                _UserValueDateTime = ((DateTime)value);
              }
            }
            else if (ParentClassification.FreeType == eClassificationFreeType.Number)
            {
              // Accepts an int, a decimal or a non-empty string. A string that cannot be parsed is
              // swallowed by the catch, and the old value stays. Other numeric types, such as
              // double or long, match no branch and are ignored.
              if (value is int)
              {
                UpdatePropertyChangeValues(ParentClassification.Description, _UserValueNumber, (Int32)value);
                _UserValueNumber = ((Int32)value);
              }
              else if (value is decimal)
              {
                UpdatePropertyChangeValues(ParentClassification.Description, _UserValueNumber, (decimal)value);
                _UserValueNumber = (decimal)value;
              }
              else if (value is string && ((string)value).Length > 0)
              {
                try
                {
                  UpdatePropertyChangeValues(ParentClassification.Description, _UserValueNumber, Convert.ToDecimal((string)value));
                  _UserValueNumber = Convert.ToDecimal((string)value);
                }
                catch
                { }
              }

              // Rounds to 0 places after the change is recorded, so the recorded new value can
              // keep decimals that the field no longer holds. The rounding runs even when no new
              // value was accepted above.
              if (ParentClassification.FreeNumericFormat == eClassificationFreeNumberFormat.WholeNumber)
              {
                if (_UserValueNumber != null)
                {
                  _UserValueNumber = Garrora.Utilities.Rounding.Round((decimal)_UserValueNumber, 0);
                }
              }
            }
            else if (ParentClassification.FreeType == eClassificationFreeType.YesNo)
            {
              // Strings are lower-cased first. "yes", "true" and "y" give true. An empty string
              // gives null without recording a change. Any other text, such as "no" or "1", gives
              // false.
              if (value is string)
              {
                string s = ((string)value).ToLower();
                if (s == "yes" || s == "true" || s == "y")
                {
                  UpdatePropertyChangeValues(ParentClassification.Description, _UserValueYesNo, true);
                  _UserValueYesNo = true;
                }
                else if (String.IsNullOrEmpty(s))
                    _UserValueYesNo = null;
                else
                {
                  UpdatePropertyChangeValues(ParentClassification.Description, _UserValueYesNo, false);
                  _UserValueYesNo = false;
                }
              }
              else if (value is bool)
              {
                UpdatePropertyChangeValues(ParentClassification.Description, _UserValueYesNo, (bool)value);
                _UserValueYesNo = (bool)value;
              }
            }
            else if (ParentClassification.FreeType == eClassificationFreeType.Text)
            {
              // Text and MemoText cast the value to string, so a non-string value throws
              // InvalidCastException.
              UpdatePropertyChangeValues(ParentClassification.Description, _UserValueText, (string)value);
              _UserValueText = (string)value;
            }
            else if (ParentClassification.FreeType == eClassificationFreeType.MemoText)
            {
              UpdatePropertyChangeValues(ParentClassification.Description, _UserValueMemo_HTML, (string)value);
              _UserValueMemo_HTML = (string)value;
            }
            else
            {
              // Other free types store nothing, but afterPropertyChanged below still runs.
              value = null;
            }

            // Reported as "set_UserValue".
            afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
          }
        }
      }
    }
    public string UserValueAsText
    {
      get
      {
        // Returns "" for null and otherwise the boxed value's ToString(). Order_AssignedFirst
        // relies on this to spot an empty free value.
        if (UserValue == null)
          return "";
        return UserValue.ToString();
      }
    }
    public string ParentClassificationDescription
    {
      get
      {
        if (ParentClassification == null)
          return "";
        return ParentClassification.Description;
      }
    }

    private TClassification _ParentClassification;
    [GarroraCacheFlag]public bool ParentClassification_CACHED;
    public TClassification ParentClassification
    {
      get
      {
        // Despite its name, this caches the root of Classification, not its direct parent. The
        // root is read through Classification, so a first read can load both objects.
        Utils.DebugGetter(ParentClassification_CACHED, this._ID, "TClassificationLink.ParentClassification");
        if (!this.ParentClassification_CACHED)
        {
          this._ParentClassification = this.Classification.RootClassification;
          ParentClassification_CACHED = true;
        }
        return this._ParentClassification;
      }
    }
    private TClassification _Classification;
    [GarroraCacheFlag]public bool  _Classification_CACHED;
    public TClassification Classification
    {
      get
      {
        Utils.DebugGetter(this._Classification_CACHED, this._ID, "TClassificationLink.Classification");
        if (!this._Classification_CACHED)
        {
          // Loaded by ID on the first read after the flag is cleared. ClassificationID and
          // SetInitialClassificationID clear the flag so that this picks up the new ID.
          this._Classification = new TClassification(this.ClassificationID, TBase.eReadOptions.Any_USE_WITH_CARE);
          this._Classification_CACHED = true;
        }
        return this._Classification;
      }
      set
      {
        // Same privilege check as the UserValue setter; a refusal leaves the link as it was.
        if ((ParentObject != null) && !ParentObject.CheckPrivilgesOnPropertyChange(ParentObject, "Classification", value))
          return;

        // -999 is used when no Classification object has been loaded yet, so the comparison sees a
        // change even if _ClassificationID already equals value.ID.
        int currentClassificationID = -999;
        if (_Classification != null)
          currentClassificationID = _Classification.ID;

        if (propertyChangeChecks(this, currentClassificationID, value))
        {
          if (value.Parent != null)
          {
            // The change is recorded under the parent's description only when the new
            // classification has a parent. Selecting a root is not recorded.
            UpdatePropertyChangeValues(value.Parent.Description, currentClassificationID, value.ID);
          }

          _ClassificationID = value.ID;
          _Classification = value;
          // The flag is cleared even though the object was just assigned, so the next read reloads
          // it by ID. ParentClassification_CACHED is left as it was.
          _Classification_CACHED = false;

          afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public string AsText
    {
      // Free roots are formatted by FreeType: YesNo through BoolToEnglish, WholeNumber numbers as
      // an Int32 string, and dates as "dd/MM/yyyy HH:mm". If formatting throws, for example on a
      // cast, it falls back to UserValue.ToString(). Other roots return the full path of the
      // picked classification.
      get
      {
        string result = "";
        if (ParentClassification != null)
        {
          // Ignore the classification this is the free text allowed on any free classification, any other type the selection is valid
          if (ParentClassification.ClassificationType == eClassificationType.Free
              || ParentClassification.ClassificationType == eClassificationType.FreeMulti)
          {
            if (UserValue != null)
            {
              try
              {
                if (ParentClassification.FreeType == eClassificationFreeType.YesNo)
                  return Core.cUtils.BoolToEnglish((bool)UserValue);
                else if (ParentClassification.FreeType == eClassificationFreeType.Number
                         && ParentClassification.FreeNumericFormat == eClassificationFreeNumberFormat.WholeNumber)
                {
                  return Convert.ToInt32(UserValue).ToString();
                }
                else if (ParentClassification.FreeType == eClassificationFreeType.DateTime
                  && UserValueDateTime != null)
                {
                  return UserValueDateTime.Value.ToString("dd/MM/yyyy HH:mm");
                }
              }
              catch
              { }
              result = UserValue.ToString();
            }
          }
          else if (Classification != null)
            result = Classification.FullPath;
        }
        return result;
      }
      set
      {
        if (ParentClassification != null)
        {
          if (ParentClassification.ClassificationType == eClassificationType.Free
              || ParentClassification.ClassificationType == eClassificationType.FreeMulti)
            UserValue = value;
          else
          {
            // The path is matched against the root's children, at any depth. If nothing matches,
            // the link points at the root itself, which means no selection.
            TClassification selected = ParentClassification.Children.Find(delegate(TClassification o) { return o.FullPath == value; });
            // No match sets the link to the root, which UserValue then shows as "".
            Classification = selected ?? ParentClassification;
          }
        }
      }
    }
    #endregion
    // NOTE: We do not need to maintain a CacheStamp for this object..

    /// <summary>
    /// The dirive constructor, called by the Activator.CreateInstance.
    /// </summary>
    public TClassificationLink()
      : this(-1, eReadOptions.none)
    { }

    // NOTE: This should only be called by TBase code. To create a record use an alternate constructor.

    /// <summary>
    /// See <see cref="TBase.TBase(int ItemID, eReadOptions opt)"/>
    /// </summary>
    /// <param name="ItemID"></param>
    /// <param name="opt"></param>
    public TClassificationLink(int ItemID, eReadOptions opt)
      : base(ItemID, opt)
    {
      // Links are not locked and keep no history.
      this.UseLockingForThisObject = false;
      _keepHistory = false;

      // Only positive IDs are read. The default constructor passes -1 and leaves an empty object,
      // which GetListSQL then fills through LoadData.
      if (ItemID > 0)
        ReadDatabase();
    }
    /// <summary>
    /// Creates a link between foreign table and classification.
    /// Or returns an existing record if it can be found
    /// </summary>
    /// <param name="foreignID"></param>
    /// <param name="foreignTable"></param>
    /// <param name="classificationID"></param>
    /// <param name="create"></param>
    public TClassificationLink(int foreignID, eClassificationTableName foreignTable, int classificationID, bool create)
      : this(-1, eReadOptions.Archived)
    {
      // With create true, GetID may Add and Update this same instance; ReadDatabase then reloads
      // it. When no record is found and create is false, ID becomes 0 and the object stays empty.
      this.ID = this.GetID(foreignID, foreignTable, classificationID, null, create);
      if (this._ID > 0)
        ReadDatabase();
    }
    /// <summary>
    /// Creates a link between foreign table and classification.
    /// </summary>
    /// <param name="foreignID"></param>
    /// <param name="foreignTable"></param>
    /// <param name="classificationID"></param>
    /// <param name="userValue"></param>
    public TClassificationLink(int foreignID, eClassificationTableName foreignTable, int classificationID, string userValue)
      : this(-1, eReadOptions.Archived)
    {
      // GetID skips the lookup when userValue is non-null, so such a call adds a new record. A
      // null userValue reuses an existing match.
      this.ID = this.GetID(foreignID, foreignTable, classificationID, userValue, true);
      if (this._ID > 0)
        ReadDatabase();
    }
    /// <summary>
    /// If a record is found it's ID is returned
    /// </summary>
    /// <param name="foreignIDorGrouping"></param>
    /// <param name="foreignTable"></param>
    /// <param name="classificationID"></param>
    /// <param name="create"></param>
    /// <returns></returns>
    public int GetID(int foreignIDorGrouping, eClassificationTableName foreignTable, int classificationID, 
      string userValue, bool create)
    {
      string query = "";
      int? existing = null;
      // Address links are matched on ForeignGrouping and every other table on ForeignID. The
      // same split applies when the record is created below. The query is built with a user value
      // too, for the lookup after a key violation.
      if (foreignTable == eClassificationTableName.Address)
        query = Sql.Format("select ID from {0} where [ForeignGrouping] = {1} AND [ForeignTable] = '{2}' AND [ClassificationID] = {3} {!deleted} {!draft}", DatabaseTableName, foreignIDorGrouping, foreignTable, classificationID);
      else
        query = Sql.Format("select ID from {0} where [ForeignID] = {1} AND [ForeignTable] = '{2}' AND [ClassificationID] = {3} {!deleted} {!draft}", DatabaseTableName, foreignIDorGrouping, foreignTable, classificationID);

      // The existing record is looked up only for a null user value; a non-null value goes
      // straight to creating one.
      if (userValue == null)
        existing = Sql.ExecuteGetFirstValue(query);
      if (!existing.HasValue)
      {
        if (create)
        {
          try
          {
            // The order matters. ClassificationID must be set before UserValue because the
            // UserValue setter picks its branch from ParentClassification, which the
            // ClassificationID setter reloads. Update then saves the record, and its ID is
            // returned.
            Add(false);
            if (foreignTable == eClassificationTableName.Address)
              this.ForeignGrouping = foreignIDorGrouping;
            else
              this.ForeignID = foreignIDorGrouping;
            this.ForeignTable = foreignTable;
            this.ClassificationID = classificationID;
            this.UserValue = userValue;
            this.Update();
            return this.ID;
          }
          catch (Core.Exceptions.GarroraKeyViolation)
          {
            // Another entity may have added this
            existing = Sql.ExecuteGetFirstValue(query);
            // After a key violation, the query runs even for a non-null user value. It returns 0
            // when no matching row can be seen.
            if (!existing.HasValue)
              return 0;
            return (int)existing;
          }
        }
        return 0;
      }
      return (int)existing;
    }

    public override string ToString()
    {
      // String formatting of a link shows the free value or the classification's full path.
      return this.AsText;
    }

    public TClassificationLink Clone()
    {
      // MemberwiseClone makes a shallow copy. The clone shares the cached TClassification and
      // TClassificationTable instances, and copies the flags and field values, so each copy
      // reloads on its own only after its flags are cleared.
      return (TClassificationLink)this.MemberwiseClone();
    }

    /// <summary>
    /// Only links with SomethingChanged are written. A saved link marked InMemoryDeleted is
    /// deleted, and every other changed link is updated. A key violation during a save deletes that
    /// link instead, and the loop goes on to the next one.
    /// </summary>
    public static void SaveMethod(List<Data.TClassificationLink> classificationLinks)
    {
      foreach (Data.TClassificationLink cl in classificationLinks)
      {
        if (cl.SomethingChanged)
        {
          try
          {
            if (cl.ID > 0 && cl.InMemoryDeleted)
              cl.Delete();
            else
              cl.Update();
          }
          catch (Core.Exceptions.GarroraKeyViolation)
          {
            // Friendly - they already exist (and could have been added manually)
            cl.Delete();
          }
        }
        else
        {
          if (cl.SomethingChanged && cl.ID > 0)
          {
            if (cl.ParentClassification.ClassificationType == eClassificationType.Single
                 || cl.ParentClassification.ClassificationType == eClassificationType.Multi)
            {
              if (cl.ParentClassification.ID == cl.ClassificationID)
              {
                cl.Delete();
              }
            }
          }
        }
      }
    }

    #region Get Objects

    public static TClassificationLink GetValue(int classificationID, eClassificationTableName foreignTable, int foreignID)
    {
      TClassificationLink result = null;
      // Matches on ForeignID only, so Address links, which are keyed by ForeignGrouping, are not
      // found here. A missing row gives 0 through GetValueOrDefault.
      int id = Sql.ExecuteGetFirstValue(Sql.Format("select id from ClassificationLink where [ForeignID] = {0} and [ForeignTable] = '{1}' and ClassificationID = {2} {!dad}", foreignID, foreignTable.ToString(), classificationID)).GetValueOrDefault();
      if (id > 0)
      {
        try
        {
          // Returns null when the row is gone by the time it is read and RecordNotFoundException
          // is raised.
          result = new TClassificationLink(id, TBase.eReadOptions.Active);
        }
        catch (Core.Exceptions.RecordNotFoundException)
        {}
      }
      return result;
    }
    /// <summary>
    /// Common helper for grids.
    /// </summary>
    /// <param name="parentclassificationID"></param>
    /// <param name="foreignTable"></param>
    /// <param name="foreignID"></param>
    /// <returns></returns>
    public static string GetLinkValueForGrid(int parentclassificationID, eClassificationTableName foreignTable, int foreignID)
    {
      // Returns the description of the first link whose classification is a direct child of the
      // given parent. A Multi parent with several children picked still gives back one
      // description.
      return Sql.ExecuteSQLGetFirstValueS(Sql.Format(
                                            "select Classification.Description from ClassificationLink left join "
                                            + " Classification on Classification.ID = classificationLink.ClassificationID"
                                            + " where [ClassificationLink].[ForeignID] = {0} and [ClassificationLink].[ForeignTable] = '{1}' "
                                            + " and [Classification].[ParentID] = {2} {!dad}",
                                            true, "[ClassificationLink]", foreignID, foreignTable.ToString(), parentclassificationID));
    }
    public static List<TClassificationLink> GetList()
    {
      // Every link, sorted by GetListSQL on the root description.
      return GetListSQL(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
    }
    /// <summary>
    /// Draft/Deleted recors are ignored
    /// </summary>
    /// <param name="QueuedRecordID"></param>
    /// <param name="OriginalRecordID"></param>
    /// <param name="table"></param>
    /// <returns></returns>
    public static List<TClassificationLink> GetListQueued(int QueuedRecordID, int OriginalRecordID, eClassificationTableName table, string originatorGUID)
    {
      // Matches links on either the queued or the original record ID. The originator filter is
      // added only when a GUID is given.
      string originatorGUIDSQL = string.IsNullOrEmpty(originatorGUID) ? 
        Sql.Format(                        
          "select * from {0} where (ForeignID = {1} OR ForeignID = {2}) and Queued = {true} AND ForeignTable = '{3}' "
                         + " {!deleted} {!draft} {!archived}", DatabaseTableName, QueuedRecordID, OriginalRecordID, table.ToString()) 
        :
        Sql.Format(
          "select * from {0} where (ForeignID = {1} OR ForeignID = {2}) and Queued = {true} AND ForeignTable = '{3}' "
                         + " AND OriginatorDBGUID = '{4}' {!deleted} {!draft} {!archived}", DatabaseTableName, QueuedRecordID, OriginalRecordID, table.ToString(), originatorGUID);

      return GetListSQL(originatorGUIDSQL);
    }
    public static List<TClassificationLink> GetList(eClassificationTableName table, int IDorGrouping)
    {
      string sql;
      // Address links are keyed by ForeignGrouping, as in GetID.
      if (table == eClassificationTableName.Address)
        sql = Sql.Format("select {0}.* from {0} where [ForeignTable]='{1}' AND [ForeignGrouping]={2} {!dad}", DatabaseTableName, table.ToString(), IDorGrouping);
      else
        sql = Sql.Format("select {0}.* from {0} where [ForeignTable]='{1}' AND [ForeignID]={2} {!dad}", DatabaseTableName, table.ToString(), IDorGrouping);

      return (GetListSQL(sql));
    }
    /// <summary>
    /// NOTE: The tuple here has a bit of overloading in it to try and avoid an extra join with Classification
    /// NOTE2: +ClassificationLink.UserValueNumber will effectively hit any numbers as well (selecting 12345 will also hit 123456)
    /// </summary>
    /// <param name="foreignTable"></param>
    /// <returns></returns>
    public static List<TClassificationLinkInfo> GetClassificationInfo(string foreignTable)
    {
      List<TClassificationLinkInfo> result = new List<TClassificationLinkInfo>();
      string sql = 
        "select {0}.[ForeignID], {0}.[ClassificationID], [Classification].[ParentClassifications] from {0} LEFT JOIN [Classification] ";
      sql +=       "ON [Classification].[ID]=[ClassificationLink].[ClassificationID] ";
      sql +=       "WHERE [ForeignTable]='{1}' {!dad}";
      // DatabaseTableName fills both {0} and {1} in the Sql.Format arguments, and foreignTable is
      // the next value.
      sql = Sql.Format(sql, true, DatabaseTableName, DatabaseTableName, foreignTable);

      TSuperBase.DbContainer connection = new TSuperBase.DbContainer();
      try
      {
        connection = TSuperBase.GetListStart(sql, null, null, false);
        while (connection.dataReader.Read())
        {
          // Rows whose ParentClassifications is NULL are skipped. This includes links with no
          // Classification row, which the LEFT JOIN returns with nulls. Note that info.ID carries
          // the ForeignID, not the link's own ID.
          if (connection.dataReader["ParentClassifications"] != DBNull.Value)
          {
            TClassificationLinkInfo info = new TClassificationLinkInfo();
            info.ID = Convert.ToInt32(connection.dataReader["ForeignID"]);
            info.ClassificationID = Convert.ToInt32(connection.dataReader["ClassificationID"]);
            info.ParentClassifications = (string)connection.dataReader["ParentClassifications"];
            result.Add(info);
          }          
        }
      }
      finally
      {
        // Runs even if reading throws, which is why the container is created up front.
        TSuperBase.GetListEnd(connection, null);
      }
      return result;
    }

    public static List<TClassificationLink> GetListSQL(string sqlText)
    {
      TClassificationLink ITEM = new TClassificationLink();
      List<TClassificationLink> list = new List<TClassificationLink>();
      Garrora.Data.TSuperBase.DbContainer dbcontainer = new Garrora.Data.TSuperBase.DbContainer();
      Int32 limit = -1;
      try
      {
        dbcontainer = Garrora.Data.TSuperBase.GetListStart(sqlText, null, null, false);
        // A null reader gives an empty list, and the finally block still calls GetListEnd.
        if (dbcontainer.dataReader == null) return list;
        int records = 0;
        while (dbcontainer.dataReader.Read())
        {
          //	Keep a count of records.
          records = records + 1;

          //	Create the ITEM.
          ITEM = new TClassificationLink();
          // Each row gets its own new instance, so the caches and user values of one row never
          // reach the next.
          ITEM.LoadData(dbcontainer.dataReader, false);
          list.Add(ITEM);

          //	Check if we have reached the record limit.
          if (limit >= 0 && records >= limit)
            break;
        }
        // Sorted by root description with culture-aware CompareTo, and links with no root ("")
        // come first. Each comparison reads ParentClassification, which can load classifications
        // the first time an item is compared.
        list.Sort(delegate(TClassificationLink a, TClassificationLink b) { return a.ParentClassificationDescription.CompareTo(b.ParentClassificationDescription); });
      }
      finally
      {
        //	Cleanup even if there is an error.
        Garrora.Data.TSuperBase.GetListEnd(dbcontainer, null);
      }
      return list;
    }
    #endregion

    /// <summary>
    /// See <see cref="TSuperBase.DeleteMethod"/>.
    /// </summary>
    /// <returns></returns>
    protected override TBase.eDeleteMethod DeleteMethod()
    {
      // 'In most cases the record should be archived on deletion.'
      return eDeleteMethod.Archive;
    }

    //	Builds an SQL to do the update.
    protected override void UpdateSpecific(bool isDraft, int previousID)
    {
      //	Initialise array for SQL update.
      System.Collections.ArrayList sql = new System.Collections.ArrayList();

      //	Make a copy of the record active version number - bear in mind the 'DoUpdate' command can change it!
      int VersionNumber = this.VersionNumber;

      //	Add an archive copy of the current active record if necessary.
      if (this.SomethingChanged | isDraft)
      {
        //	Enumerate the columns and values for update.
        //  The order must match the columns returned by 'GetSearchSQLColumns'.
        sql.Add(new TBase.columnInfo("ForeignID", this.ForeignID));
        // ForeignID and ForeignGrouping are both written whatever the foreign table is.
        sql.Add(new TBase.columnInfo("ForeignGrouping", this.ForeignGrouping));
        sql.Add(new TBase.columnInfo("ForeignTable", this.ForeignTable.ToString()));
        sql.Add(new TBase.columnInfo("ClassificationID", this.ClassificationID));
        // On free roots, the column that matches FreeType gets its value and the other user
        // columns are set to null. Other roots null every user column.
        if (ParentClassification != null
            && (ParentClassification.ClassificationType == eClassificationType.Free 
                || ParentClassification.ClassificationType == eClassificationType.FreeMulti))
        {
          if (ParentClassification.FreeType == eClassificationFreeType.DateTime)
            sql.Add(new TBase.columnInfo("UserValueDateTime", this._UserValueDateTime));
          else
            sql.Add(new TBase.columnInfo("UserValueDateTime", null));

          if (ParentClassification.FreeType == eClassificationFreeType.Number)
            sql.Add(new TBase.columnInfo("UserValueNumber", this._UserValueNumber));
          else
            sql.Add(new TBase.columnInfo("UserValueNumber", null));
          if (ParentClassification.FreeType == eClassificationFreeType.YesNo)
            sql.Add(new TBase.columnInfo("UserValueYesNo", this._UserValueYesNo));
          else
            sql.Add(new TBase.columnInfo("UserValueYesNo", null));
          if (ParentClassification.FreeType == eClassificationFreeType.Text)
            sql.Add(new TBase.columnInfo("UserValueText", _UserValueText));
          else
            sql.Add(new TBase.columnInfo("UserValueText", null));

          if (ParentClassification.FreeType == eClassificationFreeType.MemoText)
          {
            sql.Add(new TBase.columnInfo("UserValueMemo_HTML", _UserValueMemo_HTML));
            // The plain text copy is made from the HTML with formatting preserved.
            sql.Add(new TBase.columnInfo("UserValueMemo_PlainText", TParseFunctions.GetPlainText(_UserValueMemo_HTML, TParseFunctions.ePlainTextFormatting.PreserveFormatting)));
          }
          else
          {
            sql.Add(new TBase.columnInfo("UserValueMemo_HTML", null));
            sql.Add(new TBase.columnInfo("UserValueMemo_PlainText", null));
          }
        }
        else  // Regular tree/table use
        {
          sql.Add(new TBase.columnInfo("UserValueText", null));
          sql.Add(new TBase.columnInfo("UserValueNumber", null));
          sql.Add(new TBase.columnInfo("UserValueYesNo", null));
          sql.Add(new TBase.columnInfo("UserValueDateTime", null));
          sql.Add(new TBase.columnInfo("UserValueMemo_HTML", null));
          sql.Add(new TBase.columnInfo("UserValueMemo_PlainText", null));
        }
        // Key depends on the root type. Multi writes "rootID*classificationID", so root 7 picking
        // 12 gives "7*12". Free and Single write the root ID alone, so "7". FreeMulti gets a new
        // GUID on every update.
        if (this.Classification.RootClassification.ClassificationType == eClassificationType.Multi)
          sql.Add(new TBase.columnInfo("Key", this.Classification.RootClassification.ID.ToString() + "*" + this.ClassificationID.ToString()));
        else if (this.Classification.RootClassification.ClassificationType == eClassificationType.Free)
          sql.Add(new TBase.columnInfo("Key", this.Classification.RootClassification.ID));
        else if (this.Classification.RootClassification.ClassificationType == eClassificationType.FreeMulti)
          sql.Add(new TBase.columnInfo("Key", Guid.NewGuid().ToString())); // Unordered list - just ensure it is different
        else
          sql.Add(new TBase.columnInfo("Key", this.Classification.RootClassification.ID)); // SINGLE ther should only ever be one of these for a tree
        // DoUpdate can change the version number through ref, and its result replaces ID.
        ID = DoUpdate(sql, ref VersionNumber, isDraft);
        this.VersionNumber = VersionNumber;

        // After each write, the descriptor cache of this connection is cleared for this foreign
        // table.
        if (TContext.Current.ConnectionSpecificData.ClassificationPropertyDescriptorCache != null)
          TContext.Current.ConnectionSpecificData.ClassificationPropertyDescriptorCache.ClearCache(ForeignTable);
      }
    }

    /// <summary>
    /// Loads this object read from the database in the specified <see cref="System.Data.Common.DbDataReader"/>.
    /// </summary>
    /// <param name="dr">A database reader on which to do the loading.</param>
    protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr)
    {
      //	Load attributes from the SQL given datareader.

      //	NOTE: For quicker loading, only load members which relate to columns in the table.

      //	This enclosing TRY-CATCH looks for a particularly unknown error which doesn't have a
      //	known cause as of yet.
      try
      {
        //	Foreign keys
        String foreignTable = "";
        _ForeignID = AssignValue(_ForeignID, dr["ForeignID"]);
        _ForeignGrouping = AssignValue(_ForeignGrouping, dr["ForeignGrouping"]);
        foreignTable = AssignValue(foreignTable, dr["ForeignTable"]);
        // The stored text is turned back into the enum.
        _ForeignTable = Garrora.Data.TClassification.ConvertStringToeClassificationTableName(foreignTable);
        _ClassificationID = AssignValue(_ClassificationID, dr["ClassificationID"]);
        _Key = AssignValue(_Key, dr["Key"]);

        // Resets the user values so nothing from an earlier load survives. YesNo resets to false,
        // while the others reset to null or "".
        _UserValueNumber = null;
        _UserValueYesNo = false;
        _UserValueDateTime = null;
        _UserValueText = "";
        _UserValueMemo_HTML = "";

        // ParentClassification is read after _ClassificationID is loaded, so on a fresh instance
        // the root comes from this row. Only the column that matches FreeType is read.
        if (this.ParentClassification != null)
        {
          if (ParentClassification.FreeType == eClassificationFreeType.DateTime)
            _UserValueDateTime = AssignValue(_UserValueDateTime, dr["UserValueDateTime"]);
          else if (ParentClassification.FreeType == eClassificationFreeType.Number)
            _UserValueNumber = AssignValue(_UserValueNumber, dr["UserValueNumber"]);
          else if (ParentClassification.FreeType == eClassificationFreeType.YesNo)
            _UserValueYesNo = AssignValue(_UserValueYesNo, dr["UserValueYesNo"]);
          else if (ParentClassification.FreeType == eClassificationFreeType.Text)
            _UserValueText = AssignValue(_UserValueText, dr["UserValueText"]);
          else if (ParentClassification.FreeType == eClassificationFreeType.MemoText)
            _UserValueMemo_HTML = AssignValue(_UserValueMemo_HTML, dr["UserValueMemo_HTML"]);
        }
      }

      //	Give a useful error if there is a problem loading this record.
      catch (IndexOutOfRangeException x)
      {
        // A column name missing from the reader raises IndexOutOfRangeException, which is reported
        // here with the table name.
        MissingColumnError(DatabaseTableName, x.Message);
      }
    }

    public string GetClassificationLinkKey()
    {
      // Returns the Key as last loaded, not the one UpdateSpecific just wrote.
      return _Key;
    }
  }
}
