/*
 * Represents a single-lot auction group. It stores the group's identity, description, image and
 * lot, and tracks the state set by Open, Pause, Resume, Close and Admin. It also keeps the current
 * ask, the current bid and a bindable list of bids. SetCurrrentBid replaces the current bid and
 * ask as one step under a lock, and refuses an internet bid from the user who already holds the
 * current bid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace GeneralUtilities {
    [Serializable]
    public class Individual : Group {
        private string groupID;
        private GroupState groupState = GroupState.Closed;
        private string description;
        private string image;
        private Lot groupLot = null; 
        private Dictionary<string, Lot> lotList = null;
        private BindingList<Bid> bidList = null;
        /// <summary>
        /// These defaults give a group with no bids a zero Open ask and a zero Open bid under the
        /// auctionadmin name, so CurrentBid.UserName can be compared from the first internet bid
        /// on.
        /// </summary>
        private Ask currentAsk = new Ask(0f, 0f, AskType.Open);                     // default
        private Bid currentBid = new Bid("0", "auctionadmin", 0f, BidType.Open);    // default
        /// <summary>
        /// Serializes SetCurrrentBid calls on this group, so two bids arriving together cannot
        /// leave the bid from one and the ask from the other.
        /// </summary>
        private object _setCurrentBidLock = new object();

        public Individual(string grpID, string descr,
            string img, Lot grpLot) {
            GroupID = grpID;
            Description = descr;
            Image = img;
            // The bid list exists from construction, so AddBid and RemoveBid need no null check.
            bidList = new BindingList<Bid>();
            GroupLot = grpLot;
        }

        public override string GroupID {
            get { return groupID; }
            set { groupID = value; }
        }

        public override GroupState GroupState {
            get { return groupState; }
            set { groupState = value; }
        }

        public override string Description {
            get { return description; }
            set { description = value; }
        }

        public override string Image {
            get { return image; }
            set { image = value; }
        }

        public override Lot GroupLot {
            get { return groupLot; }
            set { groupLot = value; }
        }
        
        public override GroupType GroupType {
            // Fixed at Solo for every instance; there is no setter.
            get { return GroupType.Solo; }
        }

       public override Dictionary<string, Lot> LotList {
            get { return lotList; }
        }

        public override Ask CurrentAsk {
            get { return currentAsk; }
            set { currentAsk = value; }
        }

        public override Bid CurrentBid {
            get { return currentBid; }
            set { currentBid = value; }
        }

        /// <summary>
        /// Every bid type replaces the current bid and takes the ask the bid carries. Only internet
        /// bids are checked: if the incoming user name equals the current bidder's,
        /// BidderRedundancyException is thrown with that name and nothing changes. A floor or admin
        /// bid in between lets the same internet user bid again. A bid type not listed leaves both
        /// values unchanged.
        /// </summary>
        public override void SetCurrrentBid(Bid setBid) {
            lock (_setCurrentBidLock) {
                switch (setBid.BdType) {
                    case BidType.Floor:
                        CurrentBid = setBid;
                        CurrentAsk = setBid.NewAsk;
                        break;
                    case BidType.Internet:
                        if (setBid.UserName != CurrentBid.UserName) {
                            CurrentBid = setBid;
                            CurrentAsk = setBid.NewAsk;
                        } else {
                            throw new BidderRedundancyException(setBid.UserName.ToString());
                        }
                        break;
                    case BidType.Open:
                        CurrentBid = setBid;
                        CurrentAsk = setBid.NewAsk;
                        break;
                    case BidType.Close:
                        CurrentBid = setBid;
                        CurrentAsk = setBid.NewAsk;
                        break;
                    case BidType.Admin:
                        CurrentBid = setBid;
                        CurrentAsk = setBid.NewAsk;
                        break;
                }
            }
        }

        /// <summary>
        /// Each transition only sets GroupState, and any exception from the setter is rethrown
        /// unchanged. Resume sets the same Open state as Open.
        /// </summary>
        public override void Open() {
            try {
                GroupState = GroupState.Open;
            }
            catch (Exception) {
                throw; 
            }
        }
        public override void Pause() {
            try {
                GroupState = GroupState.Paused;
            }
            catch (Exception) {
                throw;
            }
        }
        public override void Resume() {
            try {
                GroupState = GroupState.Open;
            }
            catch (Exception) {
                throw;
            }
        }
        public override void Close() {
            try {
                GroupState = GroupState.Closed;
            }
            catch (Exception) {
                throw;
            }
        }
        public override void Admin() {
            try {
                GroupState = GroupState.Admin;
            }
            catch (Exception) {
                throw;
            }
        }
        public override void AddLot(Lot l) {
        }
        public override void RemoveLot(Lot l) {
        }
        public override void RemoveLot(List<Lot> ll) {
        }

        public override BindingList<Bid> BidList {
            get { return bidList; }
        }
        /// <summary>
        /// Bids go into a BindingList, so bound views are notified of each change. RemoveBid with a
        /// list removes the first match of each bid, and a bid that is not in the list is skipped.
        /// </summary>
        public override void AddBid(Bid b) {
             bidList.Add(b);
        }
        public override void RemoveBid(Bid b) {
            bidList.Remove(b);
        }
        public override void RemoveBid(List<Bid> lb) {
            foreach (Bid b in lb) {
                bidList.Remove(b);
            }
        }
    }
}
