/*
 * Manages one connected client socket for the notifier. The constructor registers the client and
 * starts a background handshake that reads the client's serialized identifier. Notify serializes
 * each event into a byte buffer and appends it to a per-client queue. The head of that queue is
 * the request being sent: StartTransferForCurrentRequest issues an asynchronous send,
 * OnTransmitComplete advances the request and calls back in, and a one-shot timer retries after a
 * send fails to start. Serialization buffers come from a static pool shared by all clients and go
 * back to it when a message finishes or the client shuts down.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;
using System.Threading;

namespace GeneralUtilities {
    internal class ClientInfo
    {
        /// <summary>
        /// Shared by every client. Buffers taken in Notify are released here after full
        /// transmission or at shutdown, including the larger ones allocated on retry, so buffers in
        /// the pool can differ in size.
        /// </summary>
        static private ObjectPool<byte[]> s_bufferPool;
        /// <summary>
        /// Largest buffer size that has let an event serialize after a retry. It only grows, and
        /// both new pooled buffers and the first retry in Notify start from it.
        /// </summary>
        static private int s_maxBufferRetrySize;
        static private readonly object s_bufferRetryLock;

        static ClientInfo() {
            DiagnosticLog.Log(EventType.Information,
                "Initializing buffer pool: {0} buffers of {1} bytes each",
                NotifierConfig.InitialTransmitBufferCount, NotifierConfig.DefaultTransmitBufferSize);

            s_bufferRetryLock = new object();
            s_maxBufferRetrySize = NotifierConfig.DefaultTransmitBufferSize;

            // The pool factory reads the current retry size at each allocation, so buffers created
            // later start at the largest size that has worked so far rather than at the configured
            // default.
            s_bufferPool = new ObjectPool<byte[]>(
                NotifierConfig.InitialTransmitBufferCount,
                delegate()
                {
                    int bufSize = GetInitialRetrySize();
                    DiagnosticLog.Log(EventType.Information,
                        "Allocating serialization buffer ({0} bytes)", bufSize);
                    return new byte[bufSize];
                },
                null,
                null);
        }

        static private int GetInitialRetrySize() {
            return s_maxBufferRetrySize;
        }

        /// <summary>
        /// Takes the maximum under a lock, so concurrent Notify calls on different clients cannot
        /// replace a larger recorded size with a smaller one.
        /// </summary>
        static private void RecordSuccessfulRetrySize(int bufSize) {
            lock (s_bufferRetryLock) {
                s_maxBufferRetrySize = Math.Max(s_maxBufferRetrySize, bufSize);
            }
        }

        /// <summary>
        /// Registers the client with the notifier and the counters before the handshake, so the
        /// client is registered while its identifier is still null. The handshake runs on a
        /// thread-pool thread, and the constructor returns without waiting for it.
        /// </summary>
        internal ClientInfo(Notifier notifier, Socket socket) {
            DiagnosticLog.Log(EventType.Information,
                "Notifier.ClientInfo.ctor(client = 0x{0:x}, IP = {1})",
                this.GetHashCode(), socket.RemoteEndPoint.ToString());

            _notifier = notifier;
            _clientDead = false;
            _socket = socket;
            _formatter = new BinaryFormatter();
            // The same formatter serializes outgoing events in Notify and deserializes the
            // incoming identifier during the handshake.
            _formatter.Binder = new BroadcastTypeBinder();
            // The head of the queue is the request being sent. It stays queued until all its bytes
            // are out, so the queue count tells Notify whether a send is already under way.
            _transmitQueue = new Queue<TransmitRequest>(16);
            _transmitQueueLock = new object();
            _retryCallback = new TimerCallback(OnRetryTimerCallback);
            // Created without a due time, so it fires only after ScheduleRetry arms it.
            _retryTimer = new Timer(_retryCallback);

            //  Pre-initialized to null.  Set to the identifier the client
            //  sends during the handshake.

            _clientIdentifier = null;

            _notifier._perfCounters.ClientConnected();
            _notifier._perfCounters.RecordInitiallyPooledBuffers(
                NotifierConfig.InitialTransmitBufferCount);

            _notifier.RegisterClient(this);
            ClientHandshakeHandler handshakeHandler =
                new ClientHandshakeHandler(this);
            handshakeHandler.InitiateHandshake();
        }


        /// <summary>
        /// Null until the handshake stores the deserialized identifier; a null identifier can also
        /// be stored, and then no connect event is fired.
        /// </summary>
        public object Identifier {
            get {
                return _clientIdentifier;
            }
        }


        /// <summary>
        /// Does nothing after shutdown. Any failure while serializing or queuing, other than the
        /// handled buffer overflow, shuts the client down and fires the disconnected event.
        /// </summary>
        public void Notify(EventArgs arg) {
            if (_clientDead) {
                return;
            }

            //  Serializes the event and queues a transmit

            try {
                DiagnosticLog.Log(EventType.Information,
                    "Notifier.ClientInfo.Notify(client = 0x{0:x}): event = {1}",
                    this.GetHashCode(), DiagnosticLog.ToString(arg));

                TransmitRequest transmitRequest = null;

                int bufSize = 0;
                byte[] buf = null;
                // A MemoryStream built over a fixed array cannot grow, so an event too large for
                // the buffer throws NotSupportedException and the loop tries again with a bigger
                // buffer. The first retry allocates the recorded retry size, and each later retry
                // adds half. With a retry size of 1000, the attempts are the pooled buffer, then
                // 1000, 1500 and 2250 bytes, until one fits.
                do {
                    try {
                        if (bufSize == 0) {
                            buf = s_bufferPool.Get();
                        }
                        else {
                            buf = new byte[bufSize];
                        }

                        using (MemoryStream stream = new MemoryStream(buf)) {
                            _formatter.Serialize(stream, arg);
                            // The stream position after serializing is the payload length, so only
                            // the written bytes are sent, not the whole buffer.
                            transmitRequest = new TransmitRequest(buf,
                                (int)stream.Position);
                        }
                    }
                    catch (NotSupportedException ex) {
                        DiagnosticLog.Log(EventType.Warning,
                            "Notifier.ClientInfo.Notify(client = 0x{0:x}): exception " +
                                "serializing event, allocating manually ({1} bytes) : {2}",
                                this.GetHashCode(), bufSize == 0 ?
                                NotifierConfig.DefaultTransmitBufferSize :
                                bufSize, ex);

                        if (bufSize == 0) {
                            bufSize = GetInitialRetrySize();
                        }
                        else {
                            bufSize += bufSize / 2;
                        }
                    }
                } while (transmitRequest == null);

                _notifier._perfCounters.BufferAllocated();
                // bufSize stays zero when the pooled buffer fit, so this branch runs only for a
                // manually allocated buffer. Its size becomes the new starting size for later
                // retries and pooled allocations.
                if (bufSize > 0) {
                    _notifier._perfCounters.NewBufferAllocated();
                    RecordSuccessfulRetrySize(bufSize);
                }

                bool startTransfer = false;
                lock (_transmitQueueLock) {
                    _transmitQueue.Enqueue(transmitRequest);
                    // Only the caller that made the queue non-empty starts sending. When the queue
                    // holds more entries, a send chain is already running and reaches this request
                    // after the ones ahead of it.
                    if (_transmitQueue.Count == 1) {
                        startTransfer = true;
                    }
                    else {
                        DiagnosticLog.Log(EventType.IOInformation,
                            "Notifier.ClientInfo.Notify(client = 0x{0:x}): deferring " +
                            "transfer for request 0x{1:x}, bytes = {2}",
                            this.GetHashCode(), transmitRequest.GetHashCode(),
                            transmitRequest._bytesRemaining);
                    }
                }

                if (startTransfer) {
                    StartTransferForCurrentRequest();
                }
            }
            catch (Exception ex) {
                DiagnosticLog.Log(EventType.Error,
                    "Notifier.ClientInfo.Notify(client = 0x{0:x}): failed " +
                    "to queue transmit for event ({1}): {2}",
                    this.GetHashCode(), ex, arg);

                this.Shutdown(true);
            }
        }


        private void OnRetryTimerCallback(object state) {
            StartTransferForCurrentRequest();
        }


        /// <summary>
        /// Arms the timer once for a quarter second (1000 / 4 = 250 ms) with no period, so each
        /// failure schedules exactly one retry.
        /// </summary>
        private void ScheduleRetry() {
            _retryTimer.Change(1000 / 4, Timeout.Infinite);
        }


        /// <summary>
        /// Decides under the lock what to do with the queue head. A head that has failed
        /// MAX_ERRORS_ALLOWED times shuts the client down. A fully sent head is counted, its buffer
        /// goes back to the pool and it is dequeued, so the next request is taken. Otherwise the
        /// head's remaining bytes are sent from its current index. Notify, each send completion and
        /// the retry timer all call this method.
        /// </summary>
        private void StartTransferForCurrentRequest() {
            TransmitRequest transmitRequest = null;
            bool internalFail = false;
            lock (_transmitQueueLock) {
                if (_transmitQueue.Count > 0) {
                    transmitRequest = _transmitQueue.Peek();
                    if (transmitRequest._failureCount >= TransmitRequest.MAX_ERRORS_ALLOWED) {
                        internalFail = true;
                    }
                    else if (transmitRequest._bytesRemaining <= 0) {
                        //  Done with this request, start with the next one

                        _notifier._perfCounters.MessageTransmitted();

                        s_bufferPool.Release(transmitRequest._eventBuffer);
                        _notifier._perfCounters.BufferReleased();

                        _transmitQueue.Dequeue();

                        //  Get the next one...

                        transmitRequest = null;
                        // Only one finished request is removed per call. The next one is sent from
                        // its current index, which is zero for a request that has not been
                        // started.
                        if (_transmitQueue.Count > 0) {
                            transmitRequest = _transmitQueue.Peek();
                        }
                    }
                }
            }

            //  Nothing to do

            if (transmitRequest == null) {
                return;
            }

            try {
                if (internalFail) {
                    DiagnosticLog.Log(EventType.Error,
                        "Notifier.ClientInfo.StartTransferForCurrentRequest(client = 0x{0:x}): " +
                        "failed to transfer request 0x{1:x} configured # of " +
                        "times - shutting down client",
                        this.GetHashCode(), transmitRequest.GetHashCode());

                    this.Shutdown(true);
                }
                else {
                    int bytesToSend = transmitRequest._bytesRemaining;
                    DiagnosticLog.Log(EventType.IOInformation,
                        "Notifier.ClientInfo.StartTransferForCurrentRequest(client = 0x{0:x}): " +
                        "initiating/continuing transfer for request " +
                        "0x{1:x}, bytes = {2}",
                        this.GetHashCode(), transmitRequest.GetHashCode(),
                        bytesToSend);

                    _socket.BeginSend(transmitRequest._eventBuffer,
                        transmitRequest._curIndex,
                        bytesToSend, SocketFlags.None,
                        new AsyncCallback(this.OnTransmitComplete),
                        transmitRequest);
                }
            }
            catch (Exception ex) {
                // A failure to start the send counts against the request and is retried after the
                // timer delay. A request that keeps failing reaches MAX_ERRORS_ALLOWED and
                // triggers shutdown on a later call.
                int curAttempts = transmitRequest._failureCount =
                    transmitRequest._failureCount + 1;

                DiagnosticLog.Log(EventType.Warning,
                    "Notifier.ClientInfo.StartTransferForCurrentRequest" +
                    "(client = 0x{0:x}, request = 0x{1:x}): transmit failure " +
                    "#{2}, scheduling retry, error = {3}",
                    this.GetHashCode(), transmitRequest.GetHashCode(),
                    curAttempts, ex);

                //  We got burned while trying to send this message.  Try it
                //    again later...
                ScheduleRetry();
            }
        }


        /// <summary>
        /// Runs when an asynchronous send finishes. EndSend may report fewer bytes than were
        /// requested, so advancing the index and the remaining count lets the next call send only
        /// the rest. For a 3000-byte request with 1200 bytes sent, the next send starts at index
        /// 1200 with 1800 bytes.
        /// </summary>
        private void OnTransmitComplete(IAsyncResult ar) {
            DiagnosticLog.Log(EventType.IOInformation,
                "Notifier.ClientInfo.OnTransmitComplete(client = 0x{0:x}): " +
                "called",
                this.GetHashCode());

            TransmitRequest transmitRequest =
                ar.AsyncState as TransmitRequest;
            if (transmitRequest == null) {
                DiagnosticLog.Log(EventType.Error,
                    "Notifier.ClientInfo.OnTransmitComplete(client = 0x{0:x}): " +
                    "requestInProgress is missing.",
                    this.GetHashCode());
                return;
            }

            try {
                int numBytesSent = _socket.EndSend(ar);
                DiagnosticLog.Log(EventType.IOInformation,
                    "Notifier.ClientInfo.OnTransmitComplete(client = " +
                    "0x{0:x}, request = 0x{1:x}): transmited {2} bytes",
                    this.GetHashCode(), transmitRequest.GetHashCode(),
                    numBytesSent);

                transmitRequest._curIndex += numBytesSent;
                transmitRequest._bytesRemaining -= numBytesSent;
            }
            catch (Exception e) {
                // A failed completion counts as a failure, but the next attempt is made at once by
                // the call below rather than through the timer.
                int curAttempts = transmitRequest._failureCount =
                    transmitRequest._failureCount + 1;
                DiagnosticLog.Log(EventType.Warning,
                    "Notifier.ClientInfo.OnTransmitComplete(client = 0x{0:x}, request " +
                    "= 0x{1:x}): transmit failure (count = {2}): {3}",
                    this.GetHashCode(), transmitRequest.GetHashCode(),
                    curAttempts, e);
            }

            // Called on both paths so the chain continues: it sends the rest, moves on to the next
            // request, or shuts down after too many failures.
            StartTransferForCurrentRequest();
        }


        /// <summary>
        /// The flag set first makes later Notify and Shutdown calls return early. Queued buffers go
        /// back to the pool before unregistration. Failures in unregistration or socket shutdown
        /// are only logged, so the socket is still closed and the drop still counted.
        /// </summary>
        public void Shutdown(bool fireDisconnectedEvent) {
            DiagnosticLog.Log(EventType.Information,
                "Notifier.ClientInfo.Shutdown(hashcode = 0x{0:x}, fireDisconnectedEvent = {1}): called",
                this.GetHashCode(), fireDisconnectedEvent);

            if (_clientDead) {
                return;
            }

            _clientDead = true;

            lock (_transmitQueueLock) {
                while (_transmitQueue.Count > 0) {
                    TransmitRequest transmitRequest = _transmitQueue.Dequeue();

                    s_bufferPool.Release(transmitRequest._eventBuffer);
                    _notifier._perfCounters.BufferReleased();
                }
            }

            try {
                _notifier.UnregisterClient(this, fireDisconnectedEvent);
            }
            catch (Exception unregExc) {
                DiagnosticLog.Log(EventType.Error,
                    "Notifier.ClientInfo.Shutdown(hashcode = 0x{0:x}): exception encountered during unregistration: {1}",
                    this.GetHashCode(), unregExc);
            }

            try {
                _socket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception shutDownExc) {
                DiagnosticLog.Log(EventType.Error,
                    "Notifier.ClientInfo.Shutdown(hashcode = 0x{0:x}): exception encountered during socket shutdown: {1}",
                    this.GetHashCode(), shutDownExc);
            }
            _socket.Close();

            _notifier._perfCounters.ClientDropped();
        }


        private Notifier _notifier;
        private Socket _socket;
        private BinaryFormatter _formatter;
        private bool _clientDead;
        private object _clientIdentifier;

        private Queue<TransmitRequest> _transmitQueue;
        private object _transmitQueueLock;
        private TimerCallback _retryCallback;
        private Timer _retryTimer;


        //  ClientHandshakeHandler
        //
        //  Reads the binary-serialized identifier the client sends
        //  after connecting.
        //
        private class ClientHandshakeHandler {
            const int HANDSHAKE_BUF_MAX = 1024;

            private ClientInfo _clientInfo;
            private byte[] _receiveBuf;

            internal ClientHandshakeHandler(ClientInfo clientInfo) {
                _clientInfo = clientInfo;
                _receiveBuf = new byte[HANDSHAKE_BUF_MAX];
            }

            internal void InitiateHandshake() 
            {
                DiagnosticLog.Log(
                    EventType.Information,
                    "ClientHandshakeHandler.InitiateHandshake(client = 0x{0:x}): calling BeginReceive (bufsize = {1})",
                    _clientInfo.GetHashCode(), HANDSHAKE_BUF_MAX);

                // The read below blocks until the client sends its identifier, so it runs on a
                // thread-pool thread instead of the connecting caller's thread.
                ThreadPool.QueueUserWorkItem(ReadClientID, this);
                return;
            }


            private void ReadClientID(object state) {
                //  Runs on a thread-pool thread queued by InitiateHandshake.

                DiagnosticLog.Log(
                    EventType.Information,
                    "ClientHandshakeHandler.ReadClientID(client = 0x{0:x}): called, waiting for client ID", _clientInfo.GetHashCode());

                object deserializedID = null;
                try {
                    // The stream does not own the socket, so disposing it after the read leaves
                    // the socket open for later sends.
                    using (NetworkStream stream = new NetworkStream(_clientInfo._socket, false)) {
                        deserializedID = _clientInfo._formatter.Deserialize(stream);
                    }
                    _clientInfo._clientIdentifier = deserializedID;

                    if (deserializedID != null) {
                        DiagnosticLog.Log(
                            EventType.Information,
                            "ClientHandshakeHandler.ReadClientID(client = 0x{0:x}): receive ID = '{1}'",
                            _clientInfo.GetHashCode(), deserializedID);

                        // A connect event fires only for a non-null identifier.
                        _clientInfo._notifier.FireClientConnectEvent(deserializedID);
                    }
                }
                catch (Exception e) {
                    DiagnosticLog.Log(
                        EventType.Error,
                        "ClientHandshakeHandler.ReadClientID(client = 0x{0:x}): exception encountered: {1}",
                        _clientInfo.GetHashCode(), e);
                    // Any failure while reading the identifier or raising the connect event drops
                    // the client without firing the disconnected event.
                    _clientInfo.Shutdown(false);
                }
                return;
            }
        }
    }
}
