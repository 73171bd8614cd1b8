/*
 * Reply to a POST request: one general message plus a list of per-parameter messages, exposed
 * through IMessageHolder.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace PriraTor.Connectors.FentaRen.QuaviZo.Library.Models.Read
{
    public class PostResponse : IMessageHolder
    {
        #region Public Properties

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("messages")]
        public List<PostResponseParameter> Messages { get; set; }

        #endregion
    }
}
