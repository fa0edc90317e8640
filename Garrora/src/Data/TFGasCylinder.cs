/*
 * Maps one database row holding two integer IDs, FGasID and CylinderID, onto an object. A
 * constructor given a positive ID reads the row at once. The property setters record changes
 * through the base class's checks, and UpdateSpecific writes both columns back only when something
 * changed or a draft is being saved. LoadDataSpecific fills the fields from a data reader. The
 * static GetList overloads build SQL, either for all rows or for one FGasID, and share a private
 * loader that turns each reader row into a new object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using Core.Exceptions;
using System.Reflection;


namespace Garrora.Data
{
    public class TFGasCylinder : TBase
    {
        /// <summary>
        /// Both statics are looked up once in TConst.ObjectMetadata when the class is first used;
        /// the two override getters below return them so base-class code gets this type's table and
        /// display name.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TFGasCylinder)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TFGasCylinder)].FriendlyName;

        private int _FGasID;

        private int _CylinderID;


        protected override string GetObjectFriendlyName
        {
            get { return FriendlyName; }
        }


        protected override string GetDatabaseTableName
        {
            get { return DatabaseTableName; }
        }

        public int FGasID
        {
            get { return _FGasID; }
            set
            {
                // The field is written and afterPropertyChanged is called only when
                // propertyChangeChecks returns true; otherwise the assignment is dropped without
                // notification.
                if (propertyChangeChecks(this, _FGasID, value, nameof(FGasID)))
                {
                    _FGasID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public int CylinderID
        {
            get { return _CylinderID; }
            set
            {
                if (propertyChangeChecks(this, _CylinderID, value, nameof(CylinderID)))
                {
                    _CylinderID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// The -1 ID fails the ItemID &gt; 0 test in the other constructor, so no read happens and
        /// the object starts as a new, unsaved record.
        /// </summary>
        public TFGasCylinder() : this(-1, eReadOptions.none)
        {
        }

        public TFGasCylinder(int ItemID, eReadOptions opt) : base(ItemID, opt)
        {
            // History is switched off for every instance, before any database read and also for
            // new objects.
            _keepHistory = false;
            if (ItemID > 0)
            {
                ReadDatabase();
            }
        }

        public override TBase Root
        {
            get { return FindRoot(typeof(TJob)); }
        }

        public static List<TFGasCylinder> GetList()
        {
            var sqlText = Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName);
            return GetList(sqlText);
        }
        
        public static List<TFGasCylinder> GetList(int fgasID)
        {
            // fgasID is passed to Sql.Format as an argument rather than joined into the text, and
            // the {!dad} token is left for Sql.Format to expand.
            var sqlText = Sql.Format("select * from {0} where FGasID = {1} {!dad}", DatabaseTableName, fgasID);
            return GetList(sqlText);
        }

        private static List<TFGasCylinder> GetList(string sqlText)
        {
            TFGasCylinder objectData = new TFGasCylinder();
            List<TFGasCylinder> itemList = new List<TFGasCylinder>();

            // With maxResults fixed at -1 the break below never fires, so every row the reader
            // returns becomes an object.
            int maxResults = -1;
            DbContainer dbc = new DbContainer();
            try
            {
                dbc = GetListStart(sqlText);
                // When GetListStart gives no reader an empty list is returned; the finally block
                // still runs GetListEnd on that path.
                if (dbc.dataReader == null)
                    return itemList;

                int i = 0;
                while (dbc.dataReader.Read())
                {
                    i++;
                    objectData = new TFGasCylinder();
                    objectData.LoadData(dbc.dataReader, false);
                    itemList.Add(objectData);
                    if (maxResults >= 0 && i >= maxResults)
                        break;
                }
            }
            finally
            {
                GetListEnd(dbc);
            }

            return itemList;
        }
        
        protected override eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        }


        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            // Update database based on database description of class variables
            ArrayList columns = new ArrayList();
            // DoUpdate takes the version by ref and a property cannot be passed by ref, so a local
            // copy goes in and the result is written back to VersionNumber.
            int versionNumber = VersionNumber;

            // Nothing is written unless a property changed or a draft is being saved; ID and
            // VersionNumber keep their values otherwise.
            if (SomethingChanged || isDraft)
            {
                columns.Add(new columnInfo("FGasID", FGasID));

                columns.Add(new columnInfo("CylinderID", CylinderID));


                ID = DoUpdate(columns, ref versionNumber, isDraft);
                VersionNumber = versionNumber;
            }
        }


        protected override void LoadDataSpecific(DbDataReader dr)
        {
            // Load object from database data reader (sometimes not all variables are returned)

            try
            {
                // A column missing from the reader makes the indexer throw
                // IndexOutOfRangeException, which is reported through MissingColumnError with the
                // table name; a field assigned before the missing column keeps its new value.
                _FGasID = AssignValue(_FGasID, dr["FGasID"]);

                _CylinderID = AssignValue(_CylinderID, dr["CylinderID"]);
            }
            catch (IndexOutOfRangeException e)
            {
                MissingColumnError(DatabaseTableName, e.Message);
            }
        }
    }
}
