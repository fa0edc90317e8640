/*
 * Supplies the fixed list of type-of-wiring codes A to H and O, each paired with its description.
 */
using System.Collections.Generic;

namespace ElectricalDesigner.Core.Wiring
{
    /// <summary>
    /// The type-of-wiring codes of a schedule of circuits; code O ("other") is described on the
    /// board itself.
    /// </summary>
    public class WiringType
    {
        public string Code { get; set; }
        public string Description { get; set; }

        public static List<WiringType> GetList()
        {
            // Builds a new list on each call, so a caller may sort or edit it without affecting
            // other callers. Codes keep the order A to H, then O.
            return new List<WiringType>()
            {
                new WiringType() { Code = "A", Description = "Thermoplastic insulated/sheathed cables" },
                new WiringType() { Code = "B", Description = "Thermoplastic cables in metallic conduit" },
                new WiringType() { Code = "C", Description = "Thermoplastic cables in non-metallic conduit" },
                new WiringType() { Code = "D", Description = "Thermoplastic cables in metallic trunking" },
                new WiringType() { Code = "E", Description = "Thermoplastic cables in non-metallic trunking" },
                new WiringType() { Code = "F", Description = "Thermoplastic/SWA cables" },
                new WiringType() { Code = "G", Description = "Thermosetting/SWA cables" },
                new WiringType() { Code = "H", Description = "Mineral-insulated cables" },
                new WiringType() { Code = "O", Description = "Other" }
            };
        }
    }
}
