/*
 * Publishes server-side notifier statistics through Windows performance counters: a state flag,
 * messages sent, messages per second, connected clients and buffer pool usage. A static
 * constructor installs the multi-instance category once per process. Each instance then opens its
 * own writable counters, named after the process, the machine and the port. Every recording method
 * first checks that both installing and opening succeeded and otherwise does nothing, so counter
 * failures never reach the caller. Dispose removes this instance's data and releases the counters.
 */
using System;
using System.Diagnostics;

namespace GeneralUtilities
{
    /// <summary>
    /// Encapsulates the functionality of the performance counters installed & used by the notifier.
    /// </summary>
    public class NotifierCounters : IDisposable
    {
        /// <summary>
        /// The category that InstallationInfo is created under and that every counter is opened
        /// from.
        /// </summary>
        private const string CATEGORY = "Zaldaren Live Notifier";

        /// <summary>
        /// These names are the counter names installed through InstallationInfo and also the names
        /// opened in the constructor, so any change must keep the two in step.
        /// </summary>
        private const string NOTIFIER_STATE = "State";
        private const string CLIENTMESSAGESTRANSMITTED = "Client Messages Transmitted";
        private const string CLIENTMESSAGESTRANSMITTEDPERSEC = "Client Messages Transmitted/sec";
        private const string CLIENTSCONNECTED = "Clients Connected";
        private const string INITIALLYPOOLEDBUFFERS = "Initially Pooled Buffers";
        private const string BUFFERSINUSE = "Buffers In-Use";
        private const string NEWBUFFERSALLOCATED = "New Buffers Allocated";

        private PerformanceCounter _notifierState;
        private PerformanceCounter _messagesTransmitted;
        private PerformanceCounter _messagesTransmittedPerSec;
        private PerformanceCounter _clientsConnected;
        private PerformanceCounter _buffersInUse;
        private PerformanceCounter _initiallyPooledBuffers;
        private PerformanceCounter _dynamicallyAllocatedBuffers;

        /// <summary>
        /// Set only after all seven counters are opened; the recording methods check it together
        /// with s_countersInstalled.
        /// </summary>
        private bool _countersOpened;

        /// <summary>
        /// Static field initializers run before the static constructor body, so this array is ready
        /// when the category is created; each entry's type decides how its counter is shown, such
        /// as a plain count or a per-second rate.
        /// </summary>
        private static readonly CounterCreationData[] InstallationInfo =
          new CounterCreationData[]{
                                     new CounterCreationData(
                                         NOTIFIER_STATE
                                       , "The state of a server-side notifier (0 = shutdown, 1 = started)."
                                       , PerformanceCounterType.NumberOfItems32
                                       ),
                                     new CounterCreationData(
                                         CLIENTMESSAGESTRANSMITTED
                                       , "The number of messages successfully transmitted to any client."
                                       , PerformanceCounterType.NumberOfItems64
                                       ),
                                     new CounterCreationData(
                                         CLIENTMESSAGESTRANSMITTEDPERSEC
                                       , "The number of messages successfully transmitted to any client per second."
                                       , PerformanceCounterType.RateOfCountsPerSecond64
                                       ),
                                     new CounterCreationData(
                                         CLIENTSCONNECTED
                                       , "The number of connected clients."
                                       , PerformanceCounterType.NumberOfItems64
                                       ),
                                     new CounterCreationData(
                                         INITIALLYPOOLEDBUFFERS
                                       , "The number of buffers initially preallocated in the buffer pool."
                                       , PerformanceCounterType.NumberOfItems64
                                       ),
                                     new CounterCreationData(
                                         BUFFERSINUSE
                                       , "The number of buffers currently in use"
                                       , PerformanceCounterType.NumberOfItems64
                                       ),
                                     new CounterCreationData(
                                       NEWBUFFERSALLOCATED
                                       , "The number of buffers dynamically added to the pool as a result of a buffer overrun."
                                       , PerformanceCounterType.NumberOfItems64
                                       ),
                                };

        /// <summary>
        /// When false, every instance skips all counter work for the rest of the process lifetime.
        /// </summary>
        private static readonly bool s_countersInstalled = false;
        static NotifierCounters()
        {
            try
            {
                // An existing category is left untouched, so counters added to InstallationInfo
                // later are not installed wherever the category already exists.
                if (!PerformanceCounterCategory.Exists(CATEGORY))
                {
                    PerformanceCounterCategory.Create(CATEGORY
                      , "Performance counters updated by the server-side notifier."
                      , PerformanceCounterCategoryType.MultiInstance
                      , new CounterCreationDataCollection(InstallationInfo)
                      );
                }
                s_countersInstalled = true;
            }
            catch
            {
                // Any failure while checking or creating the category disables the counters,
                // instead of letting the exception make the type unusable.
                s_countersInstalled = false;
            }
        }

