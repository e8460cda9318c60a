/*
 * Event data for an accepted choice bid, carrying the bidder, UserType, bid amount, new bid limit
 * and the chosen strings.
 */
using System;
using System.Collections.Generic;

namespace GeneralUtilities
{
    [Serializable]
    public class ChoiceAcceptedEventArgs : EventArgs
    {
        public string UserName;
        public UserType UserType;
        public float BidAmount;
        public float NewBidLimit;
        /// <summary>
        /// Stores the caller's list itself, not a copy.
        /// </summary>
        public List<string> ChoiceStrings;

        public ChoiceAcceptedEventArgs(string usrNm, UserType usrTyp,
            float bidAmt, float newBdLmt, List<string> chcLots)
        {
            this.UserName = usrNm;
            this.UserType = usrTyp;
            this.BidAmount = bidAmt;
            this.NewBidLimit = newBdLmt;
            this.ChoiceStrings = chcLots;
        }
    }
}
