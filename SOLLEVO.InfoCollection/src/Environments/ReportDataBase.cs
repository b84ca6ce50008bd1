/*
 * Gives each report body its common properties under "$cp".
 */
using System;
using Newtonsoft.Json;

namespace SOLLEVO.InfoCollection.Environments
{
    [Serializable]
    internal abstract class ReportDataBase
    {
        [JsonProperty("$cp")]
        public CommonProperty CommonProperty { get; set; }
    }
}
