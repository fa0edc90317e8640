/*
 * Reads and writes FuseContainer values as JSON. On reading it loads the object; if "Type" names a
 * type that resolves and is a FuseContainer, the JSON is deserialized as that concrete type, and
 * otherwise as the requested type. Both paths use a resolver that attaches no converter to
 * concrete FuseContainer types, so the nested call does not come back here. On writing it emits
 * each readable, non-null public property that is not marked JsonIgnore.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Garrora.CertificateBuilder.Core.Calculation.Calculators;
using Garrora.CertificateBuilder.Core.Calculation;
using Garrora.CertificateBuilder.Core.CertificateVerification;

namespace Garrora.CertificateBuilder.Core.Serialisation
{
    internal class FuseTableConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(FuseContainer);
        }

        static JsonSerializerSettings SpecifiedSubclassConversion = new JsonSerializerSettings() { ContractResolver = new FuseBaseConcreteClassConverter() };

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jObject = JObject.Load(reader);
            if (jObject.GetValue("Type") != null)
            {
                String value = jObject["Type"].Value<string>();
                if (value != null)
                {
                    Type type = Type.GetType(value);
                    // Any FuseContainer subtype is accepted here; a name that does not resolve, or
                    // a type outside that hierarchy, falls through to the requested type.
                    if (type != null && typeof(FuseContainer).IsAssignableFrom(type))
                    {
                        return JsonConvert.DeserializeObject(jObject.ToString(), type, SpecifiedSubclassConversion);
                    }
                }
            }
            return JsonConvert.DeserializeObject(jObject.ToString(), objectType, SpecifiedSubclassConversion);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var jo = new JObject();
            foreach (var prop in value.GetType().GetProperties())
            {
                if (prop.GetCustomAttributes(true).FirstOrDefault(o => o.GetType() == typeof(JsonIgnoreAttribute)) == null)
                {
                    if (prop.CanRead)
                    {
                        var propVal = prop.GetValue(value, null);
                        if (propVal != null)
                        {
                            jo.Add(prop.Name, JToken.FromObject(propVal, serializer));
                        }
                    }
                }
            }
            jo.WriteTo(writer);
        }
    }
}
