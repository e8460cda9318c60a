/*
 * Drives all four group kinds through one factory to check bidding and the rule against an
 * Internet bidder outbidding their own high bid. It also covers state changes, lot bookkeeping and
 * bundle pricing. Each test builds a fresh group, so no state carries between cases.
 */
using System.Collections.Generic;
using Xunit;

namespace GeneralUtilities.Tests
{
    public class GroupTests
    {
        private static Group NewGroup(string kind, Dictionary<string, Lot> lots)
        {
            // Only Individual uses this lot; the other kinds take the lots argument, and any
            // unrecognised kind name yields an XTimes.
            Lot first = new Lot("7", "Clock", "", LotSoldStatus.ForSale, 0f, "G", "G", GroupType.Solo);
            switch (kind)
            {
                case "Individual": return new Individual("G", "Solo", "", first);
                case "Choice": return new Choice("G", "Choice", "", lots);
                case "AllForOne": return new AllForOne("G", "All", "", lots);
                default: return new XTimes("G", "Times", "", lots);
            }
        }

        [Theory]
        [InlineData("Individual", GroupType.Solo)]
        [InlineData("Choice", GroupType.Choice)]
        [InlineData("AllForOne", GroupType.AllForOneMoney)]
        [InlineData("XTimes", GroupType.XTimesTheMoney)]
        public void GroupTakesBidsAndRefusesARedundantInternetBidder(string kind, GroupType type)
        {
            // Bidding is expected to work with an empty lot list.
            Group group = NewGroup(kind, new Dictionary<string, Lot>());
            Assert.Equal(type, group.GroupType);
            // A new group starts Closed.
            Assert.Equal(GroupState.Closed, group.GroupState);
            group.Open();
            Assert.Equal(GroupState.Open, group.GroupState);

            Ask ask = new Ask(20f, 5f, AskType.NewAsk);
            Bid first = new Bid("G", "alice", 15f, BidType.Internet, ask);
            // Same order as Program: set the current bid, then record it. CurrentAsk then follows
            // the ask carried by the bid.
            group.SetCurrrentBid(first);
            group.AddBid(first);
            Assert.Same(first, group.CurrentBid);
            Assert.Same(ask, group.CurrentAsk);

            Bid again = new Bid("G", "alice", 20f, BidType.Internet, new Ask(25f, 5f, AskType.NewAsk));
            // Alice already holds the high bid, so a second Internet bid from her is refused with
            // her name as ProposedBidder, and the current bid stays first.
            BidderRedundancyException refused = Assert.Throws<BidderRedundancyException>(() => group.SetCurrrentBid(again));
            Assert.Equal("alice", refused.ProposedBidder);
            Assert.Same(first, group.CurrentBid);

            // The same bidder from the floor is accepted, so the refusal depends on the Internet
            // bid type; the ask moves to 25 from this bid.
            Bid floor = new Bid("G", "alice", 20f, BidType.Floor, new Ask(25f, 5f, AskType.NewAsk));
            group.SetCurrrentBid(floor);
            group.AddBid(floor);
            Assert.Same(floor, group.CurrentBid);
            Assert.Equal(25f, group.CurrentAsk.AskAmount);
            // BidList holds bids in AddBid order; the refused bid never reached AddBid.
            Assert.Equal(new[] { first, floor }, group.BidList);
            // RemoveBid also takes a list.
            group.RemoveBid(new List<Bid> { first, floor });
            Assert.Empty(group.BidList);
        }

        [Theory]
        [InlineData("Individual")]
        [InlineData("Choice")]
        [InlineData("AllForOne")]
        public void GroupMovesBetweenStates(string kind)
        {
            // XTimes is not among these cases. The group goes Open, Pause, Resume back to Open,
            // Admin, then Close.
            Group group = NewGroup(kind, new Dictionary<string, Lot>());
            group.Open();
            group.Pause();
            Assert.Equal(GroupState.Paused, group.GroupState);
            group.Resume();
            Assert.Equal(GroupState.Open, group.GroupState);
            group.Admin();
            Assert.Equal(GroupState.Admin, group.GroupState);
            group.Close();
            Assert.Equal(GroupState.Closed, group.GroupState);
        }

        [Theory]
        [InlineData("Choice")]
        [InlineData("AllForOne")]
        public void GroupKeepsItsLots(string kind)
        {
            Lot a = new Lot("1", "Vase", "", LotSoldStatus.ForSale, 0f, "G", "G", GroupType.Choice);
            Lot b = new Lot("2", "Lamp", "", LotSoldStatus.ForSale, 0f, "G", "G", GroupType.Choice);
            Group group = NewGroup(kind, new Dictionary<string, Lot> { { "1", a } });
            group.AddLot(b);
            // Keys keep insertion order here: "1" from the constructor's dictionary, then "2".
            Assert.Equal(new[] { "1", "2" }, group.LotList.Keys);
            // Adding a lot number already present throws ArgumentException.
            Assert.Throws<System.ArgumentException>(() => group.AddLot(b));
            // RemoveLot takes a single lot or a list; removing both empties the group.
            group.RemoveLot(a);
            group.RemoveLot(new List<Lot> { b });
            Assert.Empty(group.LotList);
        }

        [Fact]
        public void BundlePriceIsTheBidAmount()
        {
            // For both bundle kinds Price is expected to return the bid amount unchanged.
            Assert.Equal(120f, new AllForOne("G", "All", "", new Dictionary<string, Lot>()).Price(120f));
            Assert.Equal(35f, new XTimes("G", "Times", "", new Dictionary<string, Lot>()).Price(35f));
        }
    }
}
