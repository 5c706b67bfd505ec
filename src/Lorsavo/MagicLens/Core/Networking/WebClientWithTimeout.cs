using System;
using System.Net;

namespace Lorsavo.MagicLens.Core.Networking
{
    /// <summary>
    /// A WebClient whose requests give up after the given times (milliseconds): to connect and answer, and per read or write.
    /// </summary>
    public class WebClientWithTimeout : WebClient
    {
        private readonly int timeout;
        private readonly int readWriteTimeout;

        public WebClientWithTimeout(int timeout, int readWriteTimeout)
        {
            this.timeout = timeout;
            this.readWriteTimeout = readWriteTimeout;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            var httpRequest = request as HttpWebRequest;
            if (httpRequest != null)
            {
                httpRequest.Timeout = timeout;
                httpRequest.ReadWriteTimeout = readWriteTimeout;
            }
            return request;
        }
    }
}
