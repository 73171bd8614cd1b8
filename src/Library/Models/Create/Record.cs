/*
 * Request body for creating a record, serialized by Newtonsoft.Json under camelCase keys. It
 * reuses the read-side folder, manager and owner types, so nested items use the same JSON shape as
 * when they are read.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

using UploadFolderReference = PriraTor.Connectors.FentaRen.QuaviZo.Library.Models.Read.UploadFolderReference;
using Manager = PriraTor.Connectors.FentaRen.QuaviZo.Library.Models.Read.Manager;
using Owner = PriraTor.Connectors.FentaRen.QuaviZo.Library.Models.Read.Owner;

namespace PriraTor.Connectors.FentaRen.QuaviZo.Library.Models.Create
{
	public class Record
	{

        #region Public Properties

        [JsonProperty("docType")]
        public string DocType { get; set; }

        [JsonProperty("folders")]
        public List<UploadFolderReference> Folders { get; set; }

        [JsonProperty("summary")]
        public string Summary { get; set; }

        [JsonProperty("managers")]
        public List<Manager> Managers { get; set; }

        [JsonProperty("owners")]
        public List<Owner> Owners { get; set; }

        [JsonProperty("contentType")]
        public string ContentType { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// This is a non-nullable DateTime, so an unset value is serialized as DateTime.MinValue
        /// rather than left out.
        /// </summary>
        [JsonProperty("receivedDate")]
        public DateTime ReceivedDate { get; set; }

        [JsonProperty("extRefNo")]
        public string ExtRefNo { get; set; }

        #endregion
    }
}
