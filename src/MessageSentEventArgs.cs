/*
 * Event data for a sent message: a user name, a SendTo target, a MessageType and the message text,
 * all held in public fields.
 */
using System;

namespace GeneralUtilities
{
    [Serializable]
    public class MessageSentEventArgs : EventArgs
    {
        public string UserName;
        public string SendTo;
        public MessageType MsgType;
        public string MessageText;
        
        public MessageSentEventArgs(string usrNm, string sndTo,
            MessageType msgTyp, string msgTxt)
        {
            this.UserName = usrNm;
            this.SendTo = sndTo;
            this.MsgType = msgTyp;
            this.MessageText = msgTxt;
        }
   }
}
