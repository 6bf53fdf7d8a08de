// Stand-in for the Android device and its screen: AndroidStandIn.Host, the control surface through which tests and the runner drive the app.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Android.App;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace AndroidStandIn
{
    public enum HostNetwork { WiFi, Mobile, None }

    /// <summary>An open dialog (a Forms alert or action sheet, or an Android AlertDialog), held until a button is pressed.</summary>
    public sealed class HostDialog
    {
        readonly Action<string> press;
        internal readonly object Source;

        internal HostDialog(object source, string title, string message, IEnumerable<string> buttons, Action<string> press)
        {
            Source = source; Title = title; Message = message; Buttons = buttons.Where(b => b != null).ToList(); this.press = press;
        }

        public string Title { get; }
        public string Message { get; }
        public IReadOnlyList<string> Buttons { get; }

        public void Press(string button) => Host.Input(() =>
        {
            if (!Buttons.Contains(button))
                throw new ArgumentException("No button \"" + button + "\" on " + this);
            Host.Write("press: " + button);
            press(button);
        });

        public override string ToString() => Title + " - " + Message + " [" + string.Join("] [", Buttons) + "]";
    }

    public static class Host
    {
        // Device settings.
        public static string Platform { get; set; } = Device.Android;
        public static TargetIdiom Idiom { get => idiom; set { idiom = value; Device.SetIdiom(value); } }
        static TargetIdiom idiom = TargetIdiom.Phone;
        public static bool OsPin { get; set; }
        /// <summary>With none, the app's connections fail as on a device without a network: they go through a proxy on a port that refuses them.</summary>
        public static HostNetwork Network { get => network; set { network = value; System.Net.WebRequest.DefaultWebProxy = value == HostNetwork.None ? new System.Net.WebProxy("http://127.0.0.1:9") : systemProxy; } }
        static HostNetwork network = HostNetwork.WiFi;
        static readonly System.Net.IWebProxy systemProxy = System.Net.WebRequest.DefaultWebProxy;
        public static HashSet<string> InstalledPackages { get; private set; } = new HashSet<string>();
        public static string DataDir { get; private set; }
        public static string AndroidId { get; private set; }

        // What runs and what the screen shows.
        public static Assembly AppAssembly { get; private set; }
        public static Activity Activity { get; private set; }
        public static Context ApplicationContext { get; private set; } = new Android.App.Application();
        public static Page CurrentPage { get; private set; }
        public static IReadOnlyList<Page> VisiblePages { get; private set; } = new Page[0];
        public static IReadOnlyList<HostDialog> Dialogs { get { lock (dialogs) return dialogs.ToList(); } }

        // Recorded.
        public static List<Intent> StartedIntents { get; } = new List<Intent>();
        public static List<Uri> OpenedUris { get; } = new List<Uri>();
        public static IReadOnlyList<string> Log { get { lock (log) return log.ToList(); } }
        /// <summary>Exceptions that escaped work on the UI thread (a crash on a device).</summary>
        public static List<Exception> Errors { get; } = new List<Exception>();
        public static event Action<string> Logged;

        internal static readonly Dictionary<BroadcastReceiver, IntentFilter> Receivers = new Dictionary<BroadcastReceiver, IntentFilter>();
        internal static readonly List<int> PendingResults = new List<int>();
        static readonly List<HostDialog> dialogs = new List<HostDialog>();
        static readonly List<string> log = new List<string>();
        static readonly Dictionary<Element, IVisualElementRenderer> renderers = new Dictionary<Element, IVisualElementRenderer>();
        static readonly Dictionary<Cell, Android.Views.View> cellViews = new Dictionary<Cell, Android.Views.View>();
        static readonly HashSet<Timer> timers = new HashSet<Timer>();
        static readonly object alertSubscriber = new object();
        static UiLoop loop;

        /// <summary>A new device whose private storage is dataDir: HOME and the XDG folders point inside it, so Personal is DataDir/files and ApplicationData DataDir/files/.config, as on Android.</summary>
        public static void Reset(string dataDir)
        {
            Kill();
            Platform = Device.Android; Idiom = TargetIdiom.Phone; OsPin = false; Network = HostNetwork.WiFi;
            InstalledPackages = new HashSet<string>();
            DataDir = Path.GetFullPath(dataDir);
            var home = Path.Combine(DataDir, "files");
            SetFolder("HOME", home);
            SetFolder("XDG_DOCUMENTS_DIR", home); // Personal, as on Android (.NET reads it before HOME/Documents)
            SetFolder("XDG_CONFIG_HOME", Path.Combine(home, ".config"));
            SetFolder("XDG_DATA_HOME", Path.Combine(home, ".local", "share"));
            var idFile = Path.Combine(DataDir, "android_id");
            if (!File.Exists(idFile))
                File.WriteAllText(idFile, Guid.NewGuid().ToString("N").Substring(0, 16));
            AndroidId = File.ReadAllText(idFile).Trim();
            lock (log) log.Clear();
            StartedIntents.Clear(); OpenedUris.Clear(); Errors.Clear();
        }

        /// <summary>The app's process ends, as when Android kills it: its main thread and timers stop and the screen empties; the device, its settings and storage stay.</summary>
        public static void Kill()
        {
            loop?.Stop();
            lock (timers) { foreach (var t in timers) t.Dispose(); timers.Clear(); }
            lock (dialogs) dialogs.Clear();
            Receivers.Clear(); PendingResults.Clear(); renderers.Clear(); cellViews.Clear();
            CurrentPage = null; VisiblePages = new Page[0]; Activity = null; AppAssembly = null;
            ApplicationContext = new Android.App.Application();
            Xamarin.Forms.Forms.Reset();
            Xamarin.Forms.Application.Current = null;
            loop = new UiLoop();
        }

        static void SetFolder(string variable, string path)
        {
            Directory.CreateDirectory(path);
            Environment.SetEnvironmentVariable(variable, path);
        }

        static void EnsureDevice()
        {
            if (loop == null)
                Reset(Path.Combine(Path.GetTempPath(), "androidstandin-" + Guid.NewGuid().ToString("N")));
        }

        /// <summary>Launches the app as Android does: the activity marked MainLauncher.</summary>
        public static Activity Start(Assembly appAssembly, Intent intent = null)
        {
            var type = appAssembly.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException("No [Activity(MainLauncher = true)] in " + appAssembly.GetName().Name);
            return Start(type, intent);
        }

        public static Activity Start(Type activityType, Intent intent = null)
        {
            EnsureDevice();
            AppAssembly = activityType.Assembly;
            return Run(() =>
            {
                var activity = (Activity)Activator.CreateInstance(activityType, true);
                activity.Intent = intent ?? new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher);
                Activity = activity;
                Write("start: " + activityType.Name);
                activity.PerformCreate(null);
                return activity;
            });
        }

        /// <summary>An intent for the running activity (OnNewIntent), e.g. from a notification.</summary>
        public static void Deliver(Intent intent) => Run(() => { Write("intent in: " + intent); Activity.PerformNewIntent(intent); });

        /// <summary>The result of an activity started with StartActivityForResult.</summary>
        public static void SetActivityResult(int requestCode, Result result, Intent data = null) => Run(() =>
        {
            if (!PendingResults.Remove(requestCode))
                throw new InvalidOperationException("No activity was started for result with request code " + requestCode);
            Write("result: " + requestCode + " " + result);
            Activity.PerformActivityResult(requestCode, result, data);
        });

        /// <summary>A system broadcast (e.g. Intent.ActionScreenOff) to the registered receivers.</summary>
        public static void Broadcast(Intent intent) => Run(() =>
        {
            foreach (var r in Receivers.Where(r => r.Value.Actions.Contains(intent.Action)).Select(r => r.Key).ToList())
                r.OnReceive(ApplicationContext, intent);
        });

        /// <summary>The device's back button.</summary>
        public static void Back() => Input(() => { Write("back"); Activity.OnBackPressed(); });

        /// <summary>A touch or key from the user, done on the UI thread after the running activity hears of it (OnUserInteraction), as Android's dispatch does.</summary>
        public static void Input(Action action) => Run(() => { Activity?.OnUserInteraction(); action(); });

        public static void PressDialog(string button)
        {
            var top = Dialogs.LastOrDefault() ?? throw new InvalidOperationException("No dialog is open; screen: " + Describe());
            top.Press(button);
        }

        public static IVisualElementRenderer RendererOf(Element element) => Run(() => renderers.TryGetValue(element, out var r) ? r : null);

        /// <summary>The row a shown table's cell got from its registered cell renderer; null without one.</summary>
        public static Android.Views.View CellViewOf(Cell cell) => Run(() => cellViews.TryGetValue(cell, out var v) ? v : null);

        // The UI thread.
        public static bool IsInvokeRequired => loop == null || Thread.CurrentThread != loop.Thread;

        public static void Run(Action action) => Run<object>(() => { action(); return null; });

        public static T Run<T>(Func<T> func)
        {
            EnsureDevice();
            if (!IsInvokeRequired)
            {
                var value = func();
                UpdateScreen();
                return value;
            }
            T result = default;
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                loop.Enqueue(() =>
                {
                    try { result = func(); UpdateScreen(); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    finally { done.Set(); }
                });
                if (!done.Wait(60000))
                    throw new TimeoutException("The UI thread did not run the work within 60 s; screen: " + Describe());
            }
            error?.Throw();
            return result;
        }

        /// <summary>Polls condition on the UI thread between queued work until it holds.</summary>
        public static void WaitFor(Func<bool> condition, int timeoutMs = 10000)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!Run(condition))
            {
                if (DateTime.UtcNow > deadline)
                    throw new TimeoutException("Condition not met within " + timeoutMs + " ms; screen: " + Describe());
                Thread.Sleep(15);
            }
        }

        /// <summary>Waits until the UI thread's queue has stayed empty for a moment.</summary>
        public static void Idle(int timeoutMs = 10000)
        {
            EnsureDevice();
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (DateTime.UtcNow < deadline)
            {
                var seen = loop.Processed;
                if (loop.IsIdle)
                {
                    Thread.Sleep(50);
                    if (loop.IsIdle && loop.Processed == seen)
                        return;
                }
                else
                    Thread.Sleep(5);
            }
            throw new TimeoutException("The UI thread stayed busy; screen: " + Describe());
        }

        public static string Describe()
        {
            var text = CurrentPage == null ? "no page" : PageName(CurrentPage);
            var open = Dialogs;
            return open.Count == 0 ? text : text + "; dialogs: " + string.Join("; ", open);
        }

        internal static void Post(Action action)
        {
            EnsureDevice();
            loop.Enqueue(Guarded(action));
        }

        // Work from the queue: an exception is the app crashing, recorded.
        internal static Action Guarded(Action action) => () =>
        {
            try { action(); UpdateScreen(); }
            catch (Exception e)
            {
                lock (Errors) Errors.Add(e);
                Write("error: " + e.GetType().Name + ": " + e.Message);
            }
        };

        internal static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            EnsureDevice();
            var owner = loop;
            Timer timer = null;
            timer = new Timer(_ => owner.Enqueue(Guarded(() =>
            {
                if (callback())
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                else
                    lock (timers) { timers.Remove(timer); timer.Dispose(); }
            })));
            lock (timers) timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        // Recording.
        public static void Write(string line)
        {
            lock (log) log.Add(line);
            Logged?.Invoke(line);
        }

        internal static void RecordIntent(Intent intent) { lock (StartedIntents) StartedIntents.Add(intent); Write("intent: " + intent); }
        internal static void RecordUri(Uri uri) { lock (OpenedUris) OpenedUris.Add(uri); Write("uri: " + uri); }

        // Dialogs.
        internal static void SubscribeAlerts()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(alertSubscriber, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(alertSubscriber, Page.ActionSheetSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(alertSubscriber, Page.AlertSignalName, (page, a) =>
                AddDialog(new HostDialog(a, a.Title, a.Message, new[] { a.Accept, a.Cancel }, b => { CloseDialog(a); a.SetResult(b == a.Accept); })));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(alertSubscriber, Page.ActionSheetSignalName, (page, a) =>
                AddDialog(new HostDialog(a, a.Title, null, (a.Buttons ?? new string[0]).Concat(new[] { a.Destruction, a.Cancel }), b => { CloseDialog(a); a.SetResult(b); })));
        }

        internal static void OpenDialog(AlertDialog d) => AddDialog(new HostDialog(d, d.Title, d.Message, d.Buttons.Select(b => b.Text), d.Press));

        static void AddDialog(HostDialog dialog)
        {
            lock (dialogs) dialogs.Add(dialog);
            Write("dialog: " + dialog);
        }

        internal static bool CloseDialog(object source)
        {
            lock (dialogs) return dialogs.RemoveAll(d => d.Source == source) > 0;
        }

        // The screen: after each piece of UI work, which pages show, their Appearing/Disappearing and renderers.
        static void UpdateScreen()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                var pages = new List<Page>();
                var app = Xamarin.Forms.Application.Current;
                Page leaf = null;
                if (app?.MainPage != null)
                {
                    var modals = app.MainPage.Navigation.ModalStack;
                    leaf = Visit(modals.Count > 0 ? modals[modals.Count - 1] : app.MainPage, pages);
                }
                foreach (var page in pages)
                    Show(page);
                var old = VisiblePages;
                if (pages.SequenceEqual(old) && leaf == CurrentPage)
                    return;
                VisiblePages = pages;
                if (leaf != CurrentPage && leaf != null)
                    Write("page: " + PageName(leaf));
                CurrentPage = leaf;
                foreach (var page in old.Reverse().Where(p => !pages.Contains(p)))
                    page.SendDisappearing();
                foreach (var page in pages.Where(p => !old.Contains(p)))
                    page.SendAppearing();
            }
        }

        static Page Visit(Page page, List<Page> pages)
        {
            pages.Add(page);
            switch (page)
            {
                case NavigationPage nav when nav.CurrentPage != null:
                    return Visit(nav.CurrentPage, pages);
                case FlyoutPage flyout:
                    if (flyout.Flyout != null && (flyout.IsPresented || flyout.ShouldShowSplitMode))
                        Visit(flyout.Flyout, pages);
                    return flyout.Detail != null ? Visit(flyout.Detail, pages) : page;
                case MultiPage<Page> multi when multi.CurrentPage != null:
                    return Visit(multi.CurrentPage, pages);
                default:
                    return page;
            }
        }

        // A shown element is on the platform and gets its registered renderer once; a table's cells get their rows.
        static void Show(Element element)
        {
            if (element is TableView table)
                foreach (var cell in table.Root.SelectMany(section => section).Where(c => !cellViews.ContainsKey(c)))
                    cellViews[cell] = Registrar.Registered.GetHandlerType(cell.GetType()) is Type t && typeof(CellRenderer).IsAssignableFrom(t)
                        ? ((CellRenderer)Activator.CreateInstance(t, true)).GetCell(cell, null, null, Xamarin.Forms.Forms.Context) : null;
            if (element is VisualElement visual)
            {
                if (!visual.IsPlatformEnabled)
                    visual.IsPlatformEnabled = true;
                if (!renderers.ContainsKey(visual))
                {
                    renderers[visual] = null;
                    var type = Registrar.Registered.GetHandlerType(visual.GetType());
                    if (type != null && typeof(IVisualElementRenderer).IsAssignableFrom(type) && type.Assembly != typeof(Element).Assembly)
                    {
                        var renderer = (IVisualElementRenderer)Activator.CreateInstance(type, true);
                        renderers[visual] = renderer;
                        renderer.SetElement(visual);
                    }
                }
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                if (!(child is Page))
                    Show(child);
        }

        static string PageName(Page page) => page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : " \"" + page.Title + "\"");

        /// <summary>The main thread: one thread running queued work, with its own SynchronizationContext.</summary>
        sealed class UiLoop : SynchronizationContext
        {
            readonly Queue<Action> queue = new Queue<Action>();
            readonly object gate = new object();
            bool stopped, busy;
            public readonly Thread Thread;
            public long Processed;

            public UiLoop()
            {
                Thread = new Thread(Loop) { IsBackground = true, Name = "Android main thread" };
                Thread.Start();
            }

            public bool IsIdle { get { lock (gate) return queue.Count == 0 && !busy; } }

            public void Enqueue(Action action)
            {
                lock (gate)
                {
                    if (stopped) return;
                    queue.Enqueue(action);
                    Monitor.Pulse(gate);
                }
            }

            // The work under way ends first: once the process is killed nothing of it runs.
            public void Stop()
            {
                lock (gate) { stopped = true; queue.Clear(); Monitor.Pulse(gate); }
                if (Thread.CurrentThread != this.Thread)
                    this.Thread.Join(10000);
            }

            void Loop()
            {
                SetSynchronizationContext(this);
                while (true)
                {
                    Action action;
                    lock (gate)
                    {
                        while (queue.Count == 0 && !stopped)
                            Monitor.Wait(gate);
                        if (stopped) return;
                        action = queue.Dequeue();
                        busy = true;
                    }
                    action();
                    lock (gate) { busy = false; Processed++; }
                }
            }

            public override void Post(SendOrPostCallback d, object state) => Enqueue(Guarded(() => d(state)));
            public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
