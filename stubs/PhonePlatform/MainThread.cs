// Stands in for the phone platform (Forms.Init and a platform head): the UI thread. One dedicated
// thread runs a loop over posted work, as a phone's main looper does, with a synchronization
// context so that the app's awaits come back to it; Device.StartTimer's timers run on it too.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PhonePlatform
{
    /// <summary>
    /// The phone's main (UI) thread: runs posted work one item at a time, and the timers started
    /// with Device.StartTimer when they fall due. Its clock is real time plus whatever
    /// <see cref="AdvanceTime"/> added.
    /// </summary>
    public sealed class MainThread : SynchronizationContext, IDisposable
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly List<PhoneTimer> _timers = new List<PhoneTimer>();
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private readonly Thread _thread;
        private readonly Action<Exception> _crashed;
        private TimeSpan _advanced;

        /// <summary>
        /// Starts the thread; an exception that escapes posted work (an async void handler's, for
        /// one) goes to <paramref name="crashed"/>, and the loop goes on.
        /// </summary>
        public MainThread(Action<Exception> crashed)
        {
            _crashed = crashed;
            _thread = new Thread(Loop) { Name = "Phone main thread", IsBackground = true };
            _thread.Start();
        }

        /// <summary>
        /// True on the main thread itself.
        /// </summary>
        public bool IsCurrent => Thread.CurrentThread == _thread;

        /// <summary>
        /// The phone's clock: time since start plus the time added by <see cref="AdvanceTime"/>.
        /// </summary>
        public TimeSpan Now
        {
            get
            {
                lock (_timers)
                {
                    return _clock.Elapsed + _advanced;
                }
            }
        }

        /// <summary>
        /// Queues the callback to run on the main thread.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state)
        {
            try
            {
                _queue.Add(() => d(state));
            }
            catch (InvalidOperationException)
            {
                // The phone is off: work that comes back late is dropped.
            }
        }

        /// <summary>
        /// Runs the callback on the main thread and waits for it.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent)
            {
                d(state);
                return;
            }
            Run(() => d(state)).GetAwaiter().GetResult();
        }

        /// <inheritdoc/>
        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        /// <summary>
        /// Registers a timer as Device.StartTimer does: the callback runs on the main thread every
        /// interval until it returns false.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (_timers)
            {
                _timers.Add(new PhoneTimer { Interval = interval, Callback = callback, Due = _clock.Elapsed + _advanced + interval });
            }
            // Wakes the loop so that it waits for the new timer too.
            Post(_ => { }, null);
        }

        /// <summary>
        /// Stops every timer.
        /// </summary>
        public void ClearTimers()
        {
            lock (_timers)
            {
                _timers.Clear();
            }
        }

        /// <summary>
        /// Moves the phone's clock forward and, on the main thread, runs once every timer whose
        /// interval has now elapsed; completes when they have run.
        /// </summary>
        public Task AdvanceTime(TimeSpan time)
        {
            lock (_timers)
            {
                _advanced += time;
            }
            return Run(() => FireDueTimers());
        }

        /// <summary>
        /// Runs the action on the main thread; the task ends with it.
        /// </summary>
        public Task Run(Action action)
        {
            return Run(() =>
            {
                action();
                return Task.FromResult(true);
            });
        }

        /// <summary>
        /// Runs the function on the main thread; the task gives its result.
        /// </summary>
        public Task<T> Run<T>(Func<T> function)
        {
            return Run(() => Task.FromResult(function()));
        }

        /// <summary>
        /// Runs the asynchronous action on the main thread, where its awaits come back to; the task
        /// ends with it.
        /// </summary>
        public Task Run(Func<Task> action)
        {
            return Run(async () =>
            {
                await action();
                return true;
            });
        }

        /// <summary>
        /// Runs the asynchronous function on the main thread, where its awaits come back to; the
        /// task gives its result.
        /// </summary>
        public Task<T> Run<T>(Func<Task<T>> function)
        {
            var result = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(async _ =>
            {
                try
                {
                    result.SetResult(await function());
                }
                catch (Exception ex)
                {
                    result.SetException(ex);
                }
            }, null);
            return result.Task;
        }

        /// <summary>
        /// Stops the loop; work still queued is dropped.
        /// </summary>
        public void Dispose()
        {
            _queue.CompleteAdding();
            if (!IsCurrent)
            {
                _thread.Join();
            }
        }

        private void Loop()
        {
            SetSynchronizationContext(this);
            while (!_queue.IsCompleted)
            {
                FireDueTimers();
                Action work;
                try
                {
                    if (!_queue.TryTake(out work, TimeToNextTimer()))
                    {
                        continue;
                    }
                }
                catch (InvalidOperationException)
                {
                    // Completed while waiting.
                    break;
                }
                Execute(work);
            }
        }

        private void Execute(Action work)
        {
            try
            {
                work();
            }
            catch (Exception ex)
            {
                _crashed(ex);
            }
        }

        private int TimeToNextTimer()
        {
            lock (_timers)
            {
                if (_timers.Count == 0)
                {
                    return Timeout.Infinite;
                }
                TimeSpan wait = _timers.Min(timer => timer.Due) - (_clock.Elapsed + _advanced);
                return (int)Math.Max(0, Math.Ceiling(wait.TotalMilliseconds));
            }
        }

        private void FireDueTimers()
        {
            List<PhoneTimer> due;
            lock (_timers)
            {
                TimeSpan now = _clock.Elapsed + _advanced;
                due = _timers.Where(timer => timer.Due <= now).ToList();
            }
            foreach (PhoneTimer timer in due)
            {
                bool again = false;
                Execute(() => again = timer.Callback());
                lock (_timers)
                {
                    // A timer that is late runs once and is scheduled an interval from now.
                    timer.Due = _clock.Elapsed + _advanced + timer.Interval;
                    if (!again)
                    {
                        _timers.Remove(timer);
                    }
                }
            }
        }

        private sealed class PhoneTimer
        {
            public TimeSpan Interval;
            public Func<bool> Callback;
            public TimeSpan Due;
        }
    }
}
