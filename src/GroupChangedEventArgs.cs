/*
 * Event data that copies the GroupID of the given group when constructed and carries nothing else.
 */
using System;

namespace GeneralUtilities
{
  [Serializable]
  public class GroupChangedEventArgs : System.EventArgs
  {
    // changes to nuGrp
    public string NewGroupID;

    public GroupChangedEventArgs(Group nuGrp)
    {
      this.NewGroupID = nuGrp.GroupID;
    }
  }
}
