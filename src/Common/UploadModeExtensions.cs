/*
 * Lets the user pick an UploadMode from a list form and returns the mode or its display name.
 * Options cover every enum value in declaration order and are shown by description, so the chosen
 * index maps straight back to a mode.
 */
using PriraTor.Connectors.FentaRen.QuaviZo.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using Sdk = PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.FentaRen.QuaviZo.Utils.Extensions;

namespace PriraTor.Connectors.FentaRen.QuaviZo.Common
{
    internal static class UploadModeExtensions
    {
        /// <summary>
        /// Returns null unless the form reports success. Otherwise it returns the first selected
        /// index's mode, so index 0 is the enum's first declared value.
        /// </summary>
        public static UploadMode? PickUploadMode(Sdk::IContext context)
        {
            var modes = Enum.GetValues(typeof(UploadMode)).Cast<UploadMode>().ToList();

            var display_names = modes.Select(x => x.GetDisplayName()).ToList();
            var display_descriptions = modes.Select(x => x.GetDisplayDescription()).ToList();

            //select upload mode from form
            IEnumerable<int> selected_indexes;
            if (context.FormTools.ShowChooseFromListForm("Choose Upload mode", "",
                    display_descriptions, null, false, out selected_indexes) == Sdk::ActionResult.Success)
            {
                return modes[selected_indexes.First()];
            }

            return null;
        }

        /// <summary>
        /// Extension form: null when nothing is picked, otherwise the mode's display name rather
        /// than its description.
        /// </summary>
        public static string PickUploadModeName(this Sdk::IContext context)
        {
            var mode = PickUploadMode(context);
            if (mode == null) return null;
            return mode.Value.GetDisplayName();
        }
    }
}
