/*
 * Wraps the single "manager" JSON field as Value.
 */
using Newtonsoft.Json;

namespace PriraTor.Connectors.FentaRen.QuaviZo.Library.Models.Read
{
    public class Manager
    {
        [JsonProperty("manager")]
        public string Value { get; set; }

    }

    

}
