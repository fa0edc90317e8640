/*
 * Marks a list property as precached. It stores the given ID property name as
 * PrecachedIDPropertyName, plus an optional foreign table name that defaults to empty.
 */
using System;

namespace Garrora.Data.X
{
  [AttributeUsage(AttributeTargets.Property)]
  public class XPrecachedListProperty : XAttribute
  {
    public XPrecachedListProperty(string IDProperty, string foreignTable = "") : 
      base("", 
        null, 
        XAttribute.eXAttributeType.PrecachedList, 
        "", 
        null, 
        IDProperty, 
        null,
        eXPrecachedSpecialType.NONE,
        foreignTable)
    {
    }
  }
}
