/*
 * Event data that adds no values of its own to EventArgs.
 */
using System;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;

namespace Garrora.Data
{
    public class TDataEventArgs : EventArgs
    {
        public TDataEventArgs()
        {
        }
    }
}
