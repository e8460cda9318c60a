using System;

namespace GeneralUtilities 
{
    public delegate void ClientConnectHandler(Notifier sender, object clientIdentifier);
    public delegate void ClientDisconnectHandler(Notifier sender, object clientIdentifier);
    public delegate bool NotificationFilter(object clientIdentifier, EventArgs argToTransmit);

    public delegate void BroadcastEventHandler(EventArgs arg);
}
