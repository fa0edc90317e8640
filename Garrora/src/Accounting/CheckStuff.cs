using Garrora.Accounting.Providers.QuickBooksOnline;
using System.Collections.Generic;

namespace Garrora.Accounting
{
    /// <summary>
    /// Quickbooks is a webservice - you cant pass anything that isnt directly serializable.
    /// You can however pass a single value that contains the serializable types you need.
    /// </summary>
    public class CheckStuff
    {
        /// <summary>
        /// Project IDs and cost codes are separate lists, so callers must keep their order and
        /// length aligned if they are matched by position.
        /// </summary>
        public List<int> ProjectIDs { get; set; }
        public List<string> ProjectCostCodes { get; set; }
        public List<QBOAccountsProvider.QBOTaxRate> QBOtaxCodes { get; set; }
    }
}
