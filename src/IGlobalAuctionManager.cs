/*
 * Contract for the central auction manager. It holds the current auction, the logged-in users
 * keyed by string and the current bid Guid. It exposes calls to log users in and out, open and
 * close the auction, and move a group through open, pause, resume, close and admin. It also sets
 * asks and bids, accepts solo, choice and bundle wins, and sends messages or broadcasts.
 */
using System;
using System.Collections.Generic;

namespace GeneralUtilities {
    // The interface to the overall Auction Manager.

    public interface IGlobalAuctionManager {
        // Properties.
        IAuction CurrentAuction { get; set;}
        Dictionary<string, User> Users { get;}
        Guid CurrentBidGuid { get;}
        string ClientVersion { get; }

        AuctionInit GetAuctionInit();
        AuctionInfo GetAuctionInfo();
        /// <summary>
        /// Returns the notifier host and port through out parameters.
        /// </summary>
        void GetNotifierEndpoint(out string host, out int port);

        // Methods.
        void LoginUser(User usr);
        void LogoutUser(User usr);
        void SetCurrentAuction(User usr, IAuction auc);
        void OpenCurrentAuction();
        void CloseCurrentAuction();
        void SetCurrentGroup(Group setGroup);
        void OpenCurrentGroup();
        void PauseCurrentGroup();
        void ResumeCurrentGroup();
        void CloseCurrentGroup();
        void AdminCurrentGroup();
        void SetCurrentAsk(Ask setAsk);
        void SetCurrentBid(Bid setBid, Guid curGuid);
        void ResetCurrentBid();
        void AcceptSolo(string userName, float bidAmount, Lot soloLot);
        void AcceptChoice(string userName, float bidAmount, Dictionary<String, Lot> choiceLots);
        void AcceptBundle(string userName, float bidAmount, Dictionary<string, Lot> bundleLots);
        void SendMessage(string userName, string sendTo, MessageType msgType, string msgText);
        void SendBroadcast(EventArgs ea);

    }
}
