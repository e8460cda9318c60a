/*
 * Event data that carries one log text string in a public field.
 */
using System;

namespace GeneralUtilities {
    [Serializable]
    public class AppLogEventArgs : System.EventArgs {
        public string ThisLog;

        public AppLogEventArgs(string thisLg) {
            ThisLog = thisLg;
        }
    }
}
