using Garrora.CertificateBuilder.Core.CertificateCore;

namespace Garrora.CertificateBuilder.Core.Calculation
{
    /// <summary>
    /// A calculation of a certificate: its calculator writes its result into TargetProperty.
    /// </summary>
    public class CalculationItem
    {
        public string Name { get; set; }
        public string TargetProperty { get; set; }
        public CalculatorBase Calculator { get; set; }

        public void Calculate(Certificate certificate)
        {
            if (Calculator == null || certificate?.Map == null)
            {
                return;
            }
            GarroraProperty target = certificate.Map.FindProperty(TargetProperty);
            object result = Calculator.Calculate(certificate.Map);
            if (target != null && result != null)
            {
                target.setValue(result, true);
            }
        }
    }

    /// <summary>
    /// Works a value out of the properties of a certificate; Type names the concrete class when
    /// stored.
    /// </summary>
    [Newtonsoft.Json.JsonConverter(typeof(Serialisation.CalculatorConverter))]
    public abstract class CalculatorBase
    {
        public string Type
        {
            get { return GetType().AssemblyQualifiedName; }
        }

        public abstract object Calculate(PropertyMap map);
    }
}
