using System;
using System.Net;
using System.Net.Sockets;
using System.ComponentModel;
using System.Collections.Generic;
using System.Threading;

namespace GeneralUtilities {
    /// <summary>
    /// Delegate for specifying notification filters.
    /// </summary>
    /// <param name="clientIdentifier">The identifier associated with the given client via Notifier.RegisterClient() call.</param>
    /// <param name="arg">The event about to be sent.</param>
    /// <returns>True to enqueue the event for the client, false otherwise.</returns>
    public delegate bool NotificationFilter(object clientIdentifier, EventArgs arg);

    /// <summary>
    /// Notifies registered clients of event instances of instances of EventArgs.
    /// </summary>
    /// <remarks>
    /// <para>
    /// A Notifier instance is used to send EventArgs <i>instances</i> to connected clients.
    /// </para>
    /// <para>
    /// The Notifier class is the main type in the GeneralUtilities namespace that exposes remoting of
    /// not only strongly typed but <i>custom</i> events across Application Domains and even Machine
    /// boundaries.
    /// </para>
    /// </remarks>
    public class Notifier {

        /// <summary>
        /// Enumerations of possible Notifier states.
        /// </summary>
        private enum State {
            /// <summary>
            /// The default value, so a new instance starts Ready; the states only move forward,
            /// from Ready to Running to Shutdown.
            /// </summary>
            Ready,     // In this state, the notifier instance may be configured.
            Running,   // In this state, the notifier is sending events to clients it has accepted.
            Shutdown,  // In this state, the notifier will not accept new clients, and has broadcast a shutdown event to all clients it has accepted.
        }

        private readonly int _port;
        private Socket _acceptSocket;
        private State _state;
        private List<ClientInfo> _clients;
        /// <summary>
        /// Captures the context from Start so that connect and disconnect handlers are posted to
        /// the thread that called Start.
        /// </summary>
        private AsyncOperation _eventContext;
        #region EventMembers
        /// <summary>
        /// Privately held delegate reference that manages registrations for the public / delegated event.  See ClientConnect.
        /// </summary>
        private ClientConnectHandler _connectHandlers;
        /// <summary>
        /// Privately held delegate reference that manages registrations for the public / delegated event.  See ClientDisconnect.
        /// </summary>
        private ClientDisconnectHandler _disconnectHandlers;

        /// <summary>
        /// Separate locks let handler registration run while notification is in progress, and the
        /// reverse.
        /// </summary>
        private Object _clientListLock = new Object();
        private Object _connectHandlersLock = new Object();
        private Object _disconnectHandlersLock = new Object();

        /// <summary>
        /// An event signaling a client connected.
        /// </summary>
        public event ClientConnectHandler ClientConnect {
            // Explicit accessors so that the Fire methods can take a consistent snapshot of the
            // handlers under the same lock.
            add {
                lock (_connectHandlersLock) {
                    _connectHandlers += value;
                }
            }
            remove {
                lock (_connectHandlersLock) {
                    _connectHandlers -= value;
                }
            }
        }

        /// <summary>
        /// An event signaling a client disconnected.
        /// </summary>
        public event ClientDisconnectHandler ClientDisconnect {
            add {
                lock (_disconnectHandlersLock) {
                    _disconnectHandlers += value;
                }
            }
            remove {
                lock (_disconnectHandlersLock) {
                    _disconnectHandlers -= value;
                }
            }
        }
        #endregion

