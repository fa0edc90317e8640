/*
 * Shows a banner control over the adorned element and can fade it in when it appears. The
 * adorner's only visual child is a ContentPresenter holding the banner. The banner starts
 * collapsed: SetVisibility shows or hides it, and SetNotificationText passes text through to it.
 * During layout the presenter is stretched to the adorned element's rendered width and keeps the
 * height given by the arrange pass.
 */
using Garrora.ControlLibrary.Banner;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace NorvaRo.Controls.ApplicationWindows
{

    internal class NotificationAdorner : Adorner
    {
        /// <summary>
        /// The collection is parented to this adorner, and GetVisualChild and VisualChildrenCount
        /// read from it, so WPF sees the presenter as a child; without that the banner would
        /// neither render nor take input.
        /// </summary>
        private VisualCollection _Visuals;
        private ContentPresenter _ContentPresenter;

        private WindowBannerControl _WindowBanner;

        public NotificationAdorner(UIElement adornedElement,WindowBannerControl.OnCloseBannerHandler closeHandler) : base(adornedElement)
        {
            _Visuals = new VisualCollection(this);
            _ContentPresenter = new ContentPresenter();
            _ContentPresenter.HorizontalAlignment = HorizontalAlignment.Stretch;
            _Visuals.Add(_ContentPresenter);
            this._WindowBanner = new WindowBannerControl(closeHandler);
            // This runs before the banner goes into the presenter, so the banner starts collapsed;
            // with Collapsed the fade branch is skipped and only Visibility is set.
            SetVisibility(Visibility.Collapsed);
            _ContentPresenter.Content = _WindowBanner;
        }

        public void SetNotificationText(string text)
        {
            if (_WindowBanner != null)
            {
                _WindowBanner.SetDisplayText(text);
            }
        }

        public void SetVisibility(Visibility vis)
        {
            if (_WindowBanner != null)
            {
                // The fade runs only on a change from Collapsed to Visible, with opacity going
                // from 0 to 1 over 300 ms; Visible while already Visible, or Hidden to Visible,
                // just sets Visibility.
                if (vis == Visibility.Visible && _WindowBanner.Visibility == Visibility.Collapsed)
                {
                    _WindowBanner.Visibility = vis;
                    _WindowBanner.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(0, 1, new Duration(TimeSpan.FromMilliseconds(300))));
                }
                _WindowBanner.Visibility = vis;
            }
        }


        protected override Size MeasureOverride(Size constraint)
        {
            _ContentPresenter.Measure(constraint);
            return _ContentPresenter.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // The width comes from the adorned element's ActualWidth rather than finalSize, so the
            // banner spans the element's full rendered width; the cast throws if the adorned
            // element is not a FrameworkElement.
            var witdh = ((FrameworkElement)AdornedElement).ActualWidth;

            _ContentPresenter.Arrange(new Rect(0, 0, witdh, finalSize.Height));
            return _ContentPresenter.RenderSize;
        }

        protected override Visual GetVisualChild(int index)
        {
            return _Visuals[index];
        }
        protected override int VisualChildrenCount
        {
            get { return _Visuals.Count; }
        }

        /// <summary>
        /// Setting Content swaps the banner out of the presenter, but _WindowBanner still refers to
        /// the old banner, so SetNotificationText and SetVisibility keep acting on it.
        /// </summary>
        public Object Content
        {
            get { return _ContentPresenter.Content; }
            set { _ContentPresenter.Content = value; }
        }




    }


}
