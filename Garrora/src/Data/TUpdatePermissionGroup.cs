/*
 * Holds one update permission group row: name, group version text, description, enabled flag and a
 * Core.eMajorFlavour value. Setters report changes through afterPropertyChangedCMN with the bare
 * property name. Loading copies columns straight into the fields, and UpdateSpecific writes the
 * five columns when something changed or for a draft. The flavour is stored as its enum name and
 * parsed back, and deleting archives the row.
 */
using System;
using System.Data.Common; 
using System.Collections;

namespace Garrora.Data
{
    public class TUpdatePermissionGroup : TBase
    {
        // static and protected variables
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TUpdatePermissionGroup)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TUpdatePermissionGroup)].FriendlyName;

        string _Name;
        /// <summary>
        /// Kept as text, and separate from the VersionNumber that UpdateSpecific passes to
        /// DoUpdate.
        /// </summary>
        string _GroupVersionNumber;
        string _Description;
        bool _Enabled;
        Core.eMajorFlavour _GroupFlavour;
         

    #region accessors
    public string Name
    {
        get { return _Name; }
        set
        {
            if (propertyChangeChecks(this, _Name, value, nameof(Name)))
            {
                _Name = value;
                // Unlike the other record classes here, the change is reported with nameof, so the
                // bare name Name is passed rather than set_Name.
                afterPropertyChangedCMN(nameof(Name));
            } 
        } 
    }
    public string GroupVersionNumber
    {
        get { return _GroupVersionNumber; }
        set
        {
            if (propertyChangeChecks(this, _GroupVersionNumber, value, nameof(GroupVersionNumber)))
            {
                _GroupVersionNumber = value;
                afterPropertyChangedCMN(nameof(GroupVersionNumber));
            } 
        } 
    }
    public string Description
    {
        get { return _Description; }
        set
        {
            if (propertyChangeChecks(this, _Description, value, nameof(Description)))
            {
                _Description = value;
                afterPropertyChangedCMN(nameof(Description));
            } 
        } 
    }
    public bool Enabled
    {
        get { return _Enabled; }
        set
        {
            if (propertyChangeChecks(this, _Enabled, value, nameof(Enabled)))
            {
                _Enabled = value;
                afterPropertyChangedCMN(nameof(Enabled));
            } 
        } 
    }
    public Core.eMajorFlavour GroupFlavour
    {
        get { return _GroupFlavour; }
        set
        {
            if (propertyChangeChecks(this, _GroupFlavour, value, nameof(GroupFlavour)))
            {
                _GroupFlavour = value;
                afterPropertyChangedCMN(nameof(GroupFlavour));
            } 
        } 
    }
    #endregion

    #region constructors
        /// <summary>
        /// Passing -1 skips the read, giving an unsaved group.
        /// </summary>
        public TUpdatePermissionGroup()
            : this(-1)
        {
        }
        public TUpdatePermissionGroup(int ItemID)
            : this(ItemID, eReadOptions.Archived)
        {
        }
        public TUpdatePermissionGroup(int ItemID, eReadOptions opt)
            : base(ItemID, opt)
        {
            // Only history is turned off here, and locking is not set.
            _keepHistory = false;

            if (ItemID > 0)
                ReadDatabase();
        }
    #endregion //constructors

    #region overrides

    protected override string GetDatabaseTableName
    {
        get { return DatabaseTableName; }
    }

    protected override string GetObjectFriendlyName
    {
        get { return FriendlyName; }
    }

    #endregion //overrides

    #region update load and delete
    protected override eDeleteMethod DeleteMethod()
    {
        return eDeleteMethod.Archive;
    }

    protected override void LoadDataSpecific(DbDataReader dr)
    {
        try
        {
            // Fields are set directly, and a missing column throws IndexOutOfRangeException at its
            // indexer, leaving the fields after it unassigned.
            _Name = AssignValue(_Name, dr["Name" /* use DB name not property name */]);
            _Description = AssignValue(_Description, dr["Description" /* use DB name not property name */]);
            _GroupVersionNumber = AssignValue(_GroupVersionNumber, dr["GroupVersionNumber" /* use DB name not property name */]);
            Core.eMajorFlavour tmpeMajorFlavour;
            // The flavour is read as text, with the default member's name as the first argument,
            // and then parsed. Only a successful parse replaces the field, so an unknown name
            // keeps the current value, which on a fresh object is the enum default.
            if (Enum.TryParse(AssignValue(default(Core.eMajorFlavour).ToString(), dr["GroupFlavour" /* use DB name not property name */]), out tmpeMajorFlavour))
            {
                _GroupFlavour = tmpeMajorFlavour;
            }
            _Enabled = AssignValue(_Enabled, dr["Enabled" /* use DB name not property name */]);
        }
        catch (IndexOutOfRangeException n)
        {
            MissingColumnError(DatabaseTableName, n.Message);
        }
    }

    protected override void UpdateSpecific(bool isDraft, int previousID)
    {
        ArrayList alist = new ArrayList();
        int tempVersionNumber = VersionNumber;

            // Writes happen only when something changed or for a draft. An exception from the
            // save goes to the caller.
            try
            { 
        if (SomethingChanged || isDraft)
        {
            alist.Add(new columnInfo("Name", Name));
            alist.Add(new columnInfo("GroupVersionNumber", GroupVersionNumber));
            alist.Add(new columnInfo("Description", Description));
            // Written as the member name so the parse in LoadDataSpecific can read it back.
            alist.Add(new columnInfo("GroupFlavour", GroupFlavour.ToString()));
            alist.Add(new columnInfo("Enabled", Enabled));
            ID = DoUpdate(alist, ref tempVersionNumber, isDraft);
            VersionNumber = tempVersionNumber;
            }
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        #endregion
    }
}
