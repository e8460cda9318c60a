/*
 * Event data that carries the User who logged in, in a public field.
 */
using System;

namespace GeneralUtilities {
    [Serializable]
    public class UserLoginEventArgs : System.EventArgs {
        public User NewUser;

        public UserLoginEventArgs(User nu) {
            NewUser = nu;
        }
    }
}
