using System;

namespace Garrora.Import
{
    /// <summary>
    /// Used for mapping a source name to a destination field name 
    /// </summary>
    public class TFieldMapping
    {
        /// <summary>
        /// Source identifier
        /// </summary>
        public String Source { get; set; }
        /// <summary>
        /// Destination field which the souce will be imported against
        /// </summary>
        public String DestField { get; set; }

        /// <summary>
        /// Create a new mapping with teh specified source
        /// </summary>
        /// <param name="Source">SOurce Identifier (In Excel this is a Column Letter, in Sage it is a column integer)</param>
        public TFieldMapping(String Source)
        {
            // DestField stays null until assigned, so a new mapping has a source but no
            // destination.
            this.Source = Source;
        }
        
    }
}
