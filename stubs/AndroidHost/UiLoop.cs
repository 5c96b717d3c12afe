// Stand-in for the phone's main (UI) thread (part of the AndroidHost launcher, not of the app): one
// thread that runs posted work in order, with itself as the SynchronizationContext, as Android's
// main looper does. Forms' BeginInvokeOnMainThread and awaits on the UI thread post here.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace AndroidHost
{
    /// <summary>
    /// The UI thread and its message queue.
    /// </summary>
    public sealed class UiLoop : SynchronizationContext
    {
        private readonly BlockingCollection<(SendOrPostCallback Callback, object State)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        private readonly Thread thread;
        private int pending;
        private long lastBusyTicks = DateTime.UtcNow.Ticks;

        public UiLoop()
        {
            this.thread = new Thread(this.Run) { IsBackground = true, Name = "main" };
            this.thread.Start();
        }

        /// <summary>
        /// Called on the UI thread after each piece of work (the host checks whether the shown page changed).
        /// </summary>
        public Action AfterEach { get; set; }

        /// <summary>
        /// Called with an exception that escaped from work on the UI thread (a crash on a phone).
        /// </summary>
        public Action<Exception> Crashed { get; set; }

        public bool IsCurrent => Thread.CurrentThread == this.thread;

        /// <summary>
        /// Work queued or running.
        /// </summary>
        public int Pending => Volatile.Read(ref this.pending);

        /// <summary>
        /// When the UI thread last finished a piece of work.
        /// </summary>
        public DateTime LastBusy => new DateTime(Interlocked.Read(ref this.lastBusyTicks), DateTimeKind.Utc);

        public override void Post(SendOrPostCallback d, object state)
        {
            Interlocked.Increment(ref this.pending);
            this.queue.Add((d, state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (this.IsCurrent)
            {
                d(state);
            }
            else
            {
                this.InvokeAsync(() => d(state)).GetAwaiter().GetResult();
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>
        /// Runs the function on the UI thread; the task ends with its result.
        /// </summary>
        public Task<T> InvokeAsync<T>(Func<T> work)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            this.Post(
                _ =>
                {
                    try
                    {
                        done.SetResult(work());
                    }
                    catch (Exception ex)
                    {
                        done.SetException(ex);
                    }
                },
                null);
            return done.Task;
        }

        public Task InvokeAsync(Action work) => this.InvokeAsync(() => { work(); return true; });

        private void Run()
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state) in this.queue.GetConsumingEnumerable())
            {
                try
                {
                    callback(state);
                    this.AfterEach?.Invoke();
                }
                catch (Exception ex)
                {
                    this.Crashed?.Invoke(ex);
                }
                finally
                {
                    Interlocked.Exchange(ref this.lastBusyTicks, DateTime.UtcNow.Ticks);
                    Interlocked.Decrement(ref this.pending);
                }
            }
        }
    }
}
