/*
 * Defines the contract every auction group meets: identity and display fields, a state, a lot
 * dictionary, a bindable bid list, a current bid and ask, and methods to change state and add or
 * remove lots and bids. Auction holds groups through this type, reading LotList and GroupLot for
 * its Sell overloads and GroupState before closing. Bundle and Choice supply the implementations.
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
    public abstract class Group
    {
        #region Member Variables

        public abstract string GroupID
        {
            get; set;
        }

        public abstract GroupState GroupState
        {
            get;set;
        }

        public abstract string Description
        {
            get; set;
        }

        public abstract string Image
        {
            get; set;
        }

        public abstract Lot GroupLot
        {
            get; set;
        }

        /// <summary>
        /// Get-only, because each concrete group returns its own fixed value.
        /// </summary>
        public abstract GroupType GroupType
        {
            get;
        }

        public abstract Dictionary<string, Lot> LotList
        {
            get;
        }

        public abstract BindingList<Bid> BidList
        {
            get;
        }

        public abstract Ask CurrentAsk
        {
            get;
            set;
        }
        public abstract Bid CurrentBid
        {
            get;
            set;
        }

        /// <summary>
        /// Implementations decide whether a bid becomes CurrentBid and set CurrentAsk from it. Both
        /// implementations here refuse an Internet bid from the current bidder.
        /// </summary>
        public abstract void SetCurrrentBid(Bid setBid);
        
        public abstract void AddLot(Lot l);
        
        public abstract void RemoveLot(Lot l);
        
        public abstract void RemoveLot(List<Lot> ll);
        
        public abstract void AddBid(Bid b);
        
        public abstract void RemoveBid(Bid b);

        public abstract void RemoveBid(List<Bid> bl);
        
        public abstract void Open();
        
        public abstract void Pause();

        public abstract void Resume();

        public abstract void Close();

        public abstract void Admin();

        protected Group() { } //this is a safe intitization as long as the constructor is protected

        #endregion

    }
}
