/*
 * A contract resolver that attaches no converter to non-abstract BaseControl types, so that
 * BaseControlCOnverter can deserialize a concrete control without being called again; every other
 * type resolves as it does in the default resolver.
 */
using Garrora.CertificateBuilder.Core.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;

namespace Garrora.CertificateBuilder.Core.Serialisation
{
    public class BaseSpecifiedConcreteClassConverter : DefaultContractResolver
    {
        protected override JsonConverter ResolveContractConverter(Type objectType)
        {
            if (typeof(BaseControl).IsAssignableFrom(objectType) && !objectType.IsAbstract)
                return null; // pretend the converter is not specified (thus avoiding a stack overflow)
            return base.ResolveContractConverter(objectType);
        }
    }
}
