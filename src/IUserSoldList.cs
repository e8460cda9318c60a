/*
 * Contract for building a DataTable from an auction number and a user name.
 */
using System.Data;

namespace GeneralUtilities 
{
    public interface IUserSoldList
    {
        DataTable CreateUserSoldList(string AucNum, string UserNm);
    }
}
