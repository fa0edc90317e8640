/*
 * Chooses which of two settable templates shows a connection item, keyed on the connection type of
 * an IConnectionSpec.
 */
using System.Windows;
using System.Windows.Controls;
using Garrora.Data;
namespace WelviMex.Importing_and_Converting.Data_Migration_Views
{
    public class ConnectionTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            switch ((item as IConnectionSpec)?.ConnectionType)
            {
                case eConnectionType.Access:
                    return AccessTemplate;
                case eConnectionType.SQL:
                    return SQLTemplate;
                default:
                    // Items that are not an IConnectionSpec, or that have any other connection
                    // type, get no template from this selector.
                    return null;
            }
        }
        public DataTemplate AccessTemplate { get; set; }
        public DataTemplate SQLTemplate { get; set; }
    }
}
