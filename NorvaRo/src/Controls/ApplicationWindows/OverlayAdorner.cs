/*
 * Dims the whole adorned element with a 25% opaque black layer that has a hole cut over one
 * selected element, and places an edit button just left of that element. The adorner's only visual
 * child is a ContentPresenter holding a Canvas, and UpdatePath rebuilds the dimming Path and
 * re-adds the button on it each time. The constructor calls UpdatePath with the adorner itself,
 * which hides the button. SetupSelectedControl stores a LockPackage and rebuilds around a new
 * element. A click hands that element, with the certificate, its data and the package, to the
 * window's UnlockField.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Garrora.CertificateBuilder.Core;
using Garrora.Data;
using System.Windows.Shapes;
using Garrora.CertificateBuilder.Core.CertificateCore;
using NorvaRo.BuildCertificate;

namespace NorvaRo.Controls.ApplicationWindows
{
    internal class OverlayAdorner : Adorner
    {
        private VisualCollection _Visuals;
        private ContentPresenter _ContentPresenter;

        /// <summary>
        /// One button instance is reused across rebuilds: it is created on the first UpdatePath,
        /// and later rebuilds remove it from the canvas and detach its Click handler before adding
        /// both back, so each click runs BtnEdit_Click once.
        /// </summary>
        private DefaultCertificateButton btnEdit;
        private FrameworkElement SelectedElement { get; set; }
        private Certificate Cert { get; set; }

        private CertificateBaseWindow certwindow { get; set; }
        private int CertID { get; set; }

        private TCertificateData CertData { get; set; }

        /// <summary>
        /// The package is stored before the rebuild, so the click handler uses the package that
        /// goes with the newly selected element.
        /// </summary>
        public void SetupSelectedControl(FrameworkElement element, LockPackage package)
        {
          
            this.currentPackage = package;
            SelectedElement = element;
            UpdatePath(element);
        }

        public OverlayAdorner(UIElement adornedElement, Certificate cert, CertificateBaseWindow certwindow, int CertID, TCertificateData certData) : base(adornedElement)
        {
            this.CertData = certData;
            this.CertID = CertID;
            Cert = cert;
           
            this.certwindow = certwindow;
            _Visuals = new VisualCollection(this);
            _ContentPresenter = new ContentPresenter();
            _Visuals.Add(_ContentPresenter);

            // The Canvas must exist before UpdatePath runs, because UpdatePath returns early while
            // Control is null. Hit testing is enabled on the canvas, presenter and adorner so the
            // button can be clicked.
            Control = new Canvas();
            Control.IsHitTestVisible = true;

            _ContentPresenter.IsHitTestVisible = true;
            _ContentPresenter.Content = Control;
            this.IsHitTestVisible = true;

            UpdatePath(this);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            _ContentPresenter.Measure(constraint);
            return _ContentPresenter.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _ContentPresenter.Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));
            return _ContentPresenter.RenderSize;
        }

        protected override Visual GetVisualChild(int index)
        {
            return _Visuals[index];
        }
        protected override int VisualChildrenCount
        {
            get { return _Visuals.Count; }
        }

        public object Content
        {
            get { return _ContentPresenter.Content; }
            set { _ContentPresenter.Content = value; }
        }

        /// <summary>
        /// Builds the adorned element's full rectangle minus the element's rectangle, widened 24 to
        /// the left so the button sits in the hole. Example: an element at (100,50) sized 80x20
        /// puts the button at left 76 and top 50 with height 20, and the hole at (76,50) sized
        /// 104x20.
        /// </summary>
        private void UpdatePath(FrameworkElement element)
        {
            if (Control == null)
            {
                return;
            }
            if (path != null)
            {
                Control.Children.Remove(path);
            }
            if (btnEdit != null)
            {
                Control.Children.Remove(btnEdit);
                btnEdit.Click -= BtnEdit_Click;
            }
            else
            {
                btnEdit = new DefaultCertificateButton();
            }

            Point origin = new Point();
            var rootElement = (FrameworkElement)this.AdornedElement;
            Geometry geomCombine = new RectangleGeometry(new Rect(0, 0, rootElement.ActualWidth, rootElement.ActualHeight));
            var myElement = element;
            if (myElement != null)
            {
                // TranslatePoint maps the element's top-left and bottom-right corners into the
                // adorned element's coordinates, so the hole lines up however deeply the element
                // is nested.
                var controlOrigin = myElement.TranslatePoint(origin, rootElement);
                var innerEndPoint = myElement.TranslatePoint(new Point(myElement.ActualWidth, myElement.ActualHeight), rootElement);
               double leftExclude = 24;
                {
                   
                    if (myElement != null)
                    {
                        // TryFindResource yields null when the key is missing, and the as cast
                        // yields null for a resource that is not a PathGeometry.
                        btnEdit.Icon = TryFindResource("EditLocked") as PathGeometry;
                        btnEdit.BorderThickness = new Thickness(1, 1, 1, 1);
                        btnEdit.BorderBrush = Brushes.Black;
                        btnEdit.CornerRadius = new Thickness(5, 0, 0, 5);
                        btnEdit.Width = 24;
                        btnEdit.MinWidth = 24;
                        btnEdit.MinHeight = 20;
                        btnEdit.Height = myElement.ActualHeight;
                        btnEdit.Measure(RenderSize);
                        btnEdit.IsHitTestVisible = true;
                        // If there is no room to the left, for example with an element at x = 10
                        // (10 − 24 < 0), the button is put on the element's top-left corner with
                        // height 24. With leftExclude at 0, the hole is just the element's
                        // rectangle.
                        if (controlOrigin.X - btnEdit.Width < 0)
                        {
                            leftExclude = 0;
                            btnEdit.Height = 24;
                            Canvas.SetLeft(btnEdit, controlOrigin.X);
                            Canvas.SetTop(btnEdit, controlOrigin.Y);
                        }
                        else
                        {
                            Canvas.SetLeft(btnEdit, controlOrigin.X - btnEdit.Width);
                            Canvas.SetTop(btnEdit, controlOrigin.Y);
                        }

                        // The Tag carries the element to BtnEdit_Click, which reads the element
                        // back from it.
                        btnEdit.Tag = myElement;
                        btnEdit.Click += BtnEdit_Click;
                        // For a CertTable or the adorner itself the button is hidden, but it stays
                        // on the canvas and the hole is still widened.
                        btnEdit.Visibility = (element is CertTable) ? Visibility.Collapsed : Visibility.Visible;

                        if (element is OverlayAdorner)
                        {
                            btnEdit.Visibility = Visibility.Collapsed;
                        }
                    }

                    Point leftExcludePoint = new Point(controlOrigin.X - leftExclude, controlOrigin.Y);
                    Vector size = innerEndPoint - leftExcludePoint;
                    RectangleGeometry innerGeom = new RectangleGeometry(new Rect(leftExcludePoint, size));
                    geomCombine = Geometry.Combine(geomCombine, innerGeom, GeometryCombineMode.Exclude, null);

                }
            }
            // A new Path is made each time; the old one was removed at the top. Turning off its
            // hit testing keeps the dimming layer from taking mouse input.
            path = new Path();
            path.Fill = Brushes.Black;
            path.Opacity = 0.25;
            path.Data = geomCombine;
            path.IsHitTestVisible = false;
            Control.Children.Add(path);
            if (btnEdit != null)
            {
                Control.Children.Add(btnEdit);
            }
            this.InvalidateVisual();
        }

        /// <summary>
        /// Clicks whose sender is not a Button, or whose tagged element does not implement
        /// IHasBinding, are ignored.
        /// </summary>
        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                var res = button.Tag as FrameworkElement;
                IHasBinding iBind = res as IHasBinding;
                if (iBind != null)
                {
                    certwindow.CertificateFuntions.UnlockField(Cert, CertData, currentPackage, iBind);
                }
            }
        }
        Canvas Control;
        Path path;
        /// <summary>
        /// Stays null until SetupSelectedControl runs, so clicks before that pass a null package.
        /// </summary>
        private LockPackage currentPackage = null;
    }
}