        /// <summary>
        /// Constructs, and initializes, a new NotifierCounters object.
        /// </summary>
        /// <param name="port">Port number (instance identifier) of the associated server-side notifier.</param>
        public NotifierCounters(int port)
        {
            _countersOpened = false;

            // Without an installed category no counters are opened, and _countersOpened stays
            // false.
            if (!s_countersInstalled)
            {
                return;
            }

            try
            {
                // For example, process 4120 on machine HOST serving port 8888 gives
                // "PID-4120:HOST:8888", so two notifiers in one process differ by port.
                string instanceName = string.Format("PID-{0}:{1}:{2}"
                  , Process.GetCurrentProcess().Id
                  , Environment.MachineName, port);
                // Opened with readOnly false so the values can be written; if any open throws, the
                // remaining counters stay unopened, _countersOpened stays false and all recording
                // is skipped, while Dispose still releases those already created.
                _notifierState =
                  new PerformanceCounter(CATEGORY, NOTIFIER_STATE, instanceName, /*readonly*/false);
                _messagesTransmitted =
                  new PerformanceCounter(CATEGORY, CLIENTMESSAGESTRANSMITTED, instanceName, /*readonly*/false);
                _messagesTransmittedPerSec =
                  new PerformanceCounter(CATEGORY, CLIENTMESSAGESTRANSMITTEDPERSEC, instanceName, /*readonly*/false);
                _clientsConnected =
                  new PerformanceCounter(CATEGORY, CLIENTSCONNECTED, instanceName, /*readonly*/false);
                _buffersInUse =
                  new PerformanceCounter(CATEGORY, BUFFERSINUSE, instanceName, /*readonly*/false);
                _initiallyPooledBuffers =
                  new PerformanceCounter(CATEGORY, INITIALLYPOOLEDBUFFERS, instanceName, /*readonly*/false);
                _dynamicallyAllocatedBuffers =
                  new PerformanceCounter(CATEGORY, NEWBUFFERSALLOCATED, instanceName, /*readonly*/false);
                _countersOpened = true;
            }
            catch
            {
                // Don't let an exception thrown based upon counters to prevent service from running!
            }
        }

        /// <summary>
        /// Sets the state of the server-side notifier (e.g running or shutdown).
        /// </summary>
        /// <param name="running"><c>true</c> - when the server-side notifier is up and running, <c>false</c> otherwise</param>
        public void SetState(bool running)
        {
            if (!s_countersInstalled || !_countersOpened)
            {
                return;
            }

            // Writes 1 or 0 directly instead of counting, matching the state counter's described
            // meaning.
            _notifierState.RawValue = running ? 1 : 0;
        }

        /// <summary>
        /// Sets the #buffers initially placed into the pool (not the number currently residing in the pool).
        /// </summary>
        /// <param name="count">#buffers initially placed into the pool</param>
        public void RecordInitiallyPooledBuffers(int count)
        {
            if (!s_countersInstalled || !_countersOpened)
            {
                return;
            }

            // Overwrites the value, so the counter shows the last count passed rather than a sum.
            _initiallyPooledBuffers.RawValue = count;
        }

        /// <summary>
        /// Called to record a message being distributed to a client.
        /// </summary>
        public void MessageTransmitted()
        {
            if (!s_countersInstalled || !_countersOpened)
            {
                return;
            }

            // Both counters rise together: the total counts every message, while the rate
            // counter's per-second figure comes from the change in its raw count between samples.
            _messagesTransmitted.Increment();
            _messagesTransmittedPerSec.Increment();
        }

        /// <summary>
        /// Called when a client connects to the notifier.
        /// </summary>
        public void ClientConnected()
        {
            if (!s_countersInstalled || !_countersOpened)
            {
                return;
            }

            // Paired with ClientDropped; the value stays correct only if each connect is matched
            // by one drop.
            _clientsConnected.Increment();
        }

        /// <summary>
        /// Called when a client disconnects from the notifier.
        /// </summary>
        public void ClientDropped()
        {
            if (!s_countersInstalled || !_countersOpened)
            {
                return;
            }

            _clientsConnected.Decrement();
        }

        /// <summary>
        /// Called when the pool is forced to expand in size.
        /// </summary>
        public void NewBufferAllocated()
        {
            if (!s_countersInstalled || !_countersOpened)
            {
                return;
            }

            // Counts only growth of the pool; BufferAllocated tracks buffers handed out.
            _dynamicallyAllocatedBuffers.Increment();
        }

        /// <summary>
        /// Called when a buffer is allocated from the buffer pool.
        /// </summary>
        public void BufferAllocated()
        {
            if (!s_countersInstalled || !_countersOpened)
            {
                return;
            }

            // BufferAllocated and BufferReleased move the same in-use counter up and down.
            _buffersInUse.Increment();
        }

        /// <summary>
        /// Called when a buffer is returnned to the buffer pool.
        /// </summary>
        public void BufferReleased()
        {
            if (!s_countersInstalled || !_countersOpened)
            {
                return;
            }

            _buffersInUse.Decrement();
        }

        #region private, support methods

        /// <summary>
        /// Releases our handle to each of our PerformanceCounters
        /// </summary>
        public void Dispose()
        {
            // Cleared first so any recording call made during or after disposal returns early
            // instead of touching a disposed counter.
            _countersOpened = false;
            DisposeCounter(ref _notifierState);
            DisposeCounter(ref _messagesTransmitted);
            DisposeCounter(ref _messagesTransmittedPerSec);
            DisposeCounter(ref _clientsConnected);
            DisposeCounter(ref _buffersInUse);
            DisposeCounter(ref _initiallyPooledBuffers);
            DisposeCounter(ref _dynamicallyAllocatedBuffers);
        }

        /// <summary>
        /// Takes the field by ref so it can null the field itself, which makes a second Dispose
        /// skip every counter.
        /// </summary>
        private void DisposeCounter(ref PerformanceCounter ctr)
        {
            if (ctr != null)
            {
                try
                {
                    // RemoveInstance deletes this instance's values from the shared category; its
                    // failure is ignored so the counter is still disposed.
                    ctr.RemoveInstance();
                }
                catch
                {
                    // Don't let an exception thrown based upon counters to prevent service from running!
                }
                ctr.Dispose();
                ctr = null;
            }
        }
        #endregion
    }
}
