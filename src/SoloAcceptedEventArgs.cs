/*
 * Event data for an accepted solo bid: the bidder's name and UserType, the bid amount, a new bid
 * limit and one lot as a string, unlike the collections carried for bundle and choice bids.
 */
using System;

namespace GeneralUtilities
{
    [Serializable]
    public class SoloAcceptedEventArgs : EventArgs
    {
        public string UserName;
        public UserType UserType;
        public float BidAmount;
        public float NewBidLimit;
        public string SoloLot;
        
        public SoloAcceptedEventArgs(string usrNm, UserType usrTyp,
            float bidAmt, float newBdLmt,string sloLot)
        {
            this.UserName = usrNm;
            this.UserType = usrTyp;
            this.BidAmount = bidAmt;
            this.NewBidLimit = newBdLmt;
            this.SoloLot = sloLot;
        }
    }
}
