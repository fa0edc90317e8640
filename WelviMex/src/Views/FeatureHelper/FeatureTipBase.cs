/*
 * Describes one feature tip: its title, its description text and the UI element it highlights.
 */
using System.ComponentModel;
using System.Windows;

namespace WelviMex.Views.FeatureHelper
{
    public class FeatureTipBase
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public UIElement HightlightControl { get; set; }
    }
}
