using System;

namespace Garrora
{
    /// <summary>
    /// Describes a text field of a database class: its heading, the property it reads, whether it
    /// shows, its default value, width and sort order.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class GarroraText : Attribute
    {
        public string Heading { get; private set; }
        public string PropertyName { get; private set; }
        public bool Visible { get; private set; }
        public string DefaultValue { get; private set; }
        public int Width { get; private set; }
        public int SortOrder { get; private set; }

        public GarroraText(string heading, string propertyName, bool visible, string defaultValue, int width, int sortOrder)
        {
            Heading = heading;
            PropertyName = propertyName;
            Visible = visible;
            DefaultValue = defaultValue;
            Width = width;
            SortOrder = sortOrder;
        }
    }

    /// <summary>
    /// Describes a yes/no field of a database class: its heading, the property it reads, whether it
    /// shows, its default value and the version it came in.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class GarroraBoolean : Attribute
    {
        public string Heading { get; private set; }
        public string PropertyName { get; private set; }
        public bool Visible { get; private set; }
        public bool DefaultValue { get; private set; }
        public string Version { get; private set; }

        public GarroraBoolean(string heading, string propertyName, bool visible, bool defaultValue, string version)
        {
            Heading = heading;
            PropertyName = propertyName;
            Visible = visible;
            DefaultValue = defaultValue;
            Version = version;
        }
    }
}
