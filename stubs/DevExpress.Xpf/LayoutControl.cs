// Stand-in for DevExpress's WPF layout controls: a layout group lays its items out in a row or a
// column under an optional header; the dock layout control docks its children by an attached
// Dock value, the Client child filling what is left.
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

    /// <summary>
    /// A panel (not a DockPanel, whose own SetDock would make the attached Dock ambiguous to XAML)
    /// that docks its children in order: Left/Top/Right/Bottom take that side of what is left,
    /// Client (and None) children fill what is left after all the docked ones.
    /// </summary>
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

        protected override Size MeasureOverride(Size availableSize)
        {
            double usedWidth = 0, usedHeight = 0, maxWidth = 0, maxHeight = 0;
            foreach (UIElement child in OrderedChildren())
            {
                Size left = new Size(System.Math.Max(0, availableSize.Width - usedWidth), System.Math.Max(0, availableSize.Height - usedHeight));
                child.Measure(left);
                Size wanted = child.DesiredSize;
        /// <summary>
        /// The docked children in their order, each taking its side of what is left; the Client
        /// children (and those with no Dock) share the rest.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
            foreach (UIElement child in InternalChildren)
                child.Measure(new Size(System.Math.Max(0, constraint.Width - usedWidth), System.Math.Max(0, constraint.Height - usedHeight)));
                Size desired = child.DesiredSize;
                switch (GetDock(child))
                {
                    case Dock.Left:
                    case Dock.Right:
                        maxHeight = System.Math.Max(maxHeight, usedHeight + wanted.Height);
                        usedWidth += wanted.Width;
                        break;
                    case Dock.Top:
                    case Dock.Bottom:
                        maxWidth = System.Math.Max(maxWidth, usedWidth + wanted.Width);
                        usedHeight += wanted.Height;
                        break;
                    default:
                        maxWidth = System.Math.Max(maxWidth, usedWidth + wanted.Width);
                        maxHeight = System.Math.Max(maxHeight, usedHeight + wanted.Height);
                        maxHeight = System.Math.Max(maxHeight, usedHeight + desired.Height);
                        usedWidth += desired.Width;
                        maxWidth = System.Math.Max(maxWidth, usedWidth + desired.Width);
                        usedHeight += desired.Height;
                        break;
                }
            }
            return new Size(System.Math.Max(maxWidth, usedWidth), System.Math.Max(maxHeight, usedHeight));
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Rect rest = new Rect(finalSize);
            foreach (UIElement child in OrderedChildren())
            {
                Size wanted = child.DesiredSize;
                switch (GetDock(child))
                {
                    case Dock.Left:
                        double lw = System.Math.Min(wanted.Width, rest.Width);
                        child.Arrange(new Rect(rest.X, rest.Y, lw, rest.Height));
                        rest = new Rect(rest.X + lw, rest.Y, rest.Width - lw, rest.Height);
                        break;
                    case Dock.Right:
                        double rw = System.Math.Min(wanted.Width, rest.Width);
                        child.Arrange(new Rect(rest.Right - rw, rest.Y, rw, rest.Height));
                        rest = new Rect(rest.X, rest.Y, rest.Width - rw, rest.Height);
                        break;
                    case Dock.Top:
                        double th = System.Math.Min(wanted.Height, rest.Height);
                        child.Arrange(new Rect(rest.X, rest.Y, rest.Width, th));
                        rest = new Rect(rest.X, rest.Y + th, rest.Width, rest.Height - th);
                        break;
                    case Dock.Bottom:
                        double bh = System.Math.Min(wanted.Height, rest.Height);
                        child.Arrange(new Rect(rest.X, rest.Bottom - bh, rest.Width, bh));
                        rest = new Rect(rest.X, rest.Y, rest.Width, rest.Height - bh);
                        break;
                    default:
                        child.Arrange(rest);
                        break;
                }
            }
            return finalSize;
        }

        /// <summary>
        /// The docked children in their order, then the filling ones.
        /// </summary>
        private System.Collections.Generic.List<UIElement> OrderedChildren()
        {
            var docked = new System.Collections.Generic.List<UIElement>();
            var filling = new System.Collections.Generic.List<UIElement>();
        protected override Size ArrangeOverride(Size arrangeSize)
            double left = 0, top = 0, right = 0, bottom = 0;
            foreach (UIElement child in InternalChildren)
                Size desired = child.DesiredSize;
                double width = System.Math.Max(0, arrangeSize.Width - left - right);
                double height = System.Math.Max(0, arrangeSize.Height - top - bottom);
                        child.Arrange(new Rect(left, top, System.Math.Min(desired.Width, width), height));
                        left += System.Math.Min(desired.Width, width);
                        child.Arrange(new Rect(arrangeSize.Width - right - System.Math.Min(desired.Width, width), top, System.Math.Min(desired.Width, width), height));
                        right += System.Math.Min(desired.Width, width);
                        child.Arrange(new Rect(left, top, width, System.Math.Min(desired.Height, height)));
                        top += System.Math.Min(desired.Height, height);
                        child.Arrange(new Rect(left, arrangeSize.Height - bottom - System.Math.Min(desired.Height, height), width, System.Math.Min(desired.Height, height)));
                        bottom += System.Math.Min(desired.Height, height);
            Rect client = new Rect(left, top, System.Math.Max(0, arrangeSize.Width - left - right), System.Math.Max(0, arrangeSize.Height - top - bottom));
            foreach (UIElement child in InternalChildren)
            {
                Dock dock = GetDock(child);
                if (dock == Dock.Client || dock == Dock.None)
                    filling.Add(child);
                else
                    docked.Add(child);
            }
            docked.AddRange(filling);
            return docked;
                {
                    child.Arrange(client);
                }
            return arrangeSize;
        }
    }
}
