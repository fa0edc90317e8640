/*
 * Turns the JSON for one certificate property into a GarroraProperty or a GarroraDBProperty, and
 * back again. On reading it loads the object, picks the form and builds the property through its
 * constructors; for a plain property, the CLR type of the value follows the JSON token type.
 * Failures are absorbed, not thrown: a failure while reading the plain value yields null, and any
 * other failure yields a placeholder property. On writing it reflects over the public properties,
 * replaces the "PropertyType" value with one of two marker strings, and writes other null
 * properties as empty strings.
 */
using System;
using System.Linq;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Garrora.CertificateBuilder.Core.CertificateCore;

namespace Garrora.CertificateBuilder.Core.Serialisation
{
    /// <summary>
    /// Reads and writes GarroraProperty, choosing the plain or DB form from "PropertyType", which
    /// defaults to the plain form when absent.
    /// </summary>
    internal class CertificatePropertiesConverter : JsonConverter
    {
        static JsonSerializerSettings SpecifiedSubclassConversion = new JsonSerializerSettings() { ContractResolver = new GarroraRowSpecifiedConcreteClassConverter() };

        /// <summary>
        /// Used by the array branch below, so that each GarroraListRow is read without its own
        /// converter.
        /// </summary>
        static JsonSerializerSettings ListRowclassConversion = new JsonSerializerSettings() { ContractResolver = new GarroraListRowSpecifiedConcreteClassConverter() };

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            try
            {
                JObject jObject = JObject.Load(reader);

                // An empty object such as {} gives null, not a property.
                if (jObject == null || jObject.HasValues == false)
                {
                    return null;
                }

                string prop = "GarroraProperty";

                if (jObject.GetValue("PropertyType") != null)
                {
                    prop = jObject["PropertyType"].Value<string>();
                }

                // Both forms need "PropertyName"; if it is missing, the read fails into the outer
                // catch.
                string PropertyName = jObject["PropertyName"].Value<string>();


                // The DB form needs "GarroraClassType", "GarroraID" and "Value"; if one is
                // missing it fails into the outer catch.
                if (prop == "GarroraDBProperty")
                {
                    string Type = jObject["GarroraClassType"].Value<string>();
                    int id = jObject["GarroraID"].Value<int>();

                    // Value<object> returns the token itself, so only a primitive JValue supplies
                    // a raw value; an array or object value leaves v null.
                    var valueObj = jObject["Value"].Value<object>();
                    object v = null;
                    if (valueObj is JValue)
                    {
                        v = ((JValue)valueObj).Value;
                    }
                    return new GarroraDBProperty(PropertyName, v, id, Type);
                }
                else
                {
                    GarroraProperty p = null;
                    try
                    {
                        // If there is no "Value" field, p stays null and the method returns null.
                        if (jObject.GetValue("Value") != null)
                        {
                            // Token types map to CLR types: an array becomes a list of
                            // GarroraListRow, Boolean becomes bool, Date becomes DateTime, Float
                            // becomes float, Integer becomes int, and String or any other type
                            // becomes string. For example, {"Value": 2.5} gives the float 2.5f.
                            if (jObject.GetValue("Value").Type == JTokenType.Array)
                            {

                                // The array is turned back into JSON text and deserialized as
                                // GarroraListRow[] with the list-row settings; an empty array
                                // gives an empty list.
                                var s = jObject["Value"].Value<JArray>().ToString();
                                if (s != null)
                                {
                                    GarroraListRow[] cls = (GarroraListRow[])JsonConvert.DeserializeObject(s, typeof(GarroraListRow[]), ListRowclassConversion);
                                    p = new GarroraProperty(PropertyName, cls.ToList());
                                }
                            }
                            else if (jObject.GetValue("Value").Type == JTokenType.Boolean)
                            {
                                p = new GarroraProperty(PropertyName, jObject.GetValue("Value").Value<bool>());
                            }
                            else if (jObject.GetValue("Value").Type == JTokenType.Date)
                            {
                                p = new GarroraProperty(PropertyName, jObject.GetValue("Value").Value<DateTime>());
                            }
                            else if (jObject.GetValue("Value").Type == JTokenType.Float)
                            {
                                // Numbers with a fraction are narrowed to float, so 0.1 is stored
                                // as the nearest float, not as the exact double.
                                p = new GarroraProperty(PropertyName, jObject.GetValue("Value").Value<float>());
                            }
                            else if (jObject.GetValue("Value").Type == JTokenType.Integer)
                            {
                                // Whole numbers are read as int; a number outside the int range,
                                // such as 3000000000, throws, is caught below, and leaves p null.
                                p = new GarroraProperty(PropertyName, jObject.GetValue("Value").Value<int>());
                            }
                            else if (jObject.GetValue("Value").Type == JTokenType.String)
                            {
                                p = new GarroraProperty(PropertyName, jObject.GetValue("Value").Value<string>());
                            }
                            else
                            {
                                p = new GarroraProperty(PropertyName, jObject.GetValue("Value").Value<string>());
                            }
                            // Stores the loaded value as OriginalValue, so the two start out equal
                            // after reading.
                            p.OriginalValue = p.Value;
                        }
                    }
                    catch (Exception e)
                    {
                        // The failure is only written to the console, and the method then returns
                        // whatever p holds, which may be null.
                        Console.WriteLine(e.ToString());
                    }
                    return p;
                }
            }
            catch (Exception e)
            {
                // Any other failure, such as a missing "PropertyName" or a missing DB field,
                // returns a placeholder GarroraProperty that has only its PropertyName set.
                return new GarroraProperty() { PropertyName = "EXCPETION" };
            }
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(GarroraProperty);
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
                            // The stored type is reduced to one of the two markers that ReadJson
                            // recognizes, so only the plain or DB distinction survives a round
                            // trip.
                            if (prop.Name == "PropertyType")
                            {
                                // Contains is used so that any type name holding
                                // "GarroraDBProperty" maps to the DB marker.
                                if (propVal.ToString().Contains("GarroraDBProperty"))
                                {
                                    jo.Add(prop.Name, JToken.FromObject("GarroraDBProperty"));
                                }
                                else
                                {
                                    jo.Add(prop.Name, JToken.FromObject("GarroraProperty"));
                                }                              
                            }
                            else
                            {
                                jo.Add(prop.Name, JToken.FromObject(propVal, serializer));
                            }
                        }
                        else
                        {
                            if (prop.Name == "PropertyType")
                            {
                                if (propVal.ToString().Contains("GarroraDBProperty"))
                                {
                                    jo.Add(prop.Name, JToken.FromObject("GarroraDBProperty"));
                                }
                                else
                                {
                                    jo.Add(prop.Name, JToken.FromObject("GarroraProperty"));
                                }
                            }
                            else
                            {
                                // Unlike in the other converters here, null properties are written
                                // as empty strings instead of being left out; a null PropertyName,
                                // for example, is written as "".
                                jo.Add(prop.Name, "");
                            }
                        }
                    }
                }
            }
            jo.WriteTo(writer);
        }
    }
}
