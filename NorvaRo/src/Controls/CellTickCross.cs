/*
 * Shows a boolean property as a tick or cross glyph in a table cell, and flips that property when
 * the cell is clicked or a key is released. The constructor loads the two glyphs into static
 * fields shared by every instance, builds the Path, then calls RefreshBinding. SetBinding
 * subscribes to the property's change event, so each change the property reports comes back
 * through RefreshBinding and redraws the glyph. The isLocked flag, set through SetLocked, gates
 * mouse and keyboard toggling, but FireClick does not check it when called directly.
 */
using Garrora.CertificateBuilder.Core.Controls;
using Garrora.CertificateBuilder.Core.CertificateCore;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace NorvaRo.Controls
{
    public class CellTickCross : UserControl, IHasBinding, IDisposable
    {
        private Path path;
        private string propertyName;
        private BaseControl BControl;
        /// <summary>
        /// Row that takes focus after each toggle in FireClick; when it is null, focus stays on
        /// this cell.
        /// </summary>
        CertTableRow parentRow;

        public GarroraProperty Property { get; set; }

        /// <summary>
        /// Always true, so this cell reports itself unlockable whatever its descriptor says.
        /// </summary>
        public bool IsUnlockable
        {
            get {
                return true;
            }
        }

        private bool isLocked { get; set; } = false;

        public void SetLocked(bool locked)
        {
            isLocked = locked;
        }
        private PathGeometry ViewPath { get; set; }
        /// <summary>
        /// The glyphs are static, so those found by the first instance are reused by all later
        /// ones. A failed lookup leaves the field null, and the next constructor tries the lookup
        /// again.
        /// </summary>
        private static PathGeometry Tick { get; set; }
        private static PathGeometry Cross { get; set; }

        /// <summary>
        /// Set to 1 on mouse down and read on left-button up, so a toggle needs both halves of a
        /// click to reach this control while it is unlocked; it is reset to 0 after the toggle.
        /// </summary>
        private int mouseClicks = 0;

        public CellTickCross(string propertyName, BaseControl bc, CertTableRow parentRow)
        {
            this.parentRow = parentRow;
            this.Focusable = true;
            BControl = bc;
            this.propertyName = propertyName;
            this.VerticalAlignment = VerticalAlignment.Stretch;

            if (Tick == null)
            {
                // The control has no parent yet, so the lookup searches its own resources and then
                // the application and theme resources.
                Tick = this.TryFindResource("CheckBoxTicked") as PathGeometry;
            }

            if (Cross == null)
            {
                Cross = this.TryFindResource("CheckBoxEmpty") as PathGeometry;
            }

            path = new Path();
            this.Background = Brushes.Transparent;
            this.HorizontalAlignment = HorizontalAlignment.Center;
            path.Width = 14;
            path.Height = 14;
            path.Fill = Brushes.DarkGray;
            // ViewPath is only assigned by RefreshBinding, which runs at the end of the
            // constructor and sets path.Data again.
            path.Data = ViewPath;
            path.Stretch = System.Windows.Media.Stretch.Uniform;
            path.Focusable = true;
            
            this.Focusable = true;
            this.AddChild(path);
            
            // This replaces the transparent background set above. Either one is non-null, which
            // makes the whole cell area respond to hit tests, not just the glyph.
            this.Background = Brushes.White;

            RefreshBinding();
        }

        /// <summary>
        /// Centres the glyph through Canvas attached offsets. Example: Width 30 and path width 14
        /// give left = (30 - 14) / 2 = 8. If Width or Height is unset it is NaN, and so is the
        /// offset.
        /// </summary>
        public void Align()
        {
            this.UpdateLayout();

            double left = (this.Width - path.Width) / 2;
            Canvas.SetLeft(path, left);

            double top = (this.Height - path.Height) / 2;
            Canvas.SetTop(path, top);
        }

        public string PropertyName
        {
            get
            {
                return propertyName;
            }
        }
        
        public GarroraProperty GetBinding()
        {
            return Property;
        }
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (!isLocked)
            {
                mouseClicks = 0;
                mouseClicks++;
                // Marking the event handled stops the press from bubbling on to the parent
                // elements.
                e.Handled = true;
            }
            base.OnMouseDown(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            // Keys are checked against isLocked, so a locked cell does not toggle from the
            // keyboard.
            if (!isLocked && (e.Key == Key.Space || e.Key == Key.Return || e.Key == Key.Return)) 
            {
                FireClick();
            }
            base.OnKeyUp(e);
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (!isLocked)
            {
                // Taking focus on release lets a later Space or Return reach OnKeyUp.
                this.Focus(); 
                // Toggles only when a press was counted on this control and a property is bound. A
                // release without a counted press leaves mouseClicks at 0 and does nothing.
                if (mouseClicks == 1 && Property != null)
                {
                    FireClick();                    
                    mouseClicks = 0;
                }
            }
            base.OnMouseLeftButtonUp(e);
        }

        /// <summary>
        /// Toggles the bound value by parsing its string form as a boolean and writing back the
        /// negation. A null or unparsable value is left unchanged. No redraw happens here; the
        /// glyph updates when the property raises OnPropertyChanged, which SetBinding routes to
        /// RefreshBinding.
        /// </summary>
        public void FireClick()
        {
            bool test = false;
            // Example: a stored true gives the string "True", which parses to true, so false is
            // written.
            if (Property != null && bool.TryParse(Property.getValue()?.ToString(), out test))
            {
                Property.setValue(!test, false);
            }

            if (parentRow != null)
            {
                parentRow.Focus();
            }
        }

        /// <summary>
        /// Does nothing without a bound property. A value that parses as true shows the tick and
        /// false shows the cross. Anything else, null included, is written back as false and then
        /// shown as the cross.
        /// </summary>
        public void RefreshBinding()
        {
            if (Property != null)
            {
                bool test = false;
                if (bool.TryParse(Property.getValue()?.ToString(), out test))
                {
                    if (test)
                    {
                        ViewPath = Tick;
                    }
                    else
                    {
                        ViewPath = Cross;
                    }
                }
                else
                {
                    // force it as it is not set
                    Property.setValue(false, true);
                    ViewPath = Cross;
                }

                path.Data = ViewPath;
                path.InvalidateVisual();
            }
        }


        /// <summary>
        /// Detaches from the previous property before switching. The removal just before the add
        /// stops a double subscription when the same property is bound again, which would run
        /// RefreshBinding twice for each change.
        /// </summary>
        public void SetBinding(GarroraProperty bindingProperty)
        {
            if (Property != null)
            {
                Property.OnPropertyChanged -= Property_OnPropertyChanged;
            }
            Property = bindingProperty;
            if (Property != null)
            {
                Property.OnPropertyChanged -= Property_OnPropertyChanged;
                Property.OnPropertyChanged += Property_OnPropertyChanged;
            }
            RefreshBinding();
        }

        private void Property_OnPropertyChanged(GarroraProperty property)
        {
            RefreshBinding();
        }

        public BaseControl ControlDescriptor
        {
            get
            {
                return BControl;
            }
        }

        /// <summary>
        /// Besides unsubscribing, this disposes the bound property itself, so any other holder of
        /// the same property is left with a disposed object.
        /// </summary>
        public void Dispose()
        {
            if (Property != null)
            {
                Property.OnPropertyChanged -= Property_OnPropertyChanged;
                Property.Dispose();
            }
        }
    }
}
