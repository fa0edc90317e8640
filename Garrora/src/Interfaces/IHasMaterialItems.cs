using Garrora.Data;
using System.Collections.Generic;

namespace Garrora.Interfaces
{
    /// <summary>
    /// Material items with the currency and company that price them. ID identifies the owner.
    /// </summary>
    public interface IHasMaterialItems
    {
        #region Properties

        TCurrency Currency { get; }

        //should be context based, so for a job is should be the supplier company by in a job, would be customer company
        TCompany Company { get; }

        List<IMaterialItem> Materials_As_IMaterialItem { get; }

        bool GroupedView { get;}

        int ID { get; }
        #endregion Properties
    }
}
