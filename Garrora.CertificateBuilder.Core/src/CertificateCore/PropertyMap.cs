/*
 * Holds a certificate's values as a list of properties, where a list-valued property carries rows
 * that in turn hold properties. It provides JSON round-tripping, lookup by name, change
 * notification, disposal, schema-driven copying and bulk filling over that tree. The Certificate
 * passed to the copy and fill methods supplies the schema: top-level names are matched against its
 * schema properties, and row properties against the type named by the list's ListType. HookEvents
 * must run after the properties are loaded for OnCertificatePropertyChanged to fire, and
 * UnhookEvents reverses it over the same structure. Hooking, unhooking and disposal reach only the
 * first row level, while copy, upgrade, fill and traverse recurse to any depth.
 */
namespace Garrora.CertificateBuilder.Core.CertificateCore
{
    using global::Garrora.Data;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;

    public class PropertyMap : IDisposable
    {
        /// <summary>
        /// The handler receives the changed property, or null when the event comes from
        /// RaiseCertificatePropertyChanged.
        /// </summary>
        public delegate void OnCertificatePropertyChangedHandler(GarroraProperty property);

        /// <summary>
        /// Top-level properties only; row properties live inside list values. Entries can be null,
        /// and most loops here skip them.
        /// </summary>
        public List<GarroraProperty> PropertiesValues = new List<GarroraProperty>();

        [JsonIgnore]
        public string TempStreamingFileSet { get; set; }

        public int SchemaVersion { get; set; }

        /// <summary>
        /// Raised for changes to any property that HookEvents subscribed to.
        /// </summary>
        public event OnCertificatePropertyChangedHandler OnCertificatePropertyChanged;

        /// <summary>
        /// Traverses all properties mapped - to allow for encapsulating logic to drill down to find mapped properites
        /// </summary>
        /// <param name="nodeAction"></param>
        /// <param name="currentNode"></param>
        public void TraverseProperties(Action<GarroraProperty, Certificate> nodeAction, GarroraProperty currentNode, Certificate parentCertificate)
        {
            // Perform Node Action on current node settings...

            nodeAction(currentNode, parentCertificate);

            // The action runs on a node before its rows are visited, and it is called even when
            // currentNode is null. A null or non-list value ends the descent. For a list with rows
            // A and B, the action sees the list, then each property of A, then each property of B.
            List<GarroraListRow> rows = currentNode?.getValue() as List<GarroraListRow>;
            if (rows != null)
            {
                foreach (var row in rows)
                {
                    foreach (var childNode in row.RowProperties)
                    {
                        TraverseProperties(nodeAction, childNode, parentCertificate);
                    }
                }
            }
        }

        public PropertyMap()
        {
        }

        /// <summary>
        /// Calling this twice subscribes the handler twice, so each change would be forwarded
        /// twice. Lists nested inside rows are not hooked.
        /// </summary>
        public void HookEvents()
        {
            foreach (GarroraProperty p in this.PropertiesValues)
            {
                if (p != null)
                {
                    p.OnPropertyChanged += new GarroraPropertyChangedNotificationHandler(Property_OnPropertyChanged);
                }

                // The exact-type test means only a value whose runtime type is
                // List<GarroraListRow> is treated as rows.
                if (p != null && p.Value != null && p.Value.GetType() == typeof(List<GarroraListRow>))
                {
                    List<GarroraListRow> rows = p.getValue() as List<GarroraListRow>;
                    if (rows != null)
                    {
                        HookListProeprties(rows);
                        Console.WriteLine(rows.Count);
                    }
                }
            }
        }

        private void HookListProeprties(List<GarroraListRow> rows)
        {
            foreach (GarroraListRow r in rows)
            {
                foreach (GarroraProperty p in r.RowProperties)
                {
                    if (p != null)
                    {
                        p.OnPropertyChanged += new GarroraPropertyChangedNotificationHandler(Property_OnPropertyChanged);
                    }
                }
            }
        }

