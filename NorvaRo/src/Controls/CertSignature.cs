/*
 * Places a signature field on a certificate canvas, using the position and size from a
 * SignatureControl. The field shows either the signature image or an "Assigned"/"Not Assigned"
 * label, next to an options button. The options menu raises OnSignatureSelectionRequest with one
 * of the three SignatureSelection_* strings, so the host does the selecting, capturing or
 * clearing. The host can then push the result back through SetSignatureInstacneID or
 * ReloadSingautreImage. Images come from LoadImageCallback when one is supplied, otherwise from a
 * TSignatureInstance record looked up by the bound property's GarroraID. Clicking the image or
 * label toggles a popup beneath the control that shows the signature.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using NorvaRo.Controls;
using Garrora.CertificateBuilder.Core;
using Garrora.CertificateBuilder.Core.Controls;
using Garrora.Data;
using CertificateCore = Garrora.CertificateBuilder.Core.CertificateCore;

namespace NorvaRo.Controls
{
    public class CertSignature : Border, IDisposable, IHasBinding
    {
        /// <summary>
        /// The image or label gets the control width minus this amount, so the button fits beside
        /// it; for example, a RenderWidth of 200 leaves 176 for the image or label.
        /// </summary>
        private int OptionButtonWidth = 24;
        /// <summary>
        /// Handlers receive this control, the bound property (which may be null) and one of the
        /// SignatureSelection_* constants below.
        /// </summary>
        public delegate void SignautreSelectionRequestHandler(CertSignature sigControl, CertificateCore.GarroraDBProperty property, string SelectionType);
        public event SignautreSelectionRequestHandler OnSignatureSelectionRequest;
        private string propertyName;

        public SignatureControl Signature { get; private set; }
        public BaseControl ControlDescriptor { get { return this.Signature; } }
        /// <summary>
        /// Tracks whether the preview popup is meant to be open; ImagePanel_Closed resets it, so
        /// the next click opens the popup again.
        /// </summary>
        private bool PanelVisible;

        private DefaultCertificateButton btnoptions;
        private Label lbStatus;
        private ContextMenu mnuOptions;
        private MenuItem mnuSelect, mnuCapture, mnuClear;
        private Image SignatureView;
        private StackPanel sp;
        private Popup ImagePanel { get; set; }
        private Certificate cert;
        public const string SignatureSelection_Select = "SignatureSelection_Select";
        public const string SignatureSelection_Capture = "SignatureSelection_Capture";
        public const string SignatureSelection_Clear = "SignatureSelection_Clear";
        /// <summary>
        /// When set, this callback replaces the database lookup in LoadSignatureImage entirely and
        /// is called even when Property is null.
        /// </summary>
        private Func<CertificateCore.GarroraDBProperty, BitmapImage> LoadImageCallback;
        /// <summary>
        /// Overwritten on each successful database read in LoadSignatureImage.
        /// </summary>
        private TSignatureInstance SignatureData { get; set; }
        private CertificateCore.GarroraDBProperty Property { get; set; }

        /// <summary>
        /// With no descriptor the field reports itself as unlockable.
        /// </summary>
        public bool IsUnlockable
        {
            get
            {
                if (this.Signature == null)
                {
                    return true;
                }
                return this.Signature.IsUnlockable;
            }
        }

        public string PropertyName
        {
            get
            {
                return this.propertyName;
            }
        }


        /// <summary>
        /// Only the options button is disabled, so clicking the image or label still opens the
        /// preview while locked.
        /// </summary>
        public void SetLocked(bool locked)
        {
            this.btnoptions.IsEnabled = !locked;
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// sigControl must not be null because its Binding is read straight away; property may be
        /// null. cert is kept for GetIconForColour, which reads its Configuration.BaseColour.
        /// </summary>
        public CertSignature(SignatureControl sigControl, CertificateCore.GarroraDBProperty property, Certificate cert, Func<CertificateCore.GarroraDBProperty, BitmapImage> LoadImageCallback)
        {
            this.LoadImageCallback = LoadImageCallback;
            this.cert = cert;
            this.Property = property;
            this.propertyName = sigControl.Binding.PropertyName;
            this.Signature = sigControl;
            this.Height = this.Signature.RenderHeight;
            this.Width = this.Signature.RenderWidth;
            // Stamps the binding's DB object type onto the property so it carries the type of
            // record it points to.
            if (property != null)
                property.GarroraClassType = sigControl.Binding.DBObjectType;
            sp = new StackPanel()
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                Orientation = Orientation.Horizontal
            };
            UIElement label = null;
            // Exactly one of SignatureView and lbStatus is created, which is why later methods
            // null-check both.
            if (sigControl.ShowInCert)
            {

                SignatureView = new Image() { Width = this.Width - this.OptionButtonWidth, Height = this.Height };
                SignatureView.SetValue(RenderOptions.BitmapScalingModeProperty, System.Windows.Media.BitmapScalingMode.HighQuality);
                SignatureView.UseLayoutRounding = true;
                SignatureView.SnapsToDevicePixels = true;
                // With a callback supplied, the callback is first invoked here, during
                // construction.
                BitmapImage image = LoadSignatureImage();
                if (image != null)
                    SignatureView.Source = image;
                SignatureView.MouseLeftButtonUp += Label_MouseLeftButtonUp;
                label = SignatureView;
            }
            else
            {
                lbStatus = new Label() { Width = this.Width - this.OptionButtonWidth };
                UpdateStatusLabel();
                lbStatus.MouseLeftButtonUp += Label_MouseLeftButtonUp;
                label = lbStatus;
            }
            mnuOptions = new ContextMenu();
            mnuSelect = new MenuItem() { Header = "Select Signature.." };
            mnuCapture = new MenuItem() { Header = "Capture Signature.." };
            mnuClear = new MenuItem() { Header = "Clear Signature" };
            mnuSelect.Click += MnuSelect_Click;
            mnuCapture.Click += MnuCapture_Click;
            mnuClear.Click += MnuClear_Click;
            // In device database mode the Select item is left out; Capture and Clear are always
            // added.
            if (!Garrora.Settings.Certification.Common.IsDeviceModeDatabase)
                mnuOptions.Items.Add(mnuSelect);
            mnuOptions.Items.Add(mnuCapture);
            mnuOptions.Items.Add(mnuClear);

            btnoptions = new DefaultCertificateButton() { Icon = ControlHelper.TryFindIcon("ActionIcon"), Width = this.OptionButtonWidth, Height = 24,IconForeground=this.GetIconForColour() };
            btnoptions.Click += Btnoptions_Click;

            sp.Children.Add(label);
            sp.Children.Add(btnoptions);
            this.Child = sp;


            this.ImagePanel = new Popup();
            // With StaysOpen false the popup closes on a click outside it and raises Closed, which
            // ImagePanel_Closed uses to reset PanelVisible.
            this.ImagePanel.StaysOpen = false;

            this.ImagePanel.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            this.ImagePanel.PlacementTarget = this;
            this.ImagePanel.Closed += ImagePanel_Closed;
            // These attached Canvas positions only take effect when the parent panel is a Canvas.
            Canvas.SetLeft(this, this.Signature.RenderLocationX);
            Canvas.SetTop(this, this.Signature.RenderLocationY);
            Canvas.SetLeft(this.ImagePanel, this.Signature.RenderLocationX);
            Canvas.SetTop(this.ImagePanel, this.Signature.RenderLocationY);
        }

        private SolidColorBrush sbForeground;
        /// <summary>
        /// Converts the BaseColour string once and caches the brush, so later changes to the
        /// configuration colour are not picked up; an unparseable colour makes ConvertFrom throw.
        /// </summary>
        private SolidColorBrush GetIconForColour()
        {

            if (this.sbForeground == null)
            {
                this.sbForeground = (SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom(cert.Configuration.BaseColour);

            }
            return this.sbForeground;

        }
        /// <summary>
        /// GarroraID is set to 0 (the unassigned value) before the Clear event is raised, so
        /// handlers already see a cleared property. The stored signature record itself is not
        /// deleted here.
        /// </summary>
        private void ClearSignature()
        {
            if (this.Property != null)
            {
                
                this.Property.GarroraID = 0;

                // With no Property, no event is raised, but the displayed image and label are
                // still cleared.
                if (this.OnSignatureSelectionRequest != null)
                    this.OnSignatureSelectionRequest(this, this.Property, SignatureSelection_Clear);
            }
            if (this.SignatureView != null)
                this.SignatureView.Source = null;
            UpdateStatusLabel();
        }

        private void MnuClear_Click(object sender, RoutedEventArgs e)
        {
            ClearSignature();
        }

        private void Btnoptions_Click(object sender, RoutedEventArgs e)
        {
            // The menu is re-anchored under the button on every click before it opens.
            this.mnuOptions.PlacementTarget = btnoptions;
            this.mnuOptions.Placement = PlacementMode.Bottom;
            this.mnuOptions.IsOpen = true;
        }

        private void MnuCapture_Click(object sender, RoutedEventArgs e)
        {
            // Property is passed as is and may be null.
            if (this.OnSignatureSelectionRequest != null)
                this.OnSignatureSelectionRequest(this, this.Property, SignatureSelection_Capture);
        }

        private void MnuSelect_Click(object sender, RoutedEventArgs e)
        {
            if (this.OnSignatureSelectionRequest != null)
                this.OnSignatureSelectionRequest(this, this.Property, SignatureSelection_Select);
        }

        private void ImagePanel_Closed(object sender, EventArgs e)
        {
            PanelVisible = false;
        }

        /// <summary>
        /// Each opening reloads the image, so the popup reflects the current GarroraID rather than
        /// the one shown at construction.
        /// </summary>
        private void Label_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            PanelVisible = !PanelVisible;
            if (PanelVisible)
            {
                var image = LoadSignatureImage();
                if (image != null)
                {
                    // The Image is given no size, so the popup shows the bitmap at its own size
                    // instead of the field's reduced size.
                    var img = new Image();
                    img.Source = image;
                    this.ImagePanel.Child = img;
                }
                else
                {
                    this.ImagePanel.Child = null;
                }
            }
            this.ImagePanel.IsOpen = PanelVisible;

        }


        /// <summary>
        /// When no image is available the view is emptied, so a removed signature does not stay on
        /// screen. Called by RefreshBinding and SetBinding.
        /// </summary>
        public void ReloadSingautreImage()
        {
            var image = LoadSignatureImage();
            if (image != null && this.SignatureView != null)
                this.SignatureView.Source = image;
            else if (this.SignatureView != null)
                this.SignatureView.Source = null;
            UpdateStatusLabel();
        }

        private void UpdateStatusLabel()
        {
            if (this.lbStatus == null)
                return;
            // Examples: GarroraID 5 or -3 gives "Assigned"; 0 or -1 gives "Not Assigned"; no
            // property gives an empty label.
            if (this.Property == null)
                this.lbStatus.Content = "";
            else
                this.lbStatus.Content = (this.Property.GarroraID > 0 || this.Property.GarroraID < -1) ? "Assigned" : "Not Assigned";
        }

        /// <summary>
        /// Any previously stored instance is deleted before the new ID is assigned; a failed delete
        /// is swallowed, so the new ID is still set. Only the status label is updated, and the
        /// image view is left unchanged until ReloadSingautreImage is called.
        /// </summary>
        public void SetSignatureInstacneID(int newID)
        {
            if(this.Property!=null)
            {
                // An ID counts as a stored signature when it is above 0 or below -1; 0 and -1 both
                // mean nothing is assigned. The same test appears in LoadSignatureImage and
                // UpdateStatusLabel, so keep all three in step.
                if (this.Property.GarroraID > 0 || this.Property.GarroraID < -1)
                {
                    try
                    {
                        new TSignatureInstance(this.Property.GarroraID, TSignatureInstance.eReadOptions.Any_USE_WITH_CARE).Delete();
                    }
                    catch
                    {

                    }
                }
                this.Property.GarroraID = newID;
                // Raising the change notification lets bound consumers see the new ID; assigning
                // GarroraID alone is not relied on for that here.
                this.Property.RaisePropertyChanged();
            }
            UpdateStatusLabel();
        }

        /// <summary>
        /// Returns null unless the callback supplies an image or an active, non-archived record has
        /// a watermarked image. That image is saved as PNG into memory and decoded back into a WPF
        /// BitmapImage.
        /// </summary>
        private BitmapImage LoadSignatureImage()
        {
            if (this.LoadImageCallback != null)
                return this.LoadImageCallback(this.Property);

            if (this.Property != null)
            {
                if (this.Property.GarroraID > 0 || this.Property.GarroraID < -1)
                {
                    // Records flagged as deleted or archived are skipped before any read, so they
                    // show as empty.
                    if (TSignatureInstance.RecordIsDeletedAchived(TSignatureInstance.DatabaseTableName, this.Property.GarroraID) == false)
                    {
                        try
                        {
                            this.SignatureData = new TSignatureInstance(this.Property.GarroraID, TSignatureInstance.eReadOptions.Active);
                            // The stream is disposed when this block ends, which is why the bitmap
                            // below must finish decoding before returning.
                            using (MemoryStream ms = new MemoryStream())
                            {
                                if (this.SignatureData != null && this.SignatureData.Signature != null)
                                {
                                    if (this.SignatureData.Signature.SignatureImageWithWaterMark != null)
                                    {
                                        this.SignatureData.Signature.SignatureImageWithWaterMark.Save(ms, ImageFormat.Png);
                                        ms.Position = 0;
                                        BitmapImage img = new BitmapImage();
                                        img.BeginInit();
                                        img.StreamSource = ms;
                                        // OnLoad makes EndInit read the whole stream immediately;
                                        // without it the image would try to read the disposed
                                        // MemoryStream later.
                                        img.CacheOption = BitmapCacheOption.OnLoad;
                                        img.EndInit();
                                        return img;
                                    }
                                    else
                                    {
                                        // A record without a watermarked image falls through and
                                        // returns null.
                                        Console.WriteLine("missing signture");
                                    }
                                }
                            }
                        }
                        catch(Core.Exceptions.RecordNotFoundException)
                        {

                        }
                    }
                }
            }
            return null;
        }

        #region IDisposable Support
        /// <summary>
        /// Detaches the handlers added in the constructor and drops all selection subscribers; the
        /// popup and images are left as they are.
        /// </summary>
        public void Dispose()
        {
            if(this.mnuSelect!=null)
            this.mnuSelect.Click -= MnuSelect_Click;

            if(this.mnuCapture != null)
                this.mnuCapture.Click -= MnuCapture_Click;

            if(this.mnuClear!=null)
            this.mnuClear.Click -= MnuClear_Click;

            if (this.ImagePanel != null)
            this.ImagePanel.Closed -= ImagePanel_Closed;


            if (this.SignatureView != null)
                this.SignatureView.MouseLeftButtonUp -= Label_MouseLeftButtonUp;
            if (this.lbStatus != null)
                this.lbStatus.MouseLeftButtonUp -= Label_MouseLeftButtonUp;
            this.OnSignatureSelectionRequest = null;
        }
        #endregion

        public void RefreshBinding()
        {
            this.ReloadSingautreImage();
        }

        public void SetBinding(CertificateCore.GarroraProperty bindingProperty)
        {
            // A property that is not a GarroraDBProperty is ignored, and the previous binding is
            // kept.
            if(bindingProperty is CertificateCore.GarroraDBProperty)
            {
                this.Property = bindingProperty as CertificateCore.GarroraDBProperty;
                ReloadSingautreImage();
            }
        }

        /// <summary>
        /// May return null when the control was built without a property.
        /// </summary>
        public CertificateCore.GarroraProperty GetBinding()
        {
            return this.Property;
        }
    }
}
