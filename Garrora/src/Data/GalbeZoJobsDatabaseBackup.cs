/*
 * Maps one table row, a Base64-encoded SQLite payload tied to a contact, onto an object that
 * loads, saves and lists itself through TBase. Table and display names come once from
 * TConst.ObjectMetadata, keyed by this type, and feed the base class through the two overrides.
 * Property setters go through the base change checks, and UpdateSpecific writes columns only when
 * something changed or a draft is saved.
 */
using System;
using System.Collections;
using Garrora.Data;
using System.Collections.Generic;
using System.Linq;

namespace Garrora.Data
{
    public class GalbeZoJobsDatabaseBackup : TBase
    {
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(GalbeZoJobsDatabaseBackup)].DatabaseTable; 
        public static string FriendlyName = TConst.ObjectMetadata[typeof(GalbeZoJobsDatabaseBackup)].FriendlyName;

        protected override string GetObjectFriendlyName { get { return FriendlyName; } } 
        protected override string GetDatabaseTableName { get { return DatabaseTableName; } } 

        private string _base64EncodedSQLite;
        public string Base64EncodedSQLite 
        {
            get { return _base64EncodedSQLite;}
            set
            {
                // The field is assigned and afterPropertyChanged runs only when
                // propertyChangeChecks returns true; inside a setter GetCurrentMethod().Name
                // yields "set_Base64EncodedSQLite".
                if (propertyChangeChecks(this, _base64EncodedSQLite, value, "Base64EncodedSQLite"))
                {
                    _base64EncodedSQLite = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            } 
        }
        private int _contactID;
        public int ContactID 
        {
            get { return _contactID;}
            set
            {
                if (propertyChangeChecks(this, _contactID, value, "ContactID"))
                {
                    _contactID = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// The default passes -1, so the constructor below skips ReadDatabase and leaves a blank
        /// record.
        /// </summary>
        public GalbeZoJobsDatabaseBackup() : this(-1, TBase.eReadOptions.none) { }
        public GalbeZoJobsDatabaseBackup(int ItemID, eReadOptions opt)
            : base(ItemID, opt)
        {
            // History is off for this type, and ReadDatabase runs only for a positive ItemID.
            _keepHistory = false;
            if (ItemID > 0)
                ReadDatabase();
        }

        /// <summary>
        /// Returns 0 when contactID is not positive or no row matches; otherwise it returns the
        /// first ID found for that contact and database GUID.
        /// </summary>
        public static int GetIDForContactID(int contactID, string skynetDatabaseGUID)
        {
            if (contactID <= 0)
                return 0;

            string sqlText = "";

            // Single quotes in the GUID are doubled before being placed inside the quoted literal,
            // so "a'b" becomes "a''b".
            sqlText = Sql.Format("select ID from [GarroraJobsDatabaseBackup] where [ContactID] = {0} AND _SKYNET_DatabaseGUID = '{1}' {!dad}", contactID, skynetDatabaseGUID?.Replace("'", "''"));

            if (string.IsNullOrEmpty(sqlText))
                return 0;

            var result = Sql.ExecuteGetFirstValue(sqlText);
            if (result == null)
                return 0;

            return result.Value;
        }

        public static List<GalbeZoJobsDatabaseBackup> GetList()
        {
            return GetList(Sql.Format("select * from {0} ", GalbeZoJobsDatabaseBackup.DatabaseTableName));
        }

        public static List<GalbeZoJobsDatabaseBackup> GetList(String sqlText)
        {
            GalbeZoJobsDatabaseBackup oC = new GalbeZoJobsDatabaseBackup();
            List<GalbeZoJobsDatabaseBackup> oList = new List<GalbeZoJobsDatabaseBackup>();
            // GetListEnd in the finally block runs on every exit, including the early return of an
            // empty list when no reader comes back.
            TSuperBase.DbContainer oDbC = new TSuperBase.DbContainer();
            int limit = -1;

            try
            {
                oDbC = GetListStart(sqlText);
                if (oDbC.dataReader == null)
                    return oList;

                int i = 0;

                while (oDbC.dataReader.Read())
                {
                    i++;
                    oC = new GalbeZoJobsDatabaseBackup();
                    oC.LoadData(oDbC.dataReader, false);
                    oList.Add(oC);

                    // With limit left at -1 this test never breaks, so every row the query returns
                    // is loaded.
                    if (limit >= 0 && i >= limit)
                        break;


                }
            }
            finally
            {
                GetListEnd(oDbC);

            }
            return oList;
        }
        /// <summary>
        /// Fills only ID, the two dates, the database GUID and ContactID, writing private fields
        /// directly, so setters and change checks are bypassed and Base64EncodedSQLite stays unset.
        /// </summary>
        public static List<GalbeZoJobsDatabaseBackup> GetListDirty(String sqlText)
        {
            GalbeZoJobsDatabaseBackup oC = new GalbeZoJobsDatabaseBackup();
            List<GalbeZoJobsDatabaseBackup> oList = new List<GalbeZoJobsDatabaseBackup>();
            TSuperBase.DbContainer oDbC = new TSuperBase.DbContainer();
            int limit = -1;

            try
            {
                oDbC = GetListStart(sqlText);
                if (oDbC.dataReader == null)
                    return oList;

                int i = 0;

                while (oDbC.dataReader.Read())
                {
                    i++;
                    oC = new GalbeZoJobsDatabaseBackup();
                    oC._ID = Convert.ToInt32(oDbC.dataReader["ID"]);
                    oC._DateAdded = AssignValue(oC._DateAdded, oDbC.dataReader["DateAdded"]);
                    oC._DateModified = AssignValue(oC._DateModified, oDbC.dataReader["DateModified"]);
                    oC._SkyNet_DatabaseGUID = AssignValue(oC._SkyNet_DatabaseGUID, oDbC.dataReader["_SKYNET_DatabaseGUID"]);
                    oC._contactID = AssignValue(oC._contactID, oDbC.dataReader["ContactID"]);
                    oList.Add(oC);

                    if (limit >= 0 && i >= limit)
                        break;


                }
            }
            finally
            {
                GetListEnd(oDbC);

            }
            return oList;
        }


        protected override eDeleteMethod DeleteMethod()
        {
            // Deleting a record archives it rather than removing it.
            return eDeleteMethod.Archive;
        }

        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList columns = new ArrayList();
            int vnum = VersionNumber;

            // Nothing is written unless a property changed or a draft is being saved.
            if ((SomethingChanged) || (isDraft))
            {
                columns.Add(new columnInfo("Base64EncodedSQLite", Base64EncodedSQLite));
                columns.Add(new columnInfo("ContactID", ContactID));


                // DoUpdate returns the row ID and hands back the version number through vnum,
                // which is then copied into VersionNumber.
                ID = DoUpdate(columns, ref vnum, isDraft);
                VersionNumber = vnum;

            }

        }

        protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr)
        {
            try
            {
                // If a column is missing, the columns after it in this order are not read; fields
                // set before the failure keep their new values.
                _base64EncodedSQLite = AssignValue(_base64EncodedSQLite, dr["Base64EncodedSQLite"]);
                _SkyNet_DatabaseGUID = AssignValue(_SkyNet_DatabaseGUID, dr["_SKYNET_DatabaseGUID"]);
                _contactID = AssignValue(_contactID, dr["ContactID"]);
            }
            catch (System.IndexOutOfRangeException ie)
            {
                // A missing column is reported through MissingColumnError instead of the exception
                // reaching the caller.
                TBase.MissingColumnError(DatabaseTableName, ie.Message);
            }
        }
    }

}
