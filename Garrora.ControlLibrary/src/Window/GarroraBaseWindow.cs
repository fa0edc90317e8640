using System;
using System.Windows;
using System.Windows.Interop;
using Garrora.ControlLibrary.Panels;

namespace Garrora.ControlLibrary.Window
{
    /// <summary>
    /// Base of the suite's windows. The look (title bar, borders, the Close/Min/Max/Help buttons
    /// and the help panel) comes from the GarroraBaseWindow style of the loaded theme.
    /// </summary>
    public class GarroraBaseWindow : System.Windows.Window
    {
        /// <summary>
        /// What a window shows, so an open item can be found again by type and ID.
        /// </summary>
        public enum eWindowType { Certificate }

        /// <summary>
        /// Set by the host program: builds the content of the help panel for a help context.
        /// </summary>
        public static Func<string, ISlidercontentControl> GetHelpContextControl { get; set; }

        public static readonly DependencyProperty WindowButtonsProperty =
            DependencyProperty.Register("WindowButtons", typeof(eWindowButtons), typeof(GarroraBaseWindow), new PropertyMetadata(eWindowButtons.All));

        public static readonly DependencyProperty HelpContextProperty =
            DependencyProperty.Register("HelpContext", typeof(string), typeof(GarroraBaseWindow), new PropertyMetadata("", OnHelpContextChanged));

        private SlidePanel helpPanel;

        public GarroraBaseWindow()
        {
            // Subclasses are other types, so the theme's style is looked up under this type.
            SetResourceReference(StyleProperty, typeof(GarroraBaseWindow));
        }

        public GarroraBaseWindow(int itemID, eWindowType itemType) : this()
        {
            ItemID = itemID;
            ItemType = itemType;
        }

        public int ItemID { get; protected set; }

        public eWindowType ItemType { get; protected set; }

        /// <summary>
        /// Which of the title bar buttons are shown.
        /// </summary>
        public eWindowButtons WindowButtons
        {
            get { return (eWindowButtons)GetValue(WindowButtonsProperty); }
            set { SetValue(WindowButtonsProperty, value); }
        }

        /// <summary>
        /// The context handed to the help panel's content.
        /// </summary>
        public string HelpContext
        {
            get { return (string)GetValue(HelpContextProperty); }
            set { SetValue(HelpContextProperty, value); }
        }

        private static void OnHelpContextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SlidePanel panel = ((GarroraBaseWindow)d).helpPanel;
            if (panel != null && panel.ChildControl != null)
            {
                panel.ChildControl.SetContext((string)e.NewValue);
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (helpPanel != null)
            {
                helpPanel.OnLoadContent -= HelpPanel_OnLoadContent;
            }

            helpPanel = GetTemplateChild("PART_HelpPanel") as SlidePanel;

            if (helpPanel != null)
            {
                helpPanel.OnLoadContent += HelpPanel_OnLoadContent;
            }
        }

        private void HelpPanel_OnLoadContent(SlidePanel sender)
        {
            if (sender.HasContentControlLoaded == false && GetHelpContextControl != null)
            {
                sender.AddContentControl(GetHelpContextControl(HelpContext));
            }
            else
            {
                sender.RefreshChild();
            }
        }

        /// <summary>
        /// Opens the help panel, or closes it when it is open.
        /// </summary>
        public void ToogleHelpPanel()
        {
            if (helpPanel == null || helpPanel.IsAnimating)
            {
                return;
            }

            helpPanel.IsExpanded = !helpPanel.IsExpanded;
        }

        /// <summary>
        /// Called when a certificate window closes, to release what it holds.
        /// </summary>
        public virtual void CertificateClosing()
        {
        }

        /// <summary>
        /// The working area of the monitor the window is on, in device independent units.
        /// </summary>
        protected Size GetScreenSizeForActiveWindowNative()
        {
            IntPtr monitor = Native.MonitorFromWindow(new WindowInteropHelper(this).Handle, Native.MONITOR_DEFAULTTONEAREST);
            Native.MONITORINFO info = new Native.MONITORINFO();
            info.cbSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(Native.MONITORINFO));

            if (monitor == IntPtr.Zero || !Native.GetMonitorInfo(monitor, ref info))
            {
                return new Size(SystemParameters.WorkArea.Width, SystemParameters.WorkArea.Height);
            }

            Vector size = new Vector(info.rcWork.Right - info.rcWork.Left, info.rcWork.Bottom - info.rcWork.Top);
            PresentationSource source = PresentationSource.FromVisual(this);
            if (source != null && source.CompositionTarget != null)
            {
                size = source.CompositionTarget.TransformFromDevice.Transform(size);
            }

            return new Size(size.X, size.Y);
        }
    }
}
