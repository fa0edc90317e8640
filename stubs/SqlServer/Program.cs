// Stand-in for SQL Server, for this suite's data layer (Garrora/src/Data: Sql, TBase,
// TSuperBase, TSQLBuild, SchemaManagement, the X layer). SQL Server can't be had here, so this small
// program listens on 127.0.0.1, speaks the TDS protocol that System.Data.SqlClient talks (pre-login
// without encryption, LOGIN7, SQL batches, RPC calls through sp_executesql, transactions), and hands
// each statement to SQLite (Microsoft.Data.Sqlite), translating the T-SQL that the data layer sends.
// Each database is one SQLite file in the data folder; "master" is one too.
//
//   mono SqlServer.exe PORT DATAFOLDER
//
// It is no SQL engine of its own: what SQLite can't run after translation comes back as a SQL Server
// error, so that SqlException carries a number and a message.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: SqlServer.exe PORT DATAFOLDER");
                return 2;
            }

            int port = int.Parse(args[0]);
            string dataFolder = Path.GetFullPath(args[1]);
            Directory.CreateDirectory(dataFolder);

            SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_e_sqlite3());
            Databases.Folder = dataFolder;

            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:{0}, data in {1}", port, dataFolder);

            int spid = 50;
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                client.NoDelay = true;
                TdsSession session = new TdsSession(client, Interlocked.Increment(ref spid));
                Thread thread = new Thread(session.Run);
                thread.IsBackground = true;
                thread.Start();
            }
        }
    }
}
