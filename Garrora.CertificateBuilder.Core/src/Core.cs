/*
 * Defines the data types that describe certificate properties. These are colour entries stored as
 * HTML colour strings, the selectable property data-type codes with display labels, per-property
 * defaults with their database field mappings, and an application version constant.
 * CertificateProperty turns its DataType code into a typed default value, and shows ListType only
 * for lists. ColourValues keeps its string as the serialized state, and Colour is a computed view
 * that XML and JSON skip.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Xml.Serialization;
using Garrora.CertificateBuilder.Core.CertificateCore;

namespace Garrora.CertificateBuilder.Core
{
    public class ColourValues: ICloneable
    {
        public string Name { get; set; }

        public string ColourValue { get; set; }

        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public Color Colour
        {
            // Colour is rebuilt from ColourValue on each read; a blank or whitespace string gives
            // Transparent rather than being passed to FromHtml, while "#FF0000" gives red.
            get
            {
                if (!String.IsNullOrWhiteSpace(ColourValue))
                {
                    return  ColorTranslator.FromHtml(ColourValue);
                }
                else
                {
                    return Color.Transparent;
                }
            }
            set
            {
               // Only ColourValue is stored; ToHtml gives a name for known colours, so Color.Red
               // becomes "Red", which FromHtml reads back.
               ColourValue = ColorTranslator.ToHtml(value);
            }
        }

        public object Clone()
        {
            // MemberwiseClone makes a shallow copy; both members are immutable strings, so the
            // clone shares no state that can change.
            return this.MemberwiseClone();
        }
    }

    public class PropertyType
    {
        public string Name { get; set; }
        public string Value { get; set; }

        public PropertyType(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }


    [TypeConverter(typeof(ExpandableObjectConverter))]
    [Newtonsoft.Json.JsonObject]
    public class CertificateProperty
    {
        public string PropertyName { get; set; }

        [TypeConverter(typeof(FormatStringConverter))]
        public string DataType { get; set; }

        public string DBObjectType { get; set; }

        public bool Hidden { get; set; }

        private string _ListType;
        public string ListType
        {
            // The stored value survives a change of DataType and is only hidden while DataType is
            // not "LIST", so switching back to "LIST" shows the earlier value again.
            get
            {
                if (DataType == "LIST")
                    return _ListType;
                return "";
            }
            set
            {
                _ListType = value;
            }
        }

        public bool IsListOrTypeBound { get; set; }

        public string BindingParentProperty { get; set; }

        public bool Nullable { get; set; }

        public override string ToString()
        {
            return PropertyName;
        }

        /// <summary>
        /// DataType must be non-null because Equals is called on it; matching is exact and
        /// case-sensitive, so "OBJECT", "AUTONUMBER", "list" or an empty code all fall through to
        /// null.
        /// </summary>
        public object getDefaultValue()
        {
            if (DataType.Equals("STRING"))
                return "";
            else if (DataType.Equals("INTEGER"))
                return 0;
            else if (DataType.Equals("FLOAT"))
                return 0.0f;
            else if (DataType.Equals("BOOLEAN"))
                return false;
            else if (DataType.Equals("DATETIME"))
                return new DateTime();
            else if (DataType.Equals("TIME"))
                return new DateTime() ;
            else if (DataType.Equals("LIST"))
                return new List<GarroraListRow>();
            else if (DataType.Equals("DECIMAL"))
                return 0.0f;
            return null;
        }

        public bool Copyable { get; set; } = true;

        /// <summary>
        /// Each entry pairs a display label with a DataType code; the leading empty pair gives a
        /// blank choice.
        /// </summary>
        public static List<PropertyType> PROPERTY_TYPES = new List<PropertyType>()
        {
            new PropertyType("","") ,
            new PropertyType("Text","STRING"),
            new PropertyType("Whole number","INTEGER"),
            new PropertyType("Decimal number","DECIMAL"),
            new PropertyType("True/False","BOOLEAN"),
            new PropertyType("Date Time","DATETIME"),
            new PropertyType("Time","TIME"),
            new PropertyType("Object","OBJECT"),
            new PropertyType("List","LIST")
        };

        /// <summary>
        /// AUTONUMBER is kept out of PROPERTY_TYPES and has no branch in getDefaultValue.
        /// </summary>
        public static List<PropertyType> EXT_PROPERTY_TYPES = new List<PropertyType>()
        {
            new PropertyType("Auto Number","AUTONUMBER")
        };
    }

    public  class CertificatePropertyDefault
    {
        public string PropertyName { get; set; }
        public string Value { get; set; }
        public eType DefaulType { get; set; }

        public enum eType
        {
            Simple = 0,
            OwnerCompany = 1,
            Engineer = 2,
            // the names the WelviMex certificate services read the same defaults under
            CompanyProperty = OwnerCompany,
            /// <summary>
            /// The aliases share the values 1 and 2, so they compare equal to OwnerCompany and
            /// Engineer, and turning 1 back into a name may give either name.
            /// </summary>
            User = Engineer
        }
    }

    public class CertificatePropertyDefault_DB
    {
        public string PropertyName { get; set; }
        /// <summary>
        /// Pairs a property name with the database field its value is read from.
        /// </summary>
        public string DatabaseField { get; set; }
    }


    public class CertificateApplicationVersion
    {
        public class ApplicationInfo
        {
            public const string ApplicationVersion = "1.0.58.2";
        }
    }

}
