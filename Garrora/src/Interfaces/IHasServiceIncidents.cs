/*
 * Exposes a read-only TServiceIncident list, with a parameterless ClearServiceIncidentsCachedFlag
 * call declared alongside it.
 */
using Garrora.Data;
using System.Collections.Generic;

namespace Garrora.Interfaces
{
    public interface IHasServiceIncidents
    {
        #region Public Methods

        void ClearServiceIncidentsCachedFlag();

        #endregion Public Methods

        #region Properties

        List<TServiceIncident> ServiceIncidents { get; }

        #endregion Properties
    }
}
