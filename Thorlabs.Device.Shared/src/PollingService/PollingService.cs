/*
 * Runs a callback loop on a thread-pool task. Start creates a signaled event and a cancellation
 * source; the loop waits on the event, raises the polling event, reports failures and sleeps for
 * the interval. Pause and Resume reset and set that shared event, and Stop cancels, wakes and
 * joins the loop. Cleanup clears the shared state so Start can run again.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Thorlabs.Device.Shared.PollingService {
    /// <inheritdoc cref="IPollingService" />
    public class PollingService : IPollingService, IDisposable {
        private int interval = 1000;
        private bool disposed = false;

        private Task pollingTask;
        private CancellationTokenSource pollingTaskCancellationTokenSource;

        /// <summary>
        /// Recorded by the loop so Stop can refuse to run on that thread, where waiting for its own
        /// task would never return.
        /// </summary>
        private int pollingThreadId;

        /// <summary>
        /// Set means polling runs; reset makes the loop block before its next cycle.
        /// </summary>
        private ManualResetEventSlim pollingEvent;

        private bool cancelNext;

        public event EventHandler<PollingExecuteEventArgs> PollingExecuteEvent;
        public event EventHandler<PollingExecuteFailedEventArgs> PollingExecuteFailedEvent;

        public bool StopServiceWhenExecuteFailed { get; set; }

        private void OnPolling() {
            pollingThreadId = Thread.CurrentThread.ManagedThreadId;
            Console.WriteLine("Polling started");
            while (true) {
                // Blocks while paused, so a pause takes effect only at the start of a cycle, never
                // partway through one.
                pollingEvent.Wait();

                // Checked after the wait because Stop sets the event to wake a paused loop, which
                // must then exit rather than poll once more.
                if (pollingTaskCancellationTokenSource.IsCancellationRequested) {
                    return;
                }

                var args = new PollingExecuteEventArgs() {IsCanceled = cancelNext};
                // Cleared before raising, so only one cycle sees IsCanceled true; handlers are
                // still invoked and decide what a canceled cycle means.
                if (cancelNext) {
                    cancelNext = false;
                }
                PollingExecuteEvent?.Invoke(this, args);

                if (args.IsExecutionSuccessful == false) {
                    PollingExecuteFailedEvent?.Invoke(this, new PollingExecuteFailedEventArgs() {
                        Message = args.WarningMessage
                    });
                    if (StopServiceWhenExecuteFailed) {
                        // A later Start can then create a fresh loop, and a later Stop returns at
                        // once because the task is null. Stop, Pause and Resume may run on other
                        // threads meanwhile, so none of them relies on a field staying set.
                        Cleanup();
                        return;
                    }
                }

                // Read every cycle, so SetInterval applies from the next sleep; with 1000 ms and a
                // 200 ms handler, cycles start about 1200 ms apart.
                Thread.Sleep(interval);
            }
        }

        /// <inheritdoc cref="IPollingService.SetInterval" />
        public void SetInterval(int interval) {
            this.interval = interval;
        }

        /// <inheritdoc cref="IPollingService.Start" />
        public void Start() {
            if (pollingTask != null) {
                return;
            }
            pollingEvent = new ManualResetEventSlim(true);
            pollingTaskCancellationTokenSource = new CancellationTokenSource();
            // Assigned before the loop runs, so a first cycle that fails and cleans up is not
            // followed by a stale task that Stop would then try to cancel. The task gets no token:
            // one canceled before it ran would make Stop's wait throw; the loop sees the
            // cancellation itself and returns.
            pollingTask = new Task(OnPolling);
            pollingTask.Start();
        }

        /// <inheritdoc cref="IPollingService.Pause" />
        public void Pause() {
            if (pollingEvent == null) {
                throw new InvalidOperationException("Service is not running.");
            }
            pollingEvent?.Reset();
        }

        /// <inheritdoc cref="IPollingService.Resume" />
        public void Resume() {
            if (pollingEvent == null) {
                throw new InvalidOperationException("Service is not running.");
            }
            pollingEvent?.Set();
        }

        /// <inheritdoc cref="IPollingService.PauseFor" />
        public async void PauseFor(int ms) {
            // Returns to the caller at the await; after ms milliseconds the event is set again,
            // unless Stop has ended the service meanwhile and left nothing to resume.
            Pause();
            await Task.Delay(ms);
            pollingEvent?.Set();
        }

        /// <inheritdoc cref="IPollingService.Stop" />
        public void Stop() {
            var task = pollingTask;
            //If polling task is null, it means that no need to stop.
            if (task == null) {
                return;
            }

            if (Thread.CurrentThread.ManagedThreadId == pollingThreadId) {
                throw new InvalidOperationException(
                    "You can stop a polling service in its polling thread. Try to call this function in another thread.");
            }

            pollingTaskCancellationTokenSource?.Cancel();
            // Wakes a paused loop so it can see the cancellation and return; the wait below blocks
            // until it has.
            pollingEvent?.Set();
            //Wait for cancellation of polling thread.
            task.Wait();

            Cleanup();
        }

        private void Cleanup() {
            pollingTaskCancellationTokenSource = null;
            pollingTask = null;
            pollingEvent = null;

            cancelNext = false;
        }

        /// <inheritdoc cref="IPollingService.CancelSinglePolling" />
        public void CancelSinglePolling() {
            cancelNext = true;
        }

        /// <summary>
        /// Stop runs only for explicit disposal; the finalizer path only sets the flag.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (!disposed) {
                if (disposing) {
                    Stop();
                }

                disposed = true;
            }
        }

        public void Dispose() {
            // 不要更改此代码。请将清理代码放入“Dispose(bool disposing)”方法中
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        ~PollingService() {
            // 不要更改此代码。请将清理代码放入“Dispose(bool disposing)”方法中
            Dispose(disposing: false);
        }
    }
}
