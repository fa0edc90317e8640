/*
 * Exposes TEquipmentActionListLink template links as two lists, one named to include deleted
 * links, plus the implementer's ID and database table name.
 */
using Garrora.Data;
using System.Collections.Generic;

namespace Garrora.Interfaces
{
    public interface IHasEquipmentActionListTemplateLinks
    {
        #region Properties

        List<TEquipmentActionListLink> ActionListTemplateLinks_IncludingDeleted { get; }
        
        List<TEquipmentActionListLink> ActionListTemplateLinks { get; }

        int ID { get; }

        string DatabaseTable { get; }

        #endregion Properties
    }
}
