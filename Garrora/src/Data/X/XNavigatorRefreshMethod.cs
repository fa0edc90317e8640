/*
 * Marker attribute for methods that holds no data, so only its presence matters.
 */
using System;

namespace Garrora.Data.X
{
  [AttributeUsage(AttributeTargets.Method)]
  public class XNavigatorRefreshMethod : Attribute
  {
    public XNavigatorRefreshMethod() : base()
    {
    }
  }
}
