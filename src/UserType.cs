/*
 * User roles: admin, bidder and demo, valued zero to two.
 */
namespace GeneralUtilities {
    public enum UserType {
        Admin = 0, Bidder = 1, Demo = 2
    }
}
