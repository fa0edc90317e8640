using System;
using System.ComponentModel;
using System.Linq;

namespace WelviMex.Helpers
{
    /// <summary>
    /// Only neede to remove it due to WCF 
    /// Recomended that when using WCF that it is best to create 'lightweight' data model specifice for the WCF communication
    /// and when repetative opperations this is not a problem when calling them from within the same application or 'within a network'
    /// </summary>
    public class UnbaseifyHelper
    {
        /// <summary>
        /// Creates a new T and copies each property whose name matches one on U, ignoring case. T
        /// properties with no match keep their defaults.
        /// </summary>
        public static T UnBaseify<T, U>(U TItem) where T : new()
        {
            T obj = new T();

            PropertyDescriptorCollection props = TypeDescriptor.GetProperties(typeof(T));
            PropertyDescriptorCollection props2 = TypeDescriptor.GetProperties(typeof(U));
            foreach (PropertyDescriptor p in props)
            {
                PropertyDescriptor prop = props2.Find(p.Name, true);
                if (prop != null)
                {
                    if (p.PropertyType == typeof(string))
                    {
                        object htmlObject = prop.GetValue(TItem);

                        HTMLSanitize htmlSanitize = p.Attributes.OfType<HTMLSanitize>().FirstOrDefault();

                        // Strings are de-sanitized unless the T property has HTMLSanitize(false);
                        // no attribute means de-sanitize.
                        bool sanitize = htmlSanitize == null || htmlSanitize.Sanitize;

                        // A null source string leaves the target property at its default.
                        if (htmlObject != null)
                        {
                            if (sanitize)
                                p.SetValue(obj, htmlObject.ToString().DeSantizeForHTML());
                            else
                                p.SetValue(obj, htmlObject.ToString());
                        }
                    }
                    else if (p.PropertyType != prop.PropertyType)
                    {
                        // When the types differ, the value is copied as its ToString text. A null
                        // source value throws here, and the target must accept a string.
                        p.SetValue(obj, prop.GetValue(TItem).ToString());
                    }
                    else
                    {
                        p.SetValue(obj, prop.GetValue(TItem));
                    }
                }
            }
            return obj;
        }

        /// <summary>
        /// Marks a T string property for UnBaseify. The parameterless form means de-sanitize.
        /// </summary>
        public class HTMLSanitize : Attribute
        {
            public bool Sanitize { get; private set; }
            public HTMLSanitize()
            {
                Sanitize = true;
            }

            public HTMLSanitize(bool sanitize)
            {
                Sanitize = sanitize;
            }
        }

    }
}
