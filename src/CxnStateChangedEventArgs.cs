/*
 * Event data for a connection state change: the old and new MLConnectionState, plus an
 * AuctionState and a GroupState reported with them. All four are set once by the constructor and
 * exposed as public fields.
 */
using System;

namespace GeneralUtilities
{
    [Serializable]
    public class CxnStateChangedEventArgs : EventArgs
    {
        public MLConnectionState OldState;
        public MLConnectionState NewState;
        public AuctionState AucState;
        public GroupState GroupState;
        
        public CxnStateChangedEventArgs(MLConnectionState old,
            MLConnectionState nu, AuctionState aucSt, GroupState grpSt)
        {
            this.OldState = old;
            this.NewState = nu;
            this.AucState = aucSt;
            this.GroupState = grpSt;
        }
    }
}
