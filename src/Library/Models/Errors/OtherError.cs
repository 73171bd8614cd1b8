/*
 * Models for error bodies. OtherError holds the status, code, message, link and developer-facing
 * message of a failed call, and is one of the IMessageHolder types the converter can produce.
 * Unauthorised holds an error and description pair.
 */
using Newtonsoft.Json;

namespace PriraTor.Connectors.FentaRen.QuaviZo.Library.Models.Errors
{
    public class OtherError : IMessageHolder
    {
        /// <summary>
        /// A non-empty status is what makes the converter choose this type over PostResponse.
        /// </summary>
        [JsonProperty("status", Required = Required.Default,
            NullValueHandling = NullValueHandling.Ignore)]
        public string Status { get; set; }
        [JsonProperty("code", Required = Required.Default,
            NullValueHandling = NullValueHandling.Ignore)]
        public string Code { get; set; }
        [JsonProperty("message", Required = Required.Default,
            NullValueHandling = NullValueHandling.Ignore)]
        public string Message { get; set; }
        [JsonProperty("link", Required = Required.Default,
            NullValueHandling = NullValueHandling.Ignore)]
        public string Link { get; set; }
        [JsonProperty("developerMessage", Required = Required.Default,
            NullValueHandling = NullValueHandling.Ignore)]
        public string DeveloperMessage { get; set; }

    }

    /// <summary>
    /// This is not an IMessageHolder, so the converter never produces it; it has to be deserialized
    /// by requesting this type directly.
    /// </summary>
    public class Unauthorised
    {
        [JsonProperty("error", Required = Required.Default,
            NullValueHandling = NullValueHandling.Ignore)]
        public string Error { get; set; }

        [JsonProperty("error_description", Required = Required.Default,
            NullValueHandling = NullValueHandling.Ignore)]
        public string ErrorDescription { get; set; }
    } 
}
