/*
 * Event data that carries a group's new GroupState in one public field.
 */
using System;

namespace GeneralUtilities
{
    [Serializable]
    public class GrpStateChangedEventArgs : EventArgs
    {
        public GroupState NewState;

        public GrpStateChangedEventArgs(GroupState nu)
        {
            this.NewState = nu;
        }
    }
}
