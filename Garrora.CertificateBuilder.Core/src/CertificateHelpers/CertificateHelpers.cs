/*
 * Builds backing rows for boards and their circuits. CreateDBBoardBackingData makes a board row
 * with a fixed set of blank fields, zero position and ID, and an empty CircuitDetails list, then
 * sets the designation and ID. CreateDBCircuitRowBackingData builds a circuit row from the
 * "CircuitDetails_Type" type of a certificate template supplied as bytes.
 */
using Garrora.CertificateBuilder.Core.CertificateCore;

using System.Collections.Generic;
using System.Text;

namespace Garrora.CertificateBuilder.Core.CertificateHelpers
{
    public class CertificateHelpers
    {
        public class DBBaord
        {
            /// <summary>
            /// Every new row gets the same property set. Y and X start at 0, and CircuitDetails is
            /// a new empty list on each call, so no two rows share it.
            /// </summary>
            public static GarroraListRow CreateDBBoardBackingData(string name, int id)
            {
                GarroraListRow row = new GarroraListRow()
                {
                    RowProperties =
                {
                    new GarroraProperty("Designation",""),
                    new GarroraProperty("Location",""),
                    new GarroraProperty("SupplyToDB",""),
                    new GarroraProperty("TypeBSEN",""),
                    new GarroraProperty("Rating",""),
                    new GarroraProperty("NoOfPhases",""),
                    new GarroraProperty("NominalVoltage",""),
                    new GarroraProperty("TypeBSENRCD",""),
                    new GarroraProperty("NoOfPolesRCD",""),
                    new GarroraProperty("lnRCD",""),
                    new GarroraProperty("Y",0),
                    new GarroraProperty("X",0),
                    new GarroraProperty("ID",0),
                    new GarroraProperty("CircuitDetails",new List<GarroraListRow>())
                }
                };

                row.SetPropertyValue("Designation", name);
                row.SetPropertyValue("ID", id);
                return row;

            }

            public static GarroraListRow CreateDBCircuitRowBackingData(byte[] templateBytes)
            {
                // The bytes are decoded as UTF-8, and a leading byte-order mark character is
                // trimmed so the JSON text starts at its first real character.
                string jsoncontent = Encoding.UTF8.GetString(templateBytes).TrimStart('\uFEFF');
                Certificate cert = Certificate.LoadFromJSON(jsoncontent);
                // If the template has no type with this name, Find returns null and that null is
                // passed on to PopulateMapFromType.
                return Certificate.PopulateMapFromType(cert.Types.Find(o => o.TypeName == "CircuitDetails_Type"));
            }
            public DBBaord()
            {
                
            }
        }
    }
}
