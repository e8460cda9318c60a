/*
 * A Bundle whose Price passes the bid amount through unchanged and whose GroupType is always
 * AllForOneMoney. ToString wraps the base text as "(AllForOne ...)".
 */
using System;

namespace GeneralUtilities
{
  /// <summary>
  /// Summary description for AllForOne.
  /// </summary>
  [Serializable]
  public class AllForOne : Bundle
  {
    public AllForOne(string grpID, string descr, string img, System.Collections.Generic.Dictionary<string, Lot> lots)
      : base(grpID, descr, img, lots)
    {
    }

    public override float Price(float bidAmt)
    {
      // The amount is returned as given, so a bid of 150 prices the bundle at 150.
      return bidAmt;
    }

    public override GroupType GroupType
    {
        get
        {
            return GroupType.AllForOneMoney;
        }
    }

    public override string ToString()
    {
      return "(AllForOne " + base.ToString() + ")";
    }
  }
}
