/*
 * Two row models for per-user settings read from a DbDataReader. UserSettingModel keys a value by
 * user, section and key, and UserMachineSettingModel adds a machine name to that key. Both let
 * ModelBase load its columns before their own.
 */
using System.Data.Common;

using Garrora.Data;


using Core;

namespace Garrora.MSGraph.DBHelper
{
    public class UserSettingModel : ModelBase
    {
        public int UserID { get; set; }
        public string Section { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }


        public override void LoadData(DbDataReader dr)
        {
            base.LoadData(dr);

            UserID = AssignValue(UserID, dr["UserID"]);
            Section = AssignValue(Section, dr["Section"]);
            Key = AssignValue(Key, dr["Key"]);
            Value = AssignValue(Value, dr["Value"]);
        }
    }

    /// <summary>
    /// Differs from UserSettingModel only by the Machine column, so the same user, section and key
    /// can hold a separate value for each Machine.
    /// </summary>
    public class UserMachineSettingModel : ModelBase
    {
        public int UserID { get; set; }
        public string Machine { get; set; }
        public string Section { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }


        public override void LoadData(DbDataReader dr)
        {
            base.LoadData(dr);

            UserID = AssignValue(UserID, dr["UserID"]);
            Machine = AssignValue(Machine, dr["Machine"]);
            Section = AssignValue(Section, dr["Section"]);
            Key = AssignValue(Key, dr["Key"]);
            Value = AssignValue(Value, dr["Value"]);
        }
    }
}