        #region EventMethods
        /// <summary>
        /// Event to register interest for for ClientConnect events.
        /// </summary>
        /// <param name="clientIdentifier">The object identifier from which the event is coming.</param>
        internal void FireClientConnectEvent(object clientIdentifier) {
            // Handlers are called on the captured context, not on this thread, so a slow or
            // throwing handler cannot block the caller.
            Delegate[] curHandlers;

            // we assume the caller is an event sender.  we need to asynchronously call those delegate targets
            // so that event sender multicast does not get blocked by a particular target (which can happen if
            // any of the receiver targets blocks the sender thread, etc.

            // need to lock the multicast delegate while we copy the handler list
            lock (_connectHandlersLock) {
                // A snapshot taken under the lock; handlers added or removed after this point do
                // not affect this event.
                if(_connectHandlers != null) {
                    curHandlers = _connectHandlers.GetInvocationList();
                } else {
                    curHandlers = null;
                }
            }

            // if we didn't have invocation list, return
            if (curHandlers == null) {
                return;
            }

            // for multicast, iterate the invocation list and post flowing this event
            SendOrPostCallback postDelegate = null;
            foreach (ClientConnectHandler curHandler in curHandlers) {
                ClientConnectHandler handler = curHandler;
                // Null until Start runs, so this method must only be called after Start.
                AsyncOperation postManager = _eventContext;

                // optimization - on first pass we allocate the delegate, on subsequent passes we re-use the 
                // allocated state for subsequent delegates that we post.
                if (postDelegate == null) {
                    // One callback serves every handler because the handler itself is passed as
                    // the post state, and it closes over the same clientIdentifier each time.
                    postDelegate = delegate(object s) {
                        try {
                            ((ClientConnectHandler)s)(this, clientIdentifier);
                        } catch (Exception err) {
                            DiagnosticLog.Log(EventType.Error, "Notifier.FireClientConnectEvent: exception encountered: {0}", err);
                        }
                    };
                }

                // Post queues the call and returns, so exceptions come up inside the callback and
                // are logged there.
                postManager.Post(postDelegate, handler);
            }
        }

        /// <summary>
        /// Event to register interest for for ClientDisconnect events.
        /// </summary>
        /// <param name="clientIdentifier">The object identifier from which the event is coming.</param>
        /// <remarks>private because we want group cohesion</remarks>
        private void FireClientDisconnectEvent(object clientIdentifier) {
            Delegate[] curHandlers;

            // we assume the caller is an event sender.  we need to asynchronously call those delegate targets
            // so that event sender multicast does not get blocked by a particular target (which can happen if
            // any of the receiver targets blocks the sender thread, etc.

            // need to lock the multicast delegate while we copy the handler list
            lock (_disconnectHandlersLock) {
                if (_disconnectHandlers != null) {
                    curHandlers = _disconnectHandlers.GetInvocationList();
                } else {
                    curHandlers = null;
                }
            }

            // if we didn't have invocation list, return
            if (curHandlers == null) {
                return;
            }

            // for multicast, iterate the invocation list and post flowing this event
            SendOrPostCallback postDelegate = null;
            foreach (ClientDisconnectHandler curHandler in curHandlers) {
                ClientDisconnectHandler handler = curHandler;
                AsyncOperation postManager = _eventContext;

                // optimization - on first pass we allocate the delegate, on subsequent passes we re-use the 
                // allocated state for subsequent delegates that we post.
                if (postDelegate == null) {
                    // An exception from one handler is logged and does not stop the other handlers
                    // from running.
                    postDelegate = delegate(object s) {
                        try {
                            ((ClientDisconnectHandler)s)(this, clientIdentifier);
                        } catch (Exception err) {
                            DiagnosticLog.Log(EventType.Error, "Notifier.FireClientDisconnectEvent: exception encountered: {0}", err);
                        }
                    };
                }

                postManager.Post(postDelegate, handler);
            }
        }
        #endregion
        
        /// <summary>
        /// Create a new instance from the given parameters.
        /// </summary>
        /// <param name="port">The port on which to listen for client connections.</param>
        public Notifier(int port) {
            // The socket is not opened here; nothing listens until Start is called.
            DiagnosticLog.Log(EventType.Information, "Notifier.ctor(port = {0})", port);

            _port = port;
            _clients = new List<ClientInfo>();
            // The counter is created per port.
            _perfCounters = new NotifierCounters(port);

            // not running, no clients.  update counter accordingly.
            _perfCounters.SetState(false);
        }

        /// <summary>
        /// Begins the process of listening for client connections.  This method is non-blocking.
        /// </summary>
        public void Start() {
            DiagnosticLog.Log(EventType.Information, "Notifier.Start: called");

            // Start works only once, from Ready; after Shutdown the instance cannot be restarted.
            if (_state != State.Ready) {
                DiagnosticLog.Log(EventType.Error, "Notifier.Start: called in the wrong state ({0})", _state);
                // The exception is logged before it is thrown so the misuse is also recorded in
                // the diagnostic log.
                throw new InvalidOperationException(string.Format("Notifier must be in the Ready state - current state is {0}.", _state));
            }

            // get a back-pointer to the synchronization context 
            _eventContext = AsyncOperationManager.CreateOperation(this);
            
            // Set before the first BeginAccept so that OnAccept sees Running.
            _state = State.Running;
            _perfCounters.SetState(true);

            IPEndPoint endPoint = new IPEndPoint(IPAddress.Any, _port);

            _acceptSocket = new Socket(AddressFamily.InterNetwork,
                SocketType.Stream, ProtocolType.Tcp);

            _acceptSocket.Bind(endPoint);
            // The backlog sets how many pending connections the OS queues before refusing new
            // ones.
            _acceptSocket.Listen(10);  // arbitrary

            DiagnosticLog.Log(EventType.Information, "Notifier.Start: initiating first accept");

            // start the first async accept
            _acceptSocket.BeginAccept(new AsyncCallback(OnAccept), null);
        }
            
