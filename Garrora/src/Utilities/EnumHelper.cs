/*
 * Converts enum values to and from strings using each member's Description attribute, falling back
 * to the member name when a member has none.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace Garrora.Utilities
{
  /// <summary>
  /// Converter that can be applied to any Enum to have the Description attributes automatically set to the ToString value
  /// For example: [TypeConverter(typeof(EnumTypeConverter))] public enum MyEnum {[Description("Piano")] Instrument}
  /// </summary>
  public class EnumTypeConverter: EnumConverter
  {
    readonly Type _enumType;

    public EnumTypeConverter(Type type)
      : base(type)
    {
    _enumType = type;
    }

    public override bool CanConvertTo(ITypeDescriptorContext context, Type destType)
    {
      return destType == typeof(string);
    }

    public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destType)
    {

      // Finds the member name for value, reads that field's Description, and returns the name when
      // the field has no attribute.
      var descriptionAttribute = (DescriptionAttribute)Attribute.GetCustomAttribute(_enumType.GetField(Enum.GetName(_enumType, value)), typeof(DescriptionAttribute));

      if(descriptionAttribute == null)
        return value.ToString();

      else
        return descriptionAttribute.Description;
    }

    public override bool CanConvertFrom(ITypeDescriptorContext context, Type srcType)
    {
      return srcType == typeof(string);
    }

    public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
    {
      // Returns the first member whose Description equals the text exactly. Text that matches no
      // description is parsed as a member name, which throws if it is not one.
      foreach(var fields in _enumType.GetFields()
        .Select(fields => new { fields, descriptionAttribute = (DescriptionAttribute)Attribute.GetCustomAttribute(fields, typeof(DescriptionAttribute)) })
        .Where(a => a.descriptionAttribute != null && (string)value == a.descriptionAttribute.Description)
        .Select(a => a.fields))
      {
        return Enum.Parse(_enumType, fields.Name);
      }

      return Enum.Parse(_enumType, value.ToString());
    }
  }
}
