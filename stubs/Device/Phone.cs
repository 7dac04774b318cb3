// Stand-in for the phone itself: runs the app on the Android stand-in, shows its screen as text and
// plays touches, typing and keys on it. Used by Program and, in-process, by tests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.Host;
using Android.Views;
using Android.Widget;
using AndroidHUD;

namespace Device
{
    /// <summary>
    /// Start() launches the app; Command(line) runs one command on the UI thread, lets the
    /// pending UI work drain and returns the screen text.
    /// </summary>
    public sealed class Phone
    {
        /// <summary>
        /// Drives the app as a text-only phone: Start loads the app assembly and lets queued UI
        /// work settle, and each Command parses one line, runs its action on the UI thread through
        /// OnUi, drains again, then renders the top activity or dialog as an indented tree. Usage
        /// mistakes become "!" notes in that output, while other exceptions, including unhandled
        /// ones from any thread, are kept as crashes and each is printed once, tracked by
        /// crashesShown. The overlay text from AndHUD is appended last.
        /// </summary>
        private const string AppAssembly = "Garlezo.Inspections.Device.UI";
        private readonly List<string> notes = new List<string>();
        private int crashesShown;

        /// <summary>
        /// Exceptions the app did not catch, on the UI thread or a worker thread.
        /// </summary>
        public IReadOnlyList<Exception> Crashes
        {
            get
            {
                lock (Ui.Crashes)
                {
                    return Ui.Crashes.ToList();
                }
            }
        }

        /// <summary>
        /// The text of the progress overlay, or null when none shows.
        /// </summary>
        public string Hud => AndHUD.Shared.Text;

        private static UiThread Ui => UiThread.Main;

        static Phone()
        {
            AppDomain.CurrentDomain.UnhandledException += (s, e) => Crash((Exception)e.ExceptionObject);
        }

        public void Start()
        {
            Application.Start(Assembly.Load(AppAssembly));
            Drain();
        }

        /// <summary>
        /// Commands: screen, tap ID | tap LIST ROW [ID], long (as tap), type ID TEXT | type LIST ROW ID TEXT,
        /// key ID Enter|Del|Back|0-9, check ID, select SPINNER POS, expand LIST GROUP,
        /// draw ID x,y x,y ..., back, wait [SECONDS]. ID is a Resource.Id name, a number, or the
        /// type name of a view without an id (e.g. CaptureSignatureView).
        /// </summary>
        public string Command(string line)
        {
            notes.Clear();
            var parts = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var verb = parts.Length > 0 ? parts[0] : "screen";
            switch (verb)
            {
                case "screen":
                    break;
                case "tap":
                case "long":
                    OnUi(() => Tap(parts, verb == "long"));
                    break;
                case "type":
                    var typed = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                    OnUi(() => Type(typed));
                    break;
                case "key":
                    OnUi(() => Key(parts));
                    break;
                case "check":
                    OnUi(() => Check(parts));
                    break;
                case "select":
                    OnUi(() => Select(parts));
                    break;
                case "expand":
                    OnUi(() => Expand(parts));
                    break;
                case "draw":
                    OnUi(() => Draw(parts));
                    break;
                case "back":
                    OnUi(Activities.Back);
                    break;
                case "wait":
                    Wait(parts);
                    break;
                default:
                    notes.Add($"unknown command '{verb}'");
                    break;
            }

            Drain();
            return Screen();
        }

        private static void Drain()
        {
            Ui.WaitIdle(200, 10000);
        }

        private static int Number(string[] parts, int index, string what)
        {
            if (parts.Length <= index || !int.TryParse(parts[index], NumberStyles.Integer, CultureInfo.InvariantCulture, out var n))
            {
                throw new UsageException($"{parts[0]}: {what} expected");
            }

            return n;
        }

        private static int IdOf(string name)
        {
            if (int.TryParse(name, NumberStyles.Integer, CultureInfo.InvariantCulture, out var id))
            {
                return id;
            }

            try
            {
                return AppResources.Value("Id", name);
            }
            catch (KeyNotFoundException)
            {
                throw new UsageException($"no id '{name}'");
            }
        }

        private static bool IsIdName(string name)
        {
            try
            {
                AppResources.Value("Id", name);
                return true;
            }
            catch (KeyNotFoundException)
            {
                return false;
            }
        }

        private static Window TopWindow()
        {
            var top = Activities.Top ?? throw new UsageException("no activity");
            return Activities.TopDialog?.Window ?? top.Window;
        }

