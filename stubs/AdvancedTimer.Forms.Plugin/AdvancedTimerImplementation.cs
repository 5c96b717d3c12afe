// Stand-in for the Android part of AdvancedTimer.Forms.Plugin (not served by any registry): a real
// timer behind the shared code's own IAdvancedTimer, registered for DependencyService. The handler
// runs on a thread-pool thread, as a System.Timers.Timer's does.
using System;
using System.Timers;
using AdvancedTimer.Forms.Plugin.Abstractions;

[assembly: Xamarin.Forms.Dependency(typeof(AdvancedTimer.Forms.Plugin.Droid.AdvancedTimerImplementation))]

namespace AdvancedTimer.Forms.Plugin.Droid
{
    /// <summary>
    /// A timer that calls its handler every Interval milliseconds (once, unless autoReset).
    /// </summary>
    public class AdvancedTimerImplementation : IAdvancedTimer
    {
        private Timer timer;
        private int interval;

        public bool IsTimerEnabled => this.timer != null && this.timer.Enabled;

        /// <summary>
        /// Milliseconds between calls; a change applies to a running timer at once.
        /// </summary>
        public int Interval
        {
            get => this.interval;
            set
            {
                this.interval = value;
                if (this.timer != null)
                {
                    this.timer.Interval = value;
                }
            }
        }

        /// <summary>
        /// Keeps the plugin's assembly in the app (DependencyService finds it through its attribute).
        /// </summary>
        public static void Init()
        {
        }

        /// <summary>
        /// Sets up a stopped timer; a timer set up before is stopped and replaced.
        /// </summary>
        public void InitTimer(int interval, EventHandler e, bool autoReset)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            this.timer?.Dispose();
            this.interval = interval;
            this.timer = new Timer(interval) { AutoReset = autoReset };
            this.timer.Elapsed += (sender, args) => e(this, EventArgs.Empty);
        }

        public void StartTimer()
        {
            if (this.timer == null)
            {
                throw new InvalidOperationException("InitTimer must be called before StartTimer");
            }

            this.timer.Start();
        }

        public void StopTimer()
        {
            this.timer?.Stop();
        }
    }
}
