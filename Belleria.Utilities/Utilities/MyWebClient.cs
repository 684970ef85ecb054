/*
 * WebClient that applies a settable timeout, in milliseconds, to each request it creates; 5000
 * unless the constructor is given another value.
 */
using System;
using System.Net;

namespace Belleria.Utilities.Utilities
{
    public class MyWebClient: WebClient
    {
        public int timeout { get; set; }

        public MyWebClient()
        {
            this.timeout = 5000;
        }

        public MyWebClient(int timeout)
        {
            this.timeout = timeout;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var result = base.GetWebRequest(address);
            result.Timeout = this.timeout;
            return result;
        }
    }
}
