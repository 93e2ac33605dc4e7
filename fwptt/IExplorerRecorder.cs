/*
 * Records browser traffic as a test definition. A local HTTP proxy listener raises an event for
 * each requested resource, and each one becomes a Request row in a TestDefinition unless its path
 * ends in an excluded suffix. StartRecording starts the listener. When automatic start is on, it
 * also points the current user's Internet Settings proxy at the listener and launches Internet
 * Explorer. StopRecording undoes this: it disposes the listener, kills the browser, commits the
 * rows and restores the saved registry values. Listener and registry changes are made under a lock
 * on the instance.
 */
using System;

using Org.Mentalis.Proxy;

using System.IO;

using Org.Mentalis.Proxy.Http;
using HttpListener = Org.Mentalis.Proxy.Http.HttpListener;

using System.Net.NetworkInformation;

using System.Net;

using System.Net.Sockets;

using System.Diagnostics;

using System.Web;

using fwptt.Data;

using RequestsPlayer;

using Microsoft.Win32;

namespace fwptt
{
    public class IExplorerRecorder : IDisposable
    {
        IPAddress l_ProxyIP;
        TestDefinition reqData = new TestDefinition();

        public IExplorerRecorder()
        {
            // Defaults to the host's first IPv4 address; a caller may replace it before
            // StartRecording, and a null value makes StartProxy look the address up again.
            l_ProxyIP = GetLocalIPAddress();
        }

        HttpListener httpListener;

        Process ieRecordedProc = null;

        /// <summary>
        /// Hold the registry values as they were before SetIEProxy, or null when absent, so
        /// UnSetIEProxy can delete instead of writing them back; ProxyIsSet keeps a second
        /// SetIEProxy from backing up the proxy's own values.
        /// </summary>
        object BackupProxyEnable;
        object BackupProxyServer;
        bool ProxyIsSet = false;

        /// <summary>
        /// Suffixes matched case-insensitively against the end of the URL path; an empty entry is
        /// skipped.
        /// </summary>
        string[] l_ExcludedRequests = new string[] { "javascript" };
        int l_ProxyPort = 10123;
        bool l_StartIEAutomatically = false;

        public void StartRecording()
        {
            StartProxy();
            // A browser launched by an earlier call blocks a second launch and a second registry
            // change; the proxy start above is itself a no-op when a listener already exists.
            if (ieRecordedProc == null)
            {
                this.SetIEProxy();

                if (StartIEAutomatically)
                {
                    ieRecordedProc = Process.Start("IExplore.exe");
                    // Waits one second, then up to 20 more checks of 100 ms, about three seconds
                    // in all, and goes on whether or not the browser is responding.
                    System.Threading.Thread.Sleep(1000);
                    for (int retry = 0; (retry < 20) && (!ieRecordedProc.Responding); retry++)
                        System.Threading.Thread.Sleep(100);
                }
            }
        }

        public void StopRecording()
        {
			StopProxy();

			if (ieRecordedProc != null)
			{
				try
				{
					// A failed Kill, such as on a process that has already exited, is ignored, and
					// the field is cleared either way so a later StartRecording can launch a new
					// browser.
					ieRecordedProc.Kill();
				}
				catch{}
			}
			ieRecordedProc = null;
			reqData.EndEdit();
			reqData.AcceptChanges();

			// Restores the registry last; this does nothing unless SetIEProxy changed it.
			UnSetIEProxy();
        }


        /// <summary>
        /// Turns one proxied request into a Request row; a URL that UriBuilder cannot parse is
        /// dropped without a row.
        /// </summary>
        void ProcessRequest(string tmpURL, string Method, string PostData)
        {
            UriBuilder url = null;
            try
            {
                url = new UriBuilder(tmpURL);
            }
            catch
            {
                return;
            }

            for (int i = 0; i < ExcludedRequests.Length; ++i)
            {
                // With the suffix "javascript", a path "/lib/x.javascript" (17 characters, longer
                // than 10) ends with it in any case and is skipped; a path only as long as the
                // suffix is kept.
                if ((ExcludedRequests[i].Length > 0) && (url.Path.Length > ExcludedRequests[i].Length) &&
                                    url.Path.Substring(url.Path.Length - ExcludedRequests[i].Length, ExcludedRequests[i].Length).ToLower().Equals(ExcludedRequests[i].ToLower()))
                    return;
            }


            Request req = (Request)reqData.Requests.AddNew();
            // The new row is still Detached and hidden from the view, so Index is one above the
            // requests recorded so far; the first request gets index 1.
            req.Index = reqData.Requests.DefaultView.Count + 1;

            // Query string, fragment and user info are left out of the stored URL; the port is
            // stored on its own.
            req.URL = url.Scheme + "://" + url.Host + url.Path;
            req.Port = url.Port;

            string qs = url.Query.Trim();
            // get QueryString for this request
            if (qs.Length > 0)
            {
                // UriBuilder.Query keeps its leading '?', which is stripped before parsing; unlike
                // POST data, query parameters are not URL-decoded here.
                if (qs[0] == '?')
                    req.QueryParams = BaseTemplateExecuteClass.ParseRequestData(qs.Substring(1));
                else
                    req.QueryParams = BaseTemplateExecuteClass.ParseRequestData(qs);
            }
            // Upper-casing lets a lowercase "post" match the test below.
            req.RequestType = Method.ToUpper();

            if (req.RequestType == "POST")
            {
                // The body is split first and each name and value decoded after, so an encoded
                // '&' or '=' stays inside its value.
                req.PostParams = BaseTemplateExecuteClass.ParseRequestData(PostData);
                foreach (RequestParam l_Param in req.PostParams)
                {
                    l_Param.ParamName = HttpUtility.UrlDecode(l_Param.ParamName);
                    l_Param.ParamValue = HttpUtility.UrlDecode(l_Param.ParamValue);
                }
            }

            // Ending the edit adds the row to Requests, after which it counts in the view used for
            // the next Index.
            req.EndEdit();
        }

