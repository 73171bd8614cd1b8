/*
 * Record template read from the service: id, name, sort key, category, audit fields and status,
 * all kept as strings. A null recId is left out when the object is serialized.
 */
using Newtonsoft.Json;

namespace PriraTor.Connectors.FentaRen.QuaviZo.Library.Models.Read
{
    public class RecordTemplate
    {
        [JsonProperty("recId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string RecId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Sort is a string, so any ordering by it is textual: "10" comes before "9".
        /// </summary>
        [JsonProperty("sort")]
        public string Sort { get; set; }

        [JsonProperty("category")]
        public string Category { get; set; }

        [JsonProperty("createdOn")]
        public string CreatedOn { get; set; }

        [JsonProperty("createdBy")]
        public string CreatedBy { get; set; }

        [JsonProperty("modifiedOn")]
        public string ModifiedOn { get; set; }

        [JsonProperty("modifiedBy")]
        public string ModifiedBy { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }
    }
}
