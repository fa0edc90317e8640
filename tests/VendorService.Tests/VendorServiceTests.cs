using System.IO;
using Garrora.CertificateBuilder.Core.Helpers;
using Garrora.CertificateBuilder.Core.Network;
using Xunit;

namespace VendorService.Tests
{
    /// <summary>
    /// CertSetup's PIN pairing through the vendor service, by the helpers its pages call (the
    /// certificate program's template sync and cloud numbers are WPF-bound and followed through
    /// the code), and the pull of a template the service doesn't know.
    /// </summary>
    [Collection("VendorService")]
    public class VendorServiceTests
    {
        private readonly StandIn _standIn;

        public VendorServiceTests(StandIn standIn)
        {
            _standIn = standIn;
        }

        [Fact]
        public void TheShareAServerPublishesUnderAPinIsFoundByAClientWithThatPin()
        {
            // The server's setup: its program data folder named in c4Install.ini, then the share
            // published (SetupWizardModel.RegisterServerData from the ServerNetBroadcast page).
            string programData = Path.Combine(_standIn.Folder, "ProgramData");
            try
            {
                Assert.True(SetupHelper.SetConfigXML(programData).OK);
                string pin = "";
                bool published = false;
                PinCodeSetupHelper.RegisterServerData(ref pin, () => published = true, null, SetupHelper.GetShare());

                Assert.True(published);
                Assert.Equal(PinCodeSetupHelper.PIN_LENGTH, pin.Length);
                // The client page looks the PIN up as the user types it.
                Assert.Equal(programData, PinCodeSetupHelper.GetServerData(" " + pin.ToLower() + " "));
            }
            finally
            {
                // The test folder's configuration stays as it was (no c4Install.ini).
                File.Delete(Core.CoreSettings.System.INIFileName);
                Core.CoreSettings.System.ReadLocalStorage();
            }
        }

        [Fact]
        public void ATemplateTheServiceDoesNotKnowIsPulledAsNoTemplate()
        {
            // CertificateServices.PullVerifiedTemplate adds the template only when its ServerID is set.
            Assert.Equal(0, RestHelper.GetInstance().GetSingleCert(System.Guid.NewGuid().ToString(), "1.0", false).ServerID);
        }
    }
}
