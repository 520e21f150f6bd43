// Stand-in of the person holding the phone: the device console. It starts the app as the Android
// launcher does and runs the console's commands (screen, click, type, check, item, menu, dialog, back,
// longpress, pick, scan, nfc, wait, quit) on the UI thread, lets the app settle, then prints what changed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace DeviceStandIn
{
    public class DeviceConsole
    {
        /// <summary>How long a command may take to settle (ms).</summary>
        public int SettleTimeoutMs { get; set; } = 15000;

        /// <summary>Whether `quit` was given.</summary>
        public bool Quit { get; private set; }

        /// <summary>What the app's start printed.</summary>
        public string StartOutput { get; private set; }

        /// <summary>
        /// Starts the app on a fresh back stack: the [Application] subclass of <paramref name="app"/> is created
        /// and its OnCreate runs, then the activity marked MainLauncher = true starts; waits until it settles.
        /// <paramref name="dataDir"/> (optional) becomes the device's data folder.
        /// </summary>
        public static DeviceConsole Start(Assembly app, string dataDir = null)
        {
            if (dataDir != null) Device.DataDir = dataDir;
            Device.LoadPlaces();
            Device.Post = UiThread.Post;
            // A new start ends the app's previous run, which went to the background first (its timers stop).
            UiThread.Invoke(Host.MoveTaskToBack);
            UiThread.Reset();
            UiThread.MarkIdle();
            Host.Reset();
            lock (Device.Dialogs) Device.Dialogs.Clear();
            Menus.Popup = null;
            Device.Camera = null;
            Device.Torch = false;
            lock (Device.Printed) Device.Printed.Clear();
            AppResources.AppAssembly = app;
            var console = new DeviceConsole();
            console.StartOutput = console.Capture(() =>
            {
                UiThread.Invoke(() =>
                {
                    // Android creates the Application class named in the manifest; this stub takes
                    // the first type in the assembly that has an Application attribute, and the
                    // base Application class when there is none.
                    var appType = app.GetTypes().FirstOrDefault(t => typeof(Application).IsAssignableFrom(t) && t.GetCustomAttribute<ApplicationAttribute>() != null)
                        ?? typeof(Application);
                    var application = (Application)(appType.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(appType)
                        : Activator.CreateInstance(appType, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer));
                    Device.Application = application;
                    application.OnCreate();
                    var main = app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                        ?? throw new InvalidOperationException("The app has no activity with MainLauncher = true");
                    var intent = new Intent(application, main).SetAction(Intent.ActionMain).AddCategory(Intent.CategoryLauncher);
                    Host.StartActivity(application, intent, -1, null);
                });
                UiThread.Settle(console.SettleTimeoutMs);
            });
            return console;
        }

        /// <summary>Runs one command line, lets the app settle and returns everything printed meanwhile.</summary>
        public string Execute(string commandLine) => Capture(() =>
        {
            var line = commandLine.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return;
            var space = line.IndexOf(' ');
            var command = space < 0 ? line : line.Substring(0, space);
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            // Leaving the app sends it to the background first (the top activity pauses and stops).
            if (command == "quit") { UiThread.Invoke(Host.MoveTaskToBack); UiThread.Settle(SettleTimeoutMs); Quit = true; return; }
            if (command == "screen") { Write(Screen()); return; }
            if (command == "wait")
            {
                System.Threading.Thread.Sleep(int.TryParse(rest, out var ms) ? ms : 1000);
                UiThread.Settle(SettleTimeoutMs);
                return;
            }
            var before = UiThread.IsCurrent ? null : Lines();
            if (command == "item")
            {
                // A user scrolls to an item before tapping it (the list's scroll listeners see it).
                var parts = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                try { UiThread.Invoke(() => (Find(parts.ElementAtOrDefault(0)) as AndroidX.RecyclerView.Widget.RecyclerView)?.UserScrollTo(int.TryParse(parts.ElementAtOrDefault(1), out var n) ? n : 0)); }
                catch (Exception e) { Write("error: " + (e.InnerException ?? e).Message); return; }
                UiThread.Settle(SettleTimeoutMs);
            }
            var activity = Device.CurrentActivity;
            try { UiThread.Invoke(() => Run(command, rest)); }
            catch (Exception e) { Write("error: " + (e.InnerException ?? e).Message); return; }
            UiThread.Settle(SettleTimeoutMs);
            if (Device.CurrentActivity != activity || before == null) return;
            var left = before.ToList();
            foreach (var changed in Lines())
                if (!left.Remove(changed)) Write(changed);
        });

        /// <summary>The screen: the top activity's name and its visible views, its lists' items, the open dialog and menu.</summary>
        public string Screen()
        {
            var sb = new StringBuilder();
            foreach (var l in Lines()) sb.AppendLine(l);
            return sb.ToString().TrimEnd('\n', '\r');
        }

        List<string> Lines()
        {
            var lines = new List<string>();
            UiThread.Invoke(() =>
            {
                var activity = Device.CurrentActivity;
                lines.Add(activity == null ? "(no activity)" : activity.GetType().Name);
                if (activity?.ContentView != null) Describe(activity.ContentView, 0, lines);
                var dialog = Device.OpenDialog;
                if (dialog != null)
                {
                    var buttons = string.Join(", ", new[] { dialog.Positive, dialog.Negative, dialog.Neutral }.Where(b => !string.IsNullOrEmpty(b)));
                    lines.Add($"dialog: {dialog.Title} / {dialog.Message} / {buttons}");
                    if (dialog.View != null) Describe(dialog.View, 1, lines);
                }
                if (Menus.Popup != null) lines.Add("menu: " + Menus.Popup.Menu);
            });
            return lines;
        }

        static void Describe(View view, int depth, List<string> lines)
        {
            if (view.Visibility != ViewStates.Visible) return;
            var id = view.Id == -1 ? null : AppResources.NameIn("id", view.Id);
            var text = view is TextView tv ? tv.Text : view is Android.Webkit.WebView wv ? wv.Url : view is Android.Gms.Maps.MapView mv ? mv.Describe() : null;
            var hint = view is TextView h ? h.Hint : view.GetType().GetProperty("Hint")?.GetValue(view) as string;
            var isList = IsList(view);
            var shown = id != null || !string.IsNullOrEmpty(text) || isList;
            if (shown)
            {
                var sb = new StringBuilder(new string(' ', depth * 2));
                if (id != null) sb.Append('#').Append(id).Append(' ');
                sb.Append(view.GetType().Name);
                if (text != null) sb.Append(" \"").Append(text.Replace("\n", "\\n")).Append('"');
                if (!view.Enabled) sb.Append(" [disabled]");
                if (view is CompoundButton cb && cb.Checked) sb.Append(" [checked]");
                if (!string.IsNullOrEmpty(hint)) sb.Append(" [hint \"").Append(hint).Append("\"]");
                if (isList) sb.Append($" ({((ViewGroup)view).ChildCount} items)");
                lines.Add(sb.ToString());
                if (view is IMenuHost host && host.Menu != null) lines.Add(new string(' ', depth * 2 + 2) + "menu: " + host.Menu);
            }
            if (!(view is ViewGroup group)) return;
            var inner = shown ? depth + 1 : depth;
            for (int i = 0; i < group.ChildCount; i++)
            {
                if (isList) lines.Add(new string(' ', inner * 2) + $"[{i}]");
                Describe(group.GetChildAt(i), isList ? inner + 1 : inner, lines);
            }
        }

        static bool IsList(View view)
        {
            for (var t = view.GetType(); t != null; t = t.BaseType)
                if (t.Name == "RecyclerView" || t.Name == "ListView") return true;
            return false;
        }

        void Run(string command, string rest)
        {
            var args = rest.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            switch (command)
            {
                case "click":
                    if (args.Length > 1) { (Find(args[0]) as TextView ?? throw new Exception("not a text")).TapSpanOver(args[1]); break; }
                    Click(Find(args.ElementAtOrDefault(0)));
                    break;
                case "type":
                    var field = Find(args.ElementAtOrDefault(0)) as TextView ?? throw new Exception("not a text field");
                    if (!field.Enabled) throw new Exception("disabled");
                    field.RequestFocus();
                    // The whole text is set in one step, where a person typing would change the
                    // field one key at a time.
                    field.Text = args.ElementAtOrDefault(1) ?? "";
                    (field as EditText)?.SetSelection(field.Length());
                    break;
                case "check":
                    var box = Find(args.ElementAtOrDefault(0)) as CompoundButton ?? throw new Exception("not a check box");
                    Click(box);
                    break;
                case "item":
                    var parts = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    var list = Find(parts.ElementAtOrDefault(0)) as ViewGroup ?? throw new Exception("not a list");
                    var n = int.TryParse(parts.ElementAtOrDefault(1), out var i) ? i : 0;
                    var item = list.GetChildAt(n) ?? throw new Exception($"the list has no item {n} ({list.ChildCount} items)");
                    // A tap on an item lands on the view under the finger that listens: the item itself, else its first listening view.
                    var target = parts.Length > 2 ? item.FindViewById(IdOf(parts[2])) ?? throw new Exception("no view #" + parts[2] + " in item " + n)
                        : item.HasClickListener ? item : item.Descendants().FirstOrDefault(v => v.HasClickListener && Visible(v)) ?? item;
                    Click(target);
                    break;
                case "menu":
                    var menuId = IdOf(args.ElementAtOrDefault(0));
                    var popup = Menus.Popup;
                    if (popup != null && popup.Choose(menuId)) { if (Menus.Popup == popup) Menus.Popup = null; break; }
                    if (Roots().SelectMany(r => r.Descendants()).Where(Visible).OfType<IMenuHost>().Any(h => h.Choose(menuId))) break;
                    throw new Exception("no menu shows #" + args.ElementAtOrDefault(0));
                case "dialog":
                    var open = Device.OpenDialog ?? throw new Exception("no dialog is open");
                    var which = args.ElementAtOrDefault(0);
                    var label = which == "positive" ? open.Positive : which == "negative" ? open.Negative : which == "neutral" ? open.Neutral : null;
                    if (string.IsNullOrEmpty(label)) throw new Exception("the dialog has no " + which + " button");
                    open.OnButton?.Invoke(which);
                    Device.CloseDialog(open);
                    break;
                case "back":
                    var top = Device.OpenDialog;
                    if (top != null) { if (top.Cancelable) { if (top.OnCancel != null) top.OnCancel(); else Device.CloseDialog(top); } }
                    else if (Menus.Popup != null) Menus.Popup = null;
                    else if (Host.PendingPick != null) Host.AnswerPick(null);
                    else Device.CurrentActivity?.OnBackPressed();
                    break;
                case "longpress":
                    // On a map (or the view holding it) at a point: longpress <id> <latitude> <longitude>.
                    var pressed = Find(args.ElementAtOrDefault(0));
                    var map = pressed as Android.Gms.Maps.MapView ?? pressed.Descendants().OfType<Android.Gms.Maps.MapView>().FirstOrDefault()
                        ?? throw new Exception("no map in #" + args.ElementAtOrDefault(0));
                    var at = (args.ElementAtOrDefault(1) ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (at.Length != 2 || !double.TryParse(at[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var lat)
                        || !double.TryParse(at[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var lon))
                        throw new Exception("longpress <id> <latitude> <longitude>");
                    if (!map.LongPress(lat, lon)) throw new Exception("the map takes no long press");
                    break;
                case "pick":
                    if (!File.Exists(rest)) throw new Exception("no file " + rest);
                    if (!Host.AnswerPick(rest)) throw new Exception("nothing asks for a picture");
                    break;
                case "scan":
                    if (!File.Exists(rest)) throw new Exception("no file " + rest);
                    (Device.Camera ?? throw new Exception("no camera is open"))(Path.GetFullPath(rest));
                    break;
                case "nfc":
                    if (!Host.TouchNfc(rest)) throw new Exception("nothing reads NFC tags now");
                    break;
                default:
                    throw new Exception("unknown command " + command);
            }
        }

        static void Click(View view)
        {
            if (!Visible(view)) throw new Exception("not visible");
            if (!view.Enabled) throw new Exception("disabled");
            // A tap reaches a click listener only while the view is clickable.
            if (view.HasClickListener && !view.Clickable) throw new Exception("not clickable");
            view.PerformClick();
        }

        static bool Visible(View view)
        {
            for (var v = view; v != null; v = v.Parent)
                if (v.Visibility != ViewStates.Visible) return false;
            return true;
        }

        static IEnumerable<View> Roots()
        {
            var dialog = Device.OpenDialog;
            if (dialog?.View != null) yield return dialog.View;
            if (Device.CurrentActivity?.ContentView != null) yield return Device.CurrentActivity.ContentView;
        }

        static int IdOf(string name)
        {
            var id = AppResources.IdOf("id", name ?? "");
            return id != 0 ? id : throw new Exception("no id " + name);
        }

        /// <summary>A view by id name: the open dialog's views first, visible ones before hidden ones.</summary>
        static View Find(string name)
        {
            var id = IdOf(name);
            var found = Roots().SelectMany(r => r.Descendants()).Where(v => v.Id == id).ToList();
            return found.FirstOrDefault(Visible) ?? found.FirstOrDefault() ?? throw new Exception("no view #" + name + " on the screen");
        }

        static void Write(string text) => Device.Output?.Invoke(text);

        string Capture(Action action)
        {
            var sb = new StringBuilder();
            var original = Device.Output;
            Device.Output = line => { lock (sb) sb.AppendLine(line); original?.Invoke(line); };
            try { action(); }
            finally { Device.Output = original; }
            lock (sb) return sb.ToString();
        }
    }
}
