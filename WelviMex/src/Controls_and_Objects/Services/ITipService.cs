using System.Windows;
using System.Windows.Media;
using WelviMex.Views.FeatureHelper;

namespace WelviMex.Controls_and_Objects.Services
{
    /// <summary>
    /// Shows the feature tips over the main window, one after another.
    /// </summary>
    public interface ITipService
    {
        void AddTip(FeatureTipBase Tip);

        FeatureTipBase GetTip();

        WindowOverlayAdorner EnableTips(UIElement adornedElement, Visual root, Window mainWindow);

        void DisableTips(UIElement adornedElement, WindowOverlayAdorner windowOverlay);

        bool TipsVisible();
    }
}
