/*
 * WebClient subclass that puts its Timeout, 500 milliseconds unless changed, on every request it
 * creates.
 */
using System;
using System.Net;

namespace GarsaTec {
    class TimedWebClient : WebClient {

        public int Timeout { get; set; }
        public TimedWebClient() {
            Timeout = 500;
        }

        protected override WebRequest GetWebRequest(Uri address) {
            var request = base.GetWebRequest(address);
            // Read at request creation, so a later Timeout change applies to the next request.
            request.Timeout = this.Timeout;
            return request;
        }
    }
}
