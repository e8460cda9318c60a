/*
 * Event data that carries one AuctionState, the new state, in a public field.
 */
using System;

namespace GeneralUtilities
{
    [Serializable]
    public class AucStateChangedEventArgs : EventArgs
    {
        public AuctionState NewState;
        public AucStateChangedEventArgs(AuctionState nu)
        {
            this.NewState = nu;
        }
    }
}
