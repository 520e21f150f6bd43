// Stand-in of the Android OS's activity manager and of the other apps on the phone: the back stack and
// lifecycle of the app's activities, results between them, permission requests, and what implicit
// intents open (browser, share sheet, e-mail, dialer, contacts, camera, gallery) as printed lines.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;

namespace DeviceStandIn
{
    public static class Host
    {
        sealed class Entry
        {
            public Activity Activity;
            public int RequestCode = -1;
            public Action<int, Result, Intent> OnResult;
        }

        /// <summary>A camera, gallery or crop request waiting for the console's `pick file`.</summary>
        public sealed class PickRequest
        {
            public string Kind;
            public Func<string, Intent> Answer;
            public Action<Result, Intent> Deliver;
        }

        static readonly List<Entry> Stack = new List<Entry>();

        /// <summary>The activities of the back stack, bottom first.</summary>
        public static IReadOnlyList<Activity> Activities { get { lock (Stack) return Stack.Select(e => e.Activity).ToList(); } }

        public static PickRequest PendingPick { get; set; }
        public static (Activity Activity, Intent Intent, string[] Actions)? NfcDispatch { get; set; }

        internal static bool IsTaskRoot(Activity activity) { lock (Stack) return Stack.Count > 0 && Stack[0].Activity == activity; }

        static void Announce()
        {
            var top = Activities.LastOrDefault();
            Device.CurrentActivity = top;
            Device.Output?.Invoke("[activity] " + (top == null ? "(none)" : top.GetType().Name));
        }

        static void Safely(Action step)
        {
            try { step(); }
            catch (Exception e) { UiThread.Crash?.Invoke(e); }
        }

        /// <summary>Starts an activity (explicit intent) on the UI thread, or hands an implicit intent to another app.</summary>
        public static void StartActivity(Context from, Intent intent, int requestCode, Action<int, Result, Intent> onResult)
        {
            var requester = from as Activity ?? Device.CurrentActivity;
            onResult ??= requester == null ? null : new Action<int, Result, Intent>(requester.PerformActivityResult);
            if (intent.Component == null) { OtherApps(intent, requestCode, onResult); return; }
            if (!typeof(Activity).IsAssignableFrom(intent.Component))
                throw new ActivityNotFoundException("Unable to find explicit activity class " + intent.Component.FullName);
            Device.Post(() => Launch(intent, requestCode >= 0 ? requestCode : -1, requestCode >= 0 ? onResult : null));
        }

        static void Launch(Intent intent, int requestCode, Action<int, Result, Intent> onResult)
        {
            var previous = Activities.LastOrDefault();
            if (intent.Flags.HasFlag(ActivityFlags.SingleTop) && previous?.GetType() == intent.Component)
            {
                previous.Intent = intent;
                // Here the new intent arrives without the pause and resume around it that Android
                // gives a resumed activity receiving onNewIntent; the NFC path below does pause
                // and resume.
                Safely(() => previous.PerformNewIntent(intent));
                return;
            }
            if (previous != null && previous.Resumed) { previous.Resumed = false; Safely(previous.PerformPause); }

            var activity = (Activity)Activator.CreateInstance(intent.Component);
            activity.Intent = intent;
            lock (Stack) Stack.Add(new Entry { Activity = activity, RequestCode = requestCode, OnResult = onResult });
            Announce();
            Safely(() => activity.PerformCreate(null));
            activity.Created = true;
            if (!activity.Finishing && Activities.LastOrDefault() == activity)
            {
                Safely(activity.PerformStart);
                Safely(activity.PerformResume);
                activity.Resumed = true;
            }
            if (previous != null && Activities.Contains(previous))
            {
                if (previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true) Remove(previous, true);
                else Safely(previous.PerformStop);
            }
        }

        static void Remove(Activity activity, bool destroy)
        {
            lock (Stack) Stack.RemoveAll(e => e.Activity == activity);
            activity.Finishing = true;
            if (activity.Resumed) { activity.Resumed = false; Safely(activity.PerformPause); }
            if (destroy && !activity.IsDestroyed)
            {
                Safely(activity.PerformStop);
                Safely(activity.PerformDestroy);
                activity.IsDestroyed = true;
            }
        }

