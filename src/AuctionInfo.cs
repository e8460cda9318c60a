/*
 * Pairs an auction ID with its description. Both are fixed by the constructor and exposed
 * read-only, with none of the lots, groups or state that Auction holds.
 */
using System;

namespace GeneralUtilities
{
    [Serializable]
    public class AuctionInfo
    {
        private string auctionID;
        private string auctionDescription;
        
        public AuctionInfo(string aucID, string aucDescr)
        {
            this.auctionID = aucID;
            this.auctionDescription = aucDescr;
        }

        public string AuctionID
        {
            get { return this.auctionID; }
        }

        public string AuctionDescription
        {
            get { return this.auctionDescription; }
        }
    }
}
