/*
 * A WPF button placed on a Canvas that steps through the states of a MultiStateButton definition
 * and writes the chosen state's value into a bound GarroraProperty. The current state is an index
 * into ButtonDef.States. Clicks, Enter/Space, menu choices and property-change events all move
 * that index, then go through the parameterless SetDisplayContent, which shows the state's text or
 * image and pushes its value out. A master button opens a menu instead of cycling. It also copies
 * the chosen value into its group properties and keeps a snapshot of their earlier values so the
 * menu can restore them.
 */
using Garrora.CertificateBuilder.Core;
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.CertificateBuilder.Core.Controls;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace NorvaRo.Controls
{
    public class CertMultiStateButton : System.Windows.Controls.Button, IHasBinding
    {
        private string _propertyName;
        private GarroraProperty _Property;
        private MultiStateButton ButtonDef;
        /// <summary>
        /// Index into ButtonDef.States of the shown state. It starts at the definition's
        /// InitialStateIndex and may be out of range, in which case nothing is shown or written.
        /// </summary>
        private int ItemIndex;
        /// <summary>
        /// Kept only when the definition has TypeAdderActions; otherwise it stays null and adder
        /// menu items do nothing.
        /// </summary>
        private BuildCertificate.Builder Builder { get; set; }

        private Garrora.CertificateBuilder.Core.Certificate Cert;

        public GarroraProperty Property
        {
            get { return _Property; }
            set { _Property = value; }
        }

        public BaseControl ControlDescriptor
        {
            get { return ButtonDef; }
        }

        public string PropertyName
        {
            get
            {
                return _propertyName;
            }
        }

        private bool IsLocked { get; set; }

        /// <summary>
        /// Without a definition the control counts as unlockable.
        /// </summary>
        public bool IsUnlockable
        {
            get
            {
                if (ButtonDef == null)
                {
                    return true;
                }
                return ButtonDef.IsUnlockable;
            }
        }

        /// <summary>
        /// Values the group properties had before a master button first overwrote them. It is null
        /// when no snapshot is held, which also hides the revert menu item.
        /// </summary>
        public MasterButtonValuesnapshot MasterSnapshot { get; set; }

        public CertMultiStateButton(string propertyName, GarroraProperty property, MultiStateButton button, Garrora.CertificateBuilder.Core.Certificate c, BuildCertificate.Builder builder)
            : this(propertyName, property, button, c, builder, null)
        {

        }

        /// <summary>
        /// Cert must be assigned before InitControl, which reads its PropertyValues when the states
        /// come from a lookup source. button is dereferenced directly here, so it must not be null.
        /// </summary>
        public CertMultiStateButton(string propertyName, GarroraProperty property, MultiStateButton button, Garrora.CertificateBuilder.Core.Certificate c, BuildCertificate.Builder builder, Brush foreground)
        {
            if (foreground != null)
            {
                this.Foreground = foreground;
            }

            ButtonDef = button;
            this.Cert = c;
            ItemIndex = button.InitialStateIndex;
            _propertyName = propertyName;

            InitControl();
            // Binding last lets the property's current value pick the starting state, overriding
            // InitialStateIndex when it matches one.
            if (property != null)
            {
                SetBinding(property);
            }

            if (ButtonDef.TypeAdderActions.Count > 0)
            {
                Builder = builder;
            }
        }

        public void SetLocked(bool locked)
        {
            IsLocked = locked;
        }

        private void Property_OnPropertyChanged(GarroraProperty property)
        {
            SetDisplayContent(property.getValue());
        }

        /// <summary>
        /// Places and sizes the button on its parent Canvas from the definition. When
        /// LookupDataSource names a property-value list on the certificate, the definition's own
        /// States list is cleared and refilled from that list's key/value pairs, so anything else
        /// holding the same definition sees the new states. If no list of that name exists, the
        /// states are left unchanged.
        /// </summary>
        private void InitControl()
        {
            if (ButtonDef != null)
            {
                Canvas.SetTop(this, ButtonDef.RenderLocationY);
                Canvas.SetLeft(this, ButtonDef.RenderLocationX);
                this.Width = ButtonDef.RenderWidth;
                this.Height = ButtonDef.RenderHeight;

                if (!string.IsNullOrWhiteSpace(ButtonDef.LookupDataSource))
                {
                    var lookupKeyValues = Cert.PropertyValues.Find(o => o.Name == ButtonDef.LookupDataSource);
                    if (lookupKeyValues != null)
                    {
                        this.ButtonDef.States.Clear();
                        foreach (var item in lookupKeyValues.KeyValues)
                        {
                            var cbv = new PredefiedDropdownControlValue()
                            {
                                Display = item.Key,
                                Value = item.Value,
                                ImageRef = item.ImageRef
                            };
                            this.ButtonDef.States.Add(cbv);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a vector image from the certificate image resource of this name, parsing its Data
        /// as path geometry markup and filling it with the button's foreground. The image is 16×16
        /// unless the button is smaller, in which case that side becomes render size minus 4: a
        /// RenderWidth of 12 gives a width of 8. Returns null when no resource matches, leaving the
        /// content empty.
        /// </summary>
        private global::System.Windows.Shapes.Path GetButtonImage(string imageRef)
        {
            var data = new global::System.Windows.Shapes.Path();
            var img = this.Cert.ImageResources.Find(o => o.Name == imageRef);

            if (img != null)
            {
                var g = Geometry.Parse(img.Data);
                data.Data = g;
                data.Fill = this.Foreground;

                double imgHigh = 16;
                double imgWidth = 16;

                if (this.ButtonDef.RenderWidth < imgWidth)
                {
                    imgWidth = this.ButtonDef.RenderWidth - 4;
                }
                if (this.ButtonDef.RenderHeight < imgHigh)
                {
                    imgHigh = this.ButtonDef.RenderHeight - 4;
                }

                data.Height = imgHigh;
                data.Width = imgWidth;

                data.Stretch = Stretch.Fill;
                data.VerticalAlignment = VerticalAlignment.Center;
                return data;
            }
            return null;
        }

        /// <summary>
        /// Returns an image when the state has an ImageRef, else its Display text. A new Path is
        /// made on every call, so the button and each menu item get their own element, since a WPF
        /// element can have only one parent.
        /// </summary>
        private object GetDisplayContent(PredefiedDropdownControlValue v)
        {
            if (!string.IsNullOrWhiteSpace(v.ImageRef))
            {
                return GetButtonImage(v.ImageRef);
            }
            return v.Display;
        }

        /// <summary>
        /// Records the name and current value of each group property the certificate map can
        /// resolve. Unresolved names are skipped and so are never restored.
        /// </summary>
        private void GenerateSnapshot()
        {
            this.MasterSnapshot = new MasterButtonValuesnapshot();
            foreach (var item in this.ButtonDef.GroupProperties)
            {
                var prop = Cert.Map.FindProperty(item);
                if (prop != null)
                {
                    this.MasterSnapshot.Items.Add(new MasterButtonSnapshotItem()
                    {
                        Property = prop.PropertyName,
                        Value = prop.getValue()
                    });
                }
            }
        }

        /// <summary>
        /// Central refresh: shows the state at ItemIndex and writes its value to the bound
        /// property, if any. For a master button with group properties, a snapshot is taken when
        /// none is held. Each resolvable group property then gets the same value when it is empty,
        /// or in every case when the MSBSetAllButtonsOverwrite setting is on.
        /// </summary>
        private void SetDisplayContent()
        {
            if (ItemIndex >= 0 && ItemIndex < ButtonDef.States.Count)
            {
                var itm = ButtonDef.States[ItemIndex];
                if (itm != null)
                {
                    Content = GetDisplayContent(itm);
                    Property?.setValue(itm.Value);

                    if (ButtonDef.IsMasterButton && ButtonDef.GroupProperties.Count > 0)
                    {
                        if (this.MasterSnapshot == null)
                        {
                            GenerateSnapshot();
                        }

                        foreach (var item in ButtonDef.GroupProperties)
                        {
                            var reqProp = Cert.Map.FindProperty(item);
                            if (reqProp != null)
                            {
                                var b = reqProp.isEmpty();
                                if (!b)
                                {
                                    b = Garrora.Settings.Certification.Common.MSBSetAllButtonsOverwrite;
                                }

                                if (b)
                                {
                                    reqProp.setValue(itm.Value);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps a value back to a state by comparing its ToString() with each state's Value. If
        /// none matches, the index is kept and the current state is shown and written again; a null
        /// value does nothing.
        /// </summary>
        private void SetDisplayContent(object value)
        {
            if (value != null)
            {
                var strVal = value.ToString();
                var itm = ButtonDef.States.Find(o => o.Value == strVal);
                if (itm != null)
                {
                    ItemIndex = ButtonDef.States.IndexOf(itm);
                }
                SetDisplayContent();
            }
        }

        /// <summary>
        /// Advances one state and wraps to the first: with three states, index 2 becomes 0. With no
        /// states the index becomes 0, which the refresh then finds out of range. Locked buttons
        /// ignore this.
        /// </summary>
        private void ScrollThroughItems()
        {
            if (!IsLocked)
            {
                ItemIndex++;
                if (ItemIndex > ButtonDef.States.Count - 1)
                    ItemIndex = 0;

                SetDisplayContent();
            }
        }

        /// <summary>
        /// Enter and Space step the state before the base Button handling runs.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Space)
            {
                ScrollThroughItems();
            }
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// A master button never cycles on left click; it only opens the menu, which also requires
        /// AllowRightClickMenu.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (ButtonDef.IsMasterButton)
            {
                ShowMenuOptions();
            }
            else
            {
                ScrollThroughItems();
            }
            base.OnMouseLeftButtonUp(e);
        }

        /// <summary>
        /// Builds a fresh context menu each time, opened below the button. It has one item per
        /// state tagged with its value, one per TypeAdderAction tagged with the action, and a
        /// revert item when a master snapshot exists. Nothing opens when the button is locked or
        /// the definition disallows the menu.
        /// </summary>
        private void ShowMenuOptions()
        {
            if (!IsLocked && ButtonDef.AllowRightClickMenu)
            {
                var c = new global::System.Windows.Controls.ContextMenu();

                foreach (var item in ButtonDef.States)
                {
                    var mi = new global::System.Windows.Controls.MenuItem()
                    {
                        Header = GetDisplayContent(item),
                        Tag = item.Value
                    };
                    mi.Click += Item_Click;
                    c.Items.Add(mi);
                }

                foreach (var item in ButtonDef.TypeAdderActions)
                {
                    var mi = new global::System.Windows.Controls.MenuItem()
                    {
                        Header = item.MenuTitle,
                        Tag = item
                    };
                    mi.Click += ButtonAction_Click;
                    c.Items.Add(mi);
                }

                if (ButtonDef.IsMasterButton && this.MasterSnapshot != null)
                {
                    var mi = new global::System.Windows.Controls.MenuItem()
                    {
                        Header = "Revert to original values",
                    };
                    mi.Click += Mi_Click;
                    c.Items.Add(mi);
                }

                c.Placement = PlacementMode.Bottom;
                c.PlacementTarget = this;

                c.IsOpen = true;
            }
        }

        /// <summary>
        /// Writes each snapshotted value back to the group property with the same name, then drops
        /// the snapshot. The next master selection therefore records a new one, and the revert item
        /// disappears until then.
        /// </summary>
        private void Mi_Click(object sender, RoutedEventArgs e)
        {
            if (this.MasterSnapshot != null)
            {
                foreach (var item in ButtonDef.GroupProperties)
                {
                    var cp = this.Cert.Map.FindProperty(item);
                    if (cp != null)
                    {
                        var snapItm = this.MasterSnapshot.Items.Find(o => o.Property == cp.PropertyName);
                        if (snapItm != null)
                        {
                            cp.setValue(snapItm.Value);
                        }
                    }
                }

                this.MasterSnapshot.Items.Clear();
                this.MasterSnapshot = null;
            }
        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            ShowMenuOptions();

            // Marked handled so the event does not route further once the menu is opened.
            e.Handled = true;
            base.OnMouseRightButtonUp(e);
        }

        /// <summary>
        /// Asks the builder to open the adder window for the definition whose TypeAdderID matches
        /// the action, passing the bound property and the action's field mapping. Nothing happens
        /// when the definition is missing or Builder was never kept.
        /// </summary>
        private void ButtonAction_Click(object sender, RoutedEventArgs e)
        {
            if (sender is global::System.Windows.Controls.MenuItem mi)
            {
                if (mi.Tag is TypeAdder action)
                {
                    var actionDef = this.Cert.TypeAdderDefinitions.Find(o => o.TypeAdderID == action.AdderDefinitionID);
                    if (actionDef != null)
                    {
                        if (Builder != null)
                        {
                            Builder.RaiseReqestAdderWindow(actionDef, GetBinding(), action.FieldMapping);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The menu item's Tag holds the state value, which is matched back to an index the same
        /// way as a property change.
        /// </summary>
        private void Item_Click(object sender, RoutedEventArgs e)
        {
            if (sender != null && sender is System.Windows.Controls.MenuItem mi)
            {
                var val = mi.Tag;
                SetDisplayContent(val);
            }
        }

        public void RefreshBinding()
        {
            SetDisplayContent();
        }

        /// <summary>
        /// Detaches from the previous property before attaching, so the control never listens to
        /// two properties. A null argument only detaches, leaving Property as it was. The new
        /// property's value selects the matching state; when none matches, the refresh writes the
        /// current state's value into the property.
        /// </summary>
        public void SetBinding(GarroraProperty bindingProperty)
        {
            if (Property != null)
            {
                Property.OnPropertyChanged -= Property_OnPropertyChanged;
            }

            if (bindingProperty != null)
            {
                Property = bindingProperty;
                Property.OnPropertyChanged += Property_OnPropertyChanged;

                var itm = ButtonDef.States.Find(o => o.Value == Property.getValue()?.ToString());
                if (itm != null)
                {
                    ItemIndex = ButtonDef.States.IndexOf(itm);
                }

                SetDisplayContent();
            }
        }

        public GarroraProperty GetBinding()
        {
            return Property;
        }
    }

    /// <summary>
    /// Group property names paired with the values they held before a master button overwrote them.
    /// </summary>
    public class MasterButtonValuesnapshot
    {
        public global::System.Collections.Generic.List<MasterButtonSnapshotItem> Items { get; set; } = new global::System.Collections.Generic.List<MasterButtonSnapshotItem>();
    }

    public class MasterButtonSnapshotItem
    {
        public string Property { get; set; }
        public object Value { get; set; }
    }
}