        /// <summary>Finishes an activity (after the current UI work): its result goes to whoever started it, the one below resumes.</summary>
        internal static void Finish(Activity activity)
        {
            activity.Finishing = true;
            Device.Post(() =>
            {
                Entry entry;
                bool wasTop;
                lock (Stack)
                {
                    entry = Stack.FirstOrDefault(e => e.Activity == activity);
                    if (entry == null) return;
                    wasTop = Stack.Last() == entry;
                    Stack.Remove(entry);
                }
                if (activity.Resumed) { activity.Resumed = false; Safely(activity.PerformPause); }
                if (wasTop) Announce();
                // The result is delivered before the activity below is started again, whereas
                // Android calls onActivityResult after that activity's onStart, just before its
                // onResume.
                if (entry.OnResult != null) Safely(() => entry.OnResult(entry.RequestCode, activity.ResultCode, activity.ResultData));
                if (wasTop)
                {
                    var top = Activities.LastOrDefault();
                    if (top != null && !top.Resumed)
                    {
                        Safely(top.PerformStart);
                        Safely(top.PerformResume);
                        top.Resumed = true;
                    }
                }
                Safely(activity.PerformStop);
                Safely(activity.PerformDestroy);
                activity.IsDestroyed = true;
            });
        }

        internal static void FinishAffinity(Activity activity)
        {
            // Task affinity is ignored: every activity below this one is finished, whereas
            // Android's finishAffinity finishes only those below that share this activity's
            // affinity.
            foreach (var a in Activities.TakeWhile(a => a != activity).Concat(new[] { activity }).Reverse()) Finish(a);
        }

        /// <summary>The app goes to the background: the top activity pauses and stops.</summary>
        internal static void MoveTaskToBack()
        {
            var top = Activities.LastOrDefault();
            if (top == null || !top.Resumed) return;
            top.Resumed = false;
            Safely(top.PerformPause);
            Safely(top.PerformStop);
            Device.Output?.Invoke("[activity] (background)");
        }

        /// <summary>
        /// A translucent screen of the system (a chooser, a dialog-style activity) opens over the app and
        /// closes: the top activity pauses and resumes without stopping.
        /// </summary>
        public static void PauseAndResume()
        {
            var top = Activities.LastOrDefault();
            if (top == null || !top.Resumed) return;
            top.Resumed = false;
            Safely(top.PerformPause);
            Safely(top.PerformResume);
            top.Resumed = true;
        }

        /// <summary>Activity.OnBackPressed's default: finish the activity.</summary>
        internal static void Back(Activity activity) => activity.Finish();

        /// <summary>The user answers a permission request (see Device.AnswerPermissions).</summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode, Action<int, string[], Permission[]> answer)
        {
            var results = Device.AnswerPermissions(permissions).Select(g => g ? Permission.Granted : Permission.Denied).ToArray();
            Device.Post(() => answer(requestCode, permissions, results));
        }

        /// <summary>Implicit intents: what the other apps of the phone do with them.</summary>
        static void OtherApps(Intent intent, int requestCode, Action<int, Result, Intent> onResult)
        {
            if (intent.Action == Intent.ActionChooser)
            {
                // No chooser is shown and the activity does not pause; the inner intent goes
                // straight to its handler, so one nobody handles throws ActivityNotFoundException,
                // which Android's chooser does not do.
                OtherApps((Intent)intent.GetExtra(Intent.ExtraIntent), requestCode, onResult);
                return;
            }
            var uri = intent.Data?.ToString();
            var scheme = intent.Data?.Scheme;
            switch (intent.Action)
            {
                case Intent.ActionView when scheme == "tel":
                case Intent.ActionDial:
                case Intent.ActionCall:
                    // ACTION_CALL only prints, like a dial, with no permission check; Android
                    // throws SecurityException for it when the CALL_PHONE permission is missing.
                    Need("dialer");
                    Device.Print("[dial] " + uri);
                    break;
                case Intent.ActionView when scheme == "smsto" || scheme == "sms":
                    Device.Print("[sms] " + uri);
                    break;
                case Intent.ActionView when scheme == "http" || scheme == "https":
                    Need("browser");
                    Device.Print("[browser] " + uri);
                    break;
                case Intent.ActionView:
                    Device.Print("[view] " + uri + (intent.Type == null ? "" : " " + intent.Type));
                    break;
                case Intent.ActionSend:
                    var stream = intent.GetParcelableExtra(Intent.ExtraStream) as Android.Net.Uri;
                    Device.Print("[share] " + intent.GetStringExtra(Intent.ExtraText) + (stream == null ? "" : " " + Device.PathOf(stream)));
                    break;
                case Intent.ActionInsert when uri != null && uri.Contains("contacts"):
                    Need("contacts");
                    var rows = intent.GetParcelableArrayExtra("data")?.OfType<ContentValues>() ?? Enumerable.Empty<ContentValues>();
                    Device.Print("[contacts] insert name=" + intent.GetStringExtra("name") + string.Concat(rows.Select(r => " | " + r)));
                    break;
                case Intent.ActionGetContent:
                    Ask("gallery", onResult, requestCode, path => new Intent().SetData(Android.Net.Uri.FromFile(new Java.IO.File(path))));
                    break;
                case MediaStore.ActionImageCapture:
                case Com.Yalantis.Ucrop.UCrop.ActionCrop:
                    var output = intent.GetParcelableExtra(MediaStore.ExtraOutput) as Android.Net.Uri;
                    Ask(intent.Action == MediaStore.ActionImageCapture ? "camera" : "crop", onResult, requestCode, path =>
                    {
                        // Without an output URI, this answer for the camera is a file URI, whereas
                        // Android's camera returns a small Bitmap in the "data" extra.
                        if (output == null) return new Intent().SetData(Android.Net.Uri.FromFile(new Java.IO.File(path)));
                        var target = Device.PathOf(output);
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        File.Copy(path, target, true);
                        return new Intent().SetData(output);
                    });
                    break;
                case Settings.ActionApplicationDetailsSettings:
                case "android.settings.LOCATION_SOURCE_SETTINGS":
                    Device.Print("[settings] " + (uri ?? intent.Action));
                    break;
                default:
                    throw new ActivityNotFoundException("No Activity found to handle Intent { act=" + intent.Action + " dat=" + uri + " }");
            }
        }

