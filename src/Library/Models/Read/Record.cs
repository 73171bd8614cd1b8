/*
 * Record as returned by the service, mapped by Newtonsoft.Json from camelCase keys. It implements
 * IFolderChildren, so it can appear among a folder's children. Nearly every field is a string,
 * including dates and flags such as createdOn or inheritFolderSecurity, so those values arrive
 * unparsed; receivedDate is the only DateTime.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PriraTor.Connectors.FentaRen.QuaviZo.Library.Models.Read
{
	public class Record : IFolderChildren
	{
        #region Public Properties

        /// <summary>
        /// Required.Default lets recId be absent when reading, and a null id is omitted when
        /// writing.
        /// </summary>
        [JsonProperty("recId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string RecId { get; set; }

        [JsonProperty("folders")]
        public List<UploadFolderReference> Folders { get; set; }

        [JsonProperty("docType")]
        public string DocType { get; set; }

        /// <summary>
        /// The JSON key refNo maps to RefNumber, while extRefNo below keeps the name ExtRefNo.
        /// </summary>
        [JsonProperty("refNo")]
        public string RefNumber { get; set; }

        [JsonProperty("parentRecId")]
        public string ParentRecId { get; set; }

        [JsonProperty("summary")]
        public string Summary { get; set; }

        [JsonProperty("managers")]
        public List<Manager> Managers { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("notes")]
        public string Notes { get; set; }

        [JsonProperty("owners")]
        public List<Owner> Owners { get; set; }

        [JsonProperty("information")]
        public string Information { get; set; }

        [JsonProperty("contentType")]
        public string ContentType { get; set; }

        [JsonProperty("currVersion")]
        public string CurrVersion { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// The workflow fields keep the service's "wf" prefix and lowercase start in their keys.
        /// </summary>
        [JsonProperty("wfdeadline")]
        public string WfDeadline { get; set; }

        [JsonProperty("wfcreatedBy")]
        public string WfCreatedBy { get; set; }

        [JsonProperty("wfcreatedOn")]
        public string WfCreatedOn { get; set; }

        [JsonProperty("wfcreatedTime")]
        public string WfCreatedTime { get; set; }

        [JsonProperty("wfcompletedDate")]
        public string WfCompletedDate { get; set; }

        [JsonProperty("holdStatus")]
        public string HoldStatus { get; set; }

        [JsonProperty("inheritFolderSecurity")]
        public string InheritFolderSecurity { get; set; }

        [JsonProperty("createdOn")]
        public string CreatedOn { get; set; }

        [JsonProperty("createdBy")]
        public string CreatedBy { get; set; }

        [JsonProperty("modifiedOn")]
        public string ModifiedOn { get; set; }

        [JsonProperty("modifiedBy")]
        public string ModifiedBy { get; set; }

        [JsonProperty("mimeType")]
        public string MimeType { get; set; }

        [JsonProperty("attType")]
        public string AttType { get; set; }

        [JsonProperty("recStatus")]
        public string RecStatus { get; set; }

        /// <summary>
        /// Non-nullable, so a record without receivedDate ends up with DateTime.MinValue.
        /// </summary>
        [JsonProperty("receivedDate")]
        public DateTime ReceivedDate { get; set; }

        /// <summary>
        /// These three fields are display text for security holders; the structured lists are
        /// Managers and Owners above.
        /// </summary>
        [JsonProperty("securityOwnerDisplay")]
        public string SecurityOwnerDisplay { get; set; }

        [JsonProperty("securityManagerDisplay")]
        public string SecurityManagerDisplay { get; set; }

        [JsonProperty("securityReaderDisplay")]
        public string SecurityReaderDisplay { get; set; }

        [JsonProperty("serverPath")]
        public string ServerPath { get; set; }

        [JsonProperty("extRefNo")]
        public string ExtRefNo { get; set; }

        #endregion
    }
}
