/*
 * Lists six upload modes. Each Display attribute's Name matches its member name, so a name written
 * in that form parses back to the member with Enum.TryParse when the upload fields are loaded.
 */
using System.ComponentModel.DataAnnotations;

namespace PriraTor.Connectors.FentaRen.QuaviZo.Common
{
    public enum UploadMode
    {
        [Display(Name = "CreateNew", Description = "Create a new Document")] CreateNew,
        [Display(Name = "Replace", Description = "Replace an existing Document")] Replace,
        [Display(Name = "AppendNew", Description = "Append the Upload Document as a new Document")] AppendNew,
        [Display(Name = "AppendReplace", Description = "Append the Upload Document as a replacement Document")] AppendReplace,
        [Display(Name = "PrependNew", Description = "Prepend the Upload Document as a new Document")] PrependNew,
        [Display(Name = "PrependReplace", Description = "Prepend the Upload Document as a replacement Document")] PrependReplace
    }
}
