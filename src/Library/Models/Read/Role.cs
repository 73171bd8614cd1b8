/*
 * Role entry that pairs an id with its description; a null roleId is omitted on serialization.
 */
using Newtonsoft.Json;

namespace PriraTor.Connectors.FentaRen.QuaviZo.Library.Models.Read
{
    public class Role
    {
        [JsonProperty("roleId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string RoleId { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }
    }
}
