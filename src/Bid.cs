/*
 * Holds one bid: the group it targets, the bidder's name, the amount, a BidType and, optionally, a
 * new Ask and a list of choice strings. Group implementations use the bid's type, user name and
 * NewAsk in SetCurrrentBid to decide whether it becomes the current bid.
 */
using System;
using System.Collections.Generic;

namespace GeneralUtilities
{
    [Serializable]
    public class Bid
    {
        #region Member Variables

        private string userName;
        private float amount;
        private string groupID;
        /// <summary>
        /// Defaults to one empty string, so StrChoices on a bid built without choices returns a
        /// one-element list, not an empty one.
        /// </summary>
        private string[] strChoices = new string[] { "" };
        private BidType bdType = BidType.Open;
        /// <summary>
        /// Stays null unless a constructor or the setter supplies it; SetCurrrentBid copies it into
        /// CurrentAsk as it is.
        /// </summary>
        private Ask newAsk;

        #endregion

        #region Constructors
        
        //Choice Group - group ID | username | bidAmount | Bid Type | Listofchoices
        public Bid(string grpID, string usr, float amt,
            List<string> strChc, BidType bidTyp, Ask nuAsk)
        {
            this.GroupID = grpID;
            this.UserName = usr;
            this.Amount = amt;
            this.StrChoices = strChc;
            this.bdType = bidTyp;
            this.NewAsk = nuAsk;
        }

        //Solo or Bundle Group - group ID | username | bidAmount| Bid Type 
        public Bid(string grpID, string usr, float amt,
            BidType bidTyp, Ask nuAsk)
        {
            this.GroupID = grpID;
            this.UserName = usr;
            this.Amount = amt;
            this.bdType = bidTyp;
            this.NewAsk = nuAsk;
        }
        
        public Bid(string grpID, string usr, float amt, BidType bidTyp)
        {
            this.GroupID = grpID;
            this.UserName = usr;
            this.Amount = amt;
            this.bdType = bidTyp;
        }

        /// <summary>
        /// Leaves every field at its default: BidType Open, a single empty choice, and null strings
        /// and ask.
        /// </summary>
        public Bid() { }

        #endregion

        #region Properties



        /// <summary>
        /// Created to assist in form DataBinding for the bindingList of bids
        /// </summary>
        public string UserName
        {
            get { return this.userName; }
            set { userName = value; }
        }

        public float Amount
        {
            get { return this.amount; }
            set { amount = value; }
        }


        public List<string> StrChoices
        {
            // The getter returns a fresh list each time, so adding to it does not change the bid.
            // Assign a whole list through the setter instead, which copies it into an array.
            get { return new List<string>(strChoices); }
            set { strChoices = value.ToArray(); }
        }

        /// <summary>
        /// Read-only, so the type given to a constructor stays for the bid's lifetime.
        /// </summary>
        public BidType BdType
        {
            get { return this.bdType; }
        }

        public string GroupID
        {
            get { return groupID; }
            set { groupID = value; }
        }

        public Ask NewAsk
        {
            get { return newAsk; }
            set { newAsk = value; }
        }
        #endregion
    }
}
