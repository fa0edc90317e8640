/*
 * Built like XPrecachedListProperty but tagged with the PrecachedProperty kind. The ID property
 * name goes into PrecachedIDPropertyName, and the foreign table defaults to empty.
 */
using System;

namespace Garrora.Data.X
{
  [AttributeUsage(AttributeTargets.Property)]
  public class XPrecachedObjectProperty : XAttribute
  {
    public XPrecachedObjectProperty(string IDProperty, string foreignTable = "") : 
      base("", 
        null, 
        XAttribute.eXAttributeType.PrecachedProperty, 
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
