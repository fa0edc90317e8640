/*
 * Exposes a read-only list of TContact objects named Contacts.
 */
using Garrora.Data;
using System.Collections.Generic;

namespace Garrora.Interfaces
{
    public interface IHasContacts
    {
        #region Properties

        List<TContact> Contacts { get; }

        #endregion Properties
    }
}
