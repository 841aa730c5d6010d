// Stand-in for ArcGIS Pro (not the real API), written from the add-in's calls.
// One background thread runs the queued work, one item after another, in the order queued.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace ArcGIS.Desktop.Framework.Threading.Tasks
{
  /// <summary>Runs work on the one worker thread, strictly in order.</summary>
  public static class QueuedTask
  {
    private static readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
    private static readonly Thread _worker = StartWorker();

    private static Thread StartWorker()
    {
      Thread thread = new Thread(Work);
      thread.Name = "QueuedTask worker";
      thread.IsBackground = true;
      thread.Start();
      return thread;
    }

    private static void Work()
    {
      foreach (Action item in _queue.GetConsumingEnumerable())
        item();
    }

    /// <summary>True on the worker thread.</summary>
    public static bool OnWorker
    {
      get { return Thread.CurrentThread == _worker; }
    }

    /// <summary>True on any thread but the worker.</summary>
    public static bool OnGUI
    {
      get { return !OnWorker; }
    }

    /// <summary>Queues the action; the task ends when it has run, faulted with its exception.</summary>
    public static Task Run(Action action)
    {
      if (action == null)
        throw new ArgumentNullException("action");
      return Run<object>(() => { action(); return null; });
    }

    /// <summary>Queues the function; the task carries its result or its exception.</summary>
    public static Task<T> Run<T>(Func<T> function)
    {
      if (function == null)
        throw new ArgumentNullException("function");
      TaskCompletionSource<T> done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
      _queue.Add(() =>
      {
        try
        {
          done.SetResult(function());
        }
        catch (Exception ex)
        {
          done.SetException(ex);
        }
      });
      return done.Task;
    }
  }
}