        /// <summary>
        /// Notifies client sof the event passed.
        /// </summary>
        /// <param name="arg">The event arg to notify clients of.</param>
        /// <remarks>does not notify to filtered subsets.  this method says "notify everyone".</remarks>
        public void Notify(System.EventArgs arg) {
            // WARNING:
            // this overload is tagged for deprication.  the client application should be responsible for managing
            // the notification filter (if one is desired) so that there can be a single point in the system which
            // instantiates the NotificationFilter instance.
            Notify(arg, new NotificationFilter(delegate(object clientId, EventArgs a) {
                // Always returns true, so every client receives the event.
                return true;
            }));
        }

        /// <summary>
        /// Notifies client sof the event passed, filtering those clients for which the given filter does not evaluate to true.
        /// </summary>
        /// <param name="arg">The event arg to notify clients of.</param>
        /// <param name="notificationFilter">A delegate instance used to filter which clients receive which events.</param>
        public void Notify(System.EventArgs arg, NotificationFilter notificationFilter) {
            // Checked before logging or locking, so a null filter never takes the client list
            // lock.
            if (notificationFilter == null) {
                throw new ArgumentNullException("notificationFilter");
            }

            DiagnosticLog.Log(EventType.Information, "Notifier.Notify: called, event = {0}", DiagnosticLog.ToString(arg));

            // The lock is held during filter calls and client sends, so a filter that calls
            // RegisterClient or UnregisterClient on another thread will wait until this method
            // finishes.
            lock (_clientListLock) {
                foreach (ClientInfo curClient in _clients) {
                    try {
                        // Clients without an identifier always receive the event, and the filter
                        // is not called for them.
                        object curClientId = curClient.Identifier;

                        // if the client has no identifier, just notify it of event (no filtering)
                        // client filter will then receive the event as well.  the client filter can then
                        // decide what to do with its given identifier (or lack thereof, e.g. null).

                        // if the identifier is non-null, it's up to the client filter whether to enqueue the event 
                        // for the given client.
                        if (curClientId == null || notificationFilter(curClientId, arg)) {
                            // fire and forget
                            curClient.Notify(arg);
                        }
                    } catch (Exception err) {
                        // A failure for one client is logged and does not stop delivery to the
                        // rest.
                        DiagnosticLog.Log(EventType.Error,
                            "Exception encountered calling notification filter or ClientInfo.Notify(0x{0:x}): {1}",
                            curClient.GetHashCode(), err);
                    }
                }
            }
        }

        /// <summary>
        /// Begins the process of shutting down the notifier.
        /// </summary>
        /// <throws>InvalidOperationException if Start() hasn't already been called on the instance.</throws>
        public void Shutdown() {
            DiagnosticLog.Log(EventType.Information, "Notifier.Shutdown: called");

            // WARNING:
            // Shutdown syncrhonously waits for all clients to receive Shutdown event.
            // if you've registered a delegate for ClientDisconnect which synchronously
            // checks to see if the number of clients equate to zero - you may deadlock yourself.

            if (_state != State.Running) {
                DiagnosticLog.Log(EventType.Error, "Notifier.Shutdown: called in wrong state ({0})", _state);
                throw new InvalidOperationException(string.Format("Notifier must be in the Running state - current state is {0}.", _state));
            }

            DiagnosticLog.Log(EventType.Information, "Notifier.Shutdown: initiating shutdown");

            // not running, no clients.  update counter accordingly.
            _perfCounters.SetState(false);
            // The counters are disposed here and the instance cannot be started again.
            _perfCounters.Dispose();
            
            // Set before the accept socket is closed, so the pending OnAccept callback sees
            // Shutdown and returns quietly.
            _state = State.Shutdown;
            
            // Closing completes the outstanding BeginAccept, which wakes OnAccept.
            _acceptSocket.Close();

            ShutdownAllClients();
        }

