/*
 * GetStockItems returns a new, empty list of strings on every call.
 */
using Garrora.Accounting.Providers.Sage200;
using System.Collections.Generic;

namespace Garrora.Accounting.Providers.Sage200.Test
{
    public class Sage200Test
    {
        public static List<string> GetStockItems()
        {
            return new List<string>();

        }
    }
}
