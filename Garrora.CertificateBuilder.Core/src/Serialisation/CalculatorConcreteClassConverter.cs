/*
 * A contract resolver that attaches no converter to non-abstract CalculatorBase types, so that
 * CalculatorConverter can deserialize a concrete calculator without being called again; every
 * other type resolves as it does in the default resolver.
 */
using Garrora.CertificateBuilder.Core.Calculation;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;

namespace Garrora.CertificateBuilder.Core.Serialisation
{
    public class CalculatorConcreteClassConverter : DefaultContractResolver
    {
        protected override JsonConverter ResolveContractConverter(Type objectType)
        {
            if (typeof(CalculatorBase).IsAssignableFrom(objectType) && !objectType.IsAbstract)
                return null; // pretend the converter is not specified (thus avoiding a stack overflow)
            return base.ResolveContractConverter(objectType);
        }
    }
}
