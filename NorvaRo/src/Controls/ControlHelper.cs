/*
 * Finds a named icon geometry, first among the resources reachable from the given element and then
 * in the shared resource set. A result that is missing, or is not a PathGeometry, yields null.
 */
using System.Windows;
using System.Windows.Media;
using Garrora.ControlLibrary;
namespace NorvaRo.Controls
{
    public class ControlHelper
    {
        internal static PathGeometry TryFindIcon(string icon, FrameworkElement fe = null)
        {
            object obj = null;
            if (fe != null)
            {
                obj = fe.TryFindResource(icon);
            }
            if (obj == null)                           
                obj = SharedResources.Instance.Find(icon);        

            return obj as PathGeometry;
        }
    }
}
