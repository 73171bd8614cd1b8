/*
 * Wraps the JSON "folder" field as a single Value string.
 */
using Newtonsoft.Json;

namespace PriraTor.Connectors.FentaRen.QuaviZo.Library.Models.Read
{
    public class UploadFolderReference
    {
        [JsonProperty("folder")]
        public string Value { get; set; }
    }
}
