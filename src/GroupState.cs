/*
 * Group lifecycle states, numbered implicitly from zero, with Open first.
 */
namespace GeneralUtilities {
    public enum GroupState {
        Open, Paused, Resumed, Closed, Admin
    }
}