        private static IEnumerable<View> Tree(View view)
        {
            yield return view;
            if (view is ViewGroup group)
            {
                foreach (var child in group.Children.ToList())
                {
                    foreach (var v in Tree(child))
                    {
                        yield return v;
                    }
                }
            }
        }

        private static bool IsShown(View view)
        {
            for (var v = view; v != null; v = v.ParentView)
            {
                if (v.Visibility != ViewStates.Visible)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The view with that id in the top window (not inside list rows), preferring a shown one.
        /// A view without an id (e.g. the signature view) is named by its type.
        /// </summary>
        private static View Find(string name)
        {
            var views = Tree(TopWindow().Content).ToList();
            var found = IsIdName(name) || char.IsDigit(name[0]) || name[0] == '-'
                ? views.Where(v => v.Id == IdOf(name)).ToList()
                : views.Where(v => v.GetType().Name == name).ToList();
            return found.FirstOrDefault(IsShown) ?? found.FirstOrDefault() ?? throw new UsageException($"no view '{name}' on screen");
        }

        private static T Find<T>(string[] parts, int index) where T : View
        {
            if (parts.Length <= index)
            {
                throw new UsageException($"{parts[0]}: view id expected");
            }

            var view = Find(parts[index]);
            return view as T ?? throw new UsageException($"'{parts[index]}' is a {view.GetType().Name}, not a {typeof(T).Name}");
        }

        private static T Usable<T>(T view, string name) where T : View
        {
            if (!IsShown(view))
            {
                throw new UsageException($"'{name}' is not shown");
            }

            if (!view.Enabled)
            {
                throw new UsageException($"'{name}' is disabled");
            }

            return view;
        }

        private static ListRow Row(ListView list, string[] parts, int index)
        {
            var row = Number(parts, index, "row number");
            if (row < 0 || row >= list.Rows.Count)
            {
                throw new UsageException($"no row {row} (the list has {list.Rows.Count})");
            }

            return list.Rows[row];
        }

        private static void Touch(View view, bool longPress)
        {
            if (longPress)
            {
                // The long click fires at once, with no hold time before it.
                view.PerformLongClick();
                return;
            }

            // A first tap on a field that takes focus gives it the focus; later taps click it.
            if (view.FocusableInTouchMode && !view.HasFocus)
            {
                view.Window?.Focus(view);
                return;
            }

            view.PerformClick();
        }

        private static void Tap(string[] parts, bool longPress)
        {
            var view = Find<View>(parts, 1);
            if (view is ListView list && parts.Length >= 3)
            {
                Usable(list, parts[1]);
                var row = Row(list, parts, 2);
                if (parts.Length >= 4)
                {
                    var target = row.View.FindViewById(IdOf(parts[3])) ?? throw new UsageException($"no view '{parts[3]}' in row {parts[2]}");
                    Touch(Usable(target, parts[3]), longPress);
                }
                else if (longPress)
                {
                    row.View.PerformLongClick();
                }
                else if (row.View.HasClickHandler)
                {
                    // A row with its own Click handler takes the tap itself.
                    row.View.PerformClick();
                }
                else
                {
                    list.TapRow(row);
                }

                return;
            }

            Touch(Usable(view, parts[1]), longPress);
        }

        private static void Type(string[] parts)
        {
            // type LIST ROW ID TEXT types into a field of a list row.
            if (parts.Length > 2 && Find(parts[1]) is ListView list)
            {
                var words = parts[2].Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                var row = Row(Usable(list, parts[1]), words, 0);
                var id = words.Length > 1 ? words[1] : throw new UsageException("type: view id expected");
                var target = row.View.FindViewById(IdOf(id)) as EditText ?? throw new UsageException($"no field '{id}' in row {words[0]}");
                Usable(target, id).Window?.Focus(target);
                // The row field's whole text is set in one step after focusing, while typing on a
                // phone changes it one character at a time.
                target.Text = words.Length > 2 ? words[2] : string.Empty;
                return;
            }

            var field = Usable(Find<EditText>(parts, 1), parts[1]);
            field.Window?.Focus(field);
            // As for a row field, the text arrives in one assignment rather than keystroke by
            // keystroke.
            field.Text = parts.Length > 2 ? parts[2] : string.Empty;
        }

        /// <summary>
        /// Key down then up go to the view's KeyPress handlers; an unhandled Del deletes the last
        /// character, an unhandled digit is typed, and an unhandled Back goes back.
        /// </summary>
        private static void Key(string[] parts)
        {
            var view = Usable(Find<View>(parts, 1), parts[1]);
            var name = parts.Length > 2 ? parts[2] : throw new UsageException("key: key name expected");
            if (name.Length == 1 && char.IsDigit(name[0]))
            {
                name = "Num" + name;
            }

            if (!Enum.TryParse<Keycode>(name, true, out var code))
            {
                throw new UsageException($"key: unknown key '{parts[2]}'");
            }

            view.Window?.Focus(view);
            var handled = view.DispatchKey(new KeyEvent(KeyEventActions.Down, code));
            if (!handled && view is TextView text)
            {
                if (code == Keycode.Del && text.Text.Length > 0)
                {
                    // Removes the final character whatever the cursor position, whereas Android's
                    // Del deletes the character before the cursor.
                    text.Text = text.Text.Substring(0, text.Text.Length - 1);
                }
                else if (code >= Keycode.Num0 && code <= Keycode.Num9)
                {
                    text.Text += (char)('0' + (code - Keycode.Num0));
                }
            }

            handled |= view.DispatchKey(new KeyEvent(KeyEventActions.Up, code));
            if (!handled && code == Keycode.Back)
            {
                Activities.Back();
            }
        }

        private static void Check(string[] parts)
        {
            Usable(Find<CheckBox>(parts, 1), parts[1]).PerformClick();
        }

        private static void Select(string[] parts)
        {
            var spinner = Usable(Find<Spinner>(parts, 1), parts[1]);
            var position = Number(parts, 2, "position");
            if (spinner.Adapter == null || position < 0 || position >= spinner.Adapter.Count)
            {
                throw new UsageException($"no position {position} (the spinner has {spinner.Adapter?.Count ?? 0})");
            }

            // Sets the position directly; no drop-down list opens as it does when a spinner is
            // touched on a phone.
            spinner.SetSelection(position);
        }

        private static void Expand(string[] parts)
        {
            var list = Usable(Find<ExpandableListView>(parts, 1), parts[1]);
            var group = Number(parts, 2, "group number");
            if (!list.Expanded.Contains(group))
            {
                list.Toggle(group);
            }
        }

        /// <summary>
        /// Touch down at the first point, moves through the others, up at the last.
        /// </summary>
        private static void Draw(string[] parts)
        {
            var view = Usable(Find<View>(parts, 1), parts[1]);
            var points = parts.Skip(2).Select(p =>
            {
                var xy = p.Split(',');
                if (xy.Length != 2 || !float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var x) || !float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var y))
                {
                    throw new UsageException($"draw: '{p}' is not x,y");
                }

                return new[] { x, y };
            }).ToList();
            if (points.Count == 0)
            {
                throw new UsageException("draw: points expected");
            }

            // Events go straight to this view's OnTouchEvent, not through the parents' dispatch as
            // on Android, and carry one pointer with only an action and a position.
            view.OnTouchEvent(new MotionEvent(MotionEventActions.Down, points[0][0], points[0][1]));
            foreach (var p in points.Skip(1).Take(points.Count - 2))
            {
                view.OnTouchEvent(new MotionEvent(MotionEventActions.Move, p[0], p[1]));
            }

            var last = points[points.Count - 1];
            view.OnTouchEvent(new MotionEvent(MotionEventActions.Up, last[0], last[1]));
        }

