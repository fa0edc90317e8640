/*
 * Base for row models. LoadData reads the ID, VersionNumber and SyncVersionGUID columns, and
 * derived models call it before reading their own. Each AssignValue overload converts one reader
 * value; the first argument only picks the overload by type, and its value is never used. A
 * database null becomes the type's default (0, false, empty string or null). The exception is
 * non-nullable DateTime, which takes the minimum date of the current context's database.
 */
using System;
using System.Data.Common;
using Garrora.Data;
using Core.Licensing;
using static Garrora.TConst;

namespace Garrora.MSGraph.DBHelper {
    public abstract class ModelBase {
        public int ID { get; set; }
        public int VersionNumber { get; set; }
        public string SyncVersionGUID { get; set; }

        public virtual void LoadData(DbDataReader dr) {
            ID = AssignValue(ID, dr["ID"]);
            VersionNumber = AssignValue(VersionNumber, dr["VersionNumber"]);
            SyncVersionGUID = AssignValue(SyncVersionGUID, dr["SyncVersionGUID"]);
        }
        /// <summary>
        /// Saving is not supported at this level; a derived model that is saved must override this.
        /// </summary>
        public virtual void Update(TDbConfig dbConfig, Activation activationInfo, TUserInfo user) {
            throw new NotSupportedException();
        }

        protected static decimal AssignValue(decimal o, object source) {
            // Convert.ToDecimal(null) returns 0, so a null column reads as 0.
            return !(source.Equals(System.DBNull.Value)) ? Convert.ToDecimal(source) : System.Convert.ToDecimal(null);
        }

        protected static decimal? AssignValue(decimal? o, object source) {
            return !(source.Equals(System.DBNull.Value)) ? Convert.ToDecimal(source) : (decimal?)null;
        }

        protected static int AssignValue(int o, object source) {
            return !(source.Equals(System.DBNull.Value)) ? Convert.ToInt32(source) : System.Convert.ToInt32(null);
        }

        protected static int? AssignValue(int? o, object source) {
            return !(source.Equals(System.DBNull.Value)) ? Convert.ToInt32(source) : (int?)null;
        }

        protected static Int64 AssignValue(Int64 o, object source) {
            return !(source.Equals(System.DBNull.Value)) ? Convert.ToInt64(source) : System.Convert.ToInt64(null);
        }
        protected static string AssignValue(string o, object source) {
            // This is a direct cast, so a non-null value that is not a string throws
            // InvalidCastException instead of being converted.
            return !(source.Equals(System.DBNull.Value)) ? (string)source : "";
        }
        protected static byte[] AssignValue(byte[] o, object source) {
            return !(source.Equals(System.DBNull.Value)) ? (byte[])source : null;
        }
        protected static bool AssignValue(bool o, object source) {
            return !(source.Equals(System.DBNull.Value)) ? Convert.ToBoolean(source) : System.Convert.ToBoolean(null);
        }
        protected static bool? AssignValue(bool? o, object source) {
            return !(source.Equals(System.DBNull.Value)) ? Convert.ToBoolean(source) : (bool?)null;
        }
        protected static DateTime AssignValue(DateTime o, object source) {
            // The fallback comes from TContext.Current, not from the reader's own connection, so a
            // null date depends on whichever context is current while loading.
            return (!source.Equals(null) && !source.Equals(System.DBNull.Value)) ? Convert.ToDateTime(source) : TContext.Current.DbConfig.CurrDb.MinDate();
        }
        protected static DateTime? AssignValue(DateTime? o, object source) {
            return (!source.Equals(null) && !source.Equals(System.DBNull.Value)) ? Convert.ToDateTime(source) : (DateTime?)null;
        }
        protected static double AssignValue(double o, object source) {
            return !(source.Equals(System.DBNull.Value)) ? Convert.ToDouble(source) : System.Convert.ToDouble(null);
        }
        protected static double? AssignValue(double? o, object source) {
            return !(source.Equals(System.DBNull.Value)) ? Convert.ToDouble(source) : (double?)null;
        }
    }
}
