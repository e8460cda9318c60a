/*
 * The sale outcome of a lot: for sale, sold or passed, valued zero to two.
 */
namespace GeneralUtilities {
    public enum LotSoldStatus {
        ForSale = 0, Sold = 1, Passed = 2
    }
}
