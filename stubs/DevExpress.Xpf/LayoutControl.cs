// Stand-in for DevExpress's WPF layout controls: a layout group is a WPF StackPanel with a header,
// the layout control its outermost group, and the dock layout control a WPF DockPanel whose
// children name their side through DockLayoutControl.Dock (Client fills what is left).
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.LayoutControl
{
    public enum Dock
    {
        None,
        Left,
        Top,
        Right,
        Bottom,
        Client
    }

    public class LayoutGroup : StackPanel
    {
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(object), typeof(LayoutGroup), new PropertyMetadata(null));

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }
    }

    public class LayoutControl : LayoutGroup
    {
    }

    public class DockLayoutControl : DockPanel
    {
        public static readonly DependencyProperty DockProperty =
            DependencyProperty.RegisterAttached("Dock", typeof(Dock), typeof(DockLayoutControl), new PropertyMetadata(Dock.None, OnDockChanged));

        public static Dock GetDock(UIElement element)
        {
            return (Dock)element.GetValue(DockProperty);
        }

        public static void SetDock(UIElement element, Dock value)
        {
            element.SetValue(DockProperty, value);
        }

        private static void OnDockChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            switch ((Dock)e.NewValue)
            {
                case Dock.Left: DockPanel.SetDock((UIElement)d, System.Windows.Controls.Dock.Left); break;
                case Dock.Top: DockPanel.SetDock((UIElement)d, System.Windows.Controls.Dock.Top); break;
                case Dock.Right: DockPanel.SetDock((UIElement)d, System.Windows.Controls.Dock.Right); break;
                case Dock.Bottom: DockPanel.SetDock((UIElement)d, System.Windows.Controls.Dock.Bottom); break;
            }
        }
    }
}
