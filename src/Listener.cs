/*
 * Connects a TCP client to a broadcast server, sends one serialized identifier, then runs a
 * background thread that deserializes a stream of EventArgs objects and posts each one to every
 * EventReceived subscriber. Start moves the state from Ready to Running and launches the thread.
 * Shutdown closes the stream, waits for the thread and releases the counters and the async
 * operation. The subscriber list is shared between caller threads and the I/O thread, and one lock
 * guards it. Handlers run on the synchronization context captured when Start was called, not on
 * the I/O thread.
 */
using System;
using System.IO;
using System.Threading;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;

namespace GeneralUtilities
{
  /// <summary>
  /// Provides a simple interface for registering interest in and receiving events
  /// broadcast by the server.
  /// </summary>
  public class Listener : IDisposable
  {
    /// <summary>
    /// Enumeration which represents state of a <see cref="Listener"/>.
    /// </summary>
    public enum State
    {
      /// <summary>
      /// Listener Constructor called, but not Started or Shutdown.
      /// </summary>
      Ready,
      /// <summary>
      /// Listener Started and I/O thread is running
      /// </summary>
      Running,
      /// <summary>
      /// Listener was shutdown
      /// </summary>
      Shutdown,
    }

    /// <summary>
    /// Guards _eventHandlers so that add, remove and the I/O thread's snapshot of the invocation
    /// list never interleave.
    /// </summary>
    private object _eventRegistrationLock = new object();
    /// <summary>
    /// Backing multicast delegate for EventReceived; null when nobody is subscribed.
    /// </summary>
    private BroadcastEventHandler _eventHandlers;

    private readonly string _host;
    private readonly int _port;
    private Socket _socket;
    private NetworkStream _socketStream;
    private BinaryFormatter _formatter;
    /// <summary>
    /// Starts as Ready because that is the enum's default value; it only moves forward, to Running
    /// and then to Shutdown.
    /// </summary>
    private State _state;
    private Thread _ioThread;
    /// <summary>
    /// Created in Start; its Post marshals handler calls to the context that was current at that
    /// moment, and Shutdown completes it.
    /// </summary>
    private AsyncOperation _eventContext;
    private ListenerCounters _perfCounters;

    /// <summary>
    /// Event received (broadcast) from the server.   Multicast delegate may be populated with
    /// any number of event listeners.  If registration is performed after the Listener is Started,
    /// listener is not guaranteed to receive some or all of the current contents of the channel.
    /// </summary>
    public event BroadcastEventHandler EventReceived
    {
      add
      {
        lock (_eventRegistrationLock)
        {
          _eventHandlers += value;
        }
      }
      remove
      {
        lock (_eventRegistrationLock)
        {
          _eventHandlers -= value;
        }
      }
    }

    /// <summary>
    /// Initializes a new <see cref="Listener"/> object to connect to the host and destination port specified.
    /// </summary>
    /// <param name="host">Host IP address to connect to (typically 127.0.0.1 where server is local)</param>
    /// <param name="port">Host port to connect to (initially 8888 default).</param>
    public Listener(string host, int port)
    {
      DiagnosticLog.Log(EventType.Information, "Listener.ctor(host = '{0}', port = {1})", host, port);

      this._host = host;
      this._port = port;
      // One formatter serves both directions: it writes the identifier in Start and reads every
      // event on the I/O thread.
      this._formatter = new BinaryFormatter();
      this._formatter.Binder = new BroadcastTypeBinder();
      // The thread is created here but started only in Start, and a Thread can be started once, so
      // a Listener cannot be restarted after Shutdown.
      this._ioThread = new Thread(new ThreadStart(IoThreadProc));
      this._ioThread.Name = "NotificationManager.Listener";
      // As a background thread it does not keep the process alive if Shutdown is never called.
      this._ioThread.IsBackground = true;

      this._perfCounters = new ListenerCounters(host, port);
    }

    /// <summary>
    /// Gets the current state of the <see cref="Listener"/> object.
    /// </summary>
    public State ListenerState
    {
      get
      {
        return _state;
      }
    }

