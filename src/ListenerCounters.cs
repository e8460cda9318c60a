using System;
using System.Diagnostics;

namespace GeneralUtilities
{
    /// <summary>
    /// Encapsulates the functionality of the performance counters installed & used by the listener.
    /// </summary>
    public class ListenerCounters : IDisposable
    {
        /// <summary>
        /// These names must match the registered category, which is created only when absent.
        /// Changing a counter name needs the category removed and re-created.
        /// </summary>
        private const string CATEGORY = "Zaldaren Live Listener";

        private const string LISTENER_STATE = "State";
        private const string MSG_RECEIVED = "Messages Received";
        private const string MSG_RECEIVED_PER_SEC = "Messages Received/sec";

        private PerformanceCounter _listenerState;
        private PerformanceCounter _msgReceived;
        private PerformanceCounter _msgReceivedPerSec;
        private bool _countersOpened;

        private static readonly CounterCreationData[] InstallationInfo =
          new CounterCreationData[] {
            new CounterCreationData(
                LISTENER_STATE,
                "The state of a client-side listener (0 = shutdown, 1 = started).",
                PerformanceCounterType.NumberOfItems32
            ),
            new CounterCreationData(
                MSG_RECEIVED,
                "Number of messages received successfully.",
                PerformanceCounterType.NumberOfItems64
            ),
            new CounterCreationData(
                MSG_RECEIVED_PER_SEC,
                "Number of messages received per second.",
                PerformanceCounterType.RateOfCountsPerSecond64
            )
          };

        private static readonly bool s_countersInstalled = false;
        /// <summary>
        /// Runs once per process. Any failure, such as lacking rights to register a category, turns
        /// the counters off for the life of the process and makes every method a no-op.
        /// </summary>
        static ListenerCounters()
        {
            try
            {
                if (!PerformanceCounterCategory.Exists(CATEGORY))
                {
                    PerformanceCounterCategory.Create(
                       CATEGORY
                     , "Performance counters updated by the client-side listener."
                     , PerformanceCounterCategoryType.MultiInstance
                     , new CounterCreationDataCollection(InstallationInfo)
                    );
                }
                s_countersInstalled = true;
            }
            catch
            {
                s_countersInstalled = false;
            }
        }

        /// <summary>
        /// Constructs, and initializes, a new ListenerCounters object.
        /// </summary>
        /// <param name="host">The host name the client will connect to.</param>
        /// <param name="port">The port number of the server the client will connect to.</param>
        public ListenerCounters(string host, int port)
        {
            _countersOpened = false;

            if (!s_countersInstalled)
            {
                return;
            }

            try
            {
                string instanceName = string.Format(
                    "PID-{0}:{1}:{2}"
                  , Process.GetCurrentProcess().Id
                  , host
                  , port
                );
                _listenerState =
                  new PerformanceCounter(CATEGORY, LISTENER_STATE, instanceName, /*readonly*/false);
                _msgReceived =
                  new PerformanceCounter(CATEGORY, MSG_RECEIVED, instanceName, /*readonly*/false);
                _msgReceivedPerSec =
                  new PerformanceCounter(CATEGORY, MSG_RECEIVED_PER_SEC, instanceName, /*readonly*/false);
                // Set only after all three counters open. A partial failure then makes every
                // method return early instead of touching a null counter.
                _countersOpened = true;

                // Reports 0 until Listener.Start reports 1.
                SetState(false);
            }
            catch
            {
                // Don't let an exception thrown based upon counters to prevent service from running!
            }
        }

        /// <summary>
        /// Sets the state of the client-side listener(e.g running or shutdown).
        /// </summary>
        /// <param name="running"><c>true</c> - when the client-side listener is up and running, <c>false</c> otherwise</param>
        public void SetState(bool running)
        {
            if (!s_countersInstalled || !_countersOpened)
            {
                return;
            }

            _listenerState.RawValue = running ? 1 : 0;
        }

        /// <summary>
        /// Called when a message is successfully transmitted from the server to the client.
        /// </summary>
        public void MessageReceived()
        {
            if (!s_countersInstalled || !_countersOpened)
            {
                return;
            }

            _msgReceived.IncrementBy(1);
            // The rate counter derives messages per second from how fast this count grows between
            // samples.
            _msgReceivedPerSec.IncrementBy(1);
        }

        #region IDisposable members
        /// <summary>
        /// Releases our handle to each of our PerformanceCounters
        /// </summary>
        public void Dispose()
        {
            DisposeCounter(ref _listenerState);
            DisposeCounter(ref _msgReceived);
            DisposeCounter(ref _msgReceivedPerSec);
        }
        #endregion

        private void DisposeCounter(ref PerformanceCounter ctr)
        {
            if (ctr != null)
            {
                try
                {
                    // Removes this instance from the shared counter data so it does not outlive
                    // the listener. Failures are ignored.
                    ctr.RemoveInstance();
                }
                catch
                {
                    // Don't let an exception thrown based upon counters to prevent service from running!
                }
                ctr.Dispose();
                // The field is cleared through ref, so a second Dispose skips it.
                ctr = null;
            }
        }
    }
}
