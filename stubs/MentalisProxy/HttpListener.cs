// Stands in for the Mentalis proxy library (Org.Mentalis.Proxy): a forwarding HTTP proxy for plain
// HTTP with only the members the recorder calls.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Org.Mentalis.Proxy.Http
{
    /// <summary>
    /// Accepts clients on an address and port, reads each request, raises RequestResource, sends
    /// the request on to the origin server its URL names and relays the answer. One request is
    /// served per client connection.
    /// </summary>
    public class HttpListener : IDisposable
    {
        private TcpListener l_Listener;
        private readonly object l_EventLock = new object();

        public event ResourceRequested RequestResource;

        public HttpListener(IPAddress address, int port)
        {
            l_Listener = new TcpListener(address, port);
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
                    ThreadPool.QueueUserWorkItem(delegate { ServeClient(l_Client); });
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private void ServeClient(TcpClient p_Client)
        {
            using (p_Client)
            {
                NetworkStream l_ClientStream = p_Client.GetStream();
                try
                {
                    string[] l_Head = ReadHead(l_ClientStream);
                    if (l_Head == null)
                        return;
                    string[] l_RequestLine = l_Head[0].Split(' ');
                    byte[] l_Body = ReadBytes(l_ClientStream, ContentLength(l_Head));

                    lock (l_EventLock)
                    {
                        if (RequestResource != null)
                            RequestResource(new HttpRequestInfo(l_RequestLine[1], l_RequestLine[0], Encoding.UTF8.GetString(l_Body)));
                    }

                    // Only plain HTTP is forwarded; a CONNECT request ends in a 502 here, whereas
                    // the Mentalis library tunnels it.
                    Forward(l_ClientStream, l_Head, new Uri(l_RequestLine[1]), l_Body);
                }
                catch (Exception)
                {
                    try
                    {
                        byte[] l_Answer = Encoding.ASCII.GetBytes("HTTP/1.1 502 Bad Gateway\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                        l_ClientStream.Write(l_Answer, 0, l_Answer.Length);
                    }
                    catch (IOException) { }
                }
            }
        }

        /// <summary>
        /// Sends the request to the origin in origin form, asks it to close after answering, and
        /// relays its answer with the connection marked to close.
        /// </summary>
        private void Forward(Stream p_ClientStream, string[] p_Head, Uri p_Url, byte[] p_Body)
        {
            using (TcpClient l_Origin = new TcpClient(p_Url.Host, p_Url.Port))
            {
                NetworkStream l_OriginStream = l_Origin.GetStream();
                string l_Method = p_Head[0].Split(' ')[0];
                string l_Version = p_Head[0].Substring(p_Head[0].LastIndexOf(' ') + 1);
                StringBuilder l_Request = new StringBuilder();
                l_Request.Append(l_Method + " " + p_Url.PathAndQuery + " " + l_Version + "\r\n");
                AppendHeaders(l_Request, p_Head);
                WriteText(l_OriginStream, l_Request.ToString());
                l_OriginStream.Write(p_Body, 0, p_Body.Length);

                string[] l_AnswerHead = ReadHead(l_OriginStream);
                StringBuilder l_Answer = new StringBuilder(l_AnswerHead[0] + "\r\n");
                AppendHeaders(l_Answer, l_AnswerHead);
                WriteText(p_ClientStream, l_Answer.ToString());
                l_OriginStream.CopyTo(p_ClientStream);
            }
        }

        private static void AppendHeaders(StringBuilder p_Text, string[] p_Head)
        {
            for (int i = 1; i < p_Head.Length; i++)
            {
                string l_Name = p_Head[i].Split(':')[0].Trim().ToLowerInvariant();
                if (l_Name != "connection" && l_Name != "proxy-connection" && l_Name != "keep-alive")
                    p_Text.Append(p_Head[i] + "\r\n");
            }
            p_Text.Append("Connection: close\r\n\r\n");
        }

        /// <summary>
        /// Reads the start line and headers up to the empty line; null when the peer closed first.
        /// </summary>
        private static string[] ReadHead(Stream p_Stream)
        {
            MemoryStream l_Head = new MemoryStream();
            int l_Matched = 0;
            while (l_Matched < 4)
            {
                int b = p_Stream.ReadByte();
                if (b < 0)
                    return null;
                l_Head.WriteByte((byte)b);
                l_Matched = (b == (l_Matched % 2 == 0 ? '\r' : '\n')) ? l_Matched + 1 : (b == '\r' ? 1 : 0);
            }
            string l_Text = Encoding.ASCII.GetString(l_Head.ToArray());
            return l_Text.Substring(0, l_Text.Length - 4).Split(new string[] { "\r\n" }, StringSplitOptions.None);
        }

        private static int ContentLength(string[] p_Head)
        {
            for (int i = 1; i < p_Head.Length; i++)
                if (p_Head[i].StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                    return int.Parse(p_Head[i].Substring(15).Trim());
            return 0;
        }

        private static byte[] ReadBytes(Stream p_Stream, int p_Count)
        {
            byte[] l_Bytes = new byte[p_Count];
            p_Stream.ReadExactly(l_Bytes, 0, p_Count);
            return l_Bytes;
        }

        private static void WriteText(Stream p_Stream, string p_Text)
        {
            byte[] l_Bytes = Encoding.ASCII.GetBytes(p_Text);
            p_Stream.Write(l_Bytes, 0, l_Bytes.Length);
        }
    }
}
