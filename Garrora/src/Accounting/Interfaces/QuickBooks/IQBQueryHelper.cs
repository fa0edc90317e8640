/*
 * BuildQueryRq adds a query to a QBFC request message set.
 */
using QBFC11Lib;

namespace Garrora.Accounting.Interfaces.QuickBooks
{
    public interface IQBQueryHelper
    {
        void BuildQueryRq(IMsgSetRequest requestMsgSet);
    }
}
