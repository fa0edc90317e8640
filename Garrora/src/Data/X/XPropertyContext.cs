/*
 * Property attribute that only stores the ePropertyContext value passed to its constructor.
 */
using System;

namespace Garrora.Data.X
{
  [AttributeUsage(AttributeTargets.Property)]
  public class XPropertyContext : Attribute
  {
    public ePropertyContext Context { get; private set; }

    public XPropertyContext(ePropertyContext context)
    {
      this.Context = context;
    }
  }
}
