/*
 * Drives one Auction made of a solo group (lot 1) and an all-for-one bundle (lots 2–4) through its
 * life: opening, selling, unselling, closing and editing its groups. Each xunit test gets a fresh
 * instance, so the constructor rebuilds the lots, groups and auction every time and no state leaks
 * between tests. The tests rely on lot objects being shared: the same Lot instances sit in the
 * groups and in the auction, so a sale through the auction shows on the lot itself.
 */
using System.Collections.Generic;
using Xunit;

namespace GeneralUtilities.Tests
{
    public class AuctionTests
    {
        /// <summary>
        /// The group ID is passed for two constructor arguments, and every lot starts ForSale at 0.
        /// </summary>
        private static Lot NewLot(string number, string groupID, GroupType type)
        {
            return new Lot(number, "Lot " + number, "", LotSoldStatus.ForSale, 0f, groupID, groupID, type);
        }

        private readonly Lot solo = NewLot("1", "S", GroupType.Solo);
        private readonly Lot lot2 = NewLot("2", "B", GroupType.AllForOneMoney);
        private readonly Lot lot3 = NewLot("3", "B", GroupType.AllForOneMoney);
        private readonly Lot lot4 = NewLot("4", "B", GroupType.AllForOneMoney);
        private readonly Group soloGroup;
        private readonly Group bundle;
        private readonly Auction auction;

        public AuctionTests()
        {
            soloGroup = new Individual("S", "Solo", "", solo);
            bundle = new AllForOne("B", "Bundle", "", new Dictionary<string, Lot> { { "2", lot2 }, { "3", lot3 }, { "4", lot4 } });
            // The third argument "B" names the bundle, which the first test expects as
            // CurrentGroup once the auction opens.
            auction = new Auction("A1", "Spring sale", "B",
                new Dictionary<string, Lot> { { "1", solo }, { "2", lot2 }, { "3", lot3 }, { "4", lot4 } },
                new Dictionary<string, Group> { { "S", soloGroup }, { "B", bundle } });
        }

        [Fact]
        public void AuctionSellsEveryLotWhileOpenAndClosesOnceTheGroupIsClosed()
        {
            // Lots can't be read before Open.
            Assert.Throws<ZaldarenLiveAppException>(() => auction.Lots);
            auction.Open();
            Assert.Throws<AuctionStateException>(() => auction.Open());
            Assert.Same(bundle, auction.CurrentGroup);
            Assert.Equal(2, auction.Groups.Count);
            bundle.Open();

            auction.Sell(new Dictionary<string, Lot> { { "2", NewLot("2", "B", GroupType.AllForOneMoney) } });
            auction.Sell(new List<string> { "3" });
            Assert.Equal(new[] { "2", "3" }, auction.SoldLots.Keys);
            Assert.Equal(new[] { "1", "4" }, auction.UnSoldLots.Keys);
            Assert.Equal(LotSoldStatus.Sold, lot2.SoldStatus);
            // Selling a lot that is already sold throws.
            Assert.Throws<ZaldarenLiveAppException>(() => auction.Sell(new List<string> { "3" }));

            // Unselling puts lot 3 back to ForSale and into UnSoldLots, so it can be sold again on
            // the next line.
            auction.Unsell(new Dictionary<string, Lot> { { "3", lot3 } });
            Assert.Equal(LotSoldStatus.ForSale, lot3.SoldStatus);
            Assert.Contains("3", auction.UnSoldLots.Keys);
            auction.Sell(new List<string> { "3", "4" });
            Assert.False(auction.IsDone);

            // Close is refused while the current group is still open; the group must be closed
            // first.
            Assert.Throws<ZaldarenLiveAppException>(() => auction.Close());
            bundle.Close();
            auction.CurrentGroup = soloGroup;
            soloGroup.Open();
            auction.Sell("1");
            Assert.True(auction.IsDone);
            Assert.Empty(auction.UnSoldLots);
            // Lots still counts all four lots whether sold or not.
            Assert.Equal(4, auction.Lots.Count);
            soloGroup.Close();

            auction.Close();
            Assert.Equal(AuctionState.Closed, auction.AucState);
            // Once closed, SoldLots, UnSoldLots and Groups all throw, and a second Close is a
            // state error.
            Assert.Throws<ZaldarenLiveAppException>(() => auction.SoldLots);
            Assert.Throws<ZaldarenLiveAppException>(() => auction.UnSoldLots);
            Assert.Throws<ZaldarenLiveAppException>(() => auction.Groups);
            Assert.Throws<AuctionStateException>(() => auction.Close());
        }

        [Fact]
        public void CloseFollowsTheCurrentGroupState()
        {
            auction.Open();
            // Close is also refused when the current group is in Admin or Paused state, and the
            // auction stays Open.
            bundle.Admin();
            Assert.Throws<ZaldarenLiveAppException>(() => auction.Close());
            bundle.Pause();
            Assert.Throws<ZaldarenLiveAppException>(() => auction.Close());
            Assert.Equal(AuctionState.Open, auction.AucState);
        }

        [Fact]
        public void SoloLotSoldTwiceIsRefused()
        {
            auction.Open();
            auction.CurrentGroup = soloGroup;
            auction.Sell("1");
            // A solo lot can't be sold twice, and the failed attempt adds nothing to SoldLots.
            Assert.Throws<ZaldarenLiveAppException>(() => auction.Sell("1"));
            Assert.Single(auction.SoldLots);
        }

        [Fact]
        public void GroupsCanBeRemovedAndReplaced()
        {
            auction.Open();
            auction.Remove("S");
            Assert.Equal(new[] { "B" }, auction.Groups.Keys);
            var replacement = new Dictionary<string, Group> { { "S", soloGroup } };
            // The setter keeps the very dictionary it is given rather than a copy, as Assert.Same
            // shows.
            auction.Groups = replacement;
            Assert.Same(replacement, auction.Groups);
        }
    }
}
