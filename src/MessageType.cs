/*
 * Message kinds: admin, user and last call, valued zero to two.
 */
namespace GeneralUtilities {
    public enum MessageType {
        Admin = 0, User = 1, LastCall = 2
    }
}
