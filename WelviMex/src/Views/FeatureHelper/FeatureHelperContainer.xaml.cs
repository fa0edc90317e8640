/*
 * A WPF user control that raises its next-tip event whenever its left-mouse-button-up handler
 * runs; it keeps no state, leaving tip selection to subscribers.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace WelviMex.Views.FeatureHelper {
        /// <summary>
        /// Interaction logic for FeatureHelperContainer.xaml
        /// </summary>
        public partial class FeatureHelperContainer : UserControl {
                public delegate void OnRequestNextTipHandler();

                public event OnRequestNextTipHandler OnRequestNexTip;

                public FeatureHelperContainer() {
                        InitializeComponent();
                }

                private void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
                        // With no subscribers the event is null, so the null-conditional call
                        // skips raising it instead of throwing.
                        this.OnRequestNexTip?.Invoke();
                }
        }
}
