// Stand-in for SQL Server, not SQL Server itself: it listens on this machine for the TDS that
// System.Data.SqlClient sends and hands every statement on to PostgreSQL through Npgsql.
// Settings: first argument or SQLSERVER_STANDIN_PORT (port, default 14330); second argument or
// SQLSERVER_STANDIN_POSTGRES (Npgsql connection string without a database).
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            int intPort = int.Parse(args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("SQLSERVER_STANDIN_PORT") ?? "14330");
            string strPostgres = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("SQLSERVER_STANDIN_POSTGRES") ?? "Host=localhost;Username=privovik;Password=privovik";

            TcpListener objListener = new TcpListener(IPAddress.Loopback, intPort);
            objListener.Start();
            Console.WriteLine("SQL Server stand-in listening on port " + intPort);
            while (true)
            {
                TcpClient objClient = await objListener.AcceptTcpClientAsync();
                _ = Task.Run(() => new TdsSession(objClient, strPostgres).Run());
            }
        }
    }
}