        static void Need(string app)
        {
            if (Device.Lacks(app)) throw new ActivityNotFoundException("No " + app + " app on this device");
        }

        static void Ask(string kind, Action<int, Result, Intent> onResult, int requestCode, Func<string, Intent> answer)
        {
            PendingPick = new PickRequest
            {
                Kind = kind,
                Answer = answer,
                Deliver = (result, data) => { if (requestCode >= 0) onResult?.Invoke(requestCode, result, data); },
            };
            Device.Output?.Invoke($"[{kind}] waiting for a picture (pick <file>)");
        }

        /// <summary>Answers the pending camera/gallery/crop request with a picture file (null: the user backs out).</summary>
        public static bool AnswerPick(string file)
        {
            var pick = PendingPick;
            if (pick == null) return false;
            PendingPick = null;
            Device.Post(() =>
            {
                if (file == null) pick.Deliver(Result.Canceled, null);
                else pick.Deliver(Result.Ok, pick.Answer(Path.GetFullPath(file)));
            });
            return true;
        }

        /// <summary>An NFC tag holding a URI (or text) record touches the phone.</summary>
        public static bool TouchNfc(string text)
        {
            var dispatch = NfcDispatch;
            // The system keeps a foreground dispatch only while its activity is in front.
            if (dispatch == null || Device.Lacks("nfc") || !dispatch.Value.Activity.Resumed) return false;
            var isUri = text.Contains(':');
            // A URI record abbreviates its scheme into the first byte, as tag writers do (NFC Forum URI prefixes).
            var prefixes = new[] { "", "http://www.", "https://www.", "http://", "https://" };
            // Only the first five URI identifier codes are used, so a URI such as one starting
            // with tel: goes out with code 0 and its full text, where a real tag writer would
            // abbreviate it.
            var code = isUri ? Enumerable.Range(0, prefixes.Length).Where(i => text.StartsWith(prefixes[i], StringComparison.OrdinalIgnoreCase)).OrderBy(i => -prefixes[i].Length).First() : 0;
            var payload = isUri ? new[] { (byte)code }.Concat(System.Text.Encoding.UTF8.GetBytes(text.Substring(prefixes[code].Length))).ToArray()
                : new byte[] { 2, (byte)'e', (byte)'n' }.Concat(System.Text.Encoding.UTF8.GetBytes(text)).ToArray();
            var record = new Android.Nfc.NdefRecord(Android.Nfc.NdefRecord.TnfWellKnown, payload);
            // The actions registered with the dispatch are not matched; the intent always carries
            // ACTION_TAG_DISCOVERED, whereas Android delivers ACTION_NDEF_DISCOVERED to a
            // foreground dispatch that filters for it.
            var intent = new Intent(Android.Nfc.NfcAdapter.ActionTagDiscovered) { Component = dispatch.Value.Activity.GetType() };
            intent.PutExtra(Android.Nfc.NfcAdapter.ExtraTag, new Android.Nfc.Tag());
            intent.PutParcelableArrayListExtra(Android.Nfc.NfcAdapter.ExtraNdefMessages, new List<IParcelable> { new Android.Nfc.NdefMessage(record) });
            Device.Post(() =>
            {
                var activity = dispatch.Value.Activity;
                if (activity.Resumed) { Safely(activity.PerformPause); }
                Safely(() => activity.PerformNewIntent(intent));
                if (activity.Resumed) { Safely(activity.PerformResume); }
            });
            return true;
        }

        /// <summary>Forgets every activity and pending request (a new start of the app).</summary>
        public static void Reset()
        {
            lock (Stack) Stack.Clear();
            PendingPick = null;
            NfcDispatch = null;
            Device.CurrentActivity = null;
        }
    }
}
