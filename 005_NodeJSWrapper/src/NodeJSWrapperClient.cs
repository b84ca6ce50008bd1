using System.Collections.Generic;
using SOLLEVO.WCF.Framework;

namespace NodeJSWrapper
{
    class NodeJSWrapperClient
    {
        public string ClientId { get; set; }
        public string ServiceName { get; set; }

        public ClientService Client { get; set; }

        /// <summary>
        /// Handlers for service state changes, keyed by number; the dictionary is never created
        /// here.
        /// </summary>
        public Dictionary<int, System.EventHandler<ServiceState>> Events { get; set; }
    }
}
