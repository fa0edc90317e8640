/*
 * A contract resolver that attaches no converter to non-abstract VerificationRuleBase types, so
 * that a concrete rule can be deserialized without its converter being called again; every other
 * type resolves as it does in the default resolver.
 */
using Garrora.CertificateBuilder.Core.CertificateVerification;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;

namespace Garrora.CertificateBuilder.Core.Serialisation
{
    public class VerifyRuleSpecifiedConcreteClassConverter : DefaultContractResolver
    {
        protected override JsonConverter ResolveContractConverter(Type objectType)
        {
            if (typeof(VerificationRuleBase).IsAssignableFrom(objectType) && !objectType.IsAbstract)
                return null; // pretend the converter is not specified (thus avoiding a stack overflow)
            return base.ResolveContractConverter(objectType);
        }
    }
}
