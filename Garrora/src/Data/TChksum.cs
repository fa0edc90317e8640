/*
 * Maps one row of the checksum table, which holds a hash of another persisted object identified by
 * its runtime type name and ID. CreateChksum drives the flow: it looks up an existing row with
 * Find, opens or creates a TChksum, stores the hash from Hashing.ComputeHashAndJson and saves it
 * through the base Update, which calls UpdateSpecific to write the columns. Rows come back through
 * LoadDataSpecific, used by both the ID constructor and GetList. The table name and friendly name
 * are resolved once per type from TConst.ObjectMetadata and shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Collections;

using Garrora.Data;
using Garrora.Utilities;

namespace Garrora.Data
{
    public class TChksum : TBase
    {
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TChksum)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TChksum)].FriendlyName;

        #region Properties
        protected override string GetObjectFriendlyName
        {
            get { return FriendlyName; }
        }

        protected override string GetDatabaseTableName
        {
            get { return DatabaseTableName; }
        }


        private int _ForeignID;
        public int ForeignID
        {
            get { return _ForeignID; }
            set
            {
                // The field changes only when propertyChangeChecks allows it; inside a setter
                // GetCurrentMethod().Name yields the accessor name, for example set_ForeignID, and
                // that is what afterPropertyChanged receives. The other setters follow the same
                // pattern.
                if (propertyChangeChecks(this, _ForeignID, value))
                {
                    _ForeignID = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        private string _ForeignObject;
        public string ForeignObject
        {
            get { return _ForeignObject; }
            set
            {
                if (propertyChangeChecks(this, _ForeignObject, value))
                {
                    _ForeignObject = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        private string _ForeignTable;
        public string ForeignTable
        {
            get { return _ForeignTable; }
            set
            {
                if (propertyChangeChecks(this, _ForeignTable, value))
                {
                    _ForeignTable = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        private string _Checksum;
        public string Checksum
        {
            get { return _Checksum; }
            set
            {
                if (propertyChangeChecks(this, _Checksum, value))
                {
                    _Checksum = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        private int _Origin;
        public int Origin
        {
            get { return _Origin; }
            set
            {
                if (propertyChangeChecks(this, _Origin, value))
                {
                    _Origin = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        private string _Debug;
        public string Debug
        {
            get { return _Debug; }
            set
            {
                if (propertyChangeChecks(this, _Debug, value))
                {
                    _Debug = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        #endregion
        #region Constructors
        /// <summary>
        /// Passes -1 so the other constructor skips the database read, giving an empty unsaved
        /// object.
        /// </summary>
        public TChksum() : this(-1, eReadOptions.none)
        {
        }

        public TChksum(int ItemID, eReadOptions opt) : base(ItemID, opt)
        {
            // History keeping is switched off for every checksum object before any read or update.
            _keepHistory = false;

            // Only positive IDs load from the database, so 0 or -1 leave the fields at their
            // defaults.
            if (ItemID > 0)
            {
                ReadDatabase();
            }
        }
        #endregion
        // ----------------------------------
        #region TBase methods
        public static List<TChksum> GetList()
        {
            return GetList(Sql.Format(@"select * from {0} ", DatabaseTableName));
        }

        private static List<TChksum> GetList(string sqlText)
        {
            TChksum newItem = new TChksum();
            List<TChksum> List = new List<TChksum>();
            DbContainer dbCont = new DbContainer();
            int maxRecords = -1;

            try
            {
                dbCont = GetListStart(sqlText);

                // An empty list is returned when no reader was opened, and the finally block still
                // runs GetListEnd for this early return.
                if (dbCont.dataReader == null) return List;

                int recordCount = 0;
                while (dbCont.dataReader.Read())
                {
                    recordCount++;
                    // Each row gets a fresh object, so list entries never share state.
                    newItem = new TChksum();
                    newItem.LoadData(dbCont.dataReader, false);
                    List.Add(newItem);

                    if (maxRecords >= 0 && recordCount >= maxRecords)
                    {
                        break;
                    }
                }
            }
            finally
            {
                GetListEnd(dbCont);
            }
            return List;
        }

        public static int? Find(TBase o)
        {
            // Matching uses the namespace-qualified name from Type.ToString, the same string
            // CreateChksum stores in ForeignObject, so the two must stay in step.
            string objectName = o.GetType().ToString();
            int ID = o.ID;
            // Yields null when no row matches, which CreateChksum treats as the signal to create a
            // new row.
            return Sql.ExecuteGetFirstValue(Sql.Format(@"select id from [Chksum] where foreignObject = '{0}' and foreignID = {1} {!dad}", objectName, ID));
        }

        public static void CreateChksum(TBase o)
        {
            // Drafts and objects still at version 0 get no checksum row.
            if (o.IsDraft || o.VersionNumber == 0)  return;

            TChksum cs;

            int? ID = Find(o);

            if(!ID.HasValue)
            {
                cs = new TChksum();
                cs.UseLockingForThisObject = false; // do not lock it

                // Add runs before the foreign fields are assigned; those values are written by the
                // Update call at the end of this method.
                cs.Add(false);
                cs.ForeignID = o.ID;
                cs.ForeignObject = o.GetType().ToString();
                cs.ForeignTable = o.DatabaseTable;
            }
            else
            {
                // An existing row is read with eReadOptions.Active, and only its checksum is
                // replaced.
                cs = new TChksum(ID.Value, eReadOptions.Active);
                cs.UseLockingForThisObject = false; // do not lock it
            }

            // Only the first element of the returned pair is stored as the checksum.
            Tuple<string, string> json = Hashing.ComputeHashAndJson(o);
            cs.Checksum = json.Item1;
            // Persists either branch; for a new row this is where ForeignID, ForeignObject and
            // ForeignTable reach the table along with the hash.
            cs.Update();
        }

        #endregion
        #region specific
        protected override eDeleteMethod DeleteMethod()
        {
            // Selects the Archive delete method for checksum rows.
            return eDeleteMethod.Archive;
        }


        protected override void UpdateSpecific(Boolean isDraft, int previousID)
        {
            ArrayList tableObject = new ArrayList();
            int origVersion = VersionNumber;
            // Columns are written only when a property changed or a draft save is requested, so an
            // unchanged object causes no database write.
            if (SomethingChanged || isDraft)
            {
                tableObject.Add(new columnInfo("ForeignID", ForeignID));
                tableObject.Add(new columnInfo("ForeignObject", ForeignObject));
                tableObject.Add(new columnInfo("ForeignTable", ForeignTable));
                tableObject.Add(new columnInfo("Checksum", Checksum));
                tableObject.Add(new columnInfo("Origin", Origin));
                // These column names must match the ones read in LoadDataSpecific.
                tableObject.Add(new columnInfo("Debug", Debug));

                // DoUpdate returns the row ID and updates origVersion through ref; copying it back
                // keeps VersionNumber in step with the stored row.
                this.ID = DoUpdate(tableObject, ref origVersion, isDraft);
                VersionNumber = origVersion;
            }
        }
        #endregion specific

        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                // Backing fields are set directly, so loading bypasses the setters' change checks
                // and change notifications.
                _ForeignID = AssignValue(_ForeignID, dr["ForeignID"]);
                _ForeignObject = AssignValue(_ForeignObject, dr["ForeignObject"]);
                _ForeignTable = AssignValue(_ForeignTable, dr["ForeignTable"]);
                _Checksum = AssignValue(_Checksum, dr["Checksum"]);
                _Origin = AssignValue(_Origin, dr["Origin"]);
                _Debug = AssignValue(_Debug, dr["Debug"]);
            }
            catch (IndexOutOfRangeException e)
            {
                // A DbDataReader indexer throws IndexOutOfRangeException for an unknown column
                // name; the missing column is reported, and fields assigned after it keep their
                // previous values.
                MissingColumnError(DatabaseTableName, e.Message);
            }
        }
    }

}
