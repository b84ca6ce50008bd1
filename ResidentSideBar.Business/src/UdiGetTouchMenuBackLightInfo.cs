/*
 * Shape of the input source list reply: a sources array of objects, each carrying a name.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ResidentSideBar.Business
{
    public class InputSource
    {
        [JsonProperty("sources")]
        public List<SourceInfo> Sources { get; set; }
    }

    public class SourceInfo
    {
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
