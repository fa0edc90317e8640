/*
 * Reads and writes VerificationItem values as JSON. On reading it builds a new item, copies
 * "PropertyName" as text, and uses the class name in "RuleType" to choose which rule class the
 * "Rule" JSON is deserialized into. On writing it emits each readable, non-null public property
 * that is not marked JsonIgnore.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Garrora.CertificateBuilder.Core.CertificateVerification;

namespace Garrora.CertificateBuilder.Core.Serialisation
{
    internal class CertificateVerificationConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(VerificationItem);
        }

        static JsonSerializerSettings RuleclassConversion = new JsonSerializerSettings() { ContractResolver = new VerifyRuleSpecifiedConcreteClassConverter() };

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jObject = JObject.Load(reader);
            VerificationItem item = new VerificationItem();
            // For a string token, ToString gives the text without quotes.
            item.PropertyName = jObject.GetValue("PropertyName").ToString();

            if (jObject.GetValue("RuleType") != null)
            {
                String value = jObject["RuleType"].Value<string>();
                String RuleObj = jObject.GetValue("Rule").ToString();

                // Rules are matched by short class name, such as "RangeVerificationRule", not by a
                // resolved Type as in the other converters here; an unknown or missing RuleType
                // leaves Rule unset.
                if (value == typeof(RequiredVerificationRule).Name)
                {
                    // The rule's JSON text is deserialized with the default settings.
                    item.Rule = JsonConvert.DeserializeObject(RuleObj, typeof(RequiredVerificationRule)) as RequiredVerificationRule;
                }
                else if (value == typeof(RangeVerificationRule).Name)
                {
                    item.Rule = JsonConvert.DeserializeObject(RuleObj, typeof(RangeVerificationRule)) as RangeVerificationRule;
                }
            }

            return item;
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
