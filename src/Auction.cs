/*
 * Tracks one auction's lots through sale. The constructor takes the full lot dictionary and the
 * groups, picks a starting current group, and copies every lot into the unsold set. The Sell
 * overloads act only on lots of CurrentGroup, moving each from the unsold to the sold dictionary
 * and marking it Sold, while Unsell reverses that move; IsDone compares the sold count with the
 * total. Open and Close switch the auction between Closed and Open, and the Lots, SoldLots,
 * UnSoldLots and Groups getters throw while it is Closed, so a new auction must be opened before
 * they are read.
 */
using System;
using System.Collections.Generic;

namespace GeneralUtilities
{
    [Serializable]
    public class Auction : IAuction
    {
        #region Member Variables

        private string auctionID;
        private string auctionDescription;
        private AuctionState aucState = AuctionState.Closed;
        private Dictionary<string, Group> groups;
        private Group currentGroup;

        private Dictionary<string, Lot> lots = new Dictionary<string, Lot>();
        private Dictionary<string, Lot> soldLots = new Dictionary<string, Lot>();
        private Dictionary<string, Lot> unSoldLots = new Dictionary<string, Lot>();

        #endregion

        #region Methods

        /// <summary>
        /// Initializes internal structures and state. No auxiliary
        /// methods are called from constructor 
        /// </summary>
        public Auction(string aucID, string aucDescr, string defStrtGrp,
            Dictionary<string, Lot> lts, Dictionary<string, Group> grps)
        {
            this.auctionID = aucID;
            this.auctionDescription = aucDescr;
            // lots keeps the caller's dictionary, while unSoldLots gets its own dictionary holding
            // the same Lot objects. Removing a key from one leaves the other intact, but a change
            // to a lot's SoldStatus shows through both.
            this.lots = lts;
            this.unSoldLots = new Dictionary<string, Lot>(lts);
            this.groups = grps;
            // The Dictionary indexer throws KeyNotFoundException when defStrtGrp is not a key of
            // grps, so construction fails with no current group.
            Group g = this.groups[defStrtGrp];
            CurrentGroup = g;
        }

        /// <summary>
        /// Is  the auction done? as determined by when
        /// number of sold lots equals the number of lots
        /// </summary>
        public bool IsDone
        {
            get
            {
                // Reads the fields directly, so unlike the lot getters it works while the auction
                // is Closed. With 5 lots and 5 sold it is true, and an Unsell of one of them makes
                // it false again.
                if (soldLots.Count == lots.Count)
                { return true; }

                else { return false; }
            }
        }

        /// <summary>
        /// Sell lots, in one currentgroup ONLY, mark each lot as sold
        /// and add the lot to soldLots
        /// </summary>
        public void Sell(Dictionary<string, Lot> sellLots)
        {
            // Each entry of sellLots is matched by its Lot.LotNumber against the lots of the
            // current group, not by its dictionary key. Entries whose number is not in that group
            // are skipped without error.
            foreach (KeyValuePair<string, Lot> KVP in sellLots)
            {
                foreach(KeyValuePair<string, Lot> kvp in currentGroup.LotList)
                {
                    if(kvp.Value.LotNumber==KVP.Value.LotNumber)
                    {
                        // The first already-sold match throws, but lots matched earlier in the
                        // same call stay sold, because nothing is rolled back.
                        if (kvp.Value.SoldStatus != LotSoldStatus.Sold)
                        {
                            kvp.Value.SoldStatus = LotSoldStatus.Sold;
                            // Both dictionaries are keyed by LotNumber here, so the Remove only
                            // finds the lot if the constructor's dictionary used the lot number as
                            // its key.
                            soldLots.Add(kvp.Value.LotNumber, kvp.Value);
                            unSoldLots.Remove(kvp.Value.LotNumber);
                        }
                        else { throw new ZaldarenLiveAppException("Cannot sell this lot ... lot is already sold!!!"); }
                    }
                }
            }
        }

        /// <summary>
        /// Works like the dictionary overload but takes bare lot numbers. A number not found in the
        /// current group's LotList is ignored, and an already-sold match throws after the numbers
        /// before it have been sold.
        /// </summary>
        public void Sell(List<string> sellLots)
        {
            foreach (string  str in sellLots)
            {
                foreach (KeyValuePair<string, Lot> kvp in currentGroup.LotList)
                {
                    if (kvp.Value.LotNumber == str)
                    {
                        if (kvp.Value.SoldStatus != LotSoldStatus.Sold)
                        {
                            kvp.Value.SoldStatus = LotSoldStatus.Sold;
                            soldLots.Add(kvp.Value.LotNumber, kvp.Value);
                            unSoldLots.Remove(kvp.Value.LotNumber);
                        }
                        else { throw new ZaldarenLiveAppException("Cannot sell this lot ... lot is already sold!!!"); }
                    }
                }
            }
        }

        /// <summary>
        /// Sells the current group's GroupLot as a single lot, moving it from unSoldLots to
        /// soldLots. The call throws if that lot is already Sold.
        /// </summary>
        public void Sell(string strLot)
        {
            Lot groupLot = currentGroup.GroupLot;
            if (groupLot.SoldStatus != LotSoldStatus.Sold)
            {
                groupLot.SoldStatus = LotSoldStatus.Sold;
                soldLots.Add(groupLot.LotNumber, groupLot);
                unSoldLots.Remove(groupLot.LotNumber);
            }
            else { throw new ZaldarenLiveAppException("Cannot sell this lot ... lot is already sold!!!"); }
        }

