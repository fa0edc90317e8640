/*
 * Limits a property to the listed database types, which the base copies into DatabaseTypes. With
 * no arguments, params yields an empty array, so the list is empty, not null.
 */
using System;

namespace Garrora.Data.X
{
  [AttributeUsage(AttributeTargets.Property)]
  public class XLimitDatabaseTypes : XAttribute
  {
    public XLimitDatabaseTypes(params Core.eDatabaseType[] permittedDatabaseTypes) :
      base("",
        null,
        XAttribute.eXAttributeType.LimitDatabaseTypes,
        "",
        null,
        "",
        permittedDatabaseTypes)
    {
    }
  }
}
