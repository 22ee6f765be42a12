// Stand-in for the Silverlight runtime (System.Windows.Threading): one dispatcher (Silverlight's UI thread), run by the host in real time.
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace System.Windows.Threading
{
  public sealed class Dispatcher
  {
    static readonly Dispatcher _current = new Dispatcher();

    readonly Queue<System.Action> _queue = new Queue<System.Action>();
    readonly List<DispatcherTimer> _timers = new List<DispatcherTimer>();
    Thread _thread;

    // Set by Application: where an exception out of a dispatched callback goes
    internal static Func<Exception, bool> UnhandledException;

    // The dispatcher; the thread that asks for it runs it, with it as its SynchronizationContext
    public static Dispatcher CurrentDispatcher
    {
      get
      {
        if (_current._thread != Thread.CurrentThread || !(SynchronizationContext.Current is DispatcherSynchronizationContext))
        {
          _current._thread = Thread.CurrentThread;
          SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(_current));
        }
        return _current;
      }
    }

    /// <summary>
    /// Returns nothing, where Silverlight's BeginInvoke returns a DispatcherOperation; the action
    /// only runs when the host calls Run or RunPending.
    /// </summary>
    public void BeginInvoke(System.Action a)
    {
      lock (_queue)
      {
        _queue.Enqueue(a);
      }
    }

    internal void Add(DispatcherTimer timer)
    {
      if (!_timers.Contains(timer))
      {
        _timers.Add(timer);
      }
    }

    internal void Remove(DispatcherTimer timer)
    {
      _timers.Remove(timer);
    }

    // Runs queued callbacks and due timers for the given real time
    public void Run(TimeSpan duration)
    {
      var watch = Stopwatch.StartNew();
      do
      {
        CurrentDispatcher.RunPending();
        Thread.Sleep(1);
      }
      while (watch.Elapsed < duration);
      RunPending();
    }

    // Runs what is queued now and the timers that are due
    public void RunPending()
    {
      for (int i = 0; i < 1000; i++)
      {
        System.Action next;
        lock (_queue)
        {
          if (_queue.Count == 0)
          {
            break;
          }
          next = _queue.Dequeue();
        }
        Invoke(next);
      }
      var now = DateTime.Now;
      foreach (var timer in _timers.ToArray())
      {
        if (timer.IsEnabled && now >= timer.Due)
        {
          timer.Due = now + timer.Interval;
          Invoke(timer.RaiseTick);
        }
      }
    }

    static void Invoke(System.Action a)
    {
      try
      {
        a();
      }
      catch (Exception e)
      {
        if (UnhandledException == null || !UnhandledException(e))
        {
          throw;
        }
      }
    }
  }

  sealed class DispatcherSynchronizationContext : SynchronizationContext
  {
    readonly Dispatcher _dispatcher;

    public DispatcherSynchronizationContext(Dispatcher dispatcher)
    {
      _dispatcher = dispatcher;
    }

    public override void Post(SendOrPostCallback d, object state)
    {
      _dispatcher.BeginInvoke(() => d(state));
    }

    /// <summary>
    /// Runs the callback at once on the calling thread, where WPF's dispatcher context runs it on
    /// the dispatcher's own thread.
    /// </summary>
    public override void Send(SendOrPostCallback d, object state)
    {
      d(state);
    }
  }

  public class DispatcherTimer
  {
    readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

    public event EventHandler Tick;

    public TimeSpan Interval { get; set; }
    public bool IsEnabled { get; private set; }
    internal DateTime Due { get; set; }

    public void Start()
    {
      IsEnabled = true;
      Due = DateTime.Now + Interval;
      _dispatcher.Add(this);
    }

    public void Stop()
    {
      IsEnabled = false;
      _dispatcher.Remove(this);
    }

    internal void RaiseTick()
    {
      if (Tick != null)
      {
        Tick(this, EventArgs.Empty);
      }
    }
  }
}
