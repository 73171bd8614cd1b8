/*
 * Helpers for browse dialogs and field values. ShowBrowseWindow shows a presenter's view as a
 * modal dialog and, on confirmation, casts the selected viewer item's underlying object to the
 * caller's type. AppendOrOverwriteFieldValue puts a new value into a list of display values, first
 * asking whether to append or overwrite when multi-select is on and a value exists.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Tools;
using PriraTor.Connectors.Sdk.UI.BrowseWindow.Presenters;
using PriraTor.Connectors.Sdk.UI.BrowseWindow.ViewModels;

namespace PriraTor.Connectors.FentaRen.QuaviZo.UI
{
    internal static class DialogUtil
    {
        /// <summary>
        /// Returns the dialog result unchanged; value_out stays default unless the result is true
        /// and the selected item is one of the four viewer item types.
        /// </summary>
        public static bool? ShowBrowseWindow<TBrowseWindowPresenter, TReturnType>(this TBrowseWindowPresenter browse_window_presenter,
            IContext context,
            ISetting position, 
            out TReturnType value_out) where TBrowseWindowPresenter : BrowseWindowPresenter
        {
            var result = context.ShowDialog(browse_window_presenter.View,
                                         position, 
                                         context.OwnerWindow);

            value_out = default(TReturnType);
            if (result == true)
            {
                switch (browse_window_presenter.SelectedItem)
                {
                    case QuaviZoViewerItemRoot quavizo_viewer_item_root:
                        // The cast is checked at runtime, so a BaseObject that is not a
                        // TReturnType makes it throw.
                        value_out = (TReturnType)quavizo_viewer_item_root.BaseObject;
                        break;
                    case QuaviZoViewerItemFolder quavizo_viewer_item_folder:
                        value_out = (TReturnType)quavizo_viewer_item_folder.BaseObject;
                        break;
                    case QuaviZoViewerItemRecord quavizo_viewer_item_record:
                        value_out = (TReturnType)quavizo_viewer_item_record.BaseObject;
                        break;
                    case QuaviZoViewerItemAttachment quavizo_viewer_item_attachment:
                        value_out = (TReturnType)quavizo_viewer_item_attachment.BaseObject;
                        break;
                }
            }

            return result;
        }

        public static ActionResult AppendOrOverwriteFieldValue(IContext context, List<string> display_values, string new_value, string delimiter, bool allow_multi_select)
        {
            // Without multi-select, or with an empty list or an empty first entry, no prompt is
            // shown and the list is replaced below.
            if (allow_multi_select && display_values.Any() && !string.IsNullOrEmpty(display_values[0]))
            {
                var buttons = new List<CustomMessageBoxButton>();
                buttons.Add(new CustomMessageBoxButton("&Append To", "", true));
                buttons.Add(new CustomMessageBoxButton("&Overwrite", "", true));
                buttons.Add(new CustomMessageBoxButton("&Cancel", "", true));

                var choice = context.FormTools.ShowCustomMessageBox("",
                                                                    "Existing value detected",
                                                                    buttons,
                                                                    CustomMessageBoxIcons.Question,
                                                                    0,
                                                                    2,
                                                                    context.OwnerWindow);
                // The choice is matched against the buttons' positions; Cancel, or any other
                // value, leaves display_values untouched and returns Failure.
                switch (choice)
                {
                    case 0:
                        // For example, with "A" as the first entry, ";" as delimiter and "B" as
                        // the new value, the first entry becomes "A;B" and later entries stay.
                        display_values[0] = display_values[0] + delimiter + new_value;
                        return ActionResult.Success;
                    case 1:
                        display_values[0] = new_value;
                        return ActionResult.Success;
                    default:
                        return ActionResult.Failure;
                }
            }

            // Clearing first drops any further entries, so the list ends with exactly one item.
            display_values.Clear();
            display_values.Add(new_value);
            return ActionResult.Success;
        }
    }
}
