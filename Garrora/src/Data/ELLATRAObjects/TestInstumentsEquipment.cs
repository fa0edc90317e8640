/*
 * Maps rows of the TestInstruments table into TestInstumentsEquipment objects through the base
 * class's generic loader, storing the SerialNumber column in Serial.
 */
using System.Collections.Generic;
using System.Data.Common;

namespace Garrora.Data.ELLATRAObjects
{
    public class TestInstumentsEquipment : ELLATRAConversionPropertyBase
    {

        public int ID { get; set; }
        public string Make { get; set; }
        public string Model { get; set; }
        public string Description { get; set; }
        public string Serial{ get; set; }

        public override string GetDataQuery
        {
            get { return "Select ID, Description, Make, Model, SerialNumber From TestInstruments"; }
        }

        public override string GetCountQuery
        {
            get { return "select count(id) from TestInstruments"; }
        }

        public override void LoadSpecificData<T>(DbDataReader reader, List<T> list)
        {
            TestInstumentsEquipment tmp;
            // Column positions follow the select, not the property order: 0 is ID, 1 Description,
            // 2 Make, 3 Model and 4 SerialNumber. An ID that is null or not Int32 becomes 0, and
            // null text columns become empty strings.
            tmp = new TestInstumentsEquipment()
                {
                    ID = (reader[0] as int?).GetValueOrDefault(),
                    Description = reader[1].ToString(),
                    Make = reader[2].ToString(),
                    Model = reader[3].ToString(),
                    Serial = reader[4].ToString()
                };
            list.Add(tmp as T);
        }
    }
}
