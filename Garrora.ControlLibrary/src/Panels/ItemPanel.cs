/*
 * Spaces out a stack panel's children by giving each one a margin of ItemSpacing on a single side,
 * chosen from the panel's orientation and its own alignment. The margins are computed once when
 * the panel is initialized and again each time the ItemSpacing setter runs. Each pass overwrites
 * every child's whole margin.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Garrora.ControlLibrary.Panels
{
    public class ItemPanel : StackPanel
    {
        public static DependencyProperty ItemSpacingProperty = DependencyProperty.Register("ItemSpacing", typeof(double), typeof(ItemPanel), new PropertyMetadata(0.0));

        public double ItemSpacing
        {
            get { return (double)GetValue(ItemSpacingProperty); }
            set
            {
                SetValue(ItemSpacingProperty, value);
                ProcessMargins();
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            // Margins are set before base.OnInitialized raises the Initialized event.
            ProcessMargins();
            base.OnInitialized(e);
        }

        /// <summary>
        /// The spacing goes on the side away from where the items are aligned. Horizontal with Left
        /// or Stretch gets a right margin, and Right or Center gets a left margin; vertical works
        /// the same way with bottom and top. Example: ItemSpacing 8, horizontal, Left gives each
        /// child Thickness(0,0,8,0).
        /// </summary>
        private void ProcessMargins()
                {
                    // Every child must be a FrameworkElement, because the foreach cast throws for
                    // any other element type.
                    foreach (FrameworkElement element in Children)
                    {
                        if (Orientation == Orientation.Horizontal)
                        {
                            if (HorizontalAlignment == HorizontalAlignment.Left || HorizontalAlignment == HorizontalAlignment.Stretch)
                            {
                                element.Margin = new Thickness(0, 0, ItemSpacing, 0);
                            }
                            else if (HorizontalAlignment == HorizontalAlignment.Right || HorizontalAlignment == HorizontalAlignment.Center)
                            {
                                element.Margin = new Thickness(ItemSpacing, 0, 0, 0);
                            }
                        }
                        else if (Orientation == Orientation.Vertical)
                        {
                            if (VerticalAlignment == VerticalAlignment.Top || VerticalAlignment == VerticalAlignment.Stretch)
                            {
                                element.Margin = new Thickness(0, 0, 0, ItemSpacing);
                            }
                            else if (VerticalAlignment == VerticalAlignment.Bottom || VerticalAlignment == VerticalAlignment.Center)
                            {
                                element.Margin = new Thickness(0, ItemSpacing, 0, 0);
                            }
                        }
                    }
                }
    }
}
