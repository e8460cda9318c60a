/*
 * Contract for sending EventArgs to every client or to one client picked by Guid, reporting the
 * notifier endpoint and raising ClientDisconnect.
 */
using System;


namespace GeneralUtilities {
    public interface IZaldarenLiveBroadcaster
    {
        void GetNotifierEndpoint(out string host, out int port);
        void Broadcast(System.EventArgs ea);
        void Broadcast(Guid targetUserID, System.EventArgs ea);

        event ClientDisconnectHandler ClientDisconnect;
    }
}
