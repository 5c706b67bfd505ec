using System;
using System.Net;
using System.Net.Http;

namespace Lorsavo.MagicLens.Core.Networking
{
    public static class ProxyUtil
    {
        /// <summary>
        /// The system's proxy for the URL as "host:port", or null when the URL is reached directly.
        /// </summary>
        public static string GetSystemProxy(string url)
        {
            var uri = new Uri(url);
            IWebProxy proxy = HttpClient.DefaultProxy;
            if (proxy == null || proxy.IsBypassed(uri))
            {
                return null;
            }
            Uri proxyUri = proxy.GetProxy(uri);
            if (proxyUri == null || proxyUri == uri)
            {
                return null;
            }
            return proxyUri.Host + ":" + proxyUri.Port;
        }
    }
}
