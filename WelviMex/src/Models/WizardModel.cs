using Garrora.Data.X;

namespace WelviMex.Models
{
    /// <summary>
    /// What a new certificate starts from: the company and site picked for it. CertificateServices
    /// writes them to the certificate's record and to its company and site properties.
    /// </summary>
    public class WizardModel
    {
        public XCompany SelectedCompany { get; set; }
        public XAddress SelectedAddress { get; set; }
    }
}
