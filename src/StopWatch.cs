using System.Windows.Forms;

namespace GeneralUtilities
{
    /// <summary>
    /// This is a strict wrapper around the <code>System.Windows.Forms.Timer</code>, nothing more
    /// at this point.
    /// </summary>
    public class StopWatch
    {
        /// <summary>
        /// A Windows Forms timer raises Tick on the UI thread, so it needs a message loop to fire.
        /// </summary>
        private System.Windows.Forms.Timer clock;

        public StopWatch()
        {
            clock = new System.Windows.Forms.Timer();
        }

        /// <summary>
        /// A proxy for System.Windows.Forms.Timer.Interval
        /// </summary>
        public void SetInterval(int clockInt)
        {
            clock.Interval = clockInt;
        }

        public void StartClock() { clock.Start(); }

        public void StopClock() { clock.Stop(); }

        /// <summary>
        /// Exposes the timer itself so callers can hook Tick; replacing it drops the interval set
        /// earlier.
        /// </summary>
        public System.Windows.Forms.Timer Clock
        {
            get {return clock;}
            set {clock = value;}
        }
    }
}
