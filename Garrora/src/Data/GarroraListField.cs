using System;

namespace Garrora
{
    /// <summary>
    /// Describes how a property shows as a column of a list: its heading, the property it reads,
    /// whether it shows, its position, width, sort order and the version it came in.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class GarroraListField : Attribute
    {
        public string Heading { get; private set; }
        public string PropertyName { get; private set; }
        public bool Visible { get; private set; }
        public int Position { get; private set; }
        public int Width { get; private set; }
        public int SortOrder { get; private set; }
        public string Version { get; private set; }

        public GarroraListField(string heading, string propertyName, bool visible, int position, int width, int sortOrder, string version)
        {
            Heading = heading;
            PropertyName = propertyName;
            Visible = visible;
            Position = position;
            Width = width;
            SortOrder = sortOrder;
            Version = version;
        }
    }
}

namespace Garrora
{
    /// <summary>Marks a class as the record class of a database table.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class GarroraDatabaseObject : Attribute
    {
    }
}
