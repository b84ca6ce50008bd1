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
        /// Handlers for service state changes, keyed by the host's callback; the dictionary is
        /// never created here.
        /// </summary>
        public Dictionary<System.Func<object, System.Threading.Tasks.Task<object>>, System.EventHandler<ServiceState>> Events { get; set; }
    }
}