        public TestDefinition RequestsMade
        {
            // Ends any pending edit before handing out the data; the setter replaces the target,
            // so later requests are added to the given definition.
            get { reqData.EndEdit(); return reqData; }
            set { reqData = value; }
        }
        public IPAddress ProxyIP
        {
            get { return l_ProxyIP; }
            set { l_ProxyIP = value; }
        }
        public int ProxyPort
        {
            get { return l_ProxyPort; }
            set { l_ProxyPort = value; }
        }
        public bool StartIEAutomatically
        {
            get { return l_StartIEAutomatically; }
            set { l_StartIEAutomatically = value; }
        }
        public string[] ExcludedRequests
        {
            get { return l_ExcludedRequests; }
            set { l_ExcludedRequests = value; }
        }

        void SetIEProxy()
        {
            lock (this)
            {
                // The registry is changed only when the browser is launched automatically, and
                // only once until UnSetIEProxy runs.
                if (ProxyIsSet || !StartIEAutomatically)
                    return;

                RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", true);
                BackupProxyEnable = key.GetValue("ProxyEnable");
                BackupProxyServer = key.GetValue("ProxyServer");

                key.SetValue("ProxyEnable", 1);
                // IPEndPoint writes an IPv6 address in brackets before the port.
                key.SetValue("ProxyServer", new IPEndPoint(l_ProxyIP, l_ProxyPort).ToString());
                key.Close();
                ProxyIsSet = true;
            }
        }
        void UnSetIEProxy()
        {
            lock (this)
            {
                // Without a prior SetIEProxy this is a no-op, so calling it twice is harmless.
                if (ProxyIsSet)
                {
                    RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", true);
                    if (BackupProxyEnable != null)
                        key.SetValue("ProxyEnable", BackupProxyEnable);
                    else
                        key.DeleteValue("ProxyEnable", false);
                    if (BackupProxyServer != null)
                        key.SetValue("ProxyServer", BackupProxyServer);
                    else
                        key.DeleteValue("ProxyServer", false);
                    key.Close();
                    ProxyIsSet = false;
                }
            }
        }

        void StartProxy()
        {
            lock (this)
            {
                if (httpListener == null)
                {
                    IPAddress ProxyBindingAddress = null;
                    if (ProxyIP != null)
                        ProxyBindingAddress = ProxyIP;
                    else
                        ProxyBindingAddress = GetLocalIPAddress();

                    httpListener = new HttpListener(ProxyBindingAddress, ProxyPort);
                    httpListener.RequestResource += new ResourceRequested(httpListener_RequestResource);
                    httpListener.Start();
                }
            }
        }
        void StopProxy()
        {
            lock (this)
            {
                if (httpListener != null)
                    httpListener.Dispose();
                // Clearing the field lets a later StartProxy create a fresh listener after a stop.
                httpListener = null;
            }
        }


        IPAddress GetLocalIPAddress()
        {
            string hostName = string.Empty;
            //Set Host Name
            hostName = Dns.GetHostName();

            //Get required instances
            IPHostEntry ipEntry = Dns.GetHostEntry(hostName);

            // The first IPv4 address the DNS lookup returns is taken, else the first address; a
            // host with no addresses throws here.
            foreach (IPAddress l_Address in ipEntry.AddressList)
                if (l_Address.AddressFamily == AddressFamily.InterNetwork)
                    return l_Address;
            return ipEntry.AddressList[0];
        }

        private void httpListener_RequestResource(HttpRequestInfo info)
        {
            // Called for every resource the listener handles; only the path, method and POST body
            // are passed on.
            ProcessRequest(info.RequestedPath, info.HttpRequestType, info.HttpPost);
        }



		/// <summary>
		/// StopRecording already restores the registry, so the following UnSetIEProxy finds
		/// ProxyIsSet false and does nothing.
		/// </summary>
		public void Dispose()
        {
			StopRecording();
			UnSetIEProxy();
        }
    }
}