        private static string Escape(string text) => text.Replace("\r", string.Empty).Replace("\n", "\\n");

        /// <summary>
        /// One line for a view, or null for a layout or blank view without an id.
        /// </summary>
        private static string Describe(View view)
        {
            var words = new List<string>();
            if (view.Id != -1)
            {
                words.Add("#" + (AppResources.Name("Id", view.Id) ?? view.Id.ToString(CultureInfo.InvariantCulture)));
            }

            words.Add(view.GetType().Name);
            var content = false;
            switch (view)
            {
                case Spinner spinner:
                    words.Add($"\"{Escape((spinner.SelectedView as TextView)?.Text ?? spinner.SelectedItem?.ToString() ?? string.Empty)}\"");
                    words.Add($"({spinner.SelectedItemPosition + 1} of {spinner.Adapter?.Count ?? 0})");
                    content = true;
                    break;
                case ListView list:
                    words.Add($"({list.Rows.Count} rows)");
                    content = true;
                    break;
                case TextView text:
                    if (text.Text.Length > 0 || view.Id != -1)
                    {
                        words.Add($"\"{Escape(text.Text)}\"");
                        content = true;
                    }

                    if (text.Underlined)
                    {
                        words.Add("underlined");
                    }

                    if (text.Text.Length == 0 && text.Hint != null)
                    {
                        words.Add($"hint=\"{Escape(text.Hint)}\"");
                    }

                    if (text is CheckBox check)
                    {
                        words.Add(check.Checked ? "checked" : "unchecked");
                        content = true;
                    }

                    if (text.TextColor.HasValue)
                    {
                        words.Add("fg=" + text.TextColor.Value);
                    }

                    if (text.BackgroundColor.HasValue)
                    {
                        words.Add("bg=" + text.BackgroundColor.Value);
                    }

                    break;
                case ImageView image:
                    if (image.Image != null)
                    {
                        words.Add("image=" + image.Image);
                    }

                    content = true;
                    break;
            }

            if (!view.Enabled)
            {
                words.Add("disabled");
            }

            if (view.HasFocus)
            {
                words.Add("focused");
            }

            var custom = view.GetType().Assembly != typeof(View).Assembly;
            return view.Id != -1 || content || custom ? string.Join(" ", words) : null;
        }