    /// <summary>
    /// Starts the TCP socket connection to the specified host and port, and starts
    /// the events thread, no identifier is sent to the server.
    /// </summary>
    public void Start()
    {
      Start(null);
    }

    public bool IsSocketConnected()
    {
      if (_socket.Connected)
      {
        return true;
      }
      else
      {
        return false;
      }
    }

    /// <summary>
    /// Starts the TCP socket connection to the specified host and port, and starts
    /// the events thread.
    /// </summary>
    /// <param name="identifier">
    /// Object (serializable) sent to the server which uniquely identifies this client.
    /// <seealso ref="Server.AddClientConnectedCallback"/>
    /// </param>
    public void Start(object identifier)
    {
      DiagnosticLog.Log(EventType.Information, "Listener.Start(identifier={0}): called"
        , identifier != null ? identifier : "null"
        );

      // This guard lets the connect and thread start succeed at most once; a second call, or a
      // call after Shutdown, throws.
      if (_state != State.Ready)
      {
        DiagnosticLog.Log(EventType.Error
          , "Listener.Start: called in wrong state (current state is {0})"
          , _state
          );
        throw new InvalidOperationException(string.Format(
          "Listener must be in the Ready state - current state is {0}.", _state));
      }

      // Captures the caller's synchronization context, such as a UI thread, so that events are
      // later posted there.
      _eventContext = AsyncOperationManager.CreateOperation(this);

      IPHostEntry iphe = Dns.GetHostEntry(_host);
      if (iphe.AddressList.Length == 0)
      {
        DiagnosticLog.Log(EventType.Error, "Listener.Start: failed to resolve specified host name to IP address");
        throw new Exception("Failed to resolve specified host name.");
      }

      // The Notifier listens on IPv4, so an IPv4 address is taken before any other.
      IPAddress ip = Array.Find(iphe.AddressList, delegate(IPAddress a) { return a.AddressFamily == AddressFamily.InterNetwork; }) ?? iphe.AddressList[0];
      IPEndPoint ipe = new IPEndPoint(ip, _port);

      _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
      try
      {
        _socket.Connect(ipe);
        // ownsSocket is true, so closing this stream also closes the socket, and Shutdown relies
        // on that.
        _socketStream = new NetworkStream(_socket, true);

        // The server always receives exactly one object first; a DefaultClientIdentifier is sent
        // when the caller passes null.
        object clientIdentifier = identifier != null ? identifier : new DefaultClientIdentifier();
        _formatter.Serialize(_socketStream, clientIdentifier);
        // Flushed so the identifier reaches the server before the listener starts waiting for
        // events.
        _socketStream.Flush();
      }
      catch
      {
        // Start failed and the state stays Ready, so the socket is closed here.
        _socket.Close();
        throw;
      }

      DiagnosticLog.Log(EventType.Information, "Listener.Start: initialization complete, starting I/O thread");

      _perfCounters.SetState(true);
      // State is set to Running before the thread starts because the thread's loop exits at once
      // on any other state.
      _state = State.Running;
      _ioThread.Start();
    }

