/*
 * Event data for one sold-log entry: the user a lot was sold to, the lot number and the log text,
 * as public string fields.
 */
using System;

namespace GeneralUtilities
{
    [Serializable]
    public class SoldLogGridEventArgs : EventArgs
    {
 	    public string SoldToUser; 
        public string LotNumber;
        public string LogItem;
        public SoldLogGridEventArgs(string soldTo, string lotNum, string logItem)
        {
            SoldToUser = soldTo;
            LotNumber = lotNum;
            LogItem = logItem;
        }
    }
}
