/*
 * Contract for one auction: all, sold and unsold lots in maps keyed by string, its groups and
 * current group, opening and closing, and selling or unselling lots.
 */
using System;
using System.Collections.Generic;

namespace GeneralUtilities {
    // the interface to Auction.

    public interface IAuction {
        // Properties.
        Dictionary<string, Lot> Lots { get; }
        Dictionary<string, Lot> SoldLots { get; }
        Dictionary<string, Lot> UnSoldLots { get; }
        Dictionary<string, Group> Groups { get; set; }
        Group CurrentGroup { get; set; }
        bool IsDone { get; }
        string AuctionID { get; }
        string AuctionDescription { get; }
        AuctionState AucState { get; }


        // Methods.
        void Open();
        void Close();
        /// <summary>
        /// Sell accepts lots as a keyed map, as a list of keys or as one key string.
        /// </summary>
        void Sell(Dictionary<String, Lot> l);
        void Sell(List<String> l);
        void Sell(String strLot);
        void Unsell(Dictionary<String, Lot> l);

    }
}
