/*
 * Event data that flattens a bid and its ask into plain values: bidder, amount, group ID, ask and
 * increment amounts, the bid and ask types as strings, the choices as an array and a Guid for the
 * current bid.
 */
using System;

namespace GeneralUtilities
{
    [Serializable]
    public class BidSendEventArgs : EventArgs
    {
        public string UserName;
        public float BidAmount;
        public string BidTyp;
        public string GroupID;
        public float AskAmount;
        public float IncAmount;
        public string AskType;
        /// <summary>
        /// Holds the caller's array itself, not a copy.
        /// </summary>
        public string[] strChoices;
        public Guid CurBidGuid;

        public BidSendEventArgs(string un, float bidAmt,
            string bdTyp, string grpID, float askAmt, float incAmt,
            string askTyp, string[] schcs, Guid curBdGuid)
        {
            this.UserName = un;
            this.BidAmount = bidAmt;
            this.BidTyp = bdTyp;
            this.GroupID = grpID;
            this.AskAmount = askAmt;
            this.IncAmount = incAmt;
            this.AskType = askTyp;
            this.strChoices = schcs;
            this.CurBidGuid = curBdGuid;
       }
    }
}
