using System.Collections.Generic;

namespace NorvaRo.GeneralControls.Design
{
    /// <summary>
    /// A user's saved grid layout: every column with its place, width, visibility and sorting.
    /// </summary>
    public class UserLayoutInfo
    {
        public List<FoxyColumn> AllColumns { get; set; } = new List<FoxyColumn>();
    }
}
