/*
 * Checks ObjectPool's allocation and its init and uninit calls. It also checks that each listed
 * ZaldarenLiveAppException type survives a BinaryFormatter round trip with its message and data.
 * RoundTrip serializes to a MemoryStream and reads the same stream back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Xunit;

namespace GeneralUtilities.Tests
{
    public class PoolAndExceptionTests
    {
        [Fact]
        public void PoolHandsOutPrefilledObjectsAndTakesThemBack()
        {
            int allocated = 0;
            List<string> calls = new List<string>();
            // Pool of 2 prefilled at construction, so the allocator runs twice before any Get. The
            // second delegate runs on each Get of a pooled object and the third on each Release.
            ObjectPool<byte[]> pool = new ObjectPool<byte[]>(2,
                delegate() { allocated++; return new byte[4]; },
                delegate(byte[] b) { calls.Add("init"); },
                delegate(byte[] b) { calls.Add("uninit"); });
            Assert.Equal(2, allocated);

            byte[] first = pool.Get();
            pool.Get();
            byte[] extra = pool.Get();
            // Trace: the first two Gets take the prefilled arrays and call init. The third finds
            // the pool empty and allocates a third array, which gets no init call.
            Assert.Equal(3, allocated);
            Assert.Equal(new[] { "init", "init" }, calls);

            pool.Release(extra);
            // Release calls uninit and returns extra to the pool, so the next Get hands back that
            // same array with one more init.
            Assert.Same(extra, pool.Get());
            Assert.Equal(new[] { "init", "init", "uninit", "init" }, calls);
            Assert.NotSame(first, extra);
        }

        [Fact]
        public void PoolRefusesANullAllocator()
        {
            // The single-argument constructor rejects a null allocator.
            Assert.Throws<ArgumentNullException>(() => new ObjectPool<object>(null));
        }

        /// <summary>
        /// One instance of each exception type, fed to the round-trip theory.
        /// </summary>
        public static IEnumerable<object[]> Exceptions()
        {
            yield return new object[] { new ZaldarenLiveAppException("plain") };
            yield return new object[] { new BidderRedundancyException("alice") };
            yield return new object[] { new AskAmountException(12.5f, 20f) };
            yield return new object[] { new AuctionStateException("OPEN", "OPEN") };
            yield return new object[] { new BidAmountException(10f, 15f) };
            yield return new object[] { new CreateSoloException("S1") };
            yield return new object[] { new CreateAuctionException("A1") };
            yield return new object[] { new MLConnectionException("DISCONNECTED") };
            yield return new object[] { new BroadcastException("send failed") };
            yield return new object[] { new AdminUserException("not an admin") };
            yield return new object[] { new GroupStateException("Open", "Closed") };
            yield return new object[] { new IllegalAuctionStateException() };
            yield return new object[] { new UserLoginException("bob") };
            yield return new object[] { new UserLogoutException("bob") };
        }

        [Theory]
        [MemberData(nameof(Exceptions))]
        public void ExceptionKeepsItsMessageAcrossTheFormatter(ZaldarenLiveAppException sent)
        {
            object back = RoundTrip(sent);
            // The deserialized object must be the same concrete type, not just the base type.
            Assert.IsType(sent.GetType(), back);
            Assert.Equal(sent.Message, ((Exception)back).Message);
        }

        [Fact]
        public void ExceptionsCarryTheirData()
        {
            Assert.Equal("Redundant bidder - alice already has the high bid", new BidderRedundancyException("alice").Message);
            // Arguments run target state then current state: ("Open", "Closed") reads "from Closed
            // to Open".
            Assert.Equal("State change has caused an error - AuctionState cannot be changed from Closed to Open!",
                new AuctionStateException("Open", "Closed").Message);
            // Beyond Message, the proposed and current amounts must come back after the round
            // trip.
            AskAmountException back = (AskAmountException)RoundTrip(new AskAmountException(12.5f, 20f));
            Assert.Equal(12.5f, back.ProposedAmount);
            Assert.Equal(20f, back.CurrentBidAmount);
        }

        private static object RoundTrip(object sent)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            using (MemoryStream stream = new MemoryStream())
            {
                formatter.Serialize(stream, sent);
                // Rewinds so Deserialize reads from the start of what Serialize wrote.
                stream.Position = 0;
                return formatter.Deserialize(stream);
            }
        }
    }
}
