using Garrora.CertificateBuilder.Core.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NorvaRo.Controls
{
    public class CertButton : Button
    {
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
        }
        /// <summary>
        /// Builds a plain button from its descriptor, with its size and text taken as given.
        /// </summary>
        public static CertButton BuildButton(GarroraButton c)
        {
            // The location is applied as Canvas Left/Top. On a Canvas the margin adds to those
            // offsets, so the margin is kept at zero.
            CertButton cb = new CertButton
            {
                Margin = new Thickness(0, 0, 0, 0),
                Height = c.Height,
                Width = c.Width,
                Content = c.Text
            };
            Canvas.SetTop(cb, c.LocationY);
            Canvas.SetLeft(cb, c.LocationX);
            return cb;
        }


        

    }

    /// <summary>
    /// Button with include <see cref="PathGeometry">Icon</see> and <see cref="SolidColorBrush">IconForeground<see> properties
    /// </summary>
    public class DefaultCertificateButton : Button
    {
        #region Dependency properties
        /// <summary>
        /// Icon property (<see cref="PathGeometry"/>)
        /// </summary>
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(PathGeometry), typeof(DefaultCertificateButton), new PropertyMetadata(null));

        /// <summary>
        /// IconForeground property
        /// </summary>
        public static readonly DependencyProperty IconForegroundProperty = DependencyProperty.Register("IconForeground", typeof(Brush), typeof(DefaultCertificateButton), new PropertyMetadata(null));

        /// <summary>
        /// PressedBrush property
        /// </summary>
        public static readonly DependencyProperty PressedBrushProperty = DependencyProperty.Register("PressedBrush", typeof(Brush), typeof(DefaultCertificateButton), new PropertyMetadata(null));

        /// <summary>
        /// DisabledForecolourBrush property
        /// </summary>
        public static readonly DependencyProperty DisabledForecolourBrushProperty = DependencyProperty.Register("DisabledForecolourBrush", typeof(Brush), typeof(DefaultCertificateButton), new PropertyMetadata(null));
        
        #endregion

        /// <summary>
        /// <see cref="PathGeometry">Icon</see> of the button
        /// </summary>
        /// <value><see cref="PathGeometry"/></value>/
        public PathGeometry Icon
        {
            // Reads through the dependency property, so styles, triggers and template bindings can
            // supply the icon. It is null until something sets it.
            get { return (PathGeometry)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        /// <summary>
        /// Foreground of <see cref="PathGeometry">Icon</see> of the button. Accepts <see cref="SolidColorBrush">Brush</see>
        /// </summary>
        /// <value><see cref="SolidColorBrush"/></value>
        public Brush IconForeground
        {
            // Typed as Brush, so any brush is accepted, not only a SolidColorBrush. It is null
            // until a style or caller sets it.
            get { return (Brush)GetValue(IconForegroundProperty); }
            set { SetValue(IconForegroundProperty, value); }
        }
        
        /// <summary>
        /// Define brush for OringinalButton styleSolidColorBrush
        /// </summary>
        /// <value><see cref="SolidColorBrush"/></value>
        public Brush PressedBrush
        {
            // Brush for the pressed state. It has no default, so a template using it draws nothing
            // until it is set.
            get { return (Brush)GetValue(PressedBrushProperty); }
            set { SetValue(PressedBrushProperty, value); }
        }
        /// <summary>
        /// Foreground brush used while the button is disabled. Like the other brushes, it is null
        /// unless set.
        /// </summary>
        public Brush DisabledForecolourBrush
        {
            get { return (Brush)GetValue(DisabledForecolourBrushProperty); }
            set { SetValue(DisabledForecolourBrushProperty, value); }
        }

        /// <summary>
        /// CornerRadius property
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof (Thickness), typeof (DefaultCertificateButton),
                                                                                              new PropertyMetadata(default(Thickness)));

        /// <summary>
        /// Graphic representation of button's corners
        /// </summary>
        public Thickness CornerRadius
        {
            get { return (Thickness)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }
    }
}