        /// <summary>
        /// Moves sold lots back from soldLots to unSoldLots and puts them up for sale again.
        /// </summary>
        public void Unsell(Dictionary<string, Lot> unSldLots)
        {
            foreach (KeyValuePair<string, Lot> KVP in unSldLots)
            {
                Lot sold;
                // The lookup is by LotNumber in soldLots, so lots that are not currently sold are
                // skipped. Unlike Sell, it does not consult the current group, so any sold lot can
                // be put back.
                if (soldLots.TryGetValue(KVP.Value.LotNumber, out sold))
                {
                    //remove lot from soldLots
                    soldLots.Remove(sold.LotNumber);
                    // The Lot object is the one held in lots, so the ForSale status shows there as
                    // well.
                    sold.SoldStatus = LotSoldStatus.ForSale;
                    unSoldLots.Add(sold.LotNumber, sold);
                }
            }
        }

        public void Open()
        {
            // Only Closed to Open is allowed. Opening an open auction throws
            // AuctionStateException, and any other AuctionState value throws a plain Exception.
            switch (aucState)
            {
                case AuctionState.Open:
                    throw new AuctionStateException("OPEN", "OPEN");
                case AuctionState.Closed:
                    aucState = AuctionState.Open;
                    break;
                default:
                    throw new Exception("Auction.Open switch (aucState) fell through to default");
            }
        }

        /// <summary>
        /// Low Level Close, marks the end of the Auction
        /// </summary>
        public void Close()
        {
            // Only an Open auction can close, and then only through the nested check on the
            // current group. A Closed auction throws AuctionStateException.
            switch (AucState)
            {
                case AuctionState.Open:
                    // Closing requires the current group to be Closed; any other state refuses it.
                    switch (currentGroup.GroupState)
                    {
                        case GroupState.Closed: aucState = AuctionState.Closed;
                            break;
                        case GroupState.Open: throw new ZaldarenLiveAppException("ZaldarenLiveAppException ~ Cannot close auction while group is open!");
                        case GroupState.Paused: throw new ZaldarenLiveAppException("ZaldarenLiveAppException ~ Cannot close auction while group is paused!");
                        case GroupState.Resumed: throw new ZaldarenLiveAppException("ZaldarenLiveAppException ~ Cannot close auction while group is resumed!");
                        case GroupState.Admin: throw new ZaldarenLiveAppException("ZaldarenLiveAppException ~ Cannot close auction while group is in Admin mode!");
                        // Any GroupState not listed above leaves the auction Open without
                        // throwing.
                        default: break;
                    }
                    break;
                case AuctionState.Closed:
                    throw new AuctionStateException("Closed", "Closed");
                default:
                    throw new Exception("Auction.Close switch (aucState) fell through to default");
            }
        }
        #endregion

        #region Properties

        public string AuctionID
        {
            get { return auctionID; }
        }

        public string AuctionDescription
        {
            get { return auctionDescription; }
        }

        public AuctionState AucState
        {
            get { return aucState; }
        }

        public Dictionary<string, Lot> Lots
        {
            get
            {
                // Like SoldLots, UnSoldLots and Groups, this getter refuses while the auction is
                // Closed, which is its state from construction until Open is called. It returns
                // the live dictionary, so a caller's changes affect the auction.
                if (this.AucState != AuctionState.Closed)
                {
                    return lots;
                }
                else
                    throw new ZaldarenLiveAppException("Cannot retrieve lots while AuctionState is closed.");
            }
        }

        /// <summary>
        /// Returns a List of all lots which have been sold.
        /// </summary>
        public Dictionary<string, Lot> SoldLots
        {
            get
            {
                if (this.AucState != AuctionState.Closed)
                {
                    return soldLots;
                }
                else
                    throw new ZaldarenLiveAppException("Cannot retrieve soldLots while AuctionState is closed.");
            }
            set
            {
                // The setters have no state check and replace the dictionary outright, which
                // changes what IsDone, Sell and Unsell work on.
                soldLots = value;
            }
        }

        /// <summary>
        /// A List of all unsold lots
        /// </summary>
        public Dictionary<string, Lot> UnSoldLots
        {
            get
            {
                if (AucState != AuctionState.Closed)
                {
                    return unSoldLots;
                }
                else
                    throw new ZaldarenLiveAppException("Cannot retrieve unSoldLots while AuctionState is closed.");
            }
            set
            {
                unSoldLots = value;
            }
        }

        /// <summary>
        /// Return a list of Group that make up the Auction
        /// </summary>
        public Dictionary<string, Group> Groups
        {
            get
            {
                if (AucState != AuctionState.Closed)
                { return groups; }
                else
                    throw new ZaldarenLiveAppException("Cannot retrieve groups while AuctionState is closed.");
            }
            set
            {
                groups = value;
            }
        }

        /// <summary>
        /// The current group or the group that is currently active
        /// </summary>
        public Group CurrentGroup
        {
            get { return currentGroup; }
            // Nothing checks that the group is among Groups; the Sell overloads act on whatever
            // group is set here.
            set { currentGroup = value; }
        }
        #endregion

        public void Remove(string ltGrpID)
        {
            // Removes only the group entry. Its lots stay in lots and unSoldLots, CurrentGroup is
            // unchanged even if it was this group, and a missing ID is ignored.
            groups.Remove(ltGrpID);
        }

        public override string ToString()
        {
            // Counts all lots, sold or not, and reads the field, so it works while the auction is
            // Closed.
            return "Auction of " + lots.Count + " items";
        }
    }
}
