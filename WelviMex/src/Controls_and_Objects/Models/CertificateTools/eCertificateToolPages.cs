/*
 * Lists the certificate tool pages, each with a Description attribute holding display text:
 * Observations shows "Observations and Recommendations".
 */
using System.ComponentModel;

namespace WelviMex.Controls_and_Objects.Models.CertificateTools
{
    public enum eCertificateToolPages
    {
        [Description("Type of Wiring")]
        TypeOfWiring,
        [Description("Reference Methods")]
        ReferenceMethods,
        [Description("Test Instruments")]
        TestInstruments,
        [Description("Protective Devices")]
        ProtectiveDevices,
        [Description("Observations and Recommendations")]
        Observations
    }
}