        // ----------------------------------------------
        // CLIENT ACCEPT HANDLING
        // ----------------------------------------------
        private void OnAccept(IAsyncResult ar) {
            try {
                DiagnosticLog.Log(EventType.Information, "Notifier.OnAccept: called");

                // if we're no longer running, gracefully exit handling
                if (_state != State.Running) {
                    return;
                }

                // complete the accept operation - this yields us the new Socket representing the client.
                Socket clientSocket = _acceptSocket.EndAccept(ar);

                // In milliseconds.
                clientSocket.ReceiveTimeout = 5000;

                // if something else went wrong with the accept, handle it gracefully.
                // this is questionable logic as Connected doesn't tell us if the socket is "active", whatever that means.
                if (!clientSocket.Connected) {
                    return;
                }

                // The client registers itself before its handshake starts, so a client is always
                // registered before ClientConnect is raised for it.
                new ClientInfo(this, clientSocket);
                
                // we need to start the next async accept so that we continue to service
                // new clients for this notifier instance.
                _acceptSocket.BeginAccept(new AsyncCallback(OnAccept), null);
            } catch (Exception err) {
                DiagnosticLog.Log(EventType.Error, "Notifier.OnAccept: exception encountered: {0}", err);
                // one failed accept must not stop the notifier from accepting further clients.
                if (_state == State.Running) {
                    try {
                        _acceptSocket.BeginAccept(new AsyncCallback(OnAccept), null);
                    } catch (ObjectDisposedException) {
                        // Shutdown closed the accept socket meanwhile.
                    }
                }
            }
        }

        internal void RegisterClient(ClientInfo client) {
            lock (_clientListLock) {
                DiagnosticLog.Log(EventType.Information, "Notifier.RegisterClient: adding client 0x{0:x} to list.", client.GetHashCode());
                _clients.Add(client);
            }
        }

        internal void UnregisterClient(ClientInfo client) {
            UnregisterClient(client, false);
        }

        /// <summary>
        /// Removing a client that is not in the list does nothing.
        /// </summary>
        internal void UnregisterClient(ClientInfo client, bool fireDisconnectEvent) {
            lock (_clientListLock) {
                DiagnosticLog.Log(EventType.Information, "Notifier.UnregisterClient: removing client 0x{0:x} from list.", client.GetHashCode());

                try {
                    if (_clients.IndexOf(client) >= 0) {
                        _clients.Remove(client);
                    }
                } catch (Exception err) {
                    DiagnosticLog.Log(EventType.Error,
                        "Notifier.UnregisterClient: error removing client 0x{0:x} from list.", client.GetHashCode(), err);
                }
            }

            // we may have raced shutdown of the client, in which case if the client was fully enumerated, 
            // we would double fire the event (once here, once in the call to FireClientDisconnectEvent for each client instance).
            object clientId = client.Identifier;
            if (fireDisconnectEvent && clientId != null) {
                FireClientDisconnectEvent(clientId);
            }
        }

        /// <summary>
        /// Copies the list under the lock and shuts clients down outside it, so clients that
        /// unregister themselves do not deadlock on _clientListLock.
        /// </summary>
        private void ShutdownAllClients() {
            DiagnosticLog.Log(EventType.Information, "Notifier.ShutdownAllClients: called");

            ClientInfo[] currentClients;

            // need to copy the client list first, so enumeration doesn't deadlock if UnregisterClient delegates are sync
            // via WaitHandle, etc.
            lock (_clientListLock) {
                currentClients = _clients.ToArray();
            }

            DiagnosticLog.Log(EventType.Information, "Notifier.ShutdownAllClients: currentClients.Length = {0}", currentClients.Length);

            foreach (ClientInfo curClient in currentClients) {
                try {
                    // this is a shutdown - send the shutdown event, no STF callback.
                    // we manage our own unregistration status below.
                    curClient.Shutdown(false);
                } catch (Exception err) {
                    DiagnosticLog.Log(EventType.Information, "Notifier.ShutdownAllClients: exception encountered shutting down client 0x{0:x}: {1}",
                        curClient.GetHashCode(), err);
                }
            }
        }

        // --------------------------------------------
        // PUBLIC STATS API
        // --------------------------------------------
        internal NotifierCounters _perfCounters;
    }
}
