/*
 * Defines four browse object definitions and a collection type for them; constructing the
 * collection with no arguments fills it with all four, in the order root, folder, record,
 * attachment.
 */
using System.Linq;
using PriraTor.Connectors.Sdk.UI.Shared.Common;

namespace PriraTor.Connectors.FentaRen.QuaviZo.UI
{
    public class BrowseTypes : BrowseObjectDefinitions
    {
        public static readonly BrowseObjectDefinition ROOT = new BrowseObjectDefinition("Root");
        public static readonly BrowseObjectDefinition FOLDER = new BrowseObjectDefinition("Folder");
        public static readonly BrowseObjectDefinition RECORD = new BrowseObjectDefinition("Record");
        public static readonly BrowseObjectDefinition ATTACHMENT = new BrowseObjectDefinition("Attachment");

        public BrowseTypes(params BrowseObjectDefinition[] args) : base(args)
        {
            // Definitions passed in go only to the base constructor; the four defaults are added
            // just when the argument list is empty.
            if (!args.Any())
            {
                this.Add(ROOT);
                this.Add(FOLDER);
                this.Add(RECORD);
                this.Add(ATTACHMENT);
            }
        }
    }
}
