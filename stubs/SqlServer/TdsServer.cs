// SQL Server stand-in: accepts TDS clients on 127.0.0.1 and serves each in its own session.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    /// <summary>
    /// Listens on 127.0.0.1 and the given port (0 = any free port) and keeps the data in the given
    /// SQLite database file.
    /// </summary>
    public class TdsServer : IDisposable
    {
        private TcpListener l_Listener;
        private string l_DatabaseFile;

        public TdsServer(int p_Port, string p_DatabaseFile)
        {
            l_Listener = new TcpListener(IPAddress.Loopback, p_Port);
            l_DatabaseFile = p_DatabaseFile;
        }

        public int Port
        {
            get { return ((IPEndPoint)l_Listener.LocalEndpoint).Port; }
        }

        public void Start()
        {
            l_Listener.Start();
            Thread l_AcceptThread = new Thread(AcceptClients);
            l_AcceptThread.IsBackground = true;
            l_AcceptThread.Start();
        }

        public void Dispose()
        {
            l_Listener.Stop();
        }

        private void AcceptClients()
        {
            try
            {
                while (true)
                {
                    TcpClient l_Client = l_Listener.AcceptTcpClient();
                    Thread l_SessionThread = new Thread(() => new TdsSession(l_Client, l_DatabaseFile).Run());
                    l_SessionThread.IsBackground = true;
                    l_SessionThread.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }
    }
}
