/*
 * Event data pairing a user name with an auction ID, both in public fields set by the constructor.
 */
using System;

namespace GeneralUtilities
{
    [Serializable]
    public class CurrentAuctionChangedEventArgs : EventArgs
    {
        public string UserName;
        public string AuctionID;

        public CurrentAuctionChangedEventArgs(string uN, string AucID)
        {
            this.UserName = uN;
            this.AuctionID = AucID;
        }
    }
}
