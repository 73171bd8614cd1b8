// Stand-in for the hosts' part: the context that the desktop app and the service hand the
// connector, with each dialog as a prompt on the console.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Tools;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.UI.BrowseWindow;
using PriraTor.Connectors.Sdk.UI.BrowseWindow.Presenters;

namespace Host
{
    public class ConsoleContext : IContext, PriraTor.Connectors.Sdk.Service.IContext, IFormTools, IProgressItems
    {
        private class ProgressItem : IProgressItem
        {
            public TextWriter Output;

            public string StatusMessage
            {
                get => null;
                set => Output.WriteLine("Progress: " + value);
            }

            public void Complete(string message) => Output.WriteLine("Progress: " + message);

            public void Dispose()
            {
            }
        }

        private readonly TextReader _input;
        private readonly TextWriter _output;

        public ConsoleContext(TextReader input, TextWriter output)
        {
            _input = input;
            _output = output;
        }

        public bool RoutingMode { get; set; }
        public bool RunningAsService => false;
        public object OwnerWindow => null;
        public IFormTools FormTools => this;
        public IProgressItems ProgressItems => this;

        public void LogDebugMessage(LogLevel log_level, string message) => Console.Error.WriteLine($"[{log_level}] {message}");

        public void LogException(LogLevel log_level, Exception ex, bool log_inner_exceptions = false) => _output.WriteLine($"Logged exception: {ex.Message}");

        public void LogUserErrorMessage(string message) => _output.WriteLine("Error: " + message);

        public IProgressItem CreateItem(string title, string message, int timeout_seconds)
        {
            _output.WriteLine("Progress: " + title);
            return new ProgressItem { Output = _output };
        }

        public ActionResult ShowChooseFromListForm(string title, string message, List<string> items, IEnumerable<int> initial_selection, bool multi_select, out IEnumerable<int> selected, ISetting position = null, object owner = null)
        {
            _output.WriteLine($"== {title} ==");
            for (int i = 0; i < items.Count; i++)
                _output.WriteLine($"{i + 1,3} {items[i]}");
            _output.WriteLine(multi_select ? "Type one or more numbers, or an empty line to cancel:" : "Type a number, or an empty line to cancel:");

            selected = null;
            while (true)
            {
                var line = _input.ReadLine();
                if (string.IsNullOrWhiteSpace(line)) return ActionResult.Cancelled;
                var numbers = line.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => int.TryParse(x, out var n) ? n - 1 : -1).ToList();
                if (numbers.All(n => n >= 0 && n < items.Count) && (multi_select || numbers.Count == 1))
                {
                    selected = numbers;
                    return ActionResult.Success;
                }
                _output.WriteLine("Not a valid choice, try again:");
            }
        }

        public int ShowCustomMessageBox(string text, string caption, List<CustomMessageBoxButton> buttons, CustomMessageBoxIcons icon, int default_button, int cancel_button, object owner)
        {
            _output.WriteLine($"== {caption} == {text}");
            for (int i = 0; i < buttons.Count; i++)
                _output.WriteLine($"{i + 1,3} {buttons[i].Text.Replace("&", "")}");
            _output.WriteLine("Type a button's number, or an empty line to cancel:");
            return int.TryParse(_input.ReadLine(), out var n) && n >= 1 && n <= buttons.Count ? n - 1 : cancel_button;
        }

        /// <summary>
        /// Shows the browse window that the view stands for, until an item is chosen (true) or the
        /// window is cancelled (false).
        /// </summary>
        public bool? ShowDialog(object view, ISetting position, object owner)
        {
            var presenter = (BrowseWindowPresenter)view;
            presenter.OpenRootAsync().GetAwaiter().GetResult();
            while (true)
            {
                _output.WriteLine($"== {presenter.Mediator.WindowTitle}: {string.Join(" > ", presenter.Path.Select(x => x.Name))} ==");
                for (int i = 0; i < presenter.Items.Count; i++)
                {
                    var item = presenter.Items[i];
                    _output.WriteLine($"{i + 1,3} {item.Name}{(item.ContainerType != ContainerTypes.NONE ? " [open]" : "")}{(item.CanSelect ? " [choose]" : "")}");
                }
                var menu = presenter.Mediator.GetViewerContextMenu(presenter.Path.LastOrDefault());
                _output.WriteLine("Menu: " + string.Join(", ", menu.Select(x => x.Header + (x.IsEnabled ? "" : " (disabled)"))));
                _output.WriteLine("Type a number, 'open N', 'up', 'search TERM', a menu item, or an empty line to cancel:");

                var line = _input.ReadLine()?.Trim();
                if (string.IsNullOrEmpty(line)) return false;
                var menu_item = menu.FirstOrDefault(x => x.Header.Equals(line, StringComparison.OrdinalIgnoreCase));
                if (menu_item != null)
                {
                    if (menu_item.IsEnabled) menu_item.Command();
                    else _output.WriteLine(menu_item.Header + " is not available.");
                    continue;
                }
                if (line == "up" && presenter.Path.Count > 1)
                {
                    presenter.OpenAsync(presenter.Path[presenter.Path.Count - 2]).GetAwaiter().GetResult();
                    continue;
                }
                if (line.StartsWith("search "))
                {
                    if (!presenter.SearchAsync(line.Substring(7)).GetAwaiter().GetResult())
                        _output.WriteLine("The search failed.");
                    continue;
                }

                var open = line.StartsWith("open ");
                if (!int.TryParse(open ? line.Substring(5) : line, out var number) || number < 1 || number > presenter.Items.Count)
                {
                    _output.WriteLine("Not a valid choice.");
                    continue;
                }
                var chosen = presenter.Items[number - 1];
                if (!open && chosen.CanSelect)
                {
                    presenter.SelectedItem = chosen;
                    return true;
                }
                if (chosen.ContainerType != ContainerTypes.NONE)
                    presenter.OpenAsync(chosen).GetAwaiter().GetResult();
                else
                    _output.WriteLine("That item can be neither opened nor chosen.");
            }
        }
    }
}
