/*
 * A checkbox bound to a boolean property that can also notify listeners about its group. User
 * changes arrive through OnChecked and OnUnchecked. These either store IsChecked through
 * CheckedChanged or, when locked, flip the box back under the quickexit guard. Property changes
 * come back through RefreshBinding, which sets IsChecked while checks are briefly allowed, so the
 * change is not reverted. BuildTickBox creates a box from a GarroraTickBox descriptor, captions it
 * and positions it.
 */
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.CertificateBuilder.Core.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NorvaRo.Controls
{
    public class CertTickBox : CheckBox, IHasBinding, IDisposable
    {
        GarroraProperty Property;
        public GarroraTickBox TickBox { get; set; }
        public BaseControl ControlDescriptor
        {
            get
            {
                return TickBox;
            }
        }

        /// <summary>
        /// With no descriptor the box counts as unlockable; otherwise the descriptor decides.
        /// </summary>
        public bool IsUnlockable
        {
            get
            {
                if (TickBox == null)
                {
                    return true;
                }
                return TickBox.IsUnlockable;
            }
        }

        private string _PropertyName = "";
        /// <summary>
        /// Prefers the bound property's own name and falls back to the name given to the
        /// constructor.
        /// </summary>
        public string PropertyName
        {
            get
            {
                if (Property == null)
                {
                    return _PropertyName;
                }
                return Property.PropertyName;
            }
        }

        public delegate void GroupUpdateCallbackHandler(string groupName, CertTickBox sender);
        /// <summary>
        /// When true, each successful store raises OnGroupValueChange with the descriptor's Group
        /// and this box.
        /// </summary>
        public bool SetOtherGroupValues { get; set; } = true;
        public event GroupUpdateCallbackHandler OnGroupValueChange;

        public CertTickBox(GarroraProperty property, GarroraTickBox tickbox, string propertyName) : base()
        {
            TickBox = tickbox;
            _PropertyName = propertyName;

            
            Property = property;

            // tickbox must be non-null, since it is read here. When LeftToRight is false the box
            // uses the content-left style, and otherwise the content-right style.
            if (!tickbox.LeftToRight)
            {
                this.Style = this.TryFindResource("ContentLeftCheckBoxStyle") as Style;
            }
            else
            {
                this.Style = this.TryFindResource("ContentRightCheckBoxStyle") as Style;
            }
            this.HorizontalContentAlignment = HorizontalAlignment.Center;

            if (property != null)
            {
                SetBinding(property);
            }
        }

        /// <summary>
        /// False while locked. OnChecked and OnUnchecked read it to decide between storing and
        /// reverting.
        /// </summary>
        bool canCheck = true;
        public void SetLocked(bool locked)
        {
            canCheck = !locked; 
        }

        private void Property_OnPropertyChanged(GarroraProperty property)
        {
            RefreshBinding();
        }

        /// <summary>
        /// Guards the reverts below. Setting IsChecked inside one handler raises the opposite
        /// handler, and this flag makes that handler return at once instead of reverting again.
        /// </summary>
        bool quickexit;
        protected override void OnUnchecked(RoutedEventArgs e)
        {
            if (quickexit)
            {
                return;
            }

            if (canCheck)
            {
                CheckedChanged();
            }
            else
            {
                // A locked box that gets unchecked is put back to checked; the OnChecked raised by
                // that set returns early.
                quickexit = true;
                IsChecked = true;
                quickexit = false;
            }
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            if (quickexit)
            {
                return;
            }
            
            if (canCheck)
            {
                CheckedChanged();
            }
            else
            {
                // Example: the user clicks an unchecked, locked box. OnChecked finds canCheck
                // false and sets IsChecked back to false, and the resulting OnUnchecked sees
                // quickexit and returns.
                quickexit = true;
                IsChecked = false;
                quickexit = false;
            }
        }

        /// <summary>
        /// Stores IsChecked and then raises the group event. If setValue throws, IsChecked is
        /// restored from the property's value. With no property or an indeterminate state,
        /// IsChecked is set to its own value.
        /// </summary>
        private void CheckedChanged()
        {
            if (IsChecked.HasValue && Property != null)
            {
                try
                {
                    Property.setValue(this.IsChecked);
                    if (TickBox != null && this.SetOtherGroupValues)
                    {
                        if (OnGroupValueChange != null)
                        {
                            // The group event is raised only after the store has succeeded.
                            OnGroupValueChange(TickBox.Group, this);
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.SetValue(CheckBox.IsCheckedProperty, Property.getValue());
                }
            }
            else
            {
                this.SetValue(CheckBox.IsCheckedProperty, this.IsChecked);
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
        }

        /// <summary>
        /// Overload without a name, for boxes whose PropertyName comes from the bound property.
        /// </summary>
        public static CertTickBox BuildTickBox(GarroraTickBox tb, GarroraProperty property)
        {
            return BuildTickBox(tb, property, "");
        }

        public static CertTickBox BuildTickBox(GarroraTickBox tb, GarroraProperty property, string propertyName)
        {
            CertTickBox tb2 = new CertTickBox(property, tb, propertyName);
            tb2.Content = tb.Caption;
            Canvas.SetTop(tb2, tb.RenderLocationY);
            Canvas.SetLeft(tb2, tb.RenderLocationX);
            // Syncs IsChecked with the property once the box is captioned and positioned.
            tb2.RefreshBinding();
            return tb2;
        }

        /// <summary>
        /// Values that are not a boolean string leave IsChecked as it is. canCheck is forced true
        /// around the set and then restored, so the handlers store the value through CheckedChanged
        /// instead of reverting it.
        /// </summary>
        public void RefreshBinding()
        {
            if (Property != null)
            {
                bool test = false;
                string value = Property.getValue()?.ToString();
                if (bool.TryParse(value, out test))
                {
                    // fudge factor wacky checkboxes
                    bool old = this.canCheck;
                    canCheck = true;

                    this.SetValue(CheckBox.IsCheckedProperty, test);

                    canCheck = old;
                }
            }
        }
        /// <summary>
        /// Moves the change subscription to the new property and refreshes. bindingProperty must be
        /// non-null, because both branches subscribe to it.
        /// </summary>
        public void SetBinding(GarroraProperty bindingProperty)
        {
            if (Property != null)
            {
                Property.OnPropertyChanged -= Property_OnPropertyChanged;
                Property = bindingProperty;
                Property.OnPropertyChanged += Property_OnPropertyChanged;
            }
            else
            {
                Property = bindingProperty;
                Property.OnPropertyChanged += Property_OnPropertyChanged;
            }
            RefreshBinding();
        }

        public GarroraProperty GetBinding()
        {
            return Property;
        }

        public void Dispose()
        {
            // Drops every group subscriber, so this box raises no further group notifications.
            OnGroupValueChange = null;
        }
    }
}
