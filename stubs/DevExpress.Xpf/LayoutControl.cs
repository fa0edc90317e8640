// Stand-in for DevExpress's WPF layout controls: a layout group lays its items out in a row or a
// column under an optional header; the dock layout control docks its children by an attached
// Dock value, the Client child filling what is left.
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

    public class LayoutGroup : HeaderedItemsControl
    {
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(LayoutGroup), new PropertyMetadata(Orientation.Horizontal));

        public LayoutGroup()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetBinding(StackPanel.OrientationProperty, new System.Windows.Data.Binding("Orientation") { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
            ItemsPanel = new ItemsPanelTemplate(panel);

            var root = new FrameworkElementFactory(typeof(DockPanel));
            var header = new FrameworkElementFactory(typeof(ContentPresenter));
            header.SetValue(DockPanel.DockProperty, System.Windows.Controls.Dock.Top);
            header.SetValue(ContentPresenter.ContentSourceProperty, "Header");
            root.AppendChild(header);
            root.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter)));
            Template = new ControlTemplate(typeof(LayoutGroup)) { VisualTree = root };
        }

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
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

        /// <summary>
        /// Left/Top/Right/Bottom dock the child to that side; Client (and None) fill: the DockPanel
        /// gives the last child what is left, so a Client child is moved to the end.
        /// </summary>
        private static void OnDockChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            switch ((Dock)e.NewValue)
            {
                case Dock.Left: d.SetValue(DockPanel.DockProperty, System.Windows.Controls.Dock.Left); break;
                case Dock.Top: d.SetValue(DockPanel.DockProperty, System.Windows.Controls.Dock.Top); break;
                case Dock.Right: d.SetValue(DockPanel.DockProperty, System.Windows.Controls.Dock.Right); break;
                case Dock.Bottom: d.SetValue(DockPanel.DockProperty, System.Windows.Controls.Dock.Bottom); break;
                default: d.ClearValue(DockPanel.DockProperty); break;
            }
        }

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            for (int i = 0; i < Children.Count - 1; i++)
            {
                UIElement child = Children[i];
                if (GetDock(child) == Dock.Client)
                {
                    Children.RemoveAt(i);
                    Children.Add(child);
                    break;
                }
            }
        }
    }
}
