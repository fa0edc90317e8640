/*
 * Represents a regulation record holding a description and a URL, and stores it through the same
 * TBase pattern that TQualificationLevel uses. The two setters go through propertyChangeChecks and
 * afterPropertyChanged, so UpdateSpecific writes only after a change or for a draft. The ID
 * constructor reads the record with history and locking both switched off. Two public list
 * methods, one returning every row and one adding a {!dad} filter, share a private reader loop
 * that builds one object per row, and deletion is requested as an archive.
 */
using Garrora.Data;
using System;
using Core.Exceptions;
using System.Data.Common;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Garrora.Data
{
    public class TQualificationRegulation : TBase  
    {
        /// <summary>
        /// Both names come from the shared metadata entry for this type, and the overrides below
        /// return them to the base class.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TQualificationRegulation)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TQualificationRegulation)].FriendlyName;
        protected override string GetObjectFriendlyName
        {
            get { return TQualificationRegulation.FriendlyName; }
        }
        protected override string GetDatabaseTableName
        {
            get { return TQualificationRegulation.DatabaseTableName; }
        }

        private string _Description;
        private string _URL;

        public string Description
        {
            get { return _Description; }
            set 
            { 
                if (propertyChangeChecks(this, _Description, value))
                {
                     _Description = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        public string URL
        {
            get { return _URL; }
            set 
            { 
                if (propertyChangeChecks(this, _URL, value))
                {
                     _URL = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public TQualificationRegulation() : this(-1, eReadOptions.none)
        {

        }
        /// <summary>
        /// Unlike TQualificationLevel, this type also sets UseLockingForThisObject to false before
        /// reading; only a positive ID causes a database read.
        /// </summary>
        public TQualificationRegulation(int ItemID, eReadOptions opt) : base(ItemID,opt)
        {
            _keepHistory = false;
            this.UseLockingForThisObject = false;
            if (ItemID > 0)
            {
                 this.ReadDatabase();
            }
        }

        
        private TBase _Root; // Needed because by default its base object
        /// <summary>
        /// Looks up the owning TQualification on first use and caches it; while FindRoot returns
        /// null it is called again on each read.
        /// </summary>
        public override TBase Root
        {
            get
            {
                if (_Root == null)
                    _Root = FindRoot(typeof(TQualification));
                return _Root;
            }
        }

        /// <summary>
        /// Returns every row, with no filter and no parent.
        /// </summary>
        public static List<TQualificationRegulation> GetList()
        {
            return GetList( Sql.Format("select * from {0} ", TQualificationRegulation.DatabaseTableName), null);
        }
        /// <summary>
        /// The 1=1 condition gives the {!dad} fragment from Sql.Format a WHERE clause to follow; no
        /// parent is attached to the results.
        /// </summary>
        public static List<TQualificationRegulation> GetListActive()
        {
            return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", TQualificationRegulation.DatabaseTableName), null);
        }
        /// <summary>
        /// Returns an empty list when GetListStart gives no reader, and GetListEnd in the finally
        /// block runs on every path; maximumRecords at -1 means no row limit.
        /// </summary>
        private static List<TQualificationRegulation> GetList(string sqlText, TBase parent)
        {
            TQualificationRegulation newO = new TQualificationRegulation();
            List<TQualificationRegulation> list = new List<TQualificationRegulation>();
            DbContainer container = new DbContainer();
            int maximumRecords = -1;

            try
            {
                container = GetListStart(sqlText);

                //--- Bomb out if there is no data
                if (container.dataReader == null)
                    return list;

                int tempCtr = 0;
                while (container.dataReader.Read())
                {
                    tempCtr++;
                    newO = new TQualificationRegulation();
                    newO.LoadData(container.dataReader);
                    newO.ParentObject = parent;
                    list.Add(newO);
                    if (maximumRecords >= 0 && tempCtr >= maximumRecords)
                        break;
                }
            }
            finally
            {
                GetListEnd(container);
            }

            return list;

        }

        protected override eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        }
        /// <summary>
        /// Writes only when something changed or a draft is saved; DoUpdate returns the ID and,
        /// through the ref local, the new version number.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList fields = new ArrayList();
            int tempVersionNumber = VersionNumber;

            if (SomethingChanged || isDraft)
            {
                fields.Add(new columnInfo("Description", Description));
                fields.Add(new columnInfo("URL", URL));
                this.ID = DoUpdate(fields, ref tempVersionNumber, isDraft);
                VersionNumber = tempVersionNumber;
            }
        }

        /// <summary>
        /// Fields are set directly, bypassing the setters' change tracking; a missing column stops
        /// the load at that point and is reported with this table's name.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                this._Description = AssignValue(this._Description, dr["Description"]);
                this._URL = AssignValue(this._URL, dr["URL"]);
            }
            catch (IndexOutOfRangeException ex)
            {
                TBase.MissingColumnError(DatabaseTableName, ex.Message);
            }
        }
    }
}
