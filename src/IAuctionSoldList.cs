/*
 * Contract for building a sold-list DataTable from an auction number.
 */
using System.Data;

namespace GeneralUtilities 
{
    public interface IAuctionSoldList
    {
        DataTable CreateAuctionSoldList(string AucNum);
    }
}
