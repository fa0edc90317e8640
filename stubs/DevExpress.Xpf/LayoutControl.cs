// Stand-in for DevExpress's WPF layout controls: a layout group lays its items out in a row or a
// column under an optional header; the dock layout control docks its children by an attached
// Dock value, the Client children filling what is left.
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

            // This stub always shows the Header docked above the items. In DevExpress, a
            // LayoutGroup in its default Group view shows no header, and the header frames the
            // group only in its GroupBox view.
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

    /// <summary>
    /// This stub adds nothing over LayoutGroup. DevExpress's LayoutControl is the root of a layout
    /// and has behaviour of its own that a plain group lacks, such as its customization mode.
    /// </summary>
    public class LayoutControl : LayoutGroup
    {
    }

    public class DockLayoutControl : Panel
    {
        public static readonly DependencyProperty DockProperty =
            DependencyProperty.RegisterAttached("Dock", typeof(Dock), typeof(DockLayoutControl),
                new FrameworkPropertyMetadata(Dock.None, FrameworkPropertyMetadataOptions.AffectsParentMeasure));

        public static Dock GetDock(UIElement element)
        {
            return (Dock)element.GetValue(DockProperty);
        }

        public static void SetDock(UIElement element, Dock value)
        {
            element.SetValue(DockProperty, value);
        }

        /// <summary>
        /// The docked children in their order, each taking its side of what is left; the Client
        /// children (and those with no Dock) share the rest.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            double usedWidth = 0, usedHeight = 0, maxWidth = 0, maxHeight = 0;
            foreach (UIElement child in InternalChildren)
            {
                child.Measure(new Size(System.Math.Max(0, constraint.Width - usedWidth), System.Math.Max(0, constraint.Height - usedHeight)));
                Size desired = child.DesiredSize;
                switch (GetDock(child))
                {
                    case Dock.Left:
                    case Dock.Right:
                        maxHeight = System.Math.Max(maxHeight, usedHeight + desired.Height);
                        usedWidth += desired.Width;
                        break;
                    case Dock.Top:
                    case Dock.Bottom:
                        maxWidth = System.Math.Max(maxWidth, usedWidth + desired.Width);
                        usedHeight += desired.Height;
                        break;
                    default:
                        maxWidth = System.Math.Max(maxWidth, usedWidth + desired.Width);
                        maxHeight = System.Math.Max(maxHeight, usedHeight + desired.Height);
                        break;
                }
            }
            return new Size(System.Math.Max(maxWidth, usedWidth), System.Math.Max(maxHeight, usedHeight));
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            double left = 0, top = 0, right = 0, bottom = 0;
            foreach (UIElement child in InternalChildren)
            {
                Size desired = child.DesiredSize;
                double width = System.Math.Max(0, arrangeSize.Width - left - right);
                double height = System.Math.Max(0, arrangeSize.Height - top - bottom);
                switch (GetDock(child))
                {
                    case Dock.Left:
                        child.Arrange(new Rect(left, top, System.Math.Min(desired.Width, width), height));
                        left += System.Math.Min(desired.Width, width);
                        break;
                    case Dock.Right:
                        child.Arrange(new Rect(arrangeSize.Width - right - System.Math.Min(desired.Width, width), top, System.Math.Min(desired.Width, width), height));
                        right += System.Math.Min(desired.Width, width);
                        break;
                    case Dock.Top:
                        child.Arrange(new Rect(left, top, width, System.Math.Min(desired.Height, height)));
                        top += System.Math.Min(desired.Height, height);
                        break;
                    case Dock.Bottom:
                        child.Arrange(new Rect(left, arrangeSize.Height - bottom - System.Math.Min(desired.Height, height), width, System.Math.Min(desired.Height, height)));
                        bottom += System.Math.Min(desired.Height, height);
                        break;
                }
            }
            Rect client = new Rect(left, top, System.Math.Max(0, arrangeSize.Width - left - right), System.Math.Max(0, arrangeSize.Height - top - bottom));
            foreach (UIElement child in InternalChildren)
            {
                Dock dock = GetDock(child);
                if (dock == Dock.Client || dock == Dock.None)
                {
                    child.Arrange(client);
                }
            }
            return arrangeSize;
        }
    }
}
