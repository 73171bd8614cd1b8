/*
 * Read model that pairs a group id with its description, both mapped directly from JSON keys.
 */
using Newtonsoft.Json;

namespace PriraTor.Connectors.FentaRen.QuaviZo.Library.Models.Read
{
    public class Group
    {
        [JsonProperty("groupId", Required = Required.Default,
            NullValueHandling = NullValueHandling.Ignore)]
        public string GroupId { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }
    }
}
