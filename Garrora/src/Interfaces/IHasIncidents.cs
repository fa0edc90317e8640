/*
 * Exposes three read-only lists: sales and tech incidents as TIncidentItem, and service incidents
 * as TServiceIncident.
 */
using Garrora.Data;
using System.Collections.Generic;

namespace Garrora.Interfaces
{
    public interface IHasIncidents
    {
        #region Properties

        List<TIncidentItem> SalesIncidents { get; }

        List<TIncidentItem> TechIncidents { get; }

        List<TServiceIncident> ServiceIncidents { get; }

        #endregion Properties
    }
}
