// Stand-in for SQL Server and the CommServeDR dump tool, which can't be had here.
//   SqlServer <port> <user> <password>   serves $CSRA_SQL_DATA over TDS on 127.0.0.1 until stopped
//   SqlServer CommServeDR <arguments>    the dump tool: -fileinfo or -restore of a stand-in dump
using System;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "CommServeDR")
                return CommServeDR.Run(args);
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: SqlServer <port> <user> <password> | CommServeDR <arguments>");
                return 2;
            }
            TdsServer server = new TdsServer(int.Parse(args[0]), args[1], args[2]);
            server.Start();
            Console.Error.WriteLine("SQL Server stand-in listening on 127.0.0.1:{0}", server.Port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
