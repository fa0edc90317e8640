using Garrora.Printing;
using Microsoft.Graph;
using System;
using System.Net.Http.Headers;
using System.Data.SqlClient;

namespace Garrora.Utilities
{
    public partial class Shell
    {
        public partial class Skynet
        {
            public string OutputMessage;
            private Shell.eCalledFrom _calledFrom;
            /// <summary>
            /// Defaults to the Garrora4 caller with no database GUID, like Company.
            /// </summary>
            public Skynet(string[] commands, Action<string> memoaction = null) : this(Shell.eCalledFrom.Garrora4, "", commands, memoaction) { }
        }
    }
}
