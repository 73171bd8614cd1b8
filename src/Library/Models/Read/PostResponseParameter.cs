/*
 * One message tied to a named request parameter, as listed in PostResponse.Messages.
 */
using Newtonsoft.Json;

namespace PriraTor.Connectors.FentaRen.QuaviZo.Library.Models.Read
{
    public class PostResponseParameter
    {
        #region Public Properties

        [JsonProperty("parameter")]
        public string Parameter { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        #endregion
    }
}
