/*
 * A serializable, read-only snapshot of an auction: its ID, description, current group, open or
 * closed state and current bid Guid. The constructor fills it once and the properties only have
 * getters.
 */
using System;

namespace GeneralUtilities {
    [Serializable]
    public class AuctionInit {
        private string auctionID;
        private string auctionDescription;
        private Group currentGroup;
        /// <summary>
        /// The Closed default is always overwritten, since the only constructor assigns
        /// auctionState.
        /// </summary>
        private AuctionState auctionState = AuctionState.Closed;
        /// <summary>
        /// There is no setter, so this Guid cannot change after construction.
        /// </summary>
        private Guid currentBidGuid;

        public AuctionInit(string aucID, string aucDescr, Group curGrp,
            AuctionState aucState, Guid curBidGuid) {
            auctionID = aucID;
            auctionDescription = aucDescr;
            currentGroup = curGrp;
            auctionState = aucState;
            currentBidGuid = curBidGuid;
        }

        public string AuctionID {
            get { return auctionID; }
        }

        public string AuctionDescription {
            get { return auctionDescription; }
        }

        public Group CurrentGroup {
            get { return currentGroup; }
        }

        public AuctionState AuctionState {
            get { return auctionState; }
        }

        public Guid CurrentBidGuid {
            get { return currentBidGuid; }
        }

    }
}
