using System.Collections.Generic;

namespace Garrora.Remote
{
    /// <summary>
    /// The layout of one list (table) that the portal shows on a record: its title and columns.
    /// </summary>
    public class ListDefinitions
    {
        public string Title { get; set; }
        public List<FieldDefinition> Fields { get; set; } = new List<FieldDefinition>();
    }
}
