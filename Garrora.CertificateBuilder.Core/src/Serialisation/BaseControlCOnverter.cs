/*
 * Reads and writes BaseControl values as JSON, rebuilding the concrete control named by the
 * "ControlType" field. On reading it loads the object, resolves that name with Type.GetType, and
 * deserializes the same JSON again as the concrete type. That second pass uses settings whose
 * resolver attaches no converter to concrete BaseControl types, so the nested call does not come
 * back here. On writing it emits each readable, non-null public property that is not marked
 * JsonIgnore.
 */
using System;
using System.Linq;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Garrora.CertificateBuilder.Core.Controls;
using Garrora.CertificateBuilder.Core.CertificateCore;


namespace Garrora.CertificateBuilder.Core.Serialisation
{
    internal class BaseControlCOnverter : JsonConverter
    {
        static JsonSerializerSettings SpecifiedSubclassConversion = new JsonSerializerSettings() { ContractResolver = new BaseSpecifiedConcreteClassConverter() };

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jObject = JObject.Load(reader);

            String value = jObject["ControlType"].Value<string>();

            if (value != null)
            {
                
                Type type = Type.GetType(value);
                // If the first "Values" entry of a dropdown is a string, the result is a fresh
                // control with only LocationX and LocationY copied from the JSON, and every other
                // member keeps its default. Any other dropdown is read in full, like every other
                // control.
                if (type == typeof(PredefiedDropdownControl))
                {
                    JToken values = jObject.GetValue("Values");
                    if (values.HasValues)
                    {
                        if (values.First != null && values.First.Type == JTokenType.String)
                        {
                            return new PredefiedDropdownControl() { LocationX = jObject["LocationX"].Value<int>(), LocationY = jObject["LocationY"].Value<int>() };
                        }
                        return JsonConvert.DeserializeObject(jObject.ToString(), type, SpecifiedSubclassConversion);
                    }
                    return JsonConvert.DeserializeObject(jObject.ToString(), type, SpecifiedSubclassConversion);
                }
                else if (type != null && typeof(BaseControl).IsAssignableFrom(type))
                {
                    return JsonConvert.DeserializeObject(jObject.ToString(), type, SpecifiedSubclassConversion);
                }
            }

            // Reached when "ControlType" is null, names a type that cannot be resolved, or names a
            // type that is not a BaseControl.
            throw new Exception("Type not found");
        }

        public override bool CanConvert(Type objectType)
        {
            // Only members declared exactly as BaseControl use this converter; a member typed as a
            // concrete control does not.
            return objectType == typeof(BaseControl);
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
