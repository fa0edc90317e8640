/*
 * Reads verification rules from JSON, choosing the rule class from the requested type, not from
 * any field in the JSON. On writing it emits each readable, non-null public property that is not
 * marked JsonIgnore.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Garrora.CertificateBuilder.Core.CertificateVerification;

namespace Garrora.CertificateBuilder.Core.Serialisation
{
    internal class RuleConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(VerificationItem);
        }

        static JsonSerializerSettings RuleclassConversion = new JsonSerializerSettings() { ContractResolver = new VerifyRuleSpecifiedConcreteClassConverter() };

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jObject = JObject.Load(reader);

            if (objectType == typeof(RangeVerificationRule))
            {
                // Only "RangeMin" and "RangeMax" are read, both as floats, so
                // {"RangeMin":0,"RangeMax":1.5} gives a range from 0 to 1.5; if either field is
                // missing, Value<float> throws.
                return new RangeVerificationRule(jObject.GetValue("RangeMin").Value<float>(), jObject.GetValue("RangeMax").Value<float>());
            }
            else if (objectType == typeof(RequiredVerificationRule))
            {
                // A required rule is rebuilt with its parameterless constructor and reads nothing
                // from the JSON.
                return new RequiredVerificationRule();
            }

            // Any other requested type gives null.
            return null;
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
