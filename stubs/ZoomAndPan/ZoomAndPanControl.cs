// Stand-in for the ZoomAndPan library's ZoomAndPanControl: the library isn't served here. A WPF
// ContentControl that shows its content scaled by ContentScale (kept between MinContentScale and
// MaxContentScale) and shifted so that the content point (ContentOffsetX, ContentOffsetY) sits at
// its top left; a press anywhere on it reaches its mouse handlers (for panning). Only what the
// project's code uses.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZoomAndPan
{
    public class ZoomAndPanControl : ContentControl
    {
        private readonly ScaleTransform scale = new ScaleTransform(1, 1);
        private readonly TranslateTransform offset = new TranslateTransform();

        public static readonly DependencyProperty ContentScaleProperty = DependencyProperty.Register("ContentScale", typeof(double), typeof(ZoomAndPanControl),
            new FrameworkPropertyMetadata(1.0, OnContentScaleChanged, CoerceContentScale));
        public static readonly DependencyProperty MinContentScaleProperty = DependencyProperty.Register("MinContentScale", typeof(double), typeof(ZoomAndPanControl),
            new FrameworkPropertyMetadata(0.01, OnScaleLimitChanged));
        public static readonly DependencyProperty MaxContentScaleProperty = DependencyProperty.Register("MaxContentScale", typeof(double), typeof(ZoomAndPanControl),
            new FrameworkPropertyMetadata(10.0, OnScaleLimitChanged));
        public static readonly DependencyProperty ContentOffsetXProperty = DependencyProperty.Register("ContentOffsetX", typeof(double), typeof(ZoomAndPanControl),
            new FrameworkPropertyMetadata(0.0, OnContentOffsetChanged));
        public static readonly DependencyProperty ContentOffsetYProperty = DependencyProperty.Register("ContentOffsetY", typeof(double), typeof(ZoomAndPanControl),
            new FrameworkPropertyMetadata(0.0, OnContentOffsetChanged));

        public event EventHandler ContentScaleChanged;

        public double ContentScale
        {
            get { return (double)GetValue(ContentScaleProperty); }
            set { SetValue(ContentScaleProperty, value); }
        }

        public double MinContentScale
        {
            get { return (double)GetValue(MinContentScaleProperty); }
            set { SetValue(MinContentScaleProperty, value); }
        }

        public double MaxContentScale
        {
            get { return (double)GetValue(MaxContentScaleProperty); }
            set { SetValue(MaxContentScaleProperty, value); }
        }

        public double ContentOffsetX
        {
            get { return (double)GetValue(ContentOffsetXProperty); }
            set { SetValue(ContentOffsetXProperty, value); }
        }

        public double ContentOffsetY
        {
            get { return (double)GetValue(ContentOffsetYProperty); }
            set { SetValue(ContentOffsetYProperty, value); }
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            if (oldContent is UIElement oldElement)
            {
                oldElement.RenderTransform = Transform.Identity;
            }
            if (newContent is UIElement newElement)
            {
                TransformGroup group = new TransformGroup();
                group.Children.Add(offset);
                group.Children.Add(scale);
                newElement.RenderTransform = group;
            }
        }

        private static object CoerceContentScale(DependencyObject d, object value)
        {
            ZoomAndPanControl c = (ZoomAndPanControl)d;
            return Math.Min(Math.Max((double)value, c.MinContentScale), c.MaxContentScale);
        }

        private static void OnScaleLimitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ContentScaleProperty);
        }

        private static void OnContentScaleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ZoomAndPanControl c = (ZoomAndPanControl)d;
            c.scale.ScaleX = c.ContentScale;
            c.scale.ScaleY = c.ContentScale;
            c.InvalidateMeasure();
            c.ContentScaleChanged?.Invoke(c, EventArgs.Empty);
        }

        private static void OnContentOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ZoomAndPanControl c = (ZoomAndPanControl)d;
            c.offset.X = -c.ContentOffsetX;
            c.offset.Y = -c.ContentOffsetY;
        }

        /// <summary>
        /// The whole control takes the mouse, so a press on an empty part of the content starts a
        /// pan; the content's own elements are hit first.
        /// </summary>
        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            return new PointHitTestResult(this, hitTestParameters.HitPoint);
        }

        /// <summary>
        /// Asks for the scaled size of the content, so a ScrollViewer around it scrolls over the
        /// zoomed drawing.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            Size size = base.MeasureOverride(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return new Size(size.Width * ContentScale, size.Height * ContentScale);
        }
    }
}
