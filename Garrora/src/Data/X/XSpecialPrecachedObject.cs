/*
 * Shares the PrecachedProperty kind with XPrecachedObjectProperty but leaves the ID property name
 * and foreign table empty. It records only the given special type.
 */
using System;

namespace Garrora.Data.X
{
  [AttributeUsage(AttributeTargets.Property)]
  public class XSpecialPrecachedObject : XAttribute
  {
    public XSpecialPrecachedObject(eXPrecachedSpecialType specialType) :
      base("",
        null,
        XAttribute.eXAttributeType.PrecachedProperty,
        "",
        null,
        "",
        null,
        specialType)
    {
    }
  }
}
