/*
 * Log entry categories, numbered implicitly from zero, so inserting a member shifts every later
 * value.
 */
namespace GeneralUtilities {
    public enum LogType {
        AuctionChange, AuctionStatus, BundleSold, ChoiceSold,
        CxnStatus, FloorBid, GroupChange, GroupStatus, InternetBid,
        LotInfo, Message, SoloLotSold, UserLogIn, UserLogOut,
        UsersOwnBid
    }
}
