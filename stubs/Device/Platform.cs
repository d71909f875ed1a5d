// Stands in for the phone and the Xamarin.Forms platform: the UI thread with its dispatcher loop,
// IPlatformServices, the ticker, the system resources and the store of Application.Properties.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DeviceStandIn
{
    /// <summary>Console output shared by all threads; one call writes whole lines.</summary>
    static class Out
    {
        static readonly object Gate = new object();

        public static void Write(string text)
        {
            lock (Gate) { Console.Out.Write(text); Console.Out.Flush(); }
        }

        public static void Line(string line) => Write(line + "\n");

        public static void Error(string what, Exception e)
        {
            while (e is AggregateException || e is TargetInvocationException) e = e.InnerException ?? e;
            Line($"ERROR {what}: {e.GetType().Name}: {OneLine(e.Message)}");
        }

        public static string OneLine(string s) => (s ?? "").Replace("\r", "").Replace("\n", " ");
    }

    /// <summary>The one UI thread: a dispatcher loop that is also its SynchronizationContext.</summary>
    sealed class UiThread : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback, object)> _queue = new();
        readonly Thread _thread;
        int _busy;
        long _lastWork = Environment.TickCount64;

        public UiThread()
        {
            _thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
            _thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == _thread;

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state) in _queue.GetConsumingEnumerable())
            {
                _busy = 1;
                try { callback(state); }
                catch (Exception e) { Out.Error("app", e); }
                _lastWork = Environment.TickCount64;
                _busy = 0;
            }
        }

        public override void Post(SendOrPostCallback d, object state) => _queue.Add((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent) d(state); else Run(() => d(state)).Wait();
        }

        public override SynchronizationContext CreateCopy() => this;

        public void Post(Action action) => Post(_ => action(), null);

        /// <summary>Runs the function on the UI thread; the task ends with its result.</summary>
        public Task<T> Run<T>(Func<T> func)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try { done.SetResult(func()); }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task;
        }

        public Task Run(Action action) => Run(() => { action(); return true; });

        /// <summary>Waits (off the UI thread) until the loop has been idle a moment, at most maxMs.</summary>
        public void Settle(int idleMs = 100, int maxMs = 1500)
        {
            var end = Environment.TickCount64 + maxMs;
            while (Environment.TickCount64 < end)
            {
                if (_queue.Count == 0 && _busy == 0 && Environment.TickCount64 - _lastWork >= idleMs) return;
                Thread.Sleep(20);
            }
        }
    }

    /// <summary>What Device.PlatformServices asks of an Android head.</summary>
    sealed class PlatformServices : IPlatformServices
    {
        readonly UiThread _ui;
        static readonly HttpClient Http = new HttpClient();

        public PlatformServices(UiThread ui) { _ui = ui; }

        public bool IsInvokeRequired => !_ui.IsCurrent;
        public string RuntimePlatform => Xamarin.Forms.Device.Android;
        /// <summary>
        /// Always Light in this stub, whereas Android reports the system's light or dark setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => _ui.Post(action);

        public Ticker CreateTicker() => new StandInTicker(_ui);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) =>
            Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Small => 12, NamedSize.Large => 22,
            NamedSize.Title => 24, NamedSize.Header => 28, _ => 16,
        };

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
            await Http.GetStreamAsync(uri, cancellationToken);

        /// <summary>
        /// Throws in this stub, whereas Android returns the app's isolated store, so code that uses
        /// it fails here.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() =>
            throw new NotSupportedException("no isolated storage on the stand-in device");

        /// <summary>
        /// Only prints the URI; on Android this opens it in another app.
        /// </summary>
        public void OpenUriAction(Uri uri) => Out.Line($"OPEN URI {uri}");

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => _ui.Post(() =>
            {
                bool again = false;
                try { again = callback(); }
                finally
                {
                    if (again) timer.Change(interval, Timeout.InfiniteTimeSpan); else timer.Dispose();
                }
            }));
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// Only prints a line; on Android the activity is finished.
        /// </summary>
        public void QuitApplication() => Out.Line("APP QUIT requested");

        /// <summary>
        /// Gives 100 by 20 for any view and any constraints, whereas Android measures the native
        /// view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(100, 20));
    }

    /// <summary>Animation ticks every 16 ms, delivered on the UI thread.</summary>
    sealed class StandInTicker : Ticker
    {
        readonly UiThread _ui;
        Timer _timer;

        public StandInTicker(UiThread ui) { _ui = ui; }

        protected override void EnableTimer() =>
            _timer ??= new Timer(_ => _ui.Post(() => SendSignals(16)), null, 16, 16);

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    sealed class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>
    /// Keeps Application.Properties as JSON in the data folder. XF calls SerializePropertiesAsync
    /// from Application.SendSleep, so this is where "APP SLEEP" is seen.
    /// </summary>
    sealed class PropertiesStore : IDeserializer
    {
        public static string FilePath;
        public static readonly SemaphoreSlim Saved = new SemaphoreSlim(0);

        // Synchronous on purpose: Application.Properties blocks on this task.
        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            var values = new Dictionary<string, object>();
            if (File.Exists(FilePath))
            {
                foreach (var (key, value) in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)))
                    values[key] = value.ValueKind switch
                    {
                        JsonValueKind.True => true,
                        JsonValueKind.False => false,
                        JsonValueKind.String => value.GetString(),
                        JsonValueKind.Number when value.TryGetInt32(out var i) => i,
                        JsonValueKind.Number when value.TryGetInt64(out var l) => l,
                        JsonValueKind.Number => value.GetDouble(),
                        JsonValueKind.Null => null,
                        _ => value.GetRawText(),
                    };
            }
            return Task.FromResult<IDictionary<string, object>>(values);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            Out.Line("APP SLEEP");
            try
            {
                File.WriteAllText(FilePath, JsonSerializer.Serialize(new Dictionary<string, object>(properties)));
            }
            finally { Saved.Release(); }
            return Task.CompletedTask;
        }
    }
}
