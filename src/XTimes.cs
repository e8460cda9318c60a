using System;
using System.Collections.Generic;

namespace GeneralUtilities
{
    /// <summary>
    /// See Summary for Group.cs
    /// </summary>
    [Serializable]
    public class XTimes : Bundle
    {
        #region Methods

        /// <summary>
        /// All state is held in Bundle; this type only fixes the group type and pricing.
        /// </summary>
        public XTimes(string grpID, string descr, string img,
            Dictionary<string, Lot> lots)
            : base(grpID, descr, img,lots){}

        /// <summary>
        /// This is an xTimesTheMoney auction which includes to sub-auctions:
        /// 1. Solo - Where one sells one's only auction for a per unit price
        /// 2. Bundle - Where N units for a per unit price
        /// this is a special implemetation in that there really is no price
        /// the price is determined by the Group at Close so we'll just return
        /// the amount of the bid
        /// </summary>
        public override float Price(float bidAmt) { return bidAmt; }

        public override GroupType GroupType
        {
            get { return GroupType.XTimesTheMoney; }
        }

        /// <summary>
        /// Bundle does not override ToString, so the inner text is the type name.
        /// </summary>
        public override string ToString()
        {
            return "(xTimes$ " + base.ToString() + ")";
        }
        #endregion
    }
}
