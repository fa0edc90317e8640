/*
 * Keeps a list of feature tips and shows them one at a time, in rotation, as an overlay adorner
 * placed on a given element.
 */
using System.Windows;
using WelviMex.Views.FeatureHelper;
using System.Windows.Media;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;
using System.Windows.Controls;
using WelviMex.Controls_and_Objects.Models;
using System;
using DevExpress.Xpf.Grid;
using WelviMex.Views.Certificates;
using System.Windows.Media.Animation;

namespace WelviMex.Controls_and_Objects.Services
{
    public class TipService : ITipService
    {
        public List<FeatureTipBase> Tips { get; set; } = new List<FeatureTipBase>();
        /// <summary>
        /// Index of the next tip to show. With three tips, successive GetTip calls return tips 0,
        /// 1, 2 and then 0 again.
        /// </summary>
        public int CurrentTip = 0;

        public void AddTip(FeatureTipBase Tip)
        {
            Tips.Add(Tip);
        }

        public FeatureTipBase GetTip()
        {
            // With an empty list, index 0 is out of range and the lookup throws, so at least one
            // tip must be added before the first call.
            if (CurrentTip >= Tips.Count)
                CurrentTip = 0;
            FeatureTipBase ret = Tips[CurrentTip];
            CurrentTip++;
            return ret;
        }

        public WindowOverlayAdorner EnableTips(UIElement adornedElement, Visual root, Window mainWindow)
        {
            var windowOverlay = new WindowOverlayAdorner(adornedElement, null);
            windowOverlay.SetTip(GetTip(), root);
            // The caller keeps the returned overlay and must pass it, with the same element, to
            // DisableTips so it is removed from the same adorner layer.
            AdornerLayer.GetAdornerLayer(adornedElement).Add(windowOverlay);
            return windowOverlay;
        }

        public void DisableTips(UIElement adornedElement, WindowOverlayAdorner windowOverlay)
        {
            AdornerLayer.GetAdornerLayer(adornedElement).Remove(windowOverlay);
        }

        public bool TipsVisible()
        {
            return false;
        }
    }
}
