/*
 * Picks a concrete IMessageHolder when JSON is deserialized. An object with a non-empty "status"
 * field becomes an OtherError, and any other object becomes a PostResponse; the chosen type is
 * then filled from the same loaded object. Writing is refused.
 */
using System;
using PriraTor.Connectors.FentaRen.QuaviZo.Library.Models;
using PriraTor.Connectors.FentaRen.QuaviZo.Library.Models.Errors;
using PriraTor.Connectors.FentaRen.QuaviZo.Library.Models.Read;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PriraTor.Connectors.FentaRen.QuaviZo.Library
{
    public class MessageHolderConverter : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            return typeof(IMessageHolder).IsAssignableFrom(objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException("Custom converter should only be used while deserializing.");
        }

        /// <summary>
        /// The token is loaded into a JObject first so that its status field can be inspected, then
        /// it is read again through CreateReader for Populate. A JSON null gives null.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;

            var jt = JObject.Load(reader);
            if (jt == null) return null;
            // For example, {"status":"400","message":"x"} gives an OtherError, while {"status":""}
            // or a body with no status key gives a PostResponse.
            if (string.IsNullOrEmpty(jt.Value<string>("status")))
            {
                var ps = new PostResponse();
                serializer.Populate(jt.CreateReader(), ps);
                return ps;
            }
            else
            {
                var ps = new OtherError();
                serializer.Populate(jt.CreateReader(), ps);
                return ps;
            }
        }
    }
}
