using System.Windows;
using System.Windows.Controls;

namespace Garrora.ControlLibrary.ProgressBars
{
    /// <summary>
    /// A spinning ring for work of unknown length; it spins and shows while IsActive is true. The
    /// theme's ProgressRing style draws it.
    /// </summary>
    public class ProgressRing : Control
    {
        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register("IsActive", typeof(bool), typeof(ProgressRing), new PropertyMetadata(true));

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }
    }
}