        private static void Render(StringBuilder screen, View view, int depth)
        {
            if (view == null || view.Visibility != ViewStates.Visible)
            {
                return;
            }

            var line = Describe(view);
            if (line != null)
            {
                screen.Append(' ', depth * 2).AppendLine(line);
                depth++;
            }

            if (view is ListView list)
            {
                for (var i = 0; i < list.Rows.Count; i++)
                {
                    var row = list.Rows[i];
                    var label = !(list is ExpandableListView elv) ? $"[{i}]"
                        : row.Child < 0 ? $"[{i}] group {row.Group}{(elv.Expanded.Contains(row.Group) ? " (open)" : string.Empty)}"
                        : $"[{i}] group {row.Group} child {row.Child}";
                    screen.Append(' ', depth * 2).AppendLine(label);
                    Render(screen, row.View, depth + 1);
                }
            }
            else if (view is ViewGroup group)
            {
                foreach (var child in group.Children)
                {
                    Render(screen, child, depth);
                }
            }
        }

        private static void Wait(string[] parts)
        {
            if (parts.Length > 1)
            {
                Thread.Sleep((int)(double.Parse(parts[1], CultureInfo.InvariantCulture) * 1000));
                return;
            }

            // Until the app's background work has ended, the overlay is gone and the UI thread is idle, at most a minute.
            var end = DateTime.UtcNow.AddMinutes(1);
            while (DateTime.UtcNow < end && !(Ui.WaitIdle(200, 1000) && AndHUD.Shared.Text == null && !Ui.BackgroundWorkRunning))
            {
            }
        }

        private static void Crash(Exception e)
        {
            var ui = Ui;
            if (ui != null)
            {
                lock (ui.Crashes)
                {
                    ui.Crashes.Add(e);
                }
            }

            Console.Error.WriteLine($"E/AndroidRuntime: FATAL EXCEPTION{System.Environment.NewLine}{e}");
        }

        /// <summary>
        /// Runs a command on the UI thread (after a layout pass, so lists show their rows); a
        /// usage error becomes a note, anything else thrown is a crash of the app.
        /// </summary>
        private void OnUi(Action action)
        {
            Ui.Run(() =>
            {
                try
                {
                    LayoutPass.Run();
                    action();
                }
                catch (UsageException e)
                {
                    notes.Add(e.Message);
                }
                catch (Exception e)
                {
                    Crash(e);
                }
            });
        }

        private string Screen()
        {
            var screen = new StringBuilder();
            Ui.Run(() =>
            {
                try
                {
                    LayoutPass.Run();
                }
                catch (Exception e)
                {
                    Crash(e);
                }

                notes.ForEach(n => screen.AppendLine("! " + n));
                var crashes = Crashes;
                for (; crashesShown < crashes.Count; crashesShown++)
                {
                    var lines = crashes[crashesShown].ToString().Split('\n');
                    screen.AppendLine("CRASH: " + string.Join("\n       ", lines.Take(8).Select(l => l.TrimEnd())));
                }

                var top = Activities.Top;
                if (top == null)
                {
                    screen.AppendLine("(no activity)");
                }
                else
                {
                    var dialog = Activities.TopDialog;
                    screen.Append('[').Append(top.GetType().Name).Append(']');
                    if (dialog != null)
                    {
                        screen.Append(" dialog").Append(dialog.Title != null ? $" \"{dialog.Title}\"" : string.Empty);
                    }

                    screen.AppendLine();
                    Render(screen, (dialog?.Window ?? top.Window).Content, 1);
                }

                var hud = AndHUD.Shared.Text;
                if (hud != null)
                {
                    screen.AppendLine($"HUD: {hud}");
                }
            });
            return screen.ToString().TrimEnd();
        }

        private sealed class UsageException : Exception
        {
            public UsageException(string message) : base(message)
            {
            }
        }
    }
}
