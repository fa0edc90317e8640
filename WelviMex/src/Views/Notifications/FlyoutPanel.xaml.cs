/*
 * Builds a side flyout that hides by pushing itself PanelWidth units past its docked edge with a
 * negative margin, and slides back in with a 0.3 second margin animation. DockLocation decides
 * which margin is used and places the slide controller on the opposite side. ToggleNav flips
 * IsPanelVisible first, and SetAnimation then reads that new state to pick the start and end
 * margins. Hosted controls that implement IPanelFeedbackUpdate can change the title and subtitle,
 * or ask the panel to toggle.
 */
using WelviMex.Controls_and_Objects.Interfaces;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace WelviMex.Views.Notifications
{
    public partial class FlyoutPanel : ContentControl, INotifyPropertyChanged
    {
        public enum eDocking
        {
            Left, Right
        }

        /// <summary>
        /// The setter raises PropertyChanged so that bindings on this control, which is its own
        /// DataContext, refresh.
        /// </summary>
        public string PanelTitle { get { return _PanelTitle; } set { _PanelTitle = value; RaisePropertyChange("PanelTitle"); } }
        private string _PanelTitle;

        public string PanelSubTitle { get { return _PanelSubTitle; } set { _PanelSubTitle = value; RaisePropertyChange("PanelSubTitle"); } }
        private string _PanelSubTitle;

        /// <summary>
        /// This is a plain property with no change notification, so bindings are not told when it
        /// flips.
        /// </summary>
        public bool IsPanelVisible { get; set; }

        public PathGeometry Icon { get { return _Icon; } set { _Icon = value; RaisePropertyChange("Icon"); } }
        private PathGeometry _Icon;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChange(string propertyName)
        {
            // PropertyChanged is null while nothing has subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Setting this moves the slide controller and resets the margin to the hidden offset for
        /// the new side, for example a right margin of -250 for Right with the default width.
        /// </summary>
        public eDocking DockLocation { get { return _DockLocation; } set { _DockLocation = value; SetDocking(); SetMargins(); } }
        private eDocking _DockLocation = eDocking.Right;

        /// <summary>
        /// This is only read when margins or animations are computed, so a change takes effect at
        /// the next dock assignment or toggle.
        /// </summary>
        public int PanelWidth { get; set; } = 250;


        public FlyoutPanel()
        {
            InitializeComponent();

            SetDocking();
            DataContext = this;
        }

        private void SetDocking()
        {
            // The slide controller docks on the side opposite the panel's DockLocation.
            if (DockLocation == eDocking.Left)
            {
                DockPanel.SetDock(spSlideController, Dock.Right);
            } else
            {
                DockPanel.SetDock(spSlideController, Dock.Left);
            }
        }

        private void SetMargins()
        {
            if (DockLocation == eDocking.Left)
            {
                // A negative margin shifts the panel PanelWidth device-independent units beyond
                // its left edge.
                Margin = new Thickness(-PanelWidth, 0, 0, 0);
            } else
            {
                Margin = new Thickness(0, 0, -PanelWidth, 0); 
            }
        }

        public void ToggleNav()
        {
            // This must flip before SetAnimation runs, because that method treats the new value as
            // the target state.
            IsPanelVisible = !IsPanelVisible;

            ThicknessAnimation ta = new ThicknessAnimation();
            ta.Duration = TimeSpan.FromSeconds(0.3);
            ta.EasingFunction = new PowerEase { EasingMode = EasingMode.EaseIn };

            SetAnimation(ta);
            // The animated Margin holds its end value and overrides the local Margin set by
            // SetMargins.
            BeginAnimation(MarginProperty, ta);
        }


        private void SetAnimation(ThicknessAnimation animation)
        {
            // Example with Right docking and a width of 250, when becoming visible: the right
            // margin goes from -250 to 0.
            if (DockLocation == eDocking.Right)
            {
                if (IsPanelVisible)
                {
                    animation.To = new Thickness(0, 0, 0, 0);
                    animation.From = new Thickness(0, 0, -PanelWidth, 0);
                }
                else
                {
                    animation.To = new Thickness(0, 0, -PanelWidth, 0);
                    animation.From = new Thickness(0, 0, 0, 0);
                }
            } else
            {
                if (IsPanelVisible)
                {
                    animation.From = new Thickness(-PanelWidth, 0, 0, 0);
                    animation.To = new Thickness(0, 0, 0, 0);
                } else
                {
                    animation.From = new Thickness(0, 0, 0, 0);
                    animation.To = new Thickness(-PanelWidth, 0, 0, 0);
                } 
            }
             
        }

        private void Canvas_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ToggleNav();
            // Marked handled so the click does not bubble up to parent elements.
            e.Handled = true;
        }

        public void AddControl(Control c)
        {
            // Only controls that implement the feedback interface get their events wired. Any
            // other control is simply added.
            if (c is IPanelFeedbackUpdate)
            {
                ((IPanelFeedbackUpdate)c).OnFeedbackChanged += FeedbackItem_OnFeedbackChanged;
                ((IPanelFeedbackUpdate)c).OnRequestClosePanel += FeedbackItem_OnRequestClosePanel;
            }

            pnlContent.Children.Add(c);
        }

        private void FeedbackItem_OnRequestClosePanel(bool close)
        {
            if (close)
            {
                // This toggles rather than forcing the panel shut.
                ToggleNav();
            }
        }

        private void FeedbackItem_OnFeedbackChanged(string message, string submessage)
        {
            // A blank or whitespace value keeps the current title, so a control can update just
            // the subtitle.
            if (!String.IsNullOrWhiteSpace(message))
            {
                PanelTitle = message;
            }

            if (!String.IsNullOrWhiteSpace(submessage))
            {
                PanelSubTitle = submessage;
            }
        }
    }
}
