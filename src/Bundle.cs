/*
 * Provides the shared state and behavior for bundle-style groups: ID, description, image, state,
 * the lot dictionary passed in, a bindable list of bids, and the current bid and ask. Subclasses
 * add a Price rule and their GroupType, as XTimes does. Bids become current through
 * SetCurrrentBid, which takes a per-group lock and refuses back-to-back Internet bids from one
 * user. The state methods simply set GroupState.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace GeneralUtilities
{
    [Serializable]
    public abstract class Bundle : Group
    {
        #region Member Variables

        private string groupID;
        private GroupState groupState = GroupState.Closed;
        private string description;
        private string image;
        private Lot groupLot;
        private Dictionary<string, Lot> lotList;
        private BindingList<Bid> bidList;

        /// <summary>
        /// Until the first SetCurrrentBid, CurrentAsk is a zero Open ask and CurrentBid a zero Open
        /// bid whose user name is the literal below. The first Internet bid is compared against
        /// that name.
        /// </summary>
        private Ask currentAsk = new Ask(0f, 0f, AskType.Open);
        private Bid currentBid = new Bid("0", "jgmadmin", 0f, BidType.Open);

        /// <summary>
        /// Each subclass decides how a bid amount maps to a price; XTimes returns the amount
        /// unchanged.
        /// </summary>
        public abstract float Price(float bidAmount);

        /// <summary>
        /// Only SetCurrrentBid takes this lock; the CurrentBid and CurrentAsk setters can still be
        /// called without it.
        /// </summary>
        private object _setCurrentBidLock = new object();

        #endregion

        #region Methods

        /// <summary>
        /// Starts every bundle Closed with an empty bid list; GroupLot stays null until it is set.
        /// </summary>
        protected Bundle(string grpID, string descr, string img,
            Dictionary<string, Lot> lots)
            : base()
        {
            this.GroupID = grpID;
            this.GroupState = GroupState.Closed;
            this.Description = descr;
            this.Image = img;
            this.bidList = new BindingList<Bid>();
            // The group shares the caller's dictionary, so adding or removing lots here changes
            // the caller's too.
            this.lotList = lots;
           
        }
        #endregion

        #region Properties

        public override string GroupID
        {
            get { return groupID; }
            set { groupID = value; }
        }

        public override GroupState GroupState
        {
            get { return groupState; }
            set { groupState = value; }
        }

        public override string Description
        {
            get { return description; }
            set { description = value; }
        }

        public override string Image
        {
            get { return image; }
            set { image = value; }
        }

        public override Lot GroupLot
        {
            get { return groupLot; }
            set { groupLot = value; }
        }

        public override Dictionary<string, Lot> LotList
        {
            get { return lotList;}
        }

        public override Ask CurrentAsk
        {
            get { return currentAsk; }
            set { currentAsk = value; }
        }

        public override Bid CurrentBid
        {
            get { return currentBid; }
            set { currentBid = value; }
        }

        /// <summary>
        /// Floor, Open, Close and Admin bids always replace the current bid and ask, and an
        /// Internet bid does so only if its user differs from the current bidder. For example, if
        /// user A holds the bid and A sends another Internet bid, BidderRedundancyException is
        /// thrown and nothing changes. Any BidType not listed leaves both unchanged.
        /// </summary>
        public override void SetCurrrentBid(Bid setBid)
        {
            lock (_setCurrentBidLock)
            {
                switch (setBid.BdType)
                {
                    case BidType.Floor:
                        CurrentBid = setBid;
                        // CurrentAsk becomes null when the bid was built without an Ask.
                        CurrentAsk = setBid.NewAsk;
                        break;
                    case BidType.Internet:
                        if (setBid.UserName != CurrentBid.UserName)
                        {
                            CurrentBid = setBid;
                            CurrentAsk = setBid.NewAsk;
                        }
                        else { throw new BidderRedundancyException(setBid.UserName); }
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
        /// None of the state methods checks the current state, so any transition is allowed,
        /// including Open on an open group.
        /// </summary>
        public override void Open()
        {
            try
            {
                this.GroupState = GroupState.Open;
            }
            catch (System.Exception) { throw; }
        }

        public override void Pause()
        {
            try
            {
                this.GroupState = GroupState.Paused;
            }
            catch (System.Exception) { throw; }
        }

        /// <summary>
        /// Sets Open, not Resumed, so these methods never put a group in the Resumed state.
        /// </summary>
        public override void Resume()
        {
            try
            {
                this.GroupState = GroupState.Open;
            }
            catch (System.Exception) { throw; }
        }

        public override void Close()
        {
            try
            {
                this.GroupState = GroupState.Closed;
            }
            catch (System.Exception) { throw; }
        }

        public override void Admin()
        {
            try
            {
                this.GroupState = GroupState.Admin;
            }
            catch (System.Exception) { throw; }
        }

        /// <summary>
        /// Lots are keyed by LotNumber, and Dictionary.Add throws ArgumentException on a duplicate
        /// number. Because the dictionary is the caller's, the new lot appears there too.
        /// </summary>
        public override void AddLot(Lot l)
        {
            lotList.Add(l.LotNumber, l);
        }

        /// <summary>
        /// Removing a lot number that is absent does nothing.
        /// </summary>
        public override void RemoveLot(Lot l)
        {
            lotList.Remove(l.LotNumber);
        }

        public override void RemoveLot(List<Lot> ll)
        {
            foreach (Lot l1 in ll)
            {
                lotList.Remove(l1.LotNumber);
            }
        }

        /// <summary>
        /// A BindingList raises ListChanged on each add and remove, so bound controls update as
        /// bids arrive.
        /// </summary>
        public override BindingList<Bid> BidList
        {
            get { return bidList; }
        }

        public override void AddBid(Bid b)
        {
            bidList.Add(b);
        }

        /// <summary>
        /// Removes the first entry equal to b. Bid does not override Equals, so only the same
        /// instance matches.
        /// </summary>
        public override void RemoveBid(Bid b)
        {
            bidList.Remove(b);
        }

        public override void RemoveBid(List<Bid> lb)
        {
            foreach (Bid b in lb)
            {
                bidList.Remove(b);
            }
        }
        #endregion

    }
}
