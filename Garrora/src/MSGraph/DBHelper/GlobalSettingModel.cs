/*
 * Maps one section/key/value settings row from a DbDataReader, after ModelBase loads its columns;
 * unlike UserSettingModel it carries no user.
 */
using System.Data.Common;


namespace Garrora.MSGraph.DBHelper
{
    public class GlobalSettingModel : ModelBase
    {
        public string Section { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }


        public override void LoadData(DbDataReader dr)
        {
            base.LoadData(dr);

            Section = AssignValue(Section, dr["Section"]);
            Key = AssignValue(Key, dr["Key"]);
            Value = AssignValue(Value, dr["Value"]);
        }
    }
}
