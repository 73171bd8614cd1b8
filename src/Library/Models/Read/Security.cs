/*
 * One access entry: the grantee's id, access type, description and email. A null accessId is
 * omitted on serialization, while the other fields are written even when null.
 */
using Newtonsoft.Json;

namespace PriraTor.Connectors.FentaRen.QuaviZo.Library.Models.Read
{
    public class Security
    {
        [JsonProperty("accessId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string AccessId { get; set; }

        [JsonProperty("accessType")]
        public string AccessType { get; set; }

        [JsonProperty("accessDesc")]
        public string AccessDesc { get; set; }

        [JsonProperty("emailAdd")]
        public string EmailAdd { get; set; }
    }
}
