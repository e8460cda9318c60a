/*
 * Runs a real Notifier server and Listener clients over loopback TCP and checks what crosses the
 * wire: identifiers, event payloads, per-client filters, disconnects, performance counters and the
 * handling of misbehaving peers. Each test uses its own port, starts the notifier through
 * StartNotifier, connects clients through Connect, and collects events in blocking collections.
 * Waits go through Next and WaitUntil, both bounded by Wait, so a lost event fails the test
 * instead of hanging it. Every test shuts down its listeners before the notifier.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Xunit;

namespace GeneralUtilities.Tests
{
    public class BroadcastTests
    {
        /// <summary>
        /// Shared bound for Next, WaitUntil and the socket read timeout in the slow-client test.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Takes one item or fails the assertion once Wait has elapsed.
        /// </summary>
        private static T Next<T>(BlockingCollection<T> items)
        {
            T item;
            Assert.True(items.TryTake(out item, Wait), "nothing arrived");
            return item;
        }

        private static Notifier StartNotifier(int port, BlockingCollection<object> connected)
        {
            // Notifier and Listener post to the caller's context; xunit's would wait for them.
            SynchronizationContext.SetSynchronizationContext(null);
            Notifier notifier = new Notifier(port);
            // Each client's identifier lands in the collection, so a test can wait for a
            // connection and see who it was.
            notifier.ClientConnect += delegate(Notifier sender, object id) { connected.Add(id); };
            notifier.Start();
            return notifier;
        }

        private static Listener Connect(int port, object identifier, BlockingCollection<EventArgs> received)
        {
            Listener listener = new Listener("127.0.0.1", port);
            listener.EventReceived += delegate(EventArgs e) { received.Add(e); };
            if (identifier == null) { listener.Start(); } else { listener.Start(identifier); }
            return listener;
        }

        [Fact]
        public void NotifierBroadcastsToListenerAndBothEndsShutDown()
        {
            const int port = 47301;
            BlockingCollection<object> connected = new BlockingCollection<object>();
            Notifier notifier = StartNotifier(port, connected);
            // A notifier that is already started refuses a second Start.
            Assert.Throws<InvalidOperationException>(() => notifier.Start());

            BlockingCollection<EventArgs> received = new BlockingCollection<EventArgs>();
            Listener listener = Connect(port, "client-1", received);
            // The identifier handed to Listener.Start arrives unchanged as the ClientConnect
            // argument.
            Assert.Equal("client-1", Next(connected));
            Assert.Equal(Listener.State.Running, listener.ListenerState);

            Guid bidGuid = Guid.NewGuid();
            // Checks that nested values survive the trip: the bidder, the ask amount inside the
            // bid, and the Guid.
            notifier.Notify(new BidChangedEventArgs(new Bid("B", "alice", 15f, BidType.Internet, new Ask(20f, 5f, AskType.NewAsk)), bidGuid));
            BidChangedEventArgs bid = Assert.IsType<BidChangedEventArgs>(Next(received));
            Assert.Equal("alice", bid.NewBid.UserName);
            Assert.Equal(20f, bid.NewBid.NewAsk.AskAmount);
            Assert.Equal(bidGuid, bid.CurBidGuid);

            // Larger than one transmit buffer (8192 bytes by default).
            string text = new string('z', 30000);
            notifier.Notify(new MessageSentEventArgs("admin", "all", MessageType.Admin, text));
            Assert.Equal(text, Assert.IsType<MessageSentEventArgs>(Next(received)).MessageText);

            // After both ends shut down, a fresh TCP connect to the port must fail, so the
            // listening socket is closed.
            listener.Shutdown();
            Assert.Equal(Listener.State.Shutdown, listener.ListenerState);
            notifier.Shutdown();
            using (TcpClient late = new TcpClient())
            {
                Assert.Throws<SocketException>(() => late.Connect("127.0.0.1", port));
            }
        }

        [Fact]
        public void FilterChoosesClientsAndADepartedClientIsDropped()
        {
            const int port = 47302;
            BlockingCollection<object> connected = new BlockingCollection<object>();
            BlockingCollection<object> gone = new BlockingCollection<object>();
            Notifier notifier = StartNotifier(port, connected);
            notifier.ClientDisconnect += delegate(Notifier sender, object id) { gone.Add(id); };

            BlockingCollection<EventArgs> toA = new BlockingCollection<EventArgs>();
            BlockingCollection<EventArgs> toDefault = new BlockingCollection<EventArgs>();
            Listener a = Connect(port, "a", toA);
            Assert.Equal("a", Next(connected));
            Listener other = Connect(port, null, toDefault);
            DefaultClientIdentifier id2 = Assert.IsType<DefaultClientIdentifier>(Next(connected));
            Assert.Equal(Environment.MachineName, id2.HostName);

            // A null filter is rejected outright instead of being treated as "send to all".
            Assert.Throws<ArgumentNullException>(() => notifier.Notify(new AppLogEventArgs("none"), null));
            // The filter is called with each client's identifier and the event; only "a" passes,
            // so the default client never gets "only a".
            notifier.Notify(new AppLogEventArgs("only a"), delegate(object id, EventArgs e) { return "a".Equals(id); });
            notifier.Notify(new AppLogEventArgs("everyone"));
            // With no context each event is raised on its own pool thread, so their order may differ.
            string[] forA = { ((AppLogEventArgs)Next(toA)).ThisLog, ((AppLogEventArgs)Next(toA)).ThisLog };
            Array.Sort(forA);
            Assert.Equal(new[] { "everyone", "only a" }, forA);
            Assert.Equal("everyone", ((AppLogEventArgs)Next(toDefault)).ThisLog);

            a.Shutdown();
            object dropped = null;
            // Sends pings until ClientDisconnect reports "a", up to 100 tries of 100 ms each,
            // about 10 s in all; the loop gives the notifier traffic for the departed client.
            for (int i = 0; i < 100 && dropped == null; i++)
            {
                notifier.Notify(new AppLogEventArgs("ping"));
                gone.TryTake(out dropped, 100);
            }
            Assert.Equal("a", dropped);
            // The remaining client keeps receiving after the other one is dropped.
            Assert.Equal("ping", ((AppLogEventArgs)Next(toDefault)).ThisLog);

            other.Shutdown();
            notifier.Shutdown();
        }

        [Fact]
        public void CountersFollowTheNotifierAndListener()
        {
            const int port = 47303;
            int pid = Process.GetCurrentProcess().Id;
            string serverInstance = string.Format("PID-{0}:{1}:{2}", pid, Environment.MachineName, port);
            string clientInstance = string.Format("PID-{0}:127.0.0.1:{1}", pid, port);
            // Mono keeps one value per counter for all instances, so other tests' counts are the baseline.
            long clients = Read("Zaldaren Live Notifier", "Clients Connected", serverInstance);
            long buffers = Read("Zaldaren Live Notifier", "Buffers In-Use", serverInstance);
            long transmitted = Read("Zaldaren Live Notifier", "Client Messages Transmitted", serverInstance);
            long receivedCount = Read("Zaldaren Live Listener", "Messages Received", clientInstance);
            BlockingCollection<object> connected = new BlockingCollection<object>();
            Notifier notifier = StartNotifier(port, connected);
            BlockingCollection<EventArgs> received = new BlockingCollection<EventArgs>();
            Listener listener = Connect(port, "c", received);
            Next(connected);
            notifier.Notify(new AppLogEventArgs("counted"));
            Next(received);

            // The test expects both State counters to read 1 and the initial pool to be 16 while
            // both ends are started.
            Assert.Equal(1, Read("Zaldaren Live Notifier", "State", serverInstance));
            Assert.Equal(clients + 1, Read("Zaldaren Live Notifier", "Clients Connected", serverInstance));
            Assert.Equal(16, Read("Zaldaren Live Notifier", "Initially Pooled Buffers", serverInstance));
            Assert.Equal(1, Read("Zaldaren Live Listener", "State", clientInstance));
            Assert.Equal(receivedCount + 1, Read("Zaldaren Live Listener", "Messages Received", clientInstance));
            // Buffers In-Use may not be back to its baseline yet when the listener has the event,
            // so it is polled before the assertion.
            WaitUntil(() => Read("Zaldaren Live Notifier", "Buffers In-Use", serverInstance) == buffers);
            Assert.Equal(buffers, Read("Zaldaren Live Notifier", "Buffers In-Use", serverInstance));
            Assert.Equal(transmitted + 1, Read("Zaldaren Live Notifier", "Client Messages Transmitted", serverInstance));

            listener.Shutdown();
            notifier.Shutdown();
        }

        [Fact]
        public void ShutdownWithEventsStillQueuedClosesTheSlowClient()
        {
            const int port = 47304;
            BlockingCollection<object> connected = new BlockingCollection<object>();
            Notifier notifier = StartNotifier(port, connected);
            using (TcpClient slow = new TcpClient())
            {
                // A raw client with a small receive buffer that never reads lets unsent data build
                // up on the server.
                slow.ReceiveBufferSize = 4096;
                slow.Connect("127.0.0.1", port);
                NetworkStream stream = slow.GetStream();
                // Identifies itself the way a Listener would, by writing a
                // BinaryFormatter-serialized identifier straight onto the stream.
                new BinaryFormatter().Serialize(stream, "slow");
                Assert.Equal("slow", Next(connected));

                string text = new string('q', 100000);
                // Thirty 100,000-character messages are far more than the client takes in, so
                // events are still queued when Shutdown runs.
                for (int i = 0; i < 30; i++)
                {
                    notifier.Notify(new MessageSentEventArgs("admin", "slow", MessageType.Admin, text));
                }
                notifier.Shutdown();

                // The server shut the socket down, so the stream ends; the sends still
                // in flight complete after the counters are gone.
                stream.ReadTimeout = (int)Wait.TotalMilliseconds;
                byte[] buffer = new byte[65536];
                while (stream.Read(buffer, 0, buffer.Length) > 0)
                {
                }
                // Gives the in-flight sends time to finish while the test is still running.
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// A serializable event type from the test assembly, used as the foreign type that both
        /// ends must refuse.
        /// </summary>
        [Serializable]
        public class ForeignEvent : EventArgs
        {
        }

        [Fact]
        public void TypesFromOutsideTheLibraryAreRefusedAtBothEnds()
        {
            const int port = 47305;
            BlockingCollection<object> connected = new BlockingCollection<object>();
            Notifier notifier = StartNotifier(port, connected);
            BlockingCollection<EventArgs> received = new BlockingCollection<EventArgs>();

            // The server refuses the identifier and drops the client, whose stream then ends.
            Listener stranger = Connect(port, new ForeignEvent(), received);
            WaitForShutdown(stranger);

            Listener client = Connect(port, "c", received);
            Assert.Equal("c", Next(connected));
            // Receiving a foreign event shuts the listener down without raising EventReceived, so
            // received stays empty.
            notifier.Notify(new ForeignEvent());
            WaitForShutdown(client);
            Assert.Empty(received);
            // Neither the stranger nor anyone after "c" raised ClientConnect.
            Assert.Empty(connected);
            notifier.Shutdown();
        }

        [Fact]
        public void AConnectionResetBeforeItsAcceptDoesNotStopTheNext()
        {
            const int port = 47306;
            BlockingCollection<object> connected = new BlockingCollection<object>();
            Notifier notifier = StartNotifier(port, connected);
            for (int i = 0; i < 5; i++)
            {
                using (TcpClient reset = new TcpClient())
                {
                    // Lingering with a zero timeout makes Dispose reset the connection instead of
                    // closing it gracefully, so each of the five connections is reset, possibly
                    // before the server accepts it.
                    reset.LingerState = new LingerOption(true, 0);
                    reset.Connect("127.0.0.1", port);
                }
            }
            // A normal client must still be accepted after the resets.
            Listener listener = Connect(port, "after", new BlockingCollection<EventArgs>());
            Assert.Equal("after", Next(connected));
            listener.Shutdown();
            notifier.Shutdown();
        }

        private static void WaitForShutdown(Listener listener)
        {
            WaitUntil(() => listener.ListenerState == Listener.State.Shutdown);
            Assert.Equal(Listener.State.Shutdown, listener.ListenerState);
        }

        /// <summary>
        /// Polls every 20 ms until done holds or Wait runs out; it asserts nothing itself, so
        /// callers check the condition again afterwards.
        /// </summary>
        private static void WaitUntil(Func<bool> done)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!done() && clock.Elapsed < Wait)
            {
                Thread.Sleep(20);
            }
        }

        private static long Read(string category, string counter, string instance)
        {
            // The final true opens the counter read-only, and RawValue gives its current value.
            using (PerformanceCounter reader = new PerformanceCounter(category, counter, instance, true))
            {
                return reader.RawValue;
            }
        }
    }
}
