using System;

namespace Garrora.Interfaces
{
    /// <summary>
    /// Properties needed for generic search box display in OL
    /// </summary>
    public interface IIsGenericSearchable
    {
        #region Properties

        string SearchTitle { get; }

        DateTime? SearchDateCreated { get; }

        string SearchRef { get; }

        #endregion Properties
    }
}
