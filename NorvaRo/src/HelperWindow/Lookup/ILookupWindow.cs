using Garrora.CertificateBuilder.Core.CertificateCore;
using static NorvaRo.BuildCertificate.Builder;

namespace NorvaRo.HelperWindow.Lookup
{
    /// <summary>
    /// Lookups uses <see cref="ILookupWindow"/> as communication point for the lookupWindow
    /// to reply back to the process
    /// </summary>

    public interface ILookupWindow
    {
        /// <summary>
        /// Raised when the user picks an item, so the lookup process gets the result.
        /// </summary>
        event OnItemSelectedHandler OnItemSelected;
        /// <summary>
        /// Called before the window is shown, with the process that receives the reply and the
        /// field's lookup info and property map.
        /// </summary>
        void Init(LookupProcess process, ControlLookupInfo cInfo, PropertyMap map);
    }
}
