/*
 * Describes one field of a remote view and reads its value from any model by property name.
 * AsObject finds the property through TypeDescriptor, and AsString turns that value into display
 * text. FieldDefinitionRequest is a separate shape carrying an item identifier, a view type and a
 * user id.
 */
using Garrora.Data;
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Globalization;

namespace Garrora.Remote
{
    public class FieldDefinition
    {
        public string Title { get; set; }
        public string Property { get; set; } //Uses TypeDescriptor
        public bool Visible { get; set; }
        public bool HeaderVisible { get; set; } = true;
        public string Section { get; set; }
        public string FormatString { get; set; }
        public RemoteFieldListDefinitionAttribute ViewAttribute { get; set; }
        public int? DisplayOrder { get; set; }

        #region Methods

        public object AsObject(object model)
        {
            if (model != null)
            {
                // Find with ignoreCase true matches Property in any letter case. A null model, or
                // a name with no matching property, gives null.
                PropertyDescriptor descriptor = TypeDescriptor.GetProperties(model).Find(Property, true);
                if (descriptor != null)
                {
                    return descriptor.GetValue(model);
                }
            }
            return null;
        }

        public string AsString(object model)
        {
            object o = AsObject(model);

            if (o != null)
            {
                // The test is by exact type, so only DateTime and decimal values use FormatString
                // with the current culture. A null FormatString gives their default format, and
                // every other type uses plain ToString.
                if (o.GetType() == typeof(DateTime))
                {
                    return Convert.ToDateTime(o).ToString(FormatString, CultureInfo.CurrentCulture);
                }
                else if (o.GetType() == typeof(decimal))
                {
                    return ((decimal)o).ToString(FormatString, CultureInfo.CurrentCulture);
                }
                else
                {
                    return o.ToString();
                }
            }

            return "";
        }

        #endregion Methods
    }

    public class FieldDefinitionRequest
    {
        public string ItemID { get; set; }
        public string ViewType { get; set; }
        public int UserId { get; set; }
    }
}
