/*
 * Builds WPF double animations that run a range either forward or reversed, chosen by a flag. The
 * first CreateDoubleAnimation overload turns its from and to values into the two callbacks of the
 * second, which sets the animation's range and wraps it in a Storyboard aimed at the control by
 * name and at the given property. DoubleAnimation returns a bare timeline with no target set.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace WelviMex.Helpers
{
    public class AnimationHelper
    {
        public static Timeline DoubleAnimation(double from, double to,
            bool modifier, TimeSpan duration, DependencyProperty property)
        {
            DoubleAnimation animation = new DoubleAnimation();
            // A false modifier swaps the range, so from 0 and to 1 give an animation from 1 to 0.
            if (modifier)
            {
                animation.From = from;
                animation.To = to;
            }
            else
            {
                animation.To = from;
                animation.From = to;
            }
            animation.Duration = new Duration(duration);

            return animation;
        }

        public static Storyboard CreateDoubleAnimation<T>(T control,
            bool modifier, double from, double to, TimeSpan duration, DependencyProperty property)
            where T : Control
        {
            // Each lambda ignores the control: the true one sets from to to, and the false one
            // sets to back to from.
            return CreateDoubleAnimation<T>(control, modifier, (p, a) =>
            {
                a.From = from;
                a.To = to;
            }, (p, a) =>
            {
                a.From = to;
                a.To = from;
            }, duration,
                property);
        }

        public static Storyboard CreateDoubleAnimation<T>(T control, bool modifier,
            Action<T, DoubleAnimation> onTrue, Action<T, DoubleAnimation> onFalse,
            TimeSpan duration, DependencyProperty property)
            where T : Control
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }
            DoubleAnimation animation = new DoubleAnimation();

            // Only one callback runs, and if it is null, From and To are left unset.
            if (modifier)
            {
                if (onTrue != null)
                {
                    onTrue(control, animation);
                }
            }
            else
            {
                if (onFalse != null)
                {
                    onFalse(control, animation);
                }
            }

            animation.Duration = new Duration(duration);
            Storyboard storyboard = new Storyboard();

            // The target is found by the control's Name, so the storyboard has to be started where
            // that name can be resolved.
            Storyboard.SetTargetName(animation, control.Name);
            Storyboard.SetTargetProperty(animation, new PropertyPath(property));

            storyboard.Children.Add(animation);
            return storyboard;
        }
    }
}
