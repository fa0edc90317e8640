/*
 * Reads and writes CalculatorBase values as JSON. On reading it loads the object; if the "Type"
 * field names MaxZSCalculator, the JSON is deserialized as that class, and otherwise as the
 * requested type. Both paths use a resolver that attaches no converter to concrete calculator
 * types, so the nested call does not come back here. On writing it emits each readable, non-null
 * public property that is not marked JsonIgnore.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Garrora.CertificateBuilder.Core.Calculation;
using Garrora.CertificateBuilder.Core.Calculation.Calculators;

namespace Garrora.CertificateBuilder.Core.Serialisation
{
    internal class CalculatorConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(CalculatorBase);
        }

        static JsonSerializerSettings SpecifiedSubclassConversion = new JsonSerializerSettings() { ContractResolver = new CalculatorConcreteClassConverter() };

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jObject = JObject.Load(reader);
            if (jObject.GetValue("Type") != null)
            {
                String value = jObject["Type"].Value<string>();

                if (value != null)
                {
                    // If Type.GetType cannot resolve the name it returns null, which fails the
                    // check below and falls through to the requested type.
                    Type type = Type.GetType(value);
                    if (type == typeof(MaxZSCalculator))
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
                        // Null properties are left out entirely, so on reading they keep whatever
                        // value the deserialized class starts with.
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
