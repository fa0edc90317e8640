/*
 * Holds a horizontal row of action controls tied to one property; callers add controls with
 * AddAction, and SetLocked enables or disables every child at once.
 */
namespace NorvaRo.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using Garrora.CertificateBuilder.Core.CertificateCore;
    public class ActionButtonContainer : StackPanel
    {
        public GarroraProperty Property { get; set; }

        public ActionButtonContainer(GarroraProperty actionProperty)
        {
            this.Orientation = Orientation.Horizontal;
            this.Property = actionProperty;
        }

        public void AddAction(UIElement control)
        {
            this.Children.Add(control);
        }

        internal void SetLocked(bool locked)
        {
            foreach (UIElement c in this.Children)
            {
                // Only the children present at this call are affected, and unlocking re-enables
                // each of them, including any that were disabled individually before.
                c.IsEnabled = !locked;
            }
        }
    }
}
