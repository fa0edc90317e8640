/*
 * Slides the panel in or out by running the "SlideIn" or "SlideOut" storyboard from its resources
 * whenever IsExpanded actually changes. IsAnimating stays true until that storyboard completes.
 * Expanding also raises OnLoadContent so a subscriber can supply content through
 * AddContentControl. When focus moves outside the panel to an element not registered with
 * RegisterNonFocusRemover, the panel either raises OnNotifcationExpandedChanged or, with no
 * subscriber, collapses itself.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace Garrora.ControlLibrary.Panels
{
    public partial class SlidePanel : UserControl
    {
        /// <summary>
        /// Defaults to an empty string.
        /// </summary>
        public static readonly DependencyProperty PanelTitleProperty =
            DependencyProperty.Register("PanelTitle", typeof(string), typeof(SlidePanel), new PropertyMetadata(""));
        public string PanelTitle
        {
            get { return (string)GetValue(PanelTitleProperty); }
            set { SetValue(PanelTitleProperty, value); }
        }

        public delegate void OnExpandedHandler(object sender, EventArgs e);
        public event OnLoadontentEventHandler OnLoadContent;
        public delegate void OnLoadontentEventHandler(SlidePanel sender);

        public SlidePanel()
        {
            InitializeComponent();

            // The panel is its own DataContext, so bindings in its XAML resolve against properties
            // such as PanelTitle.
            this.DataContext = this;

            // Focus() in the IsExpanded setter can only take effect on a focusable control, and
            // OnLostFocus relies on the panel having had focus.
            this.Focusable = true;
        }

        /// <summary>
        /// Elements that may take focus without counting as leaving the panel; entries are never
        /// removed, and duplicates are kept.
        /// </summary>
        List<DependencyObject> RegisteredNonFocusRemovers = new List<DependencyObject>();

        ISlidercontentControl childControl;

        public void RegisterNonFocusRemover( DependencyObject obj )
        {
            RegisteredNonFocusRemovers.Add( obj );
        }

        public bool HasContentControlLoaded
        {
            get;set;
        }

        public ISlidercontentControl ChildControl
        {
            get { return childControl; }
        }

        /// <summary>
        /// Replaces any earlier child. HasContentControlLoaded is set here and is not reset by
        /// anything in this class.
        /// </summary>
        public void AddContentControl(ISlidercontentControl o)
        {
            childControl = o;

            SliderContent.Content = o;

            HasContentControlLoaded = true;
        }

        /// <summary>
        /// Does nothing until AddContentControl has supplied a child.
        /// </summary>
        public void RefreshChild()
        {
            if ( childControl != null )
                childControl.RefreshContent();
        }

        #region IsAnimating

        /// <summary>
        /// True from the start of a slide storyboard until its Completed handler runs.
        /// </summary>
        private bool _IsAnimating = false;

        public bool IsAnimating
        {
            get
            {
                return _IsAnimating;
            }
            set
            {
                _IsAnimating = value;
            }
        }

        #endregion

        #region IsExpanded

        private bool _IsExpanded = false;

        public bool IsExpanded
        {
            get
            {
                return _IsExpanded;
            }
            set
            {
                // Only a real change starts an animation, so assigning the current value again
                // does not restart a storyboard.
                if ( value != _IsExpanded )
                {
                    _IsExpanded = value;
                    OnIsExpandedChanged();
                }

                // Focus is requested on every true assignment, even when already expanded, so a
                // later loss of focus can still reach OnLostFocus.
                if ( value )
                {
                    this.Focus();
                }
            }
        }

        private void OnIsExpandedChanged()
        {
            if (IsExpanded)
            {
                // The expanded panel gets a visible shadow; collapsing swaps in the same shadow at
                // opacity 0.
                this.Effect = new DropShadowEffect()
                {
                    Color = ((Color)ColorConverter.ConvertFromString("#FFb0b0b0")),
                    Direction = 255,
                    BlurRadius = 25,
                    ShadowDepth = 10,
                    Opacity = 1.0
                };

                IsAnimating = true;
                // The storyboard must exist under this resource key, because the cast yields null
                // otherwise.
                var storyBoard = this.Resources["SlideIn"] as Storyboard;
                // Removing the handler before adding it keeps exactly one Completed handler on the
                // shared storyboard across repeated expands.
                storyBoard.Completed -= Storyboard_Completed;
                storyBoard.Completed += Storyboard_Completed;

                storyBoard.Begin(this);

                // Raised after the slide-in has started, so content loads while the panel
                // animates; the call is skipped when there are no subscribers.
                OnLoadContent?.Invoke(this);
            }
            else
            {
                this.Effect = new DropShadowEffect()
                {
                    Color = ((Color)ColorConverter.ConvertFromString("#FFb0b0b0")),
                    Direction = 255,
                    BlurRadius = 25,
                    ShadowDepth = 10,
                    Opacity = 0.0
                };

                IsAnimating = true;

                var storyBoard = this.Resources["SlideOut"] as Storyboard;
                storyBoard.Completed -= Storyboard_Completed;
                storyBoard.Completed += Storyboard_Completed;

                storyBoard.Begin(this);
            }
        }

        #endregion

        private void Storyboard_Completed(object sender, EventArgs e)
        {
            IsAnimating = false;
        }

        public event OnExpandedHandler OnNotifcationExpandedChanged;

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            // Finds the element that now holds focus in the focus scope of the element that lost
            // it.
            DependencyObject focusedElement = FocusManager.GetFocusedElement(FocusManager.GetFocusScope(e.OriginalSource as DependencyObject)) as DependencyObject;

            bool lostFocus = true;
            // A null result fails this test, so losing focus to nothing counts as leaving the
            // panel.
            if ( ( focusedElement ) is DependencyObject )
            {
                // Focus moving to a registered element or to one of the panel's descendants keeps
                // the panel open.
                if ( RegisteredNonFocusRemovers.Contains( focusedElement ) )
                {
                    lostFocus = false;
                }

                if ( this.IsAncestorOf( focusedElement ) )
                {
                    lostFocus = false;
                }
            }

            if ( lostFocus )
            {
                // A subscriber takes over the decision, and the panel then leaves IsExpanded
                // unchanged.
                if (OnNotifcationExpandedChanged != null)
                {
                    OnNotifcationExpandedChanged(this, new EventArgs());
                }
                else
                {
                    IsExpanded = false;
                }
            }

            base.OnLostFocus( e );
        }
    }
}
