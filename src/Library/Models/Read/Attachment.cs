/*
 * Read model for one attachment. Only its record id has explicit null handling.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace PriraTor.Connectors.FentaRen.QuaviZo.Library.Models.Read
{
    public class Attachment
    {
        [JsonProperty("recId", Required = Required.Default,
            NullValueHandling = NullValueHandling.Ignore)]
        public string RecId { get; set; }

        /// <summary>
        /// This has no JsonProperty attribute, so Newtonsoft binds it by matching the property name
        /// ParentRecId against the JSON key, ignoring case.
        /// </summary>
        public string ParentRecId { get; set; }
        [JsonProperty("attType")]
        public string AttType { get; set; }
        [JsonProperty("mimeType")]
        public string MimeType { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("serverPath")]
        public string ServerPath { get; set; }
    }
}
