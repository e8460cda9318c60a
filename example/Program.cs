/*
 * Runs an auction server and a listening client in one process. It builds five lots in three
 * groups (one solo, one choice, one all-for-one) and connects a Listener to a local Notifier.
 * Then, for each group, it opens the group, takes four bids, sells the group's lots and broadcasts
 * the sale. Every broadcast goes through Broadcast, which waits on the shared delivered event
 * until the Listener's handler has reported the event, so console lines from both sides stay in
 * step. Bids go through TakeBid, which sets the group's current bid before adding it and
 * broadcasts only accepted bids.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using GeneralUtilities;

/// <summary>
/// A server and a client of the library in one process: an auction of three groups whose bids
/// and sales the Notifier broadcasts to a Listener.
/// </summary>
class Program
{
    /// <summary>
    /// Shared by Main and Broadcast, and must be assigned before the first TakeBid.
    /// </summary>
    static Notifier notifier;
    /// <summary>
    /// Auto-reset, so each Set from the listener's handler releases exactly one Broadcast wait and
    /// then re-arms.
    /// </summary>
    static readonly AutoResetEvent delivered = new AutoResetEvent(false);

    static void Main(string[] args)
    {
        // Takes the port from the first argument, else 8888. A non-numeric argument makes
        // int.Parse throw before anything starts.
        int port = args.Length > 0 ? int.Parse(args[0]) : 8888;

        Lot clock = NewLot("1", "S1", "Mantel clock", GroupType.Solo);
        Lot vase = NewLot("2", "C1", "Blue vase", GroupType.Choice);
        Lot lamp = NewLot("3", "C1", "Brass lamp", GroupType.Choice);
        Lot chairs = NewLot("4", "A1", "Six chairs", GroupType.AllForOneMoney);
        Lot table = NewLot("5", "A1", "Oak table", GroupType.AllForOneMoney);
        // Group keys repeat the group IDs given to NewLot above (S1, C1, A1).
        Dictionary<string, Group> groups = new Dictionary<string, Group>();
        groups.Add("S1", new Individual("S1", "Mantel clock", "", clock));
        groups.Add("C1", new Choice("C1", "Vase or lamp", "", Lots(vase, lamp)));
        groups.Add("A1", new AllForOne("A1", "Dining set", "", Lots(chairs, table)));
        Auction auction = new Auction("A-100", "Estate sale", "S1", Lots(clock, vase, lamp, chairs, table), groups);

        ManualResetEvent connected = new ManualResetEvent(false);
        notifier = new Notifier(port);
        notifier.ClientConnect += delegate(Notifier sender, object id)
        {
            Console.WriteLine("Notifier on port {0}: client '{1}' connected", port, id);
            connected.Set();
        };
        notifier.Start();
        Listener listener = new Listener("127.0.0.1", port);
        listener.EventReceived += delegate(EventArgs e)
        {
            Console.WriteLine("    listener received: " + Describe(e));
            delivered.Set();
        };
        listener.Start("example-client");
        // Waits up to 5 seconds for the ClientConnect handler to set connected. On timeout WaitOne
        // returns false and the auction proceeds regardless.
        connected.WaitOne(5000);

        auction.Open();
        Console.WriteLine("{0} is {1}", auction, auction.AucState);
        foreach (Group group in auction.Groups.Values)
        {
            auction.CurrentGroup = group;
            group.Open();
            Console.WriteLine("Group {0} ({1}, {2}) is {3}", group.GroupID, group.Description, group.GroupType, group.GroupState);
            // The second of these bids is alice's Internet bid while she already holds the high
            // bid, which GroupTests expects SetCurrrentBid to refuse. Bob at 120 and carol at 130
            // from the floor are taken, so carol wins at 130.
            TakeBid(group, "alice", 100f, BidType.Internet);
            TakeBid(group, "alice", 110f, BidType.Internet);
            TakeBid(group, "bob", 120f, BidType.Internet);
            TakeBid(group, "carol", 130f, BidType.Floor);

            Bid winner = group.CurrentBid;
            // GroupTests expects Price of AllForOne to return the amount unchanged, so with the
            // 130 winning bid every group here sells at 130.
            float price = group is Bundle ? ((Bundle)group).Price(winner.Amount) : winner.Amount;
            if (group.GroupType == GroupType.Solo)
            {
                auction.Sell(group.GroupLot.LotNumber);
                Broadcast(new SoloAcceptedEventArgs(winner.UserName, UserType.Bidder, price, 1000f - price, group.GroupLot.LotNumber));
            }
            else if (group.GroupType == GroupType.Choice)
            {
                // A Choice sale here takes every lot in the group, so both the vase and the lamp
                // count as chosen.
                List<string> chosen = new List<string>(group.LotList.Keys);
                auction.Sell(chosen);
                Broadcast(new ChoiceAcceptedEventArgs(winner.UserName, UserType.Bidder, price, 1000f - price, chosen));
            }
            else
            {
                // The whole lot dictionary is sold and broadcast together.
                auction.Sell(group.LotList);
                Broadcast(new BundleAcceptedEventArgs(winner.UserName, UserType.Bidder, price, 1000f - price, group.LotList));
            }
            Console.WriteLine("  sold lots: {0}; unsold: {1}; IsDone = {2}",
                string.Join(", ", auction.SoldLots.Keys), string.Join(", ", auction.UnSoldLots.Keys), auction.IsDone);
            // A group is closed only after its sale has been broadcast and the outcome printed.
            group.Close();
        }
        auction.Close();
        Console.WriteLine("{0} is {1}", auction, auction.AucState);

        listener.Shutdown();
        notifier.Shutdown();
    }

    static void TakeBid(Group group, string user, float amount, BidType type)
    {
        // Each bid carries an ask 10 above its amount with a step of 10; for example, a 120 bid
        // brings an ask of 130, which the console line below then shows as the group's ask.
        Bid bid = new Bid(group.GroupID, user, amount, type, new Ask(amount + 10f, 10f, AskType.NewAsk));
        try
        {
            // Setting the current bid first means a refused bid throws before AddBid and
            // Broadcast, so it is neither stored nor sent.
            group.SetCurrrentBid(bid);
            group.AddBid(bid);
            Console.WriteLine("  {0} bid {1} ({2}); ask is now {3}", user, amount, type, group.CurrentAsk.AskAmount);
            Broadcast(new BidChangedEventArgs(bid, Guid.NewGuid()));
        }
        catch (BidderRedundancyException ex)
        {
            Console.WriteLine("  {0} bid {1} ({2}) refused: {3}", user, amount, type, ex.Message);
        }
    }

    static void Broadcast(EventArgs e)
    {
        notifier.Notify(e);
        // Blocks until the listener's handler sets delivered or 5 seconds pass.
        delivered.WaitOne(5000);
    }

    static string Describe(EventArgs e)
    {
        // Only the four event types Program broadcasts are described; any other type reaches the
        // final cast and throws InvalidCastException.
        if (e is BidChangedEventArgs)
        {
            Bid bid = ((BidChangedEventArgs)e).NewBid;
            return string.Format("bid of {0} by {1} on {2}", bid.Amount, bid.UserName, bid.GroupID);
        }
        if (e is SoloAcceptedEventArgs)
        {
            SoloAcceptedEventArgs s = (SoloAcceptedEventArgs)e;
            return string.Format("lot {0} sold to {1} for {2}", s.SoloLot, s.UserName, s.BidAmount);
        }
        if (e is ChoiceAcceptedEventArgs)
        {
            ChoiceAcceptedEventArgs c = (ChoiceAcceptedEventArgs)e;
            return string.Format("lots {0} chosen by {1} for {2}", string.Join(", ", c.ChoiceStrings), c.UserName, c.BidAmount);
        }
        BundleAcceptedEventArgs b = (BundleAcceptedEventArgs)e;
        return string.Format("bundle {0} sold to {1} for {2}", string.Join(", ", b.BundleLots.Keys), b.UserName, b.BidAmount);
    }

    static Lot NewLot(string number, string groupID, string description, GroupType type)
    {
        // Every lot starts ForSale with 0f and the description passed in two places.
        return new Lot(number, description, "", LotSoldStatus.ForSale, 0f, groupID, description, type);
    }

    static Dictionary<string, Lot> Lots(params Lot[] lots)
    {
        // Keyed by lot number; a repeated number makes Dictionary.Add throw ArgumentException.
        Dictionary<string, Lot> byNumber = new Dictionary<string, Lot>();
        foreach (Lot lot in lots)
        {
            byNumber.Add(lot.LotNumber, lot);
        }
        return byNumber;
    }
}
