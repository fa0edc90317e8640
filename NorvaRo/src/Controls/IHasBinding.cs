/*
 * Contract for a certificate control bound to a GarroraProperty: it sets, gets and refreshes that
 * binding and can be locked. OverlayAdorner's edit button unlocks only elements that implement it.
 */
using Garrora.CertificateBuilder.Core;
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.CertificateBuilder.Core.Controls;
using System;

namespace NorvaRo.Controls
{
    public interface IHasBinding
    {
        void RefreshBinding();

        void SetBinding(GarroraProperty bindingProperty);

        GarroraProperty GetBinding();

        String PropertyName { get; }

       

        void SetLocked(bool Locked);

        Boolean IsUnlockable { get; }

        BaseControl ControlDescriptor { get; }
    }
}
