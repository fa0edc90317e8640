/*
 * A contract resolver that attaches no converter to non-abstract FuseContainer types, so that
 * FuseTableConverter can deserialize a concrete container without being called again; every other
 * type resolves as it does in the default resolver.
 */
using Garrora.CertificateBuilder.Core.Calculation.Calculators;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;

namespace Garrora.CertificateBuilder.Core.Serialisation
{
    public class FuseBaseConcreteClassConverter : DefaultContractResolver
    {
        protected override JsonConverter ResolveContractConverter(Type objectType)
        {
            if (typeof(FuseContainer).IsAssignableFrom(objectType) && !objectType.IsAbstract)
                return null; // pretend the converter is not specified (thus avoiding a stack overflow)
            return base.ResolveContractConverter(objectType);
        }
    }
}
