/*
 * Event data carrying a new Bid together with a Guid for the current bid, both in public fields
 * set by the constructor.
 */
using System;

namespace GeneralUtilities
{
    [Serializable]
    public class BidChangedEventArgs : EventArgs
    {
        public Bid NewBid;
        public Guid CurBidGuid;
        public BidChangedEventArgs(Bid nu, Guid curBdGuid)
        {
            this.NewBid = nu;
            this.CurBidGuid = curBdGuid;
        }
    }
}
