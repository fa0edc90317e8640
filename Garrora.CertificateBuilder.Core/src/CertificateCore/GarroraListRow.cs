/*
 * Holds one list row as a flat list of named GarroraProperty values and keeps it in step with a
 * CertificateType. Rows are filled from a PropertyMap's values or from a type's property
 * definitions, optionally wiring a change handler onto each property; VerifyRowProperties later
 * adds any properties the type has gained. Reads and writes go through by-name lookups over
 * RowProperties, and setPropertyChangedHnalderForRow forwards each property's change as the row's
 * PropertyChanged under that property's name. Display and ToString show the field chosen with
 * SetDisplayField.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Garrora.CertificateBuilder.Core.CertificateCore
{
    [TypeDescriptionProvider(typeof(GarroraListRowTypeDescriptionProvider))]
    public class GarroraListRow : INotifyPropertyChanged
    {
        public List<GarroraProperty> RowProperties { get; private set; } = new List<GarroraProperty>();
        /// <summary>
        /// Returns the names of the properties it added. The add pass runs only when the counts
        /// differ or some type property is missing. For example, a type with A, B, C and a row with
        /// A, B adds C with an empty value and returns [C]. Row properties absent from the type are
        /// never removed.
        /// </summary>
        public List<string> VerifyRowProperties(CertificateType type)
        {
            List<string> modified = new List<string>();
            if (type.TypeProperties.Count != this.RowProperties.Count || !type.IsRowVerified(this))
            {
                foreach (CertificateProperty cp in type.TypeProperties)
                {
                    //see if exists
                    if (RowProperties.Find(o => { return o.PropertyName == cp.PropertyName; }) == null)
                    {
                        System.Console.WriteLine($"Property Upgrade (added):" + cp.PropertyName);
                        RowProperties.Add(GarroraProperty.Create(cp.PropertyName, cp.DataType, ""));
                        modified.Add(cp.PropertyName);
                    }
                    else //CLVER3-1941
                    {
                        GarroraProperty tempDBProp = RowProperties.Find(o => { return o != null && o.PropertyName == cp.PropertyName; });
                        if (tempDBProp != null && tempDBProp is GarroraDBProperty)
                        {
                            ((GarroraDBProperty)tempDBProp).GarroraClassType = cp.DBObjectType;
                        }
                    }
                }
            }

            //CLVER3-1941 need to set the garrora class types for the db properties
            foreach (CertificateProperty cp in type.TypeProperties)
            {
                //Get the certain garrora db property and set it's garroraClassType based on the properties in the certificate properties
                GarroraProperty tempDBProp = RowProperties.Find(o => { return o != null && o.PropertyName == cp.PropertyName; });
                // This pass runs on every call, even when nothing was added, so each existing
                // GarroraDBProperty takes the DBObjectType of its matching type property.
                if (tempDBProp != null && tempDBProp is GarroraDBProperty)
                {
                    ((GarroraDBProperty)tempDBProp).GarroraClassType = cp.DBObjectType;
                }
            }

            return modified;
        }

        /// <summary>
        /// Sets value, raising change, on each row property whose type definition's DataType is
        /// listed in ApplyToTypes; row properties with no definition in Type are skipped.
        /// </summary>
        public void ApplyValueToRowProperties(object value, CertificateType Type, string[] ApplyToTypes)
        {
            foreach (GarroraProperty cp in RowProperties)
            {
                CertificateProperty typeprop = Type.TypeProperties.Find(o => o.PropertyName == cp.PropertyName);
                if (typeprop != null && ApplyToTypes.Contains(typeprop.DataType))
                {
                    cp.setValue(value, true);
                }
            }

        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        [JsonIgnore]
        public string Display
        {
            // Null when SetDisplayField was never called or when the named property is missing.
            get { return GetPropertyValue(_DisplayPropertyName)?.ToString(); }
        }

        [JsonIgnore]
        public int? Group
        {
            // Parses the Group value as text, so 3 or "3" give 3, while "x", null or a missing
            // property give null.
            get
            {
                object objectvalue = GetPropertyValue("Group");
                if (objectvalue != null)
                {
                    if (int.TryParse(objectvalue.ToString(), out int grp))
                    {
                        return grp;
                    }
                }
                return null;
            }
            set
            {
                // Does nothing if the row has no Group property.
                GarroraProperty cp = GetProperty("Group");
                cp?.setValue(value, true);
            }
        }
        [JsonIgnore]
        public bool IsParentGroup { get; set; }


        private string _DisplayPropertyName;
        public void SetDisplayField(string propertyname)
        {
            _DisplayPropertyName = propertyname;
        }

        /// <summary>
        /// Copies only the name and value into plain GarroraProperty objects, appending to any
        /// existing properties rather than replacing them.
        /// </summary>
        public void BuildRowFromParent(PropertyMap pm, GarroraPropertyChangedNotificationHandler propertyChangedHandler = null)
        {
            foreach (GarroraProperty item in pm.PropertiesValues)
            {
                GarroraProperty cp = new GarroraProperty(item.PropertyName, item.Value);
                if (propertyChangedHandler != null)
                {
                    cp.OnPropertyChanged += propertyChangedHandler;
                }
                RowProperties.Add(cp);
            }
        }

        /// <summary>
        /// Builds each property through GarroraProperty.Create from the definition's name, data
        /// type and DB object type. It also appends, so a second call duplicates names and the
        /// by-name lookups then find only the first match.
        /// </summary>
        public void BuildRowFromParent(CertificateType ct, GarroraPropertyChangedNotificationHandler propertyChangedHandler = null)
        {
            foreach (CertificateProperty item in ct.TypeProperties)
            {

                GarroraProperty cp = GarroraProperty.Create(item.PropertyName, item.DataType, item.DBObjectType);
                if (propertyChangedHandler != null)
                {
                    cp.OnPropertyChanged += propertyChangedHandler;
                }
                RowProperties.Add(cp);
            }
        }

        /// <summary>
        /// Each call subscribes again, so calling it twice raises PropertyChanged twice per change;
        /// properties added after the call are not wired.
        /// </summary>
        public void setPropertyChangedHnalderForRow()
        {
            foreach (GarroraProperty cp in RowProperties)
            {
                cp.OnPropertyChanged += Cp_OnPropertyChanged;
            }
        }

        private void Cp_OnPropertyChanged(GarroraProperty property)
        {
            RaisePropertyChanged(property.PropertyName);
        }

        public GarroraProperty GetProperty(string property)
        {
            var temp = RowProperties.Find(o => o.PropertyName == property);
            if (temp != null)
            {
                return temp;
            }
            return null;
        }

        public object GetPropertyValue(string property)
        {
            var temp = RowProperties.Find(o => { return (o != null && o.PropertyName == property); });
            if (temp != null)
            {
                return temp.getValue();
            }
            return null;
        }
        /// <summary>
        /// Convert.ChangeType converts the stored value, for example "5" to 5 for int. A missing
        /// property gives default(T), so a stored 0 cannot be told apart from an absent property.
        /// </summary>
        public T GetPropertyValue<T>(string property) where T : struct
        {
            var temp = RowProperties.Find(o => o.PropertyName == property);
            if (temp != null)
            {
                return (T)Convert.ChangeType(temp.getValue(), typeof(T));
            }
            return default(T);
        }

        /// <summary>
        /// A missing property is ignored without notice; disableRaiseChange is inverted into
        /// setValue's raise flag.
        /// </summary>
        public void SetPropertyValue(string property, object value, bool disableRaiseChange = false)
        {
            var temp = RowProperties.Find(o => o.PropertyName == property);
            if (temp != null)
            {
                temp.setValue(value, !disableRaiseChange);
            }
        }

        public bool HasProperty(string name)
        {
            var temp = RowProperties.Find(o => o.PropertyName == name);
            if (temp != null)
            {
                return true;
            }
            return false;
        }

        public override string ToString()
        {
            if (!string.IsNullOrEmpty(Display))
            {
                return Display;
            }

            // Falls back to the property count, for example "5", when the display field is unset
            // or its value is empty.
            return RowProperties.Count.ToString();
        }
    }

}
