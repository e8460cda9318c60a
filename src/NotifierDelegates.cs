/*
 * Delegates for client connect and disconnect notices and for broadcasting one EventArgs.
 */
using System;

namespace GeneralUtilities 
{
    public delegate void ClientConnectHandler(Notifier sender, object clientIdentifier);
    public delegate void ClientDisconnectHandler(Notifier sender, object clientIdentifier);

    public delegate void BroadcastEventHandler(EventArgs arg);
}
