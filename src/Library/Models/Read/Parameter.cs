/*
 * Read models: Parameter holds one typed and grouped code and value entry with its description,
 * and Owner wraps the "owner" field as Value.
 */
using Newtonsoft.Json;

namespace PriraTor.Connectors.FentaRen.QuaviZo.Library.Models.Read
{
    public class Parameter
    {
        [JsonProperty("paramType")]
        public string ParamType { get; set; }
        [JsonProperty("paramGroup")]
        public string ParamGroup { get; set; }
        [JsonProperty("paramCode")]
        public string ParamCode { get; set; }
        [JsonProperty("paramValue")]
        public string ParamValue { get; set; }
        [JsonProperty("paramDesc")]
        public string ParamDesc { get; set; }
        /// <summary>
        /// The sort index arrives as text, so ordering by it is lexical, putting "10" before "9",
        /// unless it is parsed first.
        /// </summary>
        [JsonProperty("sortIndex")]
        public string SortIndex { get; set; }

    }


    public class Owner
    {
        [JsonProperty("owner")]
        public string Value { get; set; }
    }
}
