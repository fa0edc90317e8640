/*
 * Shows a bound database property as a text box with optional lookup and add buttons, docked
 * inside a panel that is placed on a canvas at the descriptor's render position. The lookup button
 * raises OnRequestLookup with the lookup process, the control's lookup settings, the map and
 * Window_OnItemSelected as the callback. The add button raises OnActionRequested and, if the
 * handler hands back a HelperWindowResult, resolves it through the lookup process. Both paths end
 * in ProcessResults, which writes the chosen values into the PropertyMap and the bound Property,
 * followed by RefreshBinding, which copies Property.Value into the text box. Dispose clears both
 * events so their subscribers are no longer referenced.
 */
using Garrora.CertificateBuilder.Core;
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.CertificateBuilder.Core.Controls;
using NorvaRo.BuildCertificate;
using NorvaRo.HelperWindow;
using NorvaRo.HelperWindow.Lookup;
using NorvaRo.HelperWindow.ResultContainers;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NorvaRo.Controls
{
    public class CertDBLookup : DockPanel, IHasBinding, IDisposable
    {
        private string _propertyName;

        public event Garrora.CertificateBuilder.Core.LibraryItemCreator.OnRequestApplicationFormHandler OnActionRequested;
        public event NorvaRo.BuildCertificate.Builder.RequestLookupWindowHandler OnRequestLookup;

        public string PropertyName { get { return _propertyName; } }

        private Label DisplayLabel { get; set; }
        private CertTextBoxControl EditBox { get; set; }
        private DefaultCertificateButton LookupButton { get; set; }
        private DefaultCertificateButton AddButton { get; set; }
        private PropertyMap CertificateMap { get; set; }
        private Certificate Certificate { get; set; }
        /// <summary>
        /// ControlDescriptor returns LookupControlDef, so this reads the descriptor's own flag and
        /// defaults to true when no descriptor is set.
        /// </summary>
        public bool IsUnlockable { get { if (this.ControlDescriptor == null) { return true; } return ControlDescriptor.IsUnlockable; } }

        private DBLookupControl LookupControlDef;
        private GarroraDBProperty Property;

        private SolidColorBrush sbForeground;
        public BaseControl ControlDescriptor { get { return this.LookupControlDef; } }
        /// <summary>
        /// Locking disables both buttons and passes the lock on to the text box. The buttons are
        /// disabled even when they were never added to the panel.
        /// </summary>
        public void SetLocked(bool locked)
        {
            if (LookupButton != null)
                LookupButton.IsEnabled = !locked;
            if (AddButton != null)
                AddButton.IsEnabled = !locked;
            EditBox.SetLocked(locked);
        }

        /// <summary>
        /// Width reserved for each visible button when sizing the text box. The buttons themselves
        /// are built 20 wide.
        /// </summary>
        private int ButtonWidth = 22;

        public CertDBLookup(DBLookupControl ddc, GarroraDBProperty property, PropertyMap Cert, string PropertyName, Certificate certificate)
        {
            CertificateMap = Cert;
            Certificate = certificate;
            LookupControlDef = ddc;
            Property = property;
            _propertyName = PropertyName;

            // Counts only the buttons that will be shown, so the text box takes the remaining
            // width. With a render width of 200 and both lookup and add allowed, it gets 200 - 22
            // * 2 = 156.
            int ButtonCount = 0;
            if (LookupControlDef.AllowLookup)
                ButtonCount++;
            if (LookupControlDef.AllowNew)
                ButtonCount++;

            // The text box edits the descriptor's binding property and is editable only when the
            // descriptor's IsEditable flag allows it.
            EditBox = new CertTextBoxControl(ddc.Binding.PropertyName, property, new TextBoxControl() { IsEditable = LookupControlDef.IsEditable });
            EditBox.Width = ddc.RenderWidth - (ButtonWidth * ButtonCount);
            EditBox.Height = ddc.RenderHeight;
            EditBox.Margin = new Thickness(0);
            EditBox.Padding = new Thickness(0, 0, 0, 0);
            EditBox.VerticalContentAlignment = VerticalAlignment.Top;
            EditBox.VerticalAlignment = VerticalAlignment.Stretch;
            EditBox.TextWrapping = TextWrapping.Wrap;
            EditBox.Foreground = Brushes.Black;
            EditBox.Background = Brushes.White;
            EditBox.IsReadOnly = !ddc.IsEditable;
            this.Children.Add(EditBox);

            // The text box docks left while the buttons dock right, so the buttons sit at the
            // panel's right edge.
            EditBox.SetValue(DockPanel.DockProperty, Dock.Left);

            var ActiveEditBox = EditBox;

            // Both buttons are always created. Only those allowed by AllowLookup and AllowNew get
            // a click handler and are added to the panel.
            this.LookupButton = CreateButton("...", "Magnify");
            this.AddButton = CreateButton("+", "AddIcon");
            this.VerticalAlignment = VerticalAlignment.Center;

            if (LookupControlDef.AllowLookup)
            {
                this.LookupButton.Click += LookupButton_Click;
                this.Children.Add(LookupButton);
                LookupButton.SetValue(DockPanel.DockProperty, Dock.Right);
            }
            if (LookupControlDef.AllowNew)
            {
                this.AddButton.Click += AddButton_Click;
                this.Children.Add(AddButton);
                AddButton.SetValue(DockPanel.DockProperty, Dock.Right);
            }

            Canvas.SetTop(ActiveEditBox, 0);
            Canvas.SetLeft(ActiveEditBox, 0);
            // These attached values position the whole panel at the descriptor's render location
            // when its parent is a Canvas.
            Canvas.SetTop(this, ddc.RenderLocationY);
            Canvas.SetLeft(this, ddc.RenderLocationX);
            // Fills the text box from the bound property right away, so the initial value shows
            // before any lookup.
            this.RefreshBinding();
        }

        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Source data for an add request. Uses the first input parameter of the first lookup step.
        /// Returns null unless that parameter names a database-bound property, whose GarroraID
        /// becomes CompanyID.
        /// </summary>
        private object GetFirststepInputParamValue()
        {
            object ReturnValue = null;
            if (LookupControlDef.LookupProcess != null && LookupControlDef.LookupProcess.Steps.Count > 0)
            {
                LookupStep step = LookupControlDef.LookupProcess.Steps[0];
                if (step.InputParams != null && step.InputParams.Count > 0)
                {
                    LookupParam param = step.InputParams[0];
                    var garroraProperty = CertificateMap.FindProperty(param.PropertyName);
                    if (garroraProperty != null)
                    {
                        if (garroraProperty is GarroraDBProperty)
                        {
                            GarroraDBProperty dbProperty = garroraProperty as GarroraDBProperty;
                            ReturnValue = (new AddCompanyParams() { CompanyID = dbProperty.GarroraID, isDBHidden = LookupControlDef.DBHidden });
                        }
                    }
                }
            }
            return ReturnValue;
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            // Starts as a plain object that the handler may replace through the ref argument.
            // Anything other than a HelperWindowResult left there is ignored.
            object result = new object();
            // Title and description are "Add" followed by the object type, so a type that formats
            // as Company gives AddCompany. SourceData carries the id of the first lookup step's
            // input property, or null.
            var OAction = new TableAction()
            {
                Description = string.Format("Add{0}", LookupControlDef.Binding.DBObjectType),
                Title = string.Format("Add{0}", LookupControlDef.Binding.DBObjectType),
                SourceData = GetFirststepInputParamValue(),
                CallingControl = this
            };

            // Without a subscriber the click does nothing.
            if (OnActionRequested != null)
            {
                this.OnActionRequested(OAction, ref result);
                if (result is HelperWindowResult)
                {
                    HelperWindowResult lookup_results = result as HelperWindowResult;
                    if (lookup_results != null)
                    {
                        // The returned window result is resolved through this control's lookup
                        // process and map, then applied the same way a lookup selection is.
                        var Results = lookup_results.ProcessLookup(LookupControlDef.LookupProcess, CertificateMap, true);
                        Window_OnItemSelected(Results);
                    }
                }
            }
        }

        private void LookupButton_Click(object sender, RoutedEventArgs e)
        {
            // Carries the object type, display member and SQL filter from the descriptor, plus the
            // descriptor itself, to the handler that opens the lookup window.
            var cControlInfo = new ControlLookupInfo()
            {
                DBObjectType = this.LookupControlDef.Binding.DBObjectType,
                DisplayMemberName = LookupControlDef.DisplayMember,
                SQLWhere = LookupControlDef.SQLWhere,
                LookupControl = LookupControlDef
            };

            if (OnRequestLookup != null)
            {
                // Window_OnItemSelected is passed as the callback, so a selection lands on this
                // control's property and map. Nothing happens when there is no subscriber.
                OnRequestLookup(LookupControlDef.LookupProcess, cControlInfo, this.Window_OnItemSelected, CertificateMap);
            }
        }

        /// <summary>
        /// Copies each result value into the certificate property of the same name and skips names
        /// not in the map. On database properties, a whole-number value mapped to "ID" sets
        /// GarroraID instead of the value. Nothing is applied when Property is null.
        /// </summary>
        public static void ProcessResults(LookupResult Results, GarroraDBProperty Property, PropertyMap CertificateMap, DBLookupControl LookupControlDef)
        {
            if (Property != null)
            {
                foreach (var value in Results.Values)
                {
                    var garroraProperty = CertificateMap.FindProperty(value.PropertyName);
                    if (garroraProperty != null)
                    {
                        if (garroraProperty is GarroraDBProperty)
                        {
                            GarroraDBProperty dbProp = garroraProperty as GarroraDBProperty;
                            int id = -1;
                            // Both tests must pass. A value of "42" mapped to "ID" sets GarroraID
                            // to 42 and leaves the property's value alone, while "42" mapped to
                            // any other column, or "4.5" mapped to "ID", is stored with setValue.
                            if (int.TryParse(value.Value.ToString(), out id) && value.Map.DBProperty == "ID")
                            {
                                dbProp.GarroraID = id;
                            }
                            else
                            {
                                garroraProperty.setValue(value.Value);
                            }
                        }
                        else
                        {
                            garroraProperty.setValue(value.Value);
                        }
                    }
                }
                // After the per-value copy, the bound property takes the primary step's server id.
                // Its text is then the primary step's display name when that is not blank.
                // Otherwise, for list or type bound controls only, it is the result value named
                // like the binding property. If neither case applies, Value keeps its old text.
                Property.GarroraID = Results.PrimaryStepServerID;
                if (!string.IsNullOrWhiteSpace(Results.PrimaryStepDisplayName))
                {
                    Property.Value = Results.PrimaryStepDisplayName;
                }
                else if (LookupControlDef.Binding.IsListOrTypeBound)
                {
                    var primaryValue = Results.Values.Find(o => o.PropertyName == LookupControlDef.Binding.PropertyName);
                    if (primaryValue != null)
                    {
                        Property.setValue(primaryValue.Value);
                    }
                }

                // Raised once, after both the id and the value are set, so listeners are notified
                // of the final state.
                Property.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Callback shared by the lookup and add paths. It applies the results to this control's
        /// own property and map, then redraws the text from the updated property.
        /// </summary>
        private void Window_OnItemSelected(LookupResult Results)
        {
            ProcessResults(Results, this.Property, CertificateMap, LookupControlDef);
            RefreshBinding();
        }

        private SolidColorBrush GetIconForColour()
        {
            // Parsed once from the certificate's base colour and cached in sbForeground, so every
            // button made by CreateButton shares the same brush.
            if (sbForeground == null)
            {
                sbForeground = (SolidColorBrush)new BrushConverter().ConvertFrom(Certificate.Configuration.BaseColour);
            }
            return sbForeground;
        }

        /// <summary>
        /// Builds a 20 by 20 icon button tinted with the certificate colour. The icon is looked up
        /// by name only when the name is not blank.
        /// </summary>
        private DefaultCertificateButton CreateButton(string content, string Icon)
        {
            var lookupButton = new DefaultCertificateButton()
            {
                Height = 20,
                Width = 20,
                IconForeground = GetIconForColour(),
                VerticalAlignment = VerticalAlignment.Top,
                Padding = new Thickness(0)
            };

            if (!string.IsNullOrWhiteSpace(Icon))
            {
                lookupButton.Icon = ControlHelper.TryFindIcon(Icon);
            }

            return lookupButton;
        }

        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
        }

        public void RefreshBinding()
        {
            // Does nothing while no property is bound. The tooltip is written only for non-blank
            // values, so a value cleared to blank keeps the tooltip set before.
            if (this.Property != null)
            {
                this.EditBox.Text = Property.Value?.ToString();
                if (!string.IsNullOrWhiteSpace(Property.Value?.ToString()))
                {
                    this.EditBox.ToolTip = Property.Value?.ToString();
                }

            }
        }

        /// <summary>
        /// Only a GarroraDBProperty is taken. Any other property, null included, leaves the
        /// current binding unchanged.
        /// </summary>
        public void SetBinding(GarroraProperty bindingProperty)
        {
            if (bindingProperty is GarroraDBProperty)
            {
                this.Property = bindingProperty as GarroraDBProperty;
                // The inner text box is rebound to the same property before the text is refreshed.
                EditBox.SetBinding(bindingProperty);
                this.RefreshBinding();
            }
        }

        public GarroraProperty GetBinding()
        {
            return this.Property;
        }

        public void Dispose()
        {
            // Dropping both event lists releases references to the host's handlers. Later clicks
            // then raise nothing.
            this.OnActionRequested = null;
            this.OnRequestLookup = null;
        }

    }
}
