/*
 * A WebClient whose every request gets the Timeout property, in milliseconds, set before calls are
 * made.
 */
using System;
using System.Net;

namespace XMLSync {
    public class TimedWebClient : WebClient {
        //Request timeout in milliseconds
        public int Timeout { get; set; }

        protected override WebRequest GetWebRequest(Uri address) {
            WebRequest request = base.GetWebRequest(address);
            request.Timeout = Timeout;
            return request;
        }
    }
}
