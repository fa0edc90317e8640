// Stand-in for DevExpress's WPF controls: routed event arguments whose handler can cancel what
// is about to happen.
using System.Windows;

namespace DevExpress.Xpf.Core
{
    public class CancelRoutedEventArgs : RoutedEventArgs
    {
        public bool Cancel { get; set; }

        public CancelRoutedEventArgs()
        {
        }

        public CancelRoutedEventArgs(RoutedEvent routedEvent) : base(routedEvent)
        {
        }
    }
}
