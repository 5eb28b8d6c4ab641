/*
 * Tests the shared polling service's running, pausing, failure and cancel behaviour with a 10 ms
 * interval, and the language manager's switching and listener calls. The assembly attribute turns
 * off parallel runs for the whole test assembly, so tests that share singletons, settings and the
 * thread culture don't run at once. Timing checks rest on WaitFor polling and fixed sleeps.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Thorlabs.Device.Shared.Localization;
using Thorlabs.Device.Shared.PollingService;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Thorlabs.Device.Tests
{
    public class PollingServiceTests
    {
        /// <summary>
        /// Polls the condition every 5 ms until it holds or the deadline passes, then checks once
        /// more, so a condition met at the last moment still counts.
        /// </summary>
        private static bool WaitFor(Func<bool> condition, int ms = 3000)
        {
            var deadline = DateTime.Now.AddMilliseconds(ms);
            while (!condition() && DateTime.Now < deadline)
                Thread.Sleep(5);
            return condition();
        }

        [Fact]
        public void RunsPausesResumesAndStops()
        {
            int cycles = 0;
            var service = new PollingService();
            service.SetInterval(10);
            service.PollingExecuteEvent += (s, e) => Interlocked.Increment(ref cycles);
            service.Start();
            Assert.True(WaitFor(() => cycles >= 3));

            service.Pause();
            // The first sleep lets a cycle already under way finish before the count is read; the
            // second shows no cycle ran while paused.
            Thread.Sleep(50);
            int paused = cycles;
            Thread.Sleep(100);
            Assert.Equal(paused, cycles);

            service.Resume();
            Assert.True(WaitFor(() => cycles > paused + 2));

            service.Stop();
            int stopped = cycles;
            Thread.Sleep(100);
            Assert.Equal(stopped, cycles);
        }

        [Fact]
        public void FailedCycleStopsTheServiceOnlyWhenAskedTo()
        {
            // Runs the same scenario with and without stop-on-failure, on a fresh service each
            // time.
            foreach (bool stopOnFailure in new[] { true, false })
            {
                int cycles = 0;
                var messages = new List<string>();
                var service = new PollingService { StopServiceWhenExecuteFailed = stopOnFailure };
                service.SetInterval(10);
                service.PollingExecuteEvent += (s, e) =>
                {
                    Interlocked.Increment(ref cycles);
                    e.IsExecutionSuccessful = false;
                    e.WarningMessage = "lost";
                };
                // The test thread reads the list while the handler adds to it, so adding is
                // locked.
                service.PollingExecuteFailedEvent += (s, e) => { lock (messages) messages.Add(e.Message); };
                service.Start();
                Assert.True(WaitFor(() => messages.Count >= 1));
                Thread.Sleep(200);
                service.Stop();
                // Stopping on failure allows exactly one cycle; without it the 10 ms interval
                // gives several within the 200 ms wait.
                if (stopOnFailure)
                    Assert.Equal(1, cycles);
                else
                    Assert.True(cycles > 1);
                // The handler's WarningMessage reaches the failed event as its Message.
                Assert.Equal("lost", messages[0]);
            }
        }

        [Fact]
        public void CancelSinglePollingReachesOneCycle()
        {
            var canceled = new List<bool>();
            var service = new PollingService();
            service.SetInterval(10);
            service.PollingExecuteEvent += (s, e) => { lock (canceled) canceled.Add(e.IsCanceled); };
            service.Start();
            Assert.True(WaitFor(() => canceled.Count >= 1));
            // Only one cycle may see IsCanceled; waiting for three more shows the flag doesn't
            // stay set.
            service.CancelSinglePolling();
            int before = canceled.Count;
            Assert.True(WaitFor(() => canceled.Count >= before + 3));
            service.Stop();
            lock (canceled)
                Assert.Single(canceled, c => c);
        }

        /// <summary>
        /// Runs posted callbacks on the thread pool and keeps any exception they throw in Caught
        /// instead of letting it end the process.
        /// </summary>
        private class CatchingContext : SynchronizationContext
        {
            public Exception Caught;
            public override void Post(SendOrPostCallback d, object state) =>
                ThreadPool.QueueUserWorkItem(_ => { try { d(state); } catch (Exception e) { Caught = e; } });
        }

        [Fact]
        public void StopDuringPauseForLeavesNothingToResume()
        {
            // PauseFor's continuation and any exception it throws go to this context, not the process.
            var context = new CatchingContext();
            var previous = SynchronizationContext.Current;
            int cycles = 0;
            var service = new PollingService();
            service.SetInterval(10);
            service.PollingExecuteEvent += (s, e) => Interlocked.Increment(ref cycles);
            service.Start();
            Assert.True(WaitFor(() => cycles >= 1));
            SynchronizationContext.SetSynchronizationContext(context);
            try { service.PauseFor(50); }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }
            // Stop follows at once, before the 50 ms pause ends; the 300 ms sleep gives the posted
            // continuation time to run, and Caught must stay null.
            service.Stop();
            Thread.Sleep(300);
            Assert.Null(context.Caught);
        }
    }

    public class LocalizationManagerTests
    {
        private class Listener : ILocalizationService
        {
            public CultureInfo Culture;
            public void SetCulture(CultureInfo culture) => Culture = culture;
        }

        [Fact]
        public void SwitchesLanguageAndTellsListenersAndRefusesUnknownOnes()
        {
            var manager = LocalizationManager.GetInstance();
            var listener = new Listener();
            manager.AddListener(listener);
            try
            {
                manager.SetLanguage("Chinese");
                Assert.Equal("Chinese", manager.CurrentLanguage);
                Assert.Equal("zh-CN", listener.Culture.Name);

                // An unknown language throws ArgumentException and leaves the current language as
                // it was.
                Assert.Throws<ArgumentException>(() => manager.SetLanguage("Klingon"));
                Assert.Equal("Chinese", manager.CurrentLanguage);

                // The first listed language is English, whose culture passed to listeners is the
                // invariant culture.
                manager.SetLanguage(manager.Languages[0]);
                Assert.Equal("English", manager.CurrentLanguage);
                Assert.Equal(CultureInfo.InvariantCulture, listener.Culture);
            }
            finally
            {
                // The manager is a process-wide singleton, so English is restored for the other
                // tests.
                manager.SetLanguage("English");
            }
        }
    }
}
