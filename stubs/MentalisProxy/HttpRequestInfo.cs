// Stands in for the Mentalis proxy library (Org.Mentalis.Proxy): only the members the recorder calls.
namespace Org.Mentalis.Proxy.Http
{
    /// <summary>
    /// Raised once for every request a client sends through the proxy, before it is forwarded.
    /// </summary>
    public delegate void ResourceRequested(HttpRequestInfo info);

    /// <summary>
    /// What the proxy read of one client request.
    /// </summary>
    public class HttpRequestInfo
    {
        private string l_RequestedPath;
        private string l_HttpRequestType;
        private string l_HttpPost;

        public HttpRequestInfo(string p_RequestedPath, string p_HttpRequestType, string p_HttpPost)
        {
            l_RequestedPath = p_RequestedPath;
            l_HttpRequestType = p_HttpRequestType;
            l_HttpPost = p_HttpPost;
        }

        /// <summary>
        /// The absolute URL the client asked the proxy for.
        /// </summary>
        public string RequestedPath
        {
            get { return l_RequestedPath; }
        }

        /// <summary>
        /// The request method, as the client sent it.
        /// </summary>
        public string HttpRequestType
        {
            get { return l_HttpRequestType; }
        }

        /// <summary>
        /// The request body as text; empty when there is none.
        /// </summary>
        public string HttpPost
        {
            get { return l_HttpPost; }
        }
    }
}
