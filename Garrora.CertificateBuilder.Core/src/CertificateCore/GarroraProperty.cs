using Garrora.CertificateBuilder.Core.Serialisation;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Garrora.CertificateBuilder.Core.CertificateCore
{
    public delegate void GarroraPropertyChangedNotificationHandler(GarroraProperty property);

    /// <summary>
    /// One filled-in value of a certificate: a name and a value, with the value it was loaded with.
    /// Written and read by CertificatePropertiesConverter.
    /// </summary>
    [JsonConverter(typeof(CertificatePropertiesConverter))]
    public class GarroraProperty : IDisposable
    {
        public event GarroraPropertyChangedNotificationHandler OnPropertyChanged;

        public string PropertyName { get; set; }

        public object Value { get; set; }

        [JsonIgnore]
        public object OriginalValue { get; set; }

        /// <summary>
        /// The class name; the converter writes it as the marker that picks the form on reading.
        /// </summary>
        public string PropertyType
        {
            get { return this.GetType().Name; }
        }

        public GarroraProperty()
        {
        }

        public GarroraProperty(string name, object value)
        {
            PropertyName = name;
            Value = value;
            OriginalValue = value;
        }

        public object getValue()
        {
            return Value;
        }

        /// <summary>
        /// Sets the value; raiseChange tells the listeners (and so the bound controls) of it.
        /// </summary>
        public void setValue(object value, bool raiseChange = true)
        {
            Value = value;
            if (raiseChange)
            {
                OnPropertyChanged?.Invoke(this);
            }
        }

        public bool isEmpty()
        {
            return Value == null || Value.ToString().Length == 0;
        }

        public void RevertToOriginalValue(bool raiseChange = true)
        {
            setValue(OriginalValue, raiseChange);
        }

        /// <summary>
        /// Tells the listeners that the value changed in place (a list row added or edited).
        /// </summary>
        public void RaisePropertyChanged()
        {
            OnPropertyChanged?.Invoke(this);
        }

        public void Dispose()
        {
            OnPropertyChanged = null;
        }

        public override string ToString()
        {
            return Value?.ToString() ?? "";
        }

        /// <summary>
        /// An empty property of a schema data type: OBJECT gives a database property of the class
        /// named by dbType, every other type a plain property holding that type's default.
        /// </summary>
        public static GarroraProperty Create(string name, string dataType, string dbType)
        {
            if (dataType == "OBJECT")
            {
                return new GarroraDBProperty(name, null, 0, dbType);
            }

            object value = null;
            switch (dataType)
            {
                case "STRING": value = ""; break;
                case "INTEGER": value = 0; break;
                case "FLOAT":
                case "DECIMAL": value = 0.0f; break;
                case "BOOLEAN": value = false; break;
                case "LIST": value = new List<GarroraListRow>(); break;
            }
            return new GarroraProperty(name, value);
        }

        /// <summary>
        /// Copies the value of source onto dest, with the record link of a database property.
        /// </summary>
        public static void CloneProperties(GarroraProperty source, GarroraProperty dest, bool raiseChange)
        {
            dest.setValue(source.getValue(), raiseChange);
            dest.OriginalValue = source.OriginalValue;
            GarroraDBProperty sdb = source as GarroraDBProperty;
            GarroraDBProperty ddb = dest as GarroraDBProperty;
            if (sdb != null && ddb != null)
            {
                ddb.GarroraID = sdb.GarroraID;
                ddb.GarroraClassType = sdb.GarroraClassType;
            }
        }

        /// <summary>
        /// The schema data type name of a CLR type, e.g. typeof(bool) gives "BOOLEAN".
        /// </summary>
        public static string TypeToStringType(Type type)
        {
            if (type == typeof(bool)) return "BOOLEAN";
            if (type == typeof(int) || type == typeof(long) || type == typeof(short)) return "INTEGER";
            if (type == typeof(float) || type == typeof(double)) return "FLOAT";
            if (type == typeof(decimal)) return "DECIMAL";
            if (type == typeof(DateTime)) return "DATETIME";
            if (type == typeof(TimeSpan)) return "TIME";
            return "STRING";
        }
    }

    /// <summary>
    /// A value that is a database record: GarroraID is its id and GarroraClassType the name of its
    /// T* class; Value holds the text shown for it.
    /// </summary>
    [JsonConverter(typeof(CertificatePropertiesConverter))]
    public class GarroraDBProperty : GarroraProperty
    {
        public int GarroraID { get; set; }

        public string GarroraClassType { get; set; }

        public GarroraDBProperty()
        {
        }

        public GarroraDBProperty(string name, object value, int id, string type) : base(name, value)
        {
            GarroraID = id;
            GarroraClassType = type;
        }
    }
}
