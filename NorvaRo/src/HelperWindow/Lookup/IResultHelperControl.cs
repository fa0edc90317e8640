/*
 * Two contracts for helpers that turn source data given to Init into a Result. The control form
 * takes callbacks to close or position its StackPanel; the window form's Init can set a ref flag
 * to show.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Garrora.CertificateBuilder.Core.CertificateCore;

namespace NorvaRo.HelperWindow.Lookup
{
    public interface IResultHelperControl
    {
        object Result { get; }

        void Init(object sourceData);

        FrameworkElement CallingFrameWorkElement { get; set; }

        Action<StackPanel> OnClose { get; set; }

        Action<StackPanel, FrameworkElement> OnPosition { get; set; }


    }


    public interface IResultHelperWindow
    {
        object Result { get; }

        void Init(object sourceData, Controls.ApplicationWindows.ExternalCertificateFunctions externFunc, ref bool showWindow);

    }
}
