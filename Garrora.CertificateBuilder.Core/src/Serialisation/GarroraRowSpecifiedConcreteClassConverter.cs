/*
 * A contract resolver that attaches no converter to non-abstract GarroraProperty types and
 * otherwise behaves like the default resolver.
 */
using Garrora.CertificateBuilder.Core.CertificateCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;

namespace Garrora.CertificateBuilder.Core.Serialisation
{
    /// <summary>
    /// Used by CertificatePropertiesConverter so that concrete GarroraProperty types skip that
    /// converter.
    /// </summary>
    public class GarroraRowSpecifiedConcreteClassConverter : DefaultContractResolver
    {

        protected override JsonConverter ResolveContractConverter(Type objectType)
        {
            // Returning null stops a nested deserialization of a concrete property type from
            // calling the property converter again.
            if (typeof(GarroraProperty).IsAssignableFrom(objectType) && !objectType.IsAbstract)
                return null;
            return base.ResolveContractConverter(objectType);
        }
    }
}
