/*
 * Lists the states of an ask: new, open, closed and admin, valued zero to three.
 */
namespace GeneralUtilities {
    public enum AskType {
        NewAsk = 0,
        Open = 1,
        Closed = 2,
        Admin = 3
    }
}
