/*
 * Maps module names to the eMinorFlavour values paired with each module. It is a public static
 * dictionary that any code may read or change.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net.Http;
using Core;

namespace Garrora.Remote
{
    public class ModuleMatrix
    {
        public static Dictionary<string, eMinorFlavour[]> MODULE_TO_FLAVOUR = new Dictionary<string, eMinorFlavour[]>()
        {
            {"Remote1Jobsheet", new eMinorFlavour[] { eMinorFlavour.Remote1 }},
            {"3CXConfiguration", new eMinorFlavour[] { eMinorFlavour.Communicator }}
            
        };
    }
}
