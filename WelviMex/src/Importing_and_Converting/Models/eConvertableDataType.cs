/*
 * Two enums for importing and converting. One lists the kinds of data that can be converted, each
 * with display text in a Description attribute. The other lists the pages.
 */
using System.ComponentModel;

namespace WelviMex.Importing_and_Converting.Models
{
    /// <summary>
    /// The display text can differ from the member name: OldMinorWorksCertificateData shows
    /// "Historic Minor Works Certificates".
    /// </summary>
    public enum eELLATRADataToConvert
    {
        [Description("Address Book")]
        AddressBook,
        [Description("Test Instruments")]
        TestInstruments,
        [Description("Signatures")]
        Signatures,
        [Description("Distribution Board Libary")]
        DistributionBoardLibary,
        [Description("PAT Certificates")]
        PATCertificates,
        [Description("Reminders")]
        Reminders,
        [Description("Historic Minor Works Certificates")]
        OldMinorWorksCertificateData,
        [Description("Historic Domestic Elec Installation Certificates")]
        OldDomesticElecInstallCertificateData,
        [Description("Historic Emergancy Lighting Certificates")]
        OldEmergancyLightingCertificateData,
        [Description("Distribution Board Template")]
        DistributionBoardTemplate
    }


    /// <summary>
    /// Members take values 0 to 3 in declaration order, so Connection is the default.
    /// </summary>
    public enum ePage
    {
        Connection,
        SelectData,
        Convert,
        Duplicates
    }
}
