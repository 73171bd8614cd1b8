namespace PriraTor.Connectors.FentaRen.QuaviZo.Library.Models.Read
{
    /// <summary>
    /// An interface for items that are children of a folder
    /// </summary>
    public interface IFolderChildren
    {
        /// <summary>
        /// Id of this child
        /// </summary>
        string RecId { get; set; }


        /// <summary>
        /// Id of this parent folder
        /// </summary>
        string ParentRecId { get; set; }
    }
}
