/*
 * Declares an attribute that pairs a type with a description, where ToString returns the
 * description. It also declares a container that holds a list of service level agreement
 * instances.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.SLA
{
  public class SLAStartTime : System.Attribute
  {
    private Type _type;

    public Type Type
    {
      get
      {
        return _type;
      }
      private set { _type = value; }
    }
    public string Description { get; private set; }

    /// <summary>
    /// The description is what the attribute shows when displayed as text.
    /// </summary>
    public SLAStartTime(Type type, string Description)
    {
      _type = type;
      this.Description = Description;
    }

    public override string ToString()
    {
      return Description;
    }
  }

  public class SLAContainer
  {
    public List<TServiceLevelAgreementInstance> SLAItems { get; private set; }

    public SLAContainer()
    {
      SLAItems = new List<TServiceLevelAgreementInstance>();
    }

    public void Step()
    {
      foreach (var sla in SLAItems)
      {
        if (sla.IsActive)
        {
        }
      }
    }
  }
}
