/*
 * Read model for a folder record, and one kind of IFolderChildren. Every field, including the
 * flags and the date, is kept as a raw string that callers must parse. Several properties expand
 * abbreviated JSON keys, for example folderNo to FolderNumber and the loc prefix to Location.
 */
using Newtonsoft.Json;

namespace PriraTor.Connectors.FentaRen.QuaviZo.Library.Models.Read
{
    public class Folder : IFolderChildren
    {
        /// <summary>
        /// Only the record id has NullValueHandling.Ignore here, so a JSON null for recId is
        /// skipped rather than assigned. For the other members, the serializer settings decide how
        /// nulls are handled.
        /// </summary>
        [JsonProperty("recId", Required = Required.Default,
            NullValueHandling = NullValueHandling.Ignore)]
        public string RecId { get; set; }

        [JsonProperty("parentRecId")]
        public string ParentRecId { get; set; }
        [JsonProperty("folderId")]
        public string FolderId { get; set; }
        [JsonProperty("parentFolderName")]
        public string ParentFolderName { get; set; }
        [JsonProperty("folderName")]
        public string FolderName { get; set; }
        [JsonProperty("folderNo")]
        public string FolderNumber { get; set; }
        [JsonProperty("orgName")]
        public string OrgName { get; set; }
        [JsonProperty("orgUnit")]
        public string OrgUnit { get; set; }
        [JsonProperty("orgCostCentre")]
        public string OrgCostCentre { get; set; }
        [JsonProperty("fileType")]
        public string FileType { get; set; }
        [JsonProperty("fileYear")]
        public string FileYear { get; set; }
        [JsonProperty("filePart")]
        public string FilePart { get; set; }
        [JsonProperty("crossRefNo")]
        public string CrossRefNumber { get; set; }
        [JsonProperty("locHome")]
        public string LocationHome { get; set; }
        [JsonProperty("locCurrent")]
        public string LocationCurrent { get; set; }
        [JsonProperty("locShelf")]
        public string LocationShelf { get; set; }
        /// <summary>
        /// The date is a string, so its format is whatever the service sends; nothing here parses
        /// or validates it.
        /// </summary>
        [JsonProperty("locCurrentDate")]
        public string LocationCurrentDate { get; set; }
        [JsonProperty("statusElectronic")]
        public string StatusElectronic { get; set; }
        [JsonProperty("statusPhysical")]
        public string StatusPhysical { get; set; }
        [JsonProperty("barCodeType")]
        public string BarCodeType { get; set; }
        [JsonProperty("barCode")]
        public string BarCode { get; set; }
        [JsonProperty("attHidden")]
        public string AttHidden { get; set; }
        /// <summary>
        /// These flag-like values are strings, so checks on them must compare text rather than test
        /// a boolean.
        /// </summary>
        [JsonProperty("hasChildren")]
        public string HasChildren { get; set; }
        [JsonProperty("isLoaded")]
        public string IsLoaded { get; set; }
    }

}
