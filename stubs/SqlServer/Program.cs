// SQL Server stand-in: starts the TDS server over a SQLite database file until the process is stopped.
using System;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        /// <summary>
        /// Arguments: the port (0 = any free port) and the SQLite database file.
        /// </summary>
        public static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: SqlServerStandIn PORT DATABASE-FILE");
                Environment.Exit(2);
            }
            TdsServer l_Server = new TdsServer(int.Parse(args[0]), args[1]);
            l_Server.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + l_Server.Port + " (database " + args[1] + ")");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
