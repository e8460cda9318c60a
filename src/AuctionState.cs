/*
 * The two auction states, with Open as zero and Closed as one.
 */
namespace GeneralUtilities {
    public enum AuctionState {
        Open = 0, Closed = 1
    }
}
