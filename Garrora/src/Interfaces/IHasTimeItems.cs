using Garrora.Data;
using System.Collections.Generic;

namespace Garrora.Interfaces
{
    /// <summary>
    /// Time items with the currency, company and rate links used to price them.
    /// </summary>
    public interface IHasTimeItems
    {
        #region Properties

        TCurrency Currency { get; }

        //should be context based, so for a job is should be the supplier company by in a job, would be customer company
        TCompany Company { get; }

        List<TRateLink> RateLinks { get; }

        List<ITimeItem> Times_As_ITimeItem { get;}
        #endregion Properties
    }
}