        private void UnHookListProeprties(List<GarroraListRow> rows)
        {
            foreach (GarroraListRow r in rows)
            {
                foreach (GarroraProperty p in r.RowProperties)
                {
                    if (p != null)
                    {
                        // A new delegate instance still removes the earlier subscription, because
                        // delegates compare equal when their target and method match.
                        p.OnPropertyChanged -= new GarroraPropertyChangedNotificationHandler(Property_OnPropertyChanged);
                    }
                }
            }
        }

        private void Property_OnPropertyChanged(GarroraProperty property)
        {
            OnCertificatePropertyChanged?.Invoke(property);
        }

        /// <summary>
        /// Used by the List Control for now to force a propertyChanged event when the bsList is changed for an item
        /// </summary>
        public void RaiseCertificatePropertyChanged()
        {
            // Listeners must accept a null property here.
            OnCertificatePropertyChanged?.Invoke(null);
        }

        /// <summary>
        /// Walks the same two levels as HookEvents, so every handler that HookEvents added is
        /// removed.
        /// </summary>
        public void UnhookEvents()
        {
            foreach (GarroraProperty p in this.PropertiesValues)
            {
                if (p != null)
                {
                    p.OnPropertyChanged -= new GarroraPropertyChangedNotificationHandler(Property_OnPropertyChanged);
                }

                if (p != null && p.Value != null && p.Value.GetType() == typeof(List<GarroraListRow>))
                {
                    List<GarroraListRow> rows = p.getValue() as List<GarroraListRow>;
                    if (rows != null)
                    {
                        UnHookListProeprties(rows);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for empty input. Any exception is shown in a message box and also yields
        /// null.
        /// </summary>
        public static PropertyMap DeserializePropertyMap(string json)
        {
            try
            {
                var mb = json.Length / 1024 / 1024;

                PropertyMap map = null;

                if (!string.IsNullOrEmpty(json))
                {
                    // Deserialization uses default serializer settings and reads the string
                    // through a streaming reader.
                    var serializer = new JsonSerializer();
                    using (var stringReader = new StringReader(json))
                    using (var jsonTextReader = new JsonTextReader(stringReader))
                    {
                        return serializer.Deserialize<PropertyMap>(jsonTextReader);
                    }
                }

                return map;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// The error is only written to the console and is not marked as handled, so serialization
        /// still throws and SerializeMap returns an empty string.
        /// </summary>
        private static void JsonError(object sender, Newtonsoft.Json.Serialization.ErrorEventArgs e)
        {
            Console.WriteLine(e.ToString());
        }

        /// <summary>
        /// Returns an empty string for a null map or a failed serialization. Null values are
        /// included, so properties with no value still keep their keys.
        /// </summary>
        public static string SerializeMap(PropertyMap map)
        {
            try
            {
                string save = "";
                if (map != null)
                {
                    Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings()
                    {
                        Error = JsonError,
                        NullValueHandling = Newtonsoft.Json.NullValueHandling.Include
                    };
                    save = JsonConvert.SerializeObject(map, settings);
                }

                return save;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Returns the first top-level property with this exact name, or null; properties inside
        /// list rows are not searched.
        /// </summary>
        public GarroraProperty FindProperty(string propertyName)
        {
            return this.PropertiesValues.Find(delegate (GarroraProperty o)
            {
                return o != null && o.PropertyName == propertyName;
            });
        }

        /// <summary>
        /// Also returns null when the matching property is not a GarroraDBProperty.
        /// </summary>
        public GarroraDBProperty FindDBProperty(string propertyName)
        {
            return this.PropertiesValues.Find(delegate (GarroraProperty o)
            {
                return o != null && o.PropertyName == propertyName;
            }) as GarroraDBProperty;
        }

        private void DisposeRows(List<GarroraListRow> rows)
        {
            foreach (GarroraListRow r in rows)
            {
                foreach (GarroraProperty p in r.RowProperties)
                {
                    if (p != null)
                    {
                        p.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Disposes each top-level property and then the properties in its rows. Properties in
        /// lists nested deeper than that are not reached.
        /// </summary>
        public void Dispose()
        {
            foreach (GarroraProperty p in this.PropertiesValues)
            {
                if (p != null)
                {
                    p.Dispose();
                }

                if (p != null && p.Value != null && p.Value.GetType() == typeof(List<GarroraListRow>))
                {
                    List<GarroraListRow> rows = p.getValue() as List<GarroraListRow>;
                    if (rows != null)
                    {
                        DisposeRows(rows);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the list row type name of a property from the certificate schema
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="cert"></param>
        /// <returns></returns>
        private string GetListRowTypeFromProperty(string propertyName, Certificate cert)
        {
            // Top-level schema properties are searched first.
            var baseFind = cert.GetAllSchemaProperties(false).Find(o => o.PropertyName == propertyName);

            if (baseFind != null)
            {
                return baseFind.ListType;
            }
            else
            {
                // Falls back to the properties of each certificate type and returns the ListType
                // of the first type that has the name. An empty string is returned when the name
                // is found nowhere, and callers then drop the row properties.
                foreach (var certType in cert.Types)
                {
                    if (certType.TypeProperties.Find(o => o.PropertyName == propertyName) != null)
                    {
                        return certType.TypeProperties.Find(o => o.PropertyName == propertyName).ListType;
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// The result holds only properties that had values and are known to the schema. Its events
        /// are not hooked, and SchemaVersion keeps its default of 0.
        /// </summary>
        public PropertyMap CopyMap(Certificate certRef)
        {
            PropertyMap newMap = new PropertyMap();

            foreach (var prop in this.PropertiesValues)
            {
                CopyValueToProperies(prop, certRef, ref newMap);
            }

            return newMap;
        }

        /// <summary>
        /// For a list, this builds a new list property and recurses into each row with the row
        /// type. For a plain value, it creates a fresh property from the schema entry and clones
        /// the value only when that entry is Copyable. newRow directs where a result goes: into the
        /// row being built, or into newMap when it is null.
        /// </summary>
        public void CopyValueToProperies(GarroraProperty rootProperty, Certificate certRef, ref PropertyMap newMap, bool IsList = false, string ListType = "", GarroraListRow newRow = null)
        {
            // Properties whose value is null are left out of the copy entirely.
            if (rootProperty.getValue() != null)
            {
                if (rootProperty.getValue() is List<GarroraListRow>)
                {
                    // A list property is created directly rather than from the schema, so a list
                    // is kept even when its name has no schema entry.
                    GarroraProperty newProperty = new GarroraProperty(rootProperty.PropertyName, null);

                    var rows = rootProperty.getValue() as List<GarroraListRow>;

                    // The row type is resolved once per list and passed down, so each row property
                    // is checked against that type.
                    var typeName = GetListRowTypeFromProperty(rootProperty.PropertyName, certRef);

                    var clonedRows = new List<GarroraListRow>();

                    foreach (var row in rows)
                    {
                        // Each source row yields one cloned row even if none of its properties
                        // survive. A list of 3 rows therefore copies as 3 rows.
                        GarroraListRow newClonedRow = new GarroraListRow()
                        {

                        };

                        foreach (var prop in row.RowProperties)
                        {
                            CopyValueToProperies(prop, certRef, ref newMap, true, typeName, newClonedRow);
                        }

                        clonedRows.Add(newClonedRow);
                    }

                    // Passes false where ApplyValueToProperies passes its refreshControl flag, so
                    // no control refresh is requested.
                    newProperty.setValue(clonedRows, false);

                    // Nested lists attach to the row being built, and top-level lists attach to
                    // the map.
                    if (newRow != null)
                    {
                        newRow.RowProperties.Add(newProperty);
                    }
                    else
                    {
                        newMap.PropertiesValues.Add(newProperty);
                    }


                }
                else
                {
                    if (IsList)
                    {
                        // Row properties need a row type; with an empty ListType, or a type
                        // certRef does not have, they are dropped.
                        if (!string.IsNullOrWhiteSpace(ListType))
                        {
                            // Skipped when certRef has no type named ListType.
                            var certType = certRef.Types.Find(o => o.TypeName == ListType);

                            if (newRow != null && certType != null)
                            {
                                var certProperty = certType.TypeProperties.Find(o => o.PropertyName == rootProperty.PropertyName);

                                if (certProperty != null)
                                {
                                    // The new property takes its data type and DB object type from
                                    // the schema. Non-copyable fields therefore arrive as fresh
                                    // properties with no cloned value.
                                    GarroraProperty newProperty = GarroraProperty.Create(rootProperty.PropertyName, certProperty.DataType, certProperty.DBObjectType);
                                    if (certProperty.Copyable)
                                    {
                                        GarroraProperty.CloneProperties(rootProperty, newProperty, false);
                                    }

                                    newRow.RowProperties.Add(newProperty);
                                }
                            }
                        }

                    }
                    else
                    {
                        // A top-level plain property is kept only if its name is in the schema.
                        var certProperty = certRef.GetAllSchemaProperties(false).Find(o => o.PropertyName == rootProperty.PropertyName);

                        if (certProperty != null)
                        {
                            GarroraProperty newProperty = GarroraProperty.Create(rootProperty.PropertyName, certProperty.DataType, certProperty.DBObjectType);
                            if (certProperty.Copyable)
                            {
                                GarroraProperty.CloneProperties(rootProperty, newProperty, false);
                            }

                            newMap.PropertiesValues.Add(newProperty);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scan map for any missing details that can be looked up in the database
        /// </summary>
        public void UpgradeProperyMap(Certificate certRef, Garrora.Data.TCertificateData data, Action<TCertificateData, GarroraProperty> upgradeAction)
        {
            // Every non-list property at any depth is passed to upgradeAction with data.
            foreach (var prop in this.PropertiesValues)
            {
                UpgradePropertys(prop, certRef, data, upgradeAction);
            }
        }

        /// <summary>
        /// Recurses through list rows and calls the action on each non-list property, including
        /// properties with a null value. A null upgradeAction makes the walk do nothing.
        /// </summary>
        public void UpgradePropertys(GarroraProperty rootProperty, Certificate certRef, Garrora.Data.TCertificateData data, Action<TCertificateData, GarroraProperty> upgradeAction)
        {
            if (rootProperty.getValue() is List<GarroraListRow>)
            {
                GarroraProperty newProperty = new GarroraProperty(rootProperty.PropertyName, null);

                var rows = rootProperty.getValue() as List<GarroraListRow>;

                foreach (var row in rows)
                {
                    foreach (var prop in row.RowProperties)
                    {
                        UpgradePropertys(prop, certRef, data, upgradeAction);
                    }
                }

                newProperty.setValue(rows, false);
            }
            else
            {
                if (upgradeAction != null)
                {
                    upgradeAction(data, rootProperty);
                }
            }
        }

        /// <summary>
        /// Applies a single value to one property, or to all properties when the name is empty or "*"
        /// </summary>
        /// <param name="value"></param>
        /// <param name="ProeprtyName"></param>
        /// <param name="certRef"></param>
        public void ApplyValueTo(object value,  string ProeprtyName, Certificate certRef)
        {
            // The finally block raises the change event with null even when nothing matched or an
            // exception passes through.
            try
            {
                // A blank name or "*" targets every top-level property, and each of them is walked
                // into its rows.
                if (string.IsNullOrWhiteSpace(ProeprtyName) || ProeprtyName =="*")
                {
                    foreach (var prop in PropertiesValues)
                    {
                        if (prop != null)
                        {
                            ApplyValueToProperies(prop, value, certRef);
                        }
                    }
                }
                else
                {
                    // Only the first top-level property with this exact name is filled; a row
                    // property with the same name is not targeted by itself.
                    var prop = this.PropertiesValues.Find(o => o.PropertyName == ProeprtyName);

                    if (prop != null)
                    {
                        ApplyValueToProperies(prop, value, certRef);
                    }
                }
            }
            finally
            {
                RaiseCertificatePropertyChanged();
            }
        }

        /// <summary>
        /// A null value, or one whose text is empty, counts as empty. For example, "" is empty but
        /// the number 0 is not, because its text is "0".
        /// </summary>
        private bool IsPropertyEmpty(GarroraProperty property)
        {
            if (property.getValue() == null)
            {
                return true;
            }

            if (property.getValue() != null)
            {
                if (property.getValue().ToString().Length == 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Fills only STRING or OBJECT properties that are still empty, so values already set are
        /// never overwritten. Lists are walked through every row, and each row property is checked
        /// against the row type.
        /// </summary>
        public void ApplyValueToProperies(GarroraProperty rootProperty, object value, Certificate certRef, bool IsList = false, string ListType = "")
        {
            if (rootProperty.getValue() is List<GarroraListRow>)
            {
                var rows = rootProperty.getValue() as List<GarroraListRow>;

                var typeName = GetListRowTypeFromProperty(rootProperty.PropertyName, certRef); 

                foreach (var row in rows)
                {
                    foreach (var prop in row.RowProperties)
                    {
                        if (prop != null)
                        {
                            ApplyValueToProperies(prop, value, certRef, true, typeName);
                        }
                    }
                }

            }
            else
            {
                if (IsList)
                {
                    if (!string.IsNullOrWhiteSpace(ListType))
                    {
                        var certType = certRef.Types.Find(o => o.TypeName == ListType);

                        if (certType != null)
                        {
                            var certProperty = certType.TypeProperties.Find(o => o.PropertyName == rootProperty.PropertyName);

                            // Dont overwrite values that have already been set

                            if (certProperty != null)
                            {
                                // Inside rows the control refresh is always requested.
                                if ((certProperty.DataType == "STRING" || certProperty.DataType == "OBJECT") && IsPropertyEmpty(rootProperty))
                                {
                                    rootProperty.setValue(value, true);
                                }
                            }
                        }
                    }

                }
                else
                {
                    var certProperty = certRef.GetAllSchemaProperties(false).Find(o => o.PropertyName == rootProperty.PropertyName);
                    // Refresh is requested unless the property's control is a MultiStateButton.
                    bool refreshControl = certRef.FindControl(rootProperty.PropertyName) is Garrora.CertificateBuilder.Core.Controls.MultiStateButton ? false : true;

                    if (certProperty != null)
                    {
                        if (certProperty.DataType == "STRING" || certProperty.DataType == "OBJECT")
                        {
                            if (IsPropertyEmpty(rootProperty))
                            {
                                rootProperty.setValue(value, refreshControl);
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Proof of concept stage
        /// 
        /// Problem is that it takes huge memory just to parse a single property from the json object rep of the property map object!!
        /// </summary>
        /// <param name="json"></param>
        /// <param name="property"></param>
        /// <returns></returns>
        public static GarroraProperty GetProperty_Part(string json, string property)
        {
            // Loads the whole JSON text into a JObject and then looks up a top-level key named
            // property. Returns null for blank text or a missing key; parse errors reach the
            // caller.
            if (!string.IsNullOrWhiteSpace(json))
            {
                using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
                {
                    Newtonsoft.Json.Linq.JObject jobject = Newtonsoft.Json.Linq.JObject.Load(reader);

                    var test = jobject[property];

                    if (test != null)
                    {
                        return (GarroraProperty)test.ToObject(typeof(GarroraProperty));
                    }
                }
            }

            return null;
            
        }
    }
}
