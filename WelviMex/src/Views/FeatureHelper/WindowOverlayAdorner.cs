/*
 * Dims the adorned element with a translucent black layer that has a rectangular hole over one
 * highlighted control, and places a tip panel beside that hole. The adorner's only visual child is
 * a ContentPresenter holding a Canvas, and the canvas holds the tip panel and the dimming path.
 * SetTip binds the panel to a tip, cuts out the tip's control and positions the panel. When the
 * panel raises its next-tip event, the adorner asks the application's tip service for a tip and
 * calls SetTip again, using the main window as the root.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace WelviMex.Views.FeatureHelper
{
    public class WindowOverlayAdorner : Adorner
    {
        private FrameworkElement SelectedElement { get; set; }

        /// <summary>
        /// Exposed through GetVisualChild and VisualChildrenCount, so WPF renders and hit-tests the
        /// presenter as this adorner's child.
        /// </summary>
        private VisualCollection _Visuals;
        private ContentPresenter _ContentPresenter;
        private Path path;
        private Canvas Control;

        /// <summary>
        /// One panel instance is created here and reused for every tip.
        /// </summary>
        private FeatureHelperContainer fhc = new FeatureHelperContainer();


        public WindowOverlayAdorner(UIElement adornedElement, UIElement DisplayElement)
            : base(adornedElement)
        {
            fhc.OnRequestNexTip += Fhc_OnRequestNexTip;

            _Visuals = new VisualCollection(this);
            _ContentPresenter = new ContentPresenter();
            _Visuals.Add(_ContentPresenter);


            Control = new Canvas();
            _ContentPresenter.Content = Control;


            Control.Children.Add(fhc);
        }

        private void Fhc_OnRequestNexTip()
        {
            // Passing the main window as the root means SetTip measures positions and checks
            // ancestry against that window.
            MainWindow r = App.ApplicationContainer.MainWindowRefGetter();

            SetTip(App.ApplicationContainer.TipService.GetTip(), r);
        }

        private void setPath(FrameworkElement frameworkElement)
        {
            // Only one dimming path is kept, because stacked paths would darken the layer further
            // with each tip.
            if (path != null)
            {
                Control.Children.Remove(path);
            }

            var adornedControl = (FrameworkElement)this.AdornedElement;

            Geometry geometry = new RectangleGeometry(new Rect(0, 0, adornedControl.ActualWidth, adornedControl.ActualHeight));

            Point controlPos;
            Point controlMax;

            // Both corners are mapped into the adorned element's coordinates, and their difference
            // gives the hole's size. For example, an unscaled control at (100, 50) that is 80 by
            // 30 gives a hole from (100, 50) to (180, 80).
            controlPos = frameworkElement.TranslatePoint(new Point(), this.AdornedElement);
            controlMax = frameworkElement.TranslatePoint(new Point(frameworkElement.ActualWidth, frameworkElement.ActualHeight), this.AdornedElement);

            Point CutoutControlPos;
            Vector CutoutSize;

            CutoutControlPos = new Point(controlPos.X, controlPos.Y);
            CutoutSize = controlMax - CutoutControlPos;

            var visualControlGeometry = new RectangleGeometry(new Rect(CutoutControlPos, CutoutSize));

            // Exclude subtracts the hole from the full rectangle, which leaves a dimmed frame
            // around the control.
            geometry = Geometry.Combine(geometry, visualControlGeometry, GeometryCombineMode.Exclude, null);

            path = new Path();
            path.Fill = System.Windows.Media.Brushes.Black;
            path.Opacity = 0.25;
            path.Data = geometry;
            // The dimming path itself takes no mouse input.
            path.IsHitTestVisible = false;

            Control.Children.Add(path);

            this.InvalidateVisual();
        }

        public void SetControl(UIElement element)
        {
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // The adorner sizes itself to whatever the presenter wants.
            _ContentPresenter.Measure(constraint);
            return _ContentPresenter.DesiredSize;
        }


        protected override Size ArrangeOverride(Size finalSize)
        {
            // The presenter fills the whole arranged area, so the canvas covers the adorned
            // element.
            _ContentPresenter.Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));
            return _ContentPresenter.RenderSize;
        }

        protected override Visual GetVisualChild(int index)
        {
            return _Visuals[index];
        }

        protected override int VisualChildrenCount
        {
            get
            {
                return _Visuals.Count;
            }
        }

        public object Content
        {
            get { return _ContentPresenter.Content; }
            set { _ContentPresenter.Content = value; }
        }

        internal void SetTip(FeatureTipBase featureTipBase, Visual root)
        {
            var f = featureTipBase.HightlightControl as FrameworkElement;

            fhc.DataContext = featureTipBase;

            fhc.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));


            // If the control is not a FrameworkElement or is not inside the root, the panel is
            // collapsed and no new hole is cut.
            if (f != null && featureTipBase.HightlightControl.IsDescendantOf(root))
            {
                this.setPath(f);

                var res = featureTipBase.HightlightControl.TransformToAncestor(root).Transform(new Point(0, 0));

                // With no getter set, both values are null and the window size defaults to 800 by
                // 600.
                var a = App.ApplicationContainer.MainWindowRefGetter?.Invoke().Width;
                var b = App.ApplicationContainer.MainWindowRefGetter?.Invoke().Height;

                var windowWidth = a ?? 800d;
                var windowHeight = b ?? 600;


                // Near the right edge, the panel is aligned to end at the control's right edge.
                // For example, with a window width of 800, X = 700, a panel width of 200 and a
                // control width of 60, the new X is 700 − 200 + 60 = 560.
                if (res.X + fhc.ActualWidth > windowWidth)
                {
                    res.X -= fhc.ActualWidth;
                    res.X = res.X + featureTipBase.HightlightControl.RenderSize.Width;
                }

                // Near the bottom, the panel moves above the control. For example, with a window
                // height of 600, Y = 550, a panel height of 100 and a control height of 20, the
                // new Y is 430, so the panel's bottom sits at 530.
                if (res.Y + fhc.ActualHeight > windowHeight)
                {
                    res.Y -= fhc.ActualHeight;
                    res.Y = res.Y - featureTipBase.HightlightControl.RenderSize.Height;
                }

                // The margin offsets the panel from the canvas's top-left corner.
                fhc.Margin = new Thickness(res.X, res.Y, 0, 0);

                fhc.Visibility = Visibility.Visible;
            }
            else
            {
                fhc.Visibility = Visibility.Collapsed;
            }


        }

    }
}
