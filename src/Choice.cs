/*
 * Implements a choice group directly on Group with the same fields and behavior as Bundle: ID,
 * description, image, state, a shared lot dictionary, a bindable bid list, and the current bid and
 * ask, with GroupType fixed at Choice. SetCurrrentBid accepts bids under a per-group lock and
 * rejects an Internet bid from the user who already holds the current bid. The state methods only
 * assign GroupState.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace GeneralUtilities
{
     /// <summary>
    /// Groups are an abstract class that can form GroupTypes. 
    /// </summary>
    [Serializable]
    
    public class Choice : Group
    {
        #region Member Variables

        private string groupID;
        private GroupState groupState = GroupState.Closed;
        private string description;
        private string image;
        private Lot groupLot;
        private Dictionary<string,Lot> lotList;
        private BindingList<Bid> bidList;
        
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

        public override GroupType GroupType
        {
            // Fixed for this class, so callers can tell a Choice from other groups by this value
            // alone.
            get { return GroupType.Choice; }
        }

        public override Dictionary<string, Lot> LotList
        {
            // There is no setter: the dictionary is the one given to the constructor, but its
            // contents change through AddLot and RemoveLot.
            get { return lotList; }
        }

        /// <summary>
        /// Starts as a zero Open ask; SetCurrrentBid may later replace it with a bid's NewAsk,
        /// which can be null.
        /// </summary>
        private Ask currentAsk = new Ask(0f,0f, AskType.Open);
        public override Ask CurrentAsk
        {
            get { return currentAsk; }
            set { currentAsk = value; }
        }
        /// <summary>
        /// The initial current bid is a zero Open bid, and its user name is what the first Internet
        /// bid is compared with.
        /// </summary>
        private Bid currentBid = new Bid("0","jgmadmin",0f, BidType.Open);
        public override Bid CurrentBid
        {
            get{return currentBid;}
            set{currentBid = value;}
        }

        /// <summary>
        /// Every listed bid type except Internet overwrites both the current bid and ask. An
        /// Internet bid from the user holding the current bid, such as two Internet bids in a row
        /// from user B, throws BidderRedundancyException and keeps the first. Unlisted types change
        /// nothing.
        /// </summary>
        public override void SetCurrrentBid (Bid setBid)
        {
            lock (_setCurrentBidLock)
            {
                switch (setBid.BdType)
                {
                    case BidType.Floor:
                        CurrentBid = setBid;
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
        #endregion

        #region Methods

        /// <summary>
        /// Sets the state to Closed and creates a new empty bid list; GroupLot stays null until it
        /// is assigned.
        /// </summary>
        public Choice(string grpID, string descr, string img, Dictionary<string,
	        Lot> chcLots)
            : base()
        {
            this.GroupID = grpID;
            this.GroupState = GroupState.Closed;
            this.Description = descr;
            this.Image = img;
            this.bidList = new BindingList<Bid>();
            // The group keeps the caller's dictionary, so lot changes are shared with it.
            this.lotList = chcLots;
        }
        
        /// <summary>
        /// Declared after the constructor, but as a field initializer it runs before the
        /// constructor body, so the lock exists for every instance.
        /// </summary>
        private object _setCurrentBidLock = new object();
 
        /// <summary>
        /// No transition is checked; any state method can follow any other.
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

        public override void Resume()
        {
            // Sets Open rather than Resumed, so after a pause the group reads as Open again.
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
         /// Adds to the caller's dictionary under LotNumber; a duplicate number makes
         /// Dictionary.Add throw ArgumentException.
         /// </summary>
         public override void AddLot(Lot l)
        {
            lotList.Add(l.LotNumber, l);
        }

        public override void RemoveLot(Lot l)
        {
            lotList.Remove(l.LotNumber);
        }

        /// <summary>
        /// Lot numbers that are not present are ignored.
        /// </summary>
        public override void RemoveLot(List<Lot> ll)
        {
            foreach (Lot l1 in ll)
            {
                lotList.Remove(l1.LotNumber);
            }
        }

        /// <summary>
        /// The BindingList notifies bound views on each change to the bids.
        /// </summary>
        public override BindingList<Bid> BidList
        {
            get { return bidList; }
        }

        public override void AddBid(Bid b)
        {
            bidList.Add(b);
        }

        public override void RemoveBid(Bid b)
        {
            bidList.Remove(b);
        }

        /// <summary>
        /// Each Bid is matched by reference, since Bid does not override Equals; bids not in the
        /// list are ignored.
        /// </summary>
        public override void RemoveBid(List<Bid> bl)
        {
            foreach (Bid b in bl)
            {
                bidList.Remove(b);
            }
        }
        #endregion
    }
}
