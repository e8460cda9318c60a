/*
 * Event data that carries the User who logged out, in the ExitUser field.
 */
using System;

namespace GeneralUtilities {
    [Serializable]
    public class UserLogoutEventArgs : System.EventArgs {
        public User ExitUser;

        public UserLogoutEventArgs(User nu) {
            ExitUser = nu;
        }
    }
}
