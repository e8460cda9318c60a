/*
 * Contract for building a DataTable that lists auctions to choose from.
 */
using System.Data;

namespace GeneralUtilities 
{
    public interface ISelectAuctionList
    {
        DataTable CreateSelectionList();
    }
}
