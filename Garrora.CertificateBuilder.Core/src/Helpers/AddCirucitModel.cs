/*
 * Holds a circuit number string together with an integer group number.
 */
namespace Garrora.CertificateBuilder.Core.Helpers
{
    public class AddCirucitModel
    {
        public string CircuitNumber { get; set; }
        public int Group { get; set; }
    }
}
