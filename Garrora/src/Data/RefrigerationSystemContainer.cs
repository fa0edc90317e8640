/*
 * Holds refrigerant systems with no two sharing an ID: they go in through AddRange and are read
 * back through RefrigerantSystems.
 */
using System;
using System.Collections.Generic;
using Garrora.Interfaces;

namespace Garrora.Data
{
  public class RefrigerationSystemContainer : IHasRefrigerantSystems
  {
    #region Implementaiton of IBase

    public string DatabaseTable
    {
      get { throw new NotImplementedException(); }
    }

    #endregion

    #region Implementation of IHasServicePlan

    public List<TEquipment> Equipment
    {
      get { throw new NotImplementedException(); }
    }

    #endregion

    private List<TRefrigerentSystem> _Systems = new List<TRefrigerentSystem>();
    /// <summary>
    /// Adds each system whose ID is not already held. The lookup also sees systems added earlier in
    /// the same call, so passing IDs 3, 5, 3 keeps only the first 3.
    /// </summary>
    public void AddRange(List<TRefrigerentSystem> systems)
    {
      foreach (TRefrigerentSystem system in systems)
        if (_Systems.Find(delegate(TRefrigerentSystem o) { return o.ID == system.ID; }) == null) _Systems.Add(system);
    }

    /// <summary>
    /// Returns the backing list itself, so changes a caller makes to it alter this container and do
    /// not go through the ID check in AddRange.
    /// </summary>
    public List<TRefrigerentSystem> RefrigerantSystems
    {
      get { return _Systems; }
    }

    #region Implementation of IBase

    public int ID
    {
      get { throw new NotImplementedException(); }
     } 

    public void Cancel()
    {
      throw new NotImplementedException();
    }

    public bool Lock()
    {
      throw new NotImplementedException();
    }

    public bool Lock(bool throwLockException)
    {
      throw new NotImplementedException();
    }

    public void Update()
    {
      throw new NotImplementedException();
    }

    public bool SomethingChanged { get; set; }

    #endregion
  }
}
