// Stand-in for the phone's Xamarin.Forms platform (Xamarin.Forms.Platform.Android / .iOS, which can't run
// here): the platform services behind Device, one main thread that runs the UI work in order, timers,
// system resources, and animations that end at once. Nothing is drawn; Screen reads the elements.
// Tests call Platform.Init() and then host views with Platform.Run.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Gem2Go.Host
{
    public static class Platform
    {
        static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        static Thread mainThread;
        static int busy;
        static long lastWork;
        static int httpRequests;
        static int starts;

        // Errors the app threw on the main thread or in a task nobody awaited; each is also printed.
        public static readonly List<Exception> Errors = new List<Exception>();

        // Starts the main thread and sets up Xamarin.Forms as a phone platform does; later calls do nothing.
        public static void Init()
        {
            lock (work)
            {
                if (mainThread != null)
                    return;
                Device.PlatformServices = new PlatformServices();
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.Register<ISystemResourcesProvider, SystemResources>();
                Ticker.SetDefault(new InstantTicker());
                DiagnosticListener.AllListeners.Subscribe(new HttpWatch());
                TaskScheduler.UnobservedTaskException += (s, e) =>
                {
                    Report(e.Exception);
                    e.SetObserved();
                };
                mainThread = new Thread(RunMainThread) { IsBackground = true, Name = "main" };
                mainThread.Start();
            }
        }

        public static bool IsMainThread => Thread.CurrentThread == mainThread;

        // A new start of the app in this process (tests start one after another): the timers of the
        // app started before stop, as they do when a phone ends an app's process.
        public static void NewStart()
        {
            Interlocked.Increment(ref starts);
        }

        // Queues work for the main thread, as Device.BeginInvokeOnMainThread does.
        public static void BeginInvoke(Action action)
        {
            Interlocked.Increment(ref busy);
            work.Add(action);
        }

        // Runs the action on the main thread and waits for it (at most a minute); what it throws is thrown here.
        public static void Run(Action action)
        {
            Run<object>(() =>
            {
                action();
                return null;
            });
        }

        public static T Run<T>(Func<T> func)
        {
            if (IsMainThread)
                return func();
            T result = default(T);
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                BeginInvoke(() =>
                {
                    try
                    {
                        result = func();
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    done.Set();
                });
                if (!done.Wait(TimeSpan.FromMinutes(1)))
                    throw new TimeoutException("the main thread has not come to this for a minute; the screen showed last:\n" + Screen.LastShown);
            }
            error?.Throw();
            return result;
        }

        // Waits until the main thread has had nothing to do for a moment and no HTTP request is under
        // way (at most 20 s), so that a script's next command sees what the last one loaded.
        public static void WaitIdle()
        {
            if (IsMainThread)
                return;
            var limit = Stopwatch.StartNew();
            while (limit.ElapsedMilliseconds < 20000)
            {
                long quiet = Environment.TickCount64 - Interlocked.Read(ref lastWork);
                if (Volatile.Read(ref busy) == 0 && Volatile.Read(ref httpRequests) == 0 && quiet >= 200)
                    return;
                Thread.Sleep(10);
            }
        }

        // Prints an error the app threw and keeps it in Errors.
        public static void Report(Exception e)
        {
            lock (Errors)
                Errors.Add(e);
            Console.WriteLine("error: " + e);
        }

        static void RunMainThread()
        {
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
            foreach (Action action in work.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Report(e);
                }
                Interlocked.Exchange(ref lastWork, Environment.TickCount64);
                Interlocked.Decrement(ref busy);
            }
        }

        // Awaits on the main thread come back to it, as on the phone's UI thread.
        class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                BeginInvoke(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                Run(() => d(state));
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }

        // Counts the HTTP requests under way in this process, for WaitIdle.
        class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(this);
            }

            public void OnNext(KeyValuePair<string, object> e)
            {
                if (e.Key == "System.Net.Http.Request")
                    Interlocked.Increment(ref httpRequests);
                else if (e.Key == "System.Net.Http.Response")
                    Interlocked.Decrement(ref httpRequests);
            }

            public void OnCompleted()
            {
            }

            public void OnError(Exception error)
            {
            }
        }

        // A ticker the system has switched off: Xamarin.Forms then finishes every animation at once.
        class InstantTicker : Ticker
        {
            public override bool SystemEnabled => false;

            protected override void EnableTimer()
            {
            }

            protected override void DisableTimer()
            {
            }
        }

        class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources()
            {
                return new ResourceDictionary();
            }
        }

        class PlatformServices : IPlatformServices
        {
            static readonly HttpClient http = new HttpClient();

            public bool IsInvokeRequired => !IsMainThread;

            public string RuntimePlatform => Device.Android;

            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action)
            {
                BeginInvoke(action);
            }

            // Runs the callback on the main thread after each interval for as long as it answers true.
            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                int start = Volatile.Read(ref starts);
                timer = new Timer(_ => BeginInvoke(() =>
                {
                    if (start == Volatile.Read(ref starts) && callback())
                        timer.Change(interval, Timeout.InfiniteTimeSpan);
                    else
                        timer.Dispose();
                }), null, interval, Timeout.InfiniteTimeSpan);
            }

            public Ticker CreateTicker()
            {
                return new InstantTicker();
            }

            public Assembly[] GetAssemblies()
            {
                return AppDomain.CurrentDomain.GetAssemblies();
            }

            public string GetHash(string input)
            {
                return GetMD5Hash(input);
            }

            public string GetMD5Hash(string input)
            {
                return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
            }

            // Android's sizes in dp.
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Body: return 16;
                    case NamedSize.Caption: return 12;
                    case NamedSize.Header: return 96;
                    case NamedSize.Title: return 24;
                    case NamedSize.Subtitle: return 16;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name)
            {
                return Color.Default;
            }

            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                return http.GetStreamAsync(uri, cancellationToken);
            }

            public IIsolatedStorageFile GetUserStoreForApplication()
            {
                throw new NotSupportedException("The phone stand-in has no isolated storage.");
            }

            public void OpenUriAction(Uri uri)
            {
                Console.WriteLine("open web: " + uri);
            }

            public void QuitApplication()
            {
                Console.WriteLine("the app quits");
                Environment.Exit(0);
            }

            // Nothing is drawn, so native views have no size of their own.
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                return new SizeRequest(Size.Zero);
            }
        }
    }
}
