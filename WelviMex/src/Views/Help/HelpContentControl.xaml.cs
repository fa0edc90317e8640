using System;
using System.Windows.Controls;
using Garrora.ControlLibrary.Panels;

namespace WelviMex.Views.Help
{
    /// <summary>
    /// The help panel of every window: the support site's help page for the window's help
    /// context.
    /// </summary>
    public partial class HelpContentControl : UserControl, ISlidercontentControl
    {
        public const string HELP_URL = "https://www.vendor.example/pages/help?context={0}";

        private string context;

        public HelpContentControl(string context)
        {
            InitializeComponent();
            SetContext(context);
        }

        public void SetContext(string context)
        {
            this.context = context ?? string.Empty;
            RefreshContent();
        }

        public void RefreshContent()
        {
            wbHelp.Navigate(new Uri(String.Format(HELP_URL, Uri.EscapeDataString(context))));
        }
    }
}