    private void IoThreadProc()
    {
      DiagnosticLog.Log(EventType.Information, "Listener.IoThreadProc: called");

      // This while loop is entered any time a successful connection to the TCP host is established and we
      // are waiting for information from the server.  When this method exits it does NOT close the port
      while (_state == State.Running)
      {
        // Receive event from the Server and send/post them to the consumer's receiving process
        try
        {
          // Wait for message from server through network stream  (actually waits for information about the serialized message)
          DiagnosticLog.Log(EventType.Information, "Listener.IoThreadProc: waiting for event");
          // Blocks until a whole object arrives; a closed stream or malformed data throws and is
          // handled by the catch below.
          EventArgs e = (EventArgs)_formatter.Deserialize(_socketStream);
          _perfCounters.MessageReceived();

          DiagnosticLog.Log(EventType.Information, "Listener.IoThreadProc: event received: {0}", DiagnosticLog.ToString(e));

          // Get the list of all the current event subscribers.
          Delegate[] eventHandlers = null;
          lock (_eventRegistrationLock)
          {
            if (_eventHandlers != null)
            {
              // The invocation list is copied under the lock, so subscribers added or removed
              // while events are posted affect only later events.
              eventHandlers = _eventHandlers.GetInvocationList();
            }
          }
          DiagnosticLog.Log(EventType.Information, "Listener.IoThreadProc: eventHandlers.Length = {0}", eventHandlers != null ? eventHandlers.Length : 0);

          if (eventHandlers != null && eventHandlers.Length > 0)
          {

            SendOrPostCallback handlerCallback = null;

            // Each iteration creates its own closure over handler and e, so every posted callback
            // calls its own subscriber with this message.
            foreach (BroadcastEventHandler handler in eventHandlers)
            {
              DiagnosticLog.Log(EventType.Information, "Listener.IoThreadProc: scheduling call to handler");
              // notify all the subscribers of this event - asynchronously - no guarantee that the listeners will be called in any specific order.
              AsyncOperation eventContext = _eventContext;
              handlerCallback = delegate(object o)
                                {
                                  // A handler's exception is logged and swallowed, so it cannot
                                  // stop the other handlers or reach the synchronization context.
                                  try
                                  {
                                    DiagnosticLog.Log(EventType.Information, "Listener.IoThreadProc.handlerCallback: calling handler");
                                    handler(e);
                                    DiagnosticLog.Log(EventType.Information, "Listener.IoThreadProc.handlerCallback: done calling handler");
                                  }
                                  catch (Exception ex)
                                  {
                                    DiagnosticLog.Log(EventType.Error,
                                      "Listener.IoThreadProc.handlerCallback: exception encountered: {0}", ex);
                                  }
                                };
              // notify all the subscribers of this event - asynchronously - no guarantee that the listeners will be called in any specific order.
              eventContext.Post(handlerCallback, null);
            }
          }

        }
        catch (Exception ex)
        {
          // Any failure ends the loop, because both branches leave the state at Shutdown and the
          // while condition then fails.
          if (_state == State.Shutdown)
          {
            DiagnosticLog.Log(EventType.Information, "Listener.IoThreadProc: shutdown request received while waiting for event.");
          }
          else
          {
            DiagnosticLog.Log(EventType.Error, "Listener.IoThreadProc: shutting down due to error deserializing an event: {0}", ex);
            _state = State.Shutdown;
          }
        }
      } // end while

      DiagnosticLog.Log(EventType.Information, "Listener.IoThreadProc: returning");
    }

    /// <summary>
    /// Called by the non-I/O thread wants to shutdown the connection to the server.
    /// </summary>
    public void Shutdown()
    {
      DiagnosticLog.Log(EventType.Information, "Listener.Shutdown: called");

      // After the I/O thread stopped on an error the state is Shutdown, but nothing is released yet.
      if (_state == State.Ready || _perfCounters == null)
      {
        // Returning here makes calls before Start, and repeated Shutdown or Dispose calls, do
        // nothing; _perfCounters is nulled only at the end of a full shutdown.
        return;
      }

      try
      {
        // closing the stream is known to be one ... albeit Ugly ... way
        // to abort the blocked i/o thread
        _socketStream.Close();
        // Closing the stream makes the blocked Deserialize throw, the loop then ends, and Join
        // returns.
        _ioThread.Join();
      }
      catch (Exception ex)
      {
        DiagnosticLog.Log(EventType.Error, "Listener.Shutdown: exception encountered: {0}", ex);
      }
      finally
      {
        // The finally block runs even if Close or Join throws, so the state, the counters and the
        // async operation are always released.
        _state = State.Shutdown;

        _perfCounters.SetState(false);
        _perfCounters.Dispose();
        _perfCounters = null;

        // Ends the operation created in Start; any later Post on it throws.
        _eventContext.OperationCompleted();
      }

      DiagnosticLog.Log(EventType.Information, "Listener.Shutdown: returning");
    }

    #region IDisposable members
    /// <summary>
    /// Same as <see cref="Shutdown"/>.
    /// </summary>
    public void Dispose()
    {
      // Dispose simply calls Shutdown, so it has the same no-op cases.
      Shutdown();
    }
    #endregion

  }
}
