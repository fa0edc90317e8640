/*
 * Maps a property to the named field and leaves every other base slot empty or null.
 */
using System;

namespace Garrora.Data.X
{
  [AttributeUsage(AttributeTargets.Property)]
  public class XField : XAttribute
  {
    public XField(string fieldName) : base(fieldName, null, XAttribute.eXAttributeType.Field, "", null, "", null)
    {
    }

  }
}
