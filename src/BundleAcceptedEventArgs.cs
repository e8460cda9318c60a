/*
 * Event data for an accepted bundle bid: the bidder's name and UserType, the bid amount, a new bid
 * limit and the lots in the bundle.
 */
using System;
using System.Collections.Generic;

namespace GeneralUtilities
{
    [Serializable]
    public class BundleAcceptedEventArgs : EventArgs
    {
        public string UserName;
        public UserType UserType;
        public float BidAmount;
        public float NewBidLimit;
        /// <summary>
        /// Holds the caller's dictionary itself, so later changes to it show through this field.
        /// </summary>
        public Dictionary<string, Lot> BundleLots;

        public BundleAcceptedEventArgs(string usrNm, UserType usrTyp,
            float bidAmt, float newBdLmt, Dictionary<string, Lot> bndlLots)
        {
            this.UserName = usrNm;
            this.UserType = usrTyp;
            this.BidAmount = bidAmt;
            this.NewBidLimit = newBdLmt;
            this.BundleLots = bndlLots;
        }
    }
}
