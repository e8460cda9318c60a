/*
 * The kinds of bid: floor, internet, open, close and admin, valued zero to four.
 */
namespace GeneralUtilities {
    public enum BidType {
        Floor = 0, Internet = 1, Open = 2, Close = 3, Admin = 4 
    }
}
