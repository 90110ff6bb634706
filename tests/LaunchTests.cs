/*
 * Checks ClearLaunchAfterDelay and StartLaunchWatchdog on a TestResource that xUnit builds fresh
 * for each test, already mid-launch. The timed work runs on the test thread's dispatcher, so each
 * test runs Pump and then checks IsLaunching, ErrorDetails or the thread that set the flag.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Threading;
using Xunit;

namespace Dazzle.ResourceProvider.Tests
{
    public class LaunchTests
    {
        private readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
        private readonly TestResource resource = new TestResource { FriendlyName = "Word" };

        public LaunchTests()
        {
            resource.IsLaunching = true;
        }

        /// <summary>
        /// Runs the dispatcher until done() holds or the time is up.
        /// </summary>
        private void Pump(Func<bool> done, int milliseconds)
        {
            DispatcherFrame frame = new DispatcherFrame();
            Stopwatch clock = Stopwatch.StartNew();
            // Polling at Background priority every 10 ms lets queued timer work run first. The
            // time limit turns a watchdog that never fires into a failed assertion rather than a
            // hang.
            DispatcherTimer poll = new DispatcherTimer(DispatcherPriority.Background, dispatcher);
            poll.Interval = TimeSpan.FromMilliseconds(10);
            poll.Tick += (sender, args) =>
            {
                if (done() || clock.ElapsedMilliseconds >= milliseconds)
                {
                    frame.Continue = false;
                }
            };
            poll.Start();
            Dispatcher.PushFrame(frame);
            // Stopped so its ticks do not carry over into the next pump.
            poll.Stop();
        }

        [Fact]
        public void ClearLaunchAfterDelay_ClearsFlagOnDispatcherThread()
        {
            resource.ClearLaunchAfterDelay(dispatcher, TimeSpan.FromMilliseconds(100));
            // The flag is not cleared inside the call itself.
            Assert.True(resource.IsLaunching);

            Pump(() => !resource.IsLaunching, 5000);

            Assert.False(resource.IsLaunching);
            // A matching thread id shows the flag was cleared on the dispatcher thread and not on
            // a timer thread.
            Assert.Equal(Thread.CurrentThread.ManagedThreadId, resource.LastSetOnThread);
        }

        [Fact]
        public void StartLaunchWatchdog_FailsLaunchStillRunningAtTimeout()
        {
            resource.StartLaunchWatchdog(dispatcher, TimeSpan.FromMilliseconds(100));

            Pump(() => !resource.IsLaunching, 5000);

            Assert.False(resource.IsLaunching);
            Assert.Contains("PRELAUNCH_ERR-20010", resource.ErrorDetails);
        }

        [Fact]
        public void StartLaunchWatchdog_CompletedLaunchDetachesIt()
        {
            resource.StartLaunchWatchdog(dispatcher, TimeSpan.FromMilliseconds(100));
            resource.IsLaunching = false;
            // A later launch that started no watchdog of its own is left alone.
            resource.IsLaunching = true;

            // Waits the full 500 ms, well past the 100 ms timeout the detached watchdog would have
            // used.
            Pump(() => false, 500);

            Assert.True(resource.IsLaunching);
            Assert.Null(resource.ErrorDetails);
        }

        [Fact]
        public void StartLaunchWatchdog_SecondLaunchReplacesFirstWatchdog()
        {
            resource.StartLaunchWatchdog(dispatcher, TimeSpan.FromMilliseconds(100));
            resource.StartLaunchWatchdog(dispatcher, TimeSpan.FromMilliseconds(2000));

            // At 500 ms only the replaced 100 ms watchdog could have fired; the 2000 ms one fires
            // later, within the 10 s pump.
            Pump(() => false, 500);
            Assert.True(resource.IsLaunching);
            Assert.Null(resource.ErrorDetails);

            Pump(() => !resource.IsLaunching, 10000);
            Assert.Contains("PRELAUNCH_ERR-20010", resource.ErrorDetails);
        }
    }
}
