// Stand-in for the phone's screen (Android's renderers can't run here): a plain text screen. It
// prints the top page (a modal first): its title, then its visible elements numbered, and reads
// commands: tap N, hold N, type N text, pick N item, back, quit. Alerts, action sheets and prompts
// are answered on it. It owns the UI thread: work posted to the main thread and async continuations
// run on it between commands, and pages get Appearing and Disappearing as they come and go.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using SignaturePad.Forms;
using Telerik.XamarinForms.RichTextEditor;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public class TextScreen
    {
        /// <summary>
        /// How long a held element stays pressed: longer than a long press.
        /// </summary>
        private static readonly TimeSpan HoldTime = TimeSpan.FromSeconds(1.5);

        private readonly ConcurrentQueue<string> _commands = new ConcurrentQueue<string>();
        private readonly ConcurrentQueue<Action> _work = new ConcurrentQueue<Action>();
        private readonly AutoResetEvent _signal = new AutoResetEvent(false);
        private readonly Thread _uiThread = Thread.CurrentThread;
        private readonly List<Dialog> _dialogs = new List<Dialog>();
        private readonly ConditionalWeakTable<object, View> _itemViews = new ConditionalWeakTable<object, View>();
        private List<Item> _items = new List<Item>();
        private Page _shown;
        private string _printed;
        private bool _quit;
        private bool _running;

        public static TextScreen Current { get; internal set; }

        public Application Application { get; internal set; }

        public TextWriter Output { get; set; } = Console.Out;

        public bool IsUiThread => Thread.CurrentThread == _uiThread;

        internal TextScreen()
        {
            SynchronizationContext.SetSynchronizationContext(new UiSynchronizationContext(this));
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => Open(new Dialog(args)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => Open(new Dialog(args)));
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, args) => Open(new Dialog(args)));
        }

        /// <summary>
        /// Queues work for the UI thread.
        /// </summary>
        public void Post(Action action)
        {
            _work.Enqueue(action);
            _signal.Set();
        }

        public void Show(string message) => Post(() => Output.WriteLine(message));

        public void Quit()
        {
            _quit = true;
            _signal.Set();
        }

        /// <summary>
        /// Runs the screen until the user quits: each line read from input is a command, or the
        /// answer to the open dialog. A command starts once the work before it is done.
        /// </summary>
        public void Run(TextReader input)
        {
            var reader = new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null)
                {
                    _commands.Enqueue(line);
                    _signal.Set();
                }
                _commands.Enqueue(null);
                _signal.Set();
            }) { IsBackground = true };
            reader.Start();

            _running = true;
            while (!_quit)
            {
                RunPending();
                Print();
                if (_commands.TryDequeue(out var command))
                {
                    Post(command == null ? (Action)Quit : () => Execute(command));
                }
                else if (!_quit)
                {
                    _signal.WaitOne();
                }
            }
            _running = false;
        }

        /// <summary>
        /// Prints the screen when it has changed since it was last printed.
        /// </summary>
        private void Print()
        {
            var text = Render();
            if (_running && text != _printed)
            {
                _printed = text;
                Output.Write(text + "> ");
                Output.Flush();
            }
        }

        /// <summary>
        /// Runs the UI thread's work until the condition holds or the time is up.
        /// </summary>
        public bool RunUntil(Func<bool> condition, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (true)
            {
                RunPending();
                if (condition())
                {
                    return true;
                }
                var left = end - DateTime.UtcNow;
                if (left <= TimeSpan.Zero)
                {
                    return false;
                }
                _signal.WaitOne(left < TimeSpan.FromMilliseconds(50) ? left : TimeSpan.FromMilliseconds(50));
            }
        }

        /// <summary>
        /// Runs what is queued for the UI thread, then brings the shown page up to date.
        /// </summary>
        public void RunPending()
        {
            do
            {
                while (_work.TryDequeue(out var action))
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        Output.WriteLine($"Unhandled exception: {e}");
                    }
                }
                UpdateShownPage();
            }
            while (!_work.IsEmpty);
        }

        /// <summary>
        /// The page on top: a modal first, then the current page of a navigation or tabbed page.
        /// </summary>
        public Page TopPage
        {
            get
            {
                var page = Application?.MainPage;
                if (page == null)
                {
                    return null;
                }
                page = page.Navigation.ModalStack.LastOrDefault() ?? page;
                while (page is IPageContainer<Page> container && container.CurrentPage != null)
                {
                    page = container.CurrentPage;
                }
                return page;
            }
        }

        private void UpdateShownPage()
        {
            var main = Application?.MainPage;
            if (main == null)
            {
                return;
            }
            foreach (var page in new[] { main }.Concat(main.Navigation.ModalStack))
            {
                EnablePlatform(page);
            }
            var top = TopPage;
            if (top != _shown)
            {
                var previous = _shown;
                _shown = top;
                previous?.SendDisappearing();
                // The page is drawn, then it appears.
                Print();
                top?.SendAppearing();
            }
        }

        private static void EnablePlatform(Page page)
        {
            page.IsPlatformEnabled = true;
            if (page is NavigationPage navigationPage)
            {
                foreach (var child in navigationPage.Navigation.NavigationStack)
                {
                    EnablePlatform(child);
                }
            }
            else if (page is IPageContainer<Page> container && container.CurrentPage != null)
            {
                EnablePlatform(container.CurrentPage);
            }
        }

        private void Open(Dialog dialog)
        {
            lock (_dialogs)
            {
                _dialogs.Add(dialog);
            }
            _signal.Set();
        }

        private Dialog OpenDialog
        {
            get
            {
                lock (_dialogs)
                {
                    // With several dialogs open, the oldest is shown and answered first in this
                    // stub; on Android each new dialog opens over the ones before it.
                    return _dialogs.FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// What the screen shows now, with its elements numbered.
        /// </summary>
        public string Render()
        {
            var text = new StringBuilder();
            var dialog = OpenDialog;
            if (dialog != null)
            {
                text.AppendLine($"==== {dialog.Title} ====");
                if (!string.IsNullOrEmpty(dialog.Message))
                {
                    text.AppendLine(dialog.Message);
                }
                for (var i = 0; i < dialog.Buttons.Count; i++)
                {
                    text.AppendLine($"{i + 1,3}  <{dialog.Buttons[i]}>");
                }
                if (dialog.Prompt != null)
                {
                    text.AppendLine($"     (type the answer{(string.IsNullOrEmpty(dialog.Prompt.Placeholder) ? "" : $", {dialog.Prompt.Placeholder}")}, or the number of a button)");
                }
                return text.ToString();
            }

            var page = TopPage;
            _items = new List<Item>();
            if (page == null)
            {
                return "";
            }
            text.AppendLine($"==== {(string.IsNullOrEmpty(page.Title) ? page.GetType().Name : page.Title)} ====");
            foreach (var toolbarItem in page.ToolbarItems)
            {
                Add(text, 0, $"<{toolbarItem.Text}>", new Item { Tap = () => ((IMenuItemController)toolbarItem).Activate() });
            }
            Describe(page, text, 0);
            return text.ToString();
        }

        private void Add(StringBuilder text, int depth, string description, Item item)
        {
            description = description.Replace("\n", "\n     " + new string(' ', depth * 2));
            if (item == null)
            {
                text.AppendLine($"     {new string(' ', depth * 2)}{description}");
                return;
            }
            _items.Add(item);
            text.AppendLine($"{_items.Count,3}  {new string(' ', depth * 2)}{description}");
        }

        private void Describe(Element element, StringBuilder text, int depth)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            // Only the first tap recognizer is used, and a single tap fires it whatever its
            // NumberOfTapsRequired, unlike Android, where each recognizer fires on its own count
            // of taps.
            var tap = (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
            var tapItem = tap == null ? null : new Item { Tap = () => tap.SendTapped((View)element) };
            var enabled = !(element is VisualElement ve) || ve.IsEnabled ? "" : " (disabled)";

            switch (element)
            {
                case Label label:
                    var labelText = label.FormattedText?.ToString() ?? label.Text;
                    if (!string.IsNullOrWhiteSpace(labelText))
                    {
                        Add(text, depth, labelText.Trim(), tapItem);
                    }
                    return;
                case Entry entry:
                    Add(text, depth, $"[{entry.Placeholder}: {(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}]{enabled}", new Item { Type = value => Type(entry, () => entry.Text = value) });
                    return;
                case Editor editor:
                    Add(text, depth, $"[{editor.Placeholder}: {editor.Text}]{enabled}", new Item { Type = value => Type(editor, () => editor.Text = value) });
                    return;
                case SearchBar searchBar:
                    Add(text, depth, $"[{searchBar.Placeholder}: {searchBar.Text}]{enabled}", new Item { Type = value => Type(searchBar, () => searchBar.Text = value) });
                    return;
                case RadRichTextEditor richTextEditor:
                    Add(text, depth, $"[rich text: {PlainText(richTextEditor.Html)}]{enabled}",
                        new Item { Type = value => Type(richTextEditor, () => richTextEditor.Type(value)), Tap = richTextEditor.EditBlocker.Tap });
                    return;
                case SignaturePadView signaturePad:
                    var signed = signaturePad.Strokes.Any(s => s.Any()) ? "signed" : signaturePad.BackgroundImageView.Source != null ? "saved signature" : "blank";
                    Add(text, depth, $"[signature pad: {signed}]{enabled}", new Item { Type = value => Sign(signaturePad, value) });
                    return;
                case Button button:
                    Add(text, depth, $"<{(string.IsNullOrEmpty(button.Text) ? "button" : button.Text)}>{enabled}", new Item { Tap = () => Press(button), Hold = () => Hold(button) });
                    return;
                case ImageButton imageButton:
                    Add(text, depth, $"<image button>{enabled}", new Item { Tap = () => Press(imageButton), Hold = () => Hold(imageButton) });
                    return;
                // Tapping a disabled switch, check box or radio button still changes it in this
                // stub, unlike Android, where a disabled control ignores taps.
                case Switch toggle:
                    Add(text, depth, $"[switch: {(toggle.IsToggled ? "on" : "off")}]{enabled}", new Item { Tap = () => toggle.IsToggled = !toggle.IsToggled });
                    return;
                case CheckBox checkBox:
                    Add(text, depth, $"[{(checkBox.IsChecked ? "x" : " ")}]{enabled}", new Item { Tap = () => checkBox.IsChecked = !checkBox.IsChecked });
                    return;
                case RadioButton radioButton:
                    Add(text, depth, $"({(radioButton.IsChecked ? "o" : " ")}) {radioButton.Content}{enabled}", new Item { Tap = () => radioButton.IsChecked = true });
                    return;
                case Picker picker:
                    Add(text, depth, $"[{picker.Title}: {(picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "")}] of {string.Join(", ", picker.Items)}{enabled}",
                        new Item { Pick = value => Pick(picker, value) });
                    return;
                // A disabled date or time picker still takes a typed value in this stub, unlike
                // Android, where it opens no dialog.
                case DatePicker datePicker:
                    Add(text, depth, $"[date: {datePicker.Date:yyyy-MM-dd}]{enabled}", new Item { Type = value => datePicker.Date = DateTime.Parse(value) });
                    return;
                case TimePicker timePicker:
                    Add(text, depth, $"[time: {timePicker.Time:hh\\:mm}]{enabled}", new Item { Type = value => timePicker.Time = TimeSpan.Parse(value) });
                    return;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                    {
                        Add(text, depth, "(busy)", null);
                    }
                    return;
                case ProgressBar progressBar:
                    Add(text, depth, $"(progress {progressBar.Progress:P0})", null);
                    return;
                case ItemsView itemsView:
                    DescribeItems(itemsView, text, depth);
                    return;
            }

            if (tapItem != null)
            {
                Add(text, depth, "<tap>", tapItem);
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                Describe(child, text, depth);
            }
        }

        /// <summary>
        /// An items view's header and footer are not shown in this stub, unlike Android, which
        /// draws them with the items.
        /// </summary>
        private void DescribeItems(ItemsView list, StringBuilder text, int depth)
        {
            var items = list.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            if (items.Count == 0)
            {
                var emptyView = list.EmptyView;
                if (emptyView is View view)
                {
                    Describe(view, text, depth);
                }
                else if (emptyView != null)
                {
                    Add(text, depth, emptyView.ToString(), null);
                }
                return;
            }
            for (var index = 0; index < items.Count; index++)
            {
                var item = items[index];
                Add(text, depth, $"- item {index + 1}", new Item { Tap = () => Select(list as SelectableItemsView, item) });
                var view = ItemView(list, item, list.ItemTemplate);
                if (view != null)
                {
                    Describe(view, text, depth + 1);
                }
                else
                {
                    Add(text, depth + 1, item?.ToString(), null);
                }
            }
        }

        /// <summary>
        /// The item's template filled with the item; kept while the item lives, as a recycled cell.
        /// </summary>
        private View ItemView(ItemsView list, object item, DataTemplate template)
        {
            if (item == null || template == null)
            {
                return null;
            }
            if (_itemViews.TryGetValue(item, out var cached))
            {
                return cached;
            }
            if (template is DataTemplateSelector selector)
            {
                template = selector.SelectTemplate(item, list);
            }
            if (!(template.CreateContent() is View view))
            {
                return null;
            }
            view.Parent = list;
            view.BindingContext = item;
            _itemViews.Add(item, view);
            return view;
        }

        private static void Select(SelectableItemsView view, object item)
        {
            if (view == null || view.SelectionMode == SelectionMode.None)
            {
                return;
            }
            if (view.SelectionMode == SelectionMode.Single)
            {
                view.SelectedItem = item;
            }
            else if (view.SelectedItems.Contains(item))
            {
                view.SelectedItems.Remove(item);
            }
            else
            {
                view.SelectedItems.Add(item);
            }
        }

        private static void Press(IButtonController button)
        {
            if (!((VisualElement)button).IsEnabled)
            {
                return;
            }
            button.SendPressed();
            button.SendReleased();
            button.SendClicked();
        }

        /// <summary>
        /// A long press: the button is pressed, held while the app runs, then released. As on the
        /// phone, the release still clicks it.
        /// </summary>
        private void Hold(IButtonController button)
        {
            if (!((VisualElement)button).IsEnabled)
            {
                return;
            }
            button.SendPressed();
            RunUntil(() => false, HoldTime);
            button.SendReleased();
            button.SendClicked();
        }

        /// <summary>
        /// Signing: each word of the text is drawn as one stroke, its letters setting the pen's
        /// height, after what the pad already holds.
        /// </summary>
        private static void Sign(SignaturePadView pad, string value)
        {
            if (!pad.IsEnabled)
            {
                return;
            }
            var x = 10;
            var strokes = new List<IEnumerable<Point>>();
            foreach (var word in value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                strokes.Add(word.Select(c => new Point(x += 6, 20 + c % 16 * 2)).ToList());
                x += 10;
            }
            pad.Strokes = pad.Strokes.Concat(strokes).ToList();
        }

        /// <summary>
        /// The text of an HTML document, a line for each paragraph.
        /// </summary>
        private static string PlainText(string html)
        {
            var text = Regex.Replace(html ?? "", @"<br\s*/?>|</p>|</div>|</li>", "\n", RegexOptions.IgnoreCase);
            return WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", "")).Trim();
        }

        /// <summary>
        /// Typing focuses the field, sets its text, then leaves it.
        /// </summary>
        private static void Type(VisualElement field, Action setText)
        {
            // Only IsEnabled is checked in this stub: a read-only field still takes text and
            // MaxLength doesn't cut it short, unlike Android, where a read-only field can't be
            // typed into and typing stops at MaxLength. The text is also set in one step, so
            // TextChanged is raised once, not once for each keystroke as on the phone.
            if (!field.IsEnabled)
            {
                return;
            }
            ((IVisualElementController)field).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            setText();
            ((IVisualElementController)field).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
        }

        /// <summary>
        /// A disabled picker still changes in this stub, unlike Android, where a disabled picker
        /// opens no list.
        /// </summary>
        private static void Pick(Picker picker, string value)
        {
            var index = picker.Items.IndexOf(picker.Items.FirstOrDefault(i => string.Equals(i, value, StringComparison.OrdinalIgnoreCase)));
            if (index < 0 && int.TryParse(value, out var number))
            {
                index = number - 1;
            }
            if (index < 0 || index >= picker.Items.Count)
            {
                throw new ArgumentException($"'{value}' is not one of {string.Join(", ", picker.Items)}");
            }
            picker.SelectedIndex = index;
        }

        /// <summary>
        /// Carries out one command, or answers the open dialog.
        /// </summary>
        public void Execute(string line)
        {
            line = line?.Trim() ?? "";
            var dialog = OpenDialog;
            if (dialog != null)
            {
                if (dialog.Answer(line))
                {
                    lock (_dialogs)
                    {
                        _dialogs.Remove(dialog);
                    }
                }
                return;
            }

            var parts = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            var verb = parts.FirstOrDefault()?.ToLowerInvariant();
            if (verb == null)
            {
                return;
            }
            if (verb == "quit")
            {
                Quit();
                return;
            }
            if (verb == "back")
            {
                var root = Application?.MainPage?.Navigation.ModalStack.LastOrDefault() ?? Application?.MainPage;
                // When the main page doesn't handle back, nothing happens in this stub, unlike
                // Android, where the activity then closes.
                if (root != null && !root.SendBackButtonPressed() && root != Application.MainPage)
                {
                    root.Navigation.PopModalAsync();
                }
                return;
            }
            if (parts.Length < 2 || !int.TryParse(parts[1], out var number) || number < 1 || number > _items.Count)
            {
                Output.WriteLine("Commands: tap N, hold N, type N text, pick N item, back, quit");
                return;
            }
            var item = _items[number - 1];
            var argument = parts.Length > 2 ? parts[2] : "";
            switch (verb)
            {
                case "tap" when item.Tap != null:
                    item.Tap();
                    break;
                case "hold" when item.Hold != null:
                    item.Hold();
                    break;
                case "type" when item.Type != null:
                    item.Type(argument);
                    break;
                case "pick" when item.Pick != null:
                    item.Pick(argument);
                    break;
                default:
                    Output.WriteLine($"{verb} does not apply to {number}");
                    break;
            }
        }

        private class Item
        {
            public Action Tap;
            public Action Hold;
            public Action<string> Type;
            public Action<string> Pick;
        }

        private class Dialog
        {
            private readonly AlertArguments _alert;
            private readonly ActionSheetArguments _sheet;

            public Dialog(AlertArguments alert)
            {
                _alert = alert;
                Title = alert.Title;
                Message = alert.Message;
                Buttons = new[] { alert.Accept, alert.Cancel }.Where(b => b != null).ToList();
            }

            public Dialog(ActionSheetArguments sheet)
            {
                _sheet = sheet;
                Title = sheet.Title;
                Buttons = new[] { sheet.Destruction }.Concat(sheet.Buttons ?? new string[0]).Concat(new[] { sheet.Cancel }).Where(b => b != null).ToList();
            }

            public Dialog(PromptArguments prompt)
            {
                Prompt = prompt;
                Title = prompt.Title;
                Message = prompt.Message;
                Buttons = new[] { prompt.Accept, prompt.Cancel }.Where(b => b != null).ToList();
            }

            public string Title { get; }
            public string Message { get; }
            public List<string> Buttons { get; }
            public PromptArguments Prompt { get; }

            /// <summary>
            /// A button by its number or its text; for a prompt, any other text is the answer.
            /// </summary>
            public bool Answer(string line)
            {
                var button = int.TryParse(line, out var number) && number >= 1 && number <= Buttons.Count
                    ? Buttons[number - 1]
                    : Buttons.FirstOrDefault(b => string.Equals(b, line, StringComparison.OrdinalIgnoreCase));
                // The prompt's MaxLength is not applied to a typed answer in this stub, unlike
                // Android, where the prompt's field stops at MaxLength.
                if (Prompt != null)
                {
                    Prompt.SetResult(button == null ? line : button == Prompt.Cancel ? null : Prompt.InitialValue ?? "");
                    return true;
                }
                if (button == null)
                {
                    return false;
                }
                if (_alert != null)
                {
                    _alert.SetResult(button == _alert.Accept);
                }
                else
                {
                    _sheet.SetResult(button);
                }
                return true;
            }
        }

        private class UiSynchronizationContext : SynchronizationContext
        {
            private readonly TextScreen _screen;

            public UiSynchronizationContext(TextScreen screen)
            {
                _screen = screen;
            }

            public override void Post(SendOrPostCallback d, object state) => _screen.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (_screen.IsUiThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    _screen.Post(() =>
                    {
                        try
                        {
                            d(state);
                        }
                        finally
                        {
                            done.Set();
                        }
                    });
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
