/*
 * Extends IBase with read-only lists of TRefrigerentSystem and TEquipment.
 */
using Garrora.Data;
using System.Collections.Generic;

namespace Garrora.Interfaces
{
    public interface IHasRefrigerantSystems : IBase
    {
        List<TRefrigerentSystem> RefrigerantSystems { get; }
        List<TEquipment> Equipment { get; }
    }
}
