using Garrora.CertificateBuilder.Core.CertificateCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;

namespace Garrora.CertificateBuilder.Core.Serialisation
{
    /// <summary>
    /// Used when reading list-valued properties, so that GarroraListRow arrays are read without
    /// their converter.
    /// </summary>
    public class GarroraListRowSpecifiedConcreteClassConverter : DefaultContractResolver
    {
        protected override JsonConverter ResolveContractConverter(Type objectType)
        {
            // Returning null lets concrete rows use default serialisation and stops the converter
            // from being called again.
            if (typeof(GarroraListRow).IsAssignableFrom(objectType) && !objectType.IsAbstract)
                return null; // pretend the converter is not specified (thus avoiding a stack overflow)
            return base.ResolveContractConverter(objectType);
        }
    }
}
