using System.Windows;
using System.Windows.Controls;
using Core;

namespace NorvaRo.HelperWindow.Lookup
{
    /// <summary>
    /// Holds ID of a database item (such as department.ID)
    /// and a text to show it as a string. 
    /// </summary>
    /// <history>
    /// 23-12-2016	Created
    /// </history>
    public class SelectedItemPackage
    {
        /// <summary>
        /// Default is 0 when never set, which may not be a real record number.
        /// </summary>
        public int ID
        {
            get;
            set;
        }
        public string DisplayText
        {
            get;
            set;
        }
    }
}
