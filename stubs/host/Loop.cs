// The phone stand-in: the phone's main thread. One queue run by the thread that pumps it; the
// app's dispatcher, its timers and the SynchronizationContext (where awaits come back) all feed it,
// since the app's code is not thread-safe.
using System.Diagnostics;

namespace Norvinia.Host;

public sealed class Loop : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    readonly object gate = new();
    readonly Queue<Action> queue = new();
    readonly List<Timer> timers = [];
    Thread thread;

    /// <summary>Gets every exception thrown by queued work (async void handlers included).</summary>
    public Action<Exception> Error { get; set; } = ex => Console.Error.WriteLine(ex);
    public bool IsDispatchRequired => Thread.CurrentThread != thread;
    public IDispatcher GetForCurrentThread() => this;
    public IDispatcherTimer CreateTimer() => new Timer(this);
    public override SynchronizationContext CreateCopy() => this;
    public override void Post(SendOrPostCallback d, object state) => Dispatch(() => d(state));

    public bool Dispatch(Action action)
    {
        lock (gate) { queue.Enqueue(action); Monitor.PulseAll(gate); }
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        var timer = new Timer(this) { Interval = delay, IsRepeating = false };
        timer.Tick += (_, _) => action();
        timer.Start();
        return true;
    }

    public override void Send(SendOrPostCallback d, object state)
    {
        if (!IsDispatchRequired) { d(state); return; }
        using var done = new ManualResetEventSlim();
        Dispatch(() => { try { d(state); } finally { done.Set(); } });
        done.Wait();
    }

    /// <summary>
    /// Runs queued work and due timer ticks on this thread until stop says so or max has passed;
    /// with quiet > 0 also once nothing was queued and no HTTP call was under way for that long
    /// (ticks do not count as work, so a running countdown does not keep the phone busy).
    /// </summary>
    public void Run(TimeSpan quiet, TimeSpan max, Func<bool> stop)
    {
        var previous = Current;
        thread = Thread.CurrentThread;
        SetSynchronizationContext(this);
        var clock = Stopwatch.StartNew();
        var lastWork = TimeSpan.Zero;
        try
        {
            while (clock.Elapsed < max && !stop())
            {
                Action action = null;
                lock (gate) if (queue.Count > 0) action = queue.Dequeue();
                if (action != null) { Try(action); lastWork = clock.Elapsed; continue; }
                Timer due;
                lock (gate) due = timers.Where(t => t.Due <= DateTime.UtcNow).MinBy(t => t.Due);
                if (due != null)
                {
                    if (due.IsRepeating) due.Due = DateTime.UtcNow + due.Interval; else due.Stop();
                    Try(due.Fire);
                    continue;
                }
                if (Http.InFlight > 0) lastWork = clock.Elapsed;
                if (quiet > TimeSpan.Zero && clock.Elapsed - lastWork >= quiet) break;
                lock (gate) if (queue.Count == 0) Monitor.Wait(gate, 10);
            }
        }
        finally { SetSynchronizationContext(previous); }
    }

    void Try(Action action)
    {
        try { action(); }
        catch (Exception ex) { Error(ex); }
    }

    sealed class Timer(Loop loop) : IDispatcherTimer
    {
        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning { get; private set; }
        public DateTime Due { get; set; }
        public event EventHandler Tick;
        public void Fire() => Tick?.Invoke(this, EventArgs.Empty);

        public void Start()
        {
            lock (loop.gate)
            {
                Due = DateTime.UtcNow + Interval;
                if (!IsRunning) loop.timers.Add(this);
                IsRunning = true;
            }
        }

        public void Stop()
        {
            lock (loop.gate) { loop.timers.Remove(this); IsRunning = false; }
        }
    }
}

/// <summary>Counts the HTTP calls under way through HttpClient's diagnostic events.</summary>
sealed class Http : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
{
    static int inFlight;
    static readonly Lazy<IDisposable> watch = new(() => DiagnosticListener.AllListeners.Subscribe(new Http()));
    public static int InFlight => Volatile.Read(ref inFlight);
    public static void Watch() => _ = watch.Value;

    public void OnNext(DiagnosticListener listener)
    {
        if (listener.Name == "HttpHandlerDiagnosticListener")
            listener.Subscribe(this, name => name is "System.Net.Http.Request" or "System.Net.Http.Response");
    }

    public void OnNext(KeyValuePair<string, object> e)
    {
        if (e.Key == "System.Net.Http.Request") Interlocked.Increment(ref inFlight);
        else if (e.Key == "System.Net.Http.Response") Interlocked.Decrement(ref inFlight);
    }

    public void OnCompleted() { }
    public void OnError(Exception error) { }
}
