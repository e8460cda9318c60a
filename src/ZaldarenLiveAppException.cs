using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace GeneralUtilities
{
  /// <summary>
  /// Summary description for ZaldarenLiveAppException.
  /// </summary>
  [Serializable]
  public class ZaldarenLiveAppException: ApplicationException
  {
    /// <summary>
    /// Base of the application's exceptions. It and every subclass are serializable and keep a
    /// (SerializationInfo, StreamingContext) constructor, so they can be rebuilt after crossing a
    /// remoting boundary.
    /// </summary>
    public ZaldarenLiveAppException()
    {
    }
    /// <summary>
    /// pass message, as is, to the primary base class	
    /// </summary>
    public ZaldarenLiveAppException(string message)
      : base(message)
    {
    }

    /// <summary>
    /// using the message passed into return to message to the base class	
    /// </summary>
    public ZaldarenLiveAppException(string message, Exception inner)
      : base(message, inner)
    {
    }

    /// <summary>
    /// Constructor needed for serialization 
    /// when exception propagates from a remoting server to the client.
    /// </summary>
    /// <param name="info"></param>
    /// <param name="context"></param>
    public ZaldarenLiveAppException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }
  }

  #region Bidder Redundancy exception
  /// <summary>
  /// This exception occurs whenever the current bidder
  /// is the high bidder, and the current bidder tries to 
  /// place the next bid.
  /// </summary>
  [Serializable]
  public class BidderRedundancyException: ZaldarenLiveAppException
  {
    private string proposedBidder;

    /// <summary>
    /// Reads the key written by GetObjectData. The two key strings must stay identical, or
    /// deserialization throws.
    /// </summary>
    protected BidderRedundancyException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      proposedBidder = info.GetString("proposedBidder");
    }

    /// <summary>
    /// Writes the subclass field before the base data. Without this override the bidder would be
    /// lost when the exception is serialized.
    /// </summary>
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      info.AddValue("proposedBidder", proposedBidder);
      base.GetObjectData(info, context);
    }
    
    public string ProposedBidder
    {
      get
      {
        return proposedBidder;
      }
    }

    // constructor using specific member variables		
    public BidderRedundancyException (string pb):base()
    {
      proposedBidder = pb;
    }

    /// <summary>
    /// The field constructor passes no message to the base, so the text is rebuilt from the stored
    /// field on each read.
    /// </summary>
    public override string Message
    {
      get
      {
        return "Redundant bidder - " + proposedBidder + " already has the high bid";
      }
    }

  }
  #endregion

  #region Ask (ask ask) amount exception
  /// <summary>
  /// This exception occurs whenever the user enters a new bid  using the
  /// method above, but the proposed ask amount is less than or equal
  /// to zero or less than the current bid ammount
  /// </summary>
  [Serializable]
  public class AskAmountException: ZaldarenLiveAppException
  {
    private float proposedAskAmt,
    currentBidAmt;

    /// <summary>
    /// GetObjectData stores these as float. For example, 10.25f comes back as 10.25.
    /// </summary>
    protected AskAmountException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      // Deserialize float with conversion to/from double
      proposedAskAmt = float.Parse(info.GetDouble("proposedAskAmt").ToString());
      currentBidAmt = float.Parse(info.GetDouble("currentBidAmt").ToString());
    }

    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      info.AddValue("proposedAskAmt", proposedAskAmt);
      info.AddValue("currentBidAmt", currentBidAmt);
      base.GetObjectData(info, context);
    }
    
    public float ProposedAmount
    {
      get
      {
        return proposedAskAmt;
      }
    }

    public float CurrentBidAmount
    {
      get
      {
        return currentBidAmt;
      }
    }

    // constructor using specific member variables		
    public AskAmountException (float pa, float ca):base()
    {
      proposedAskAmt = pa;
      currentBidAmt = ca;
    }

    public override string Message
    {
      get
      {
        // Floats are concatenated using current-culture formatting, so 2.5 may print as "2,5".
        return "Insufficient amount (" +
          proposedAskAmt + "); is either less than zero or smaller than current bid of " +
          currentBidAmt;
      }
    }
  }
  #endregion
 
  #region AuctionState exception
  /// <summary>
  /// This exception occurs whenever an auction state
  /// change from the current state to the proposed
  /// state is not allowed.
  /// </summary>
  [Serializable]
  public class AuctionStateException: ZaldarenLiveAppException
  {
    private string proposedState;
    private string currentState;

    protected AuctionStateException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      proposedState = info.GetString("proposedState");
      currentState = info.GetString("currentState");
    }

    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      info.AddValue("proposedState", proposedState);
      info.AddValue("currentState", currentState);
      base.GetObjectData(info, context);
    }

    public string ProposedState
    {
      get
      {
        return proposedState;
      }
    }

    public string CurrentState
    {
      get
      {
        return currentState;
      }
    }

    // constructor using specific member variables		
    public AuctionStateException (string ps, string cs):base()
    {
      proposedState = ps;
      currentState = cs;
    }

    public override string Message
    {
      get
      {
        return "State change has caused an error - " +
          "AuctionState cannot be changed from " + currentState + " to " + proposedState + "!";
      }
    }
  }
  #endregion

  #region BidAmount exception
  /// <summary>
  /// This exception occurs whenever the user enters a new bid  using the
  /// method above, but the proposed amount is less than or equal
  /// to the current bid ammount
  /// </summary>
  [Serializable]
  public class BidAmountException: ZaldarenLiveAppException
  {
    private float proposedAmt,
      currentBidAmt;

    protected BidAmountException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      // Deserialize float with conversion to/from double
      proposedAmt = float.Parse(info.GetDouble("proposedAmt").ToString());      
      currentBidAmt = float.Parse(info.GetDouble("currentBidAmt").ToString());
    }
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      info.AddValue("proposedAmt", proposedAmt);
      info.AddValue("currentBidAmt", currentBidAmt);
      base.GetObjectData(info, context);
    }
    
    public float ProposedAmount
    {
      get
      {
        return proposedAmt;
      }
    }

    public float CurrentBidAmount
    {
      get
      {
        return currentBidAmt;
      }
    }

    // constructor using specific member variables		
    public BidAmountException (float pa, float ca):base()
    {
      proposedAmt = pa;
      currentBidAmt = ca;
    }

    public override string Message
    {
      get
      {
        // "c" uses the current culture's currency format; for example, 25 becomes "$25.00" under
        // en-US.
        string pa = string.Format("{0:c}", proposedAmt);
        string ca = string.Format("{0:c}", currentBidAmt);
        return "Insufficient bid amount (" +
          pa + 
          ") ... bid must be higher than current bid of " + ca + "!";
      }
    }
  }
  #endregion

  #region CreateSoloGroup exception
  /// <summary>
  /// Carries only the group ID, and Message is built from it. A null ID leaves a gap in the text,
  /// since concatenating null adds nothing.
  /// </summary>
  [Serializable]
  public class CreateSoloException: ZaldarenLiveAppException
  {
    // placeholders for exception
    private string groupID;                   //<--

    #region Serialization Stuff?????
    protected CreateSoloException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      groupID = info.GetString("groupID");
    }
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      info.AddValue("groupID", groupID);
      base.GetObjectData(info, context);
    }
    #endregion

    public string GroupID
    {
      get
      {
        return groupID;
      }
    }

    // constructor using specific member variables		
    public CreateSoloException (string gID):base()
    {
      groupID = gID;
    }

    // Message propert ... generates custom error message
    public override string Message
    {
      get
      {
        return "Cannot create solo group for GroupID: " +
          GroupID + " ... the Group ID already exists in this auction!";
      }
    }

  }
  #endregion

  #region CreateAuction exception
  /// <summary>
  /// Carries only the auction ID. It is serialized under "auctionID" and read back by the protected
  /// constructor.
  /// </summary>
  [Serializable]
  public class CreateAuctionException: ZaldarenLiveAppException
  {
    // placeholders for exception
    private string auctionID;                    //<--

    protected CreateAuctionException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      auctionID = info.GetString("auctionID");
    }

    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      info.AddValue("auctionID", auctionID);
      base.GetObjectData(info, context);
    }
    

    public string AuctionID
    {
      get
      {
        return auctionID;
      }
    }

    // constructor using specific member variables		
    public CreateAuctionException (string aucID):base()
    {
      auctionID = aucID;
    }

    // Message propert ... generates custom error message
    public override string Message
    {
      get
      {
        return "Cannot create Auction: " +
          AuctionID + " ... Create excetpion text!!!";
      }
    }

  }
  #endregion

  #region MLConnectionException
  /// <summary>
  /// This exception occurs when the class that subclasses 
  /// RemotingConfiguration whenever a user attempts to 
  /// initiate a transaction before connecting to a 
  /// URI ... the connection state is set to 
  /// Connection.CxnState.DISCONNECTED by default.
  /// </summary>
  [Serializable]
  public class MLConnectionException: ZaldarenLiveAppException
  {
    /// <summary>
    /// The connection state is kept as text rather than as an enum value, so any string passed in
    /// appears unchanged in Message.
    /// </summary>
    private string cxnState;

    protected MLConnectionException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      cxnState = info.GetString("cxnState");
    }
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      info.AddValue("cxnState", cxnState);
      base.GetObjectData(info, context);
    }

    public string CxnState
    {
      get
      {
        return cxnState;
      }
    }

    // constructor using specific member variables		
    public MLConnectionException (string cxnSt):base()
    {
      cxnState = cxnSt;
    }

    public override string Message
    {
      get
      {
        return "Global Auction Manager object is null or Connection State is not CONNECTED (Cxn State = " +
          CxnState + ")";
      }
    }
  }
  #endregion

  #region Broadcast exception
  /// <summary>
  /// This exception carries the message text of an error
  /// that occurred while broadcasting.
  /// </summary>
  [Serializable]
  public class BroadcastException: ZaldarenLiveAppException
  {
    /// <summary>
    /// Message returns exactly this string. Nothing is passed to the base, so a null string gives a
    /// null Message.
    /// </summary>
    private string exceptionString;

    protected BroadcastException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      exceptionString = info.GetString("exceptionString");
    }

    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      info.AddValue("exceptionString", exceptionString);
      base.GetObjectData(info, context);
    }

    public string ExceptionString
    {
      get
      {
        return exceptionString;
      }
    }

    // constructor using specific member variables		
    public BroadcastException (string es):base()
    {
      exceptionString = es;
    }

    public override string Message
    {
      get
      {
        return exceptionString;
      }
    }
  }
  #endregion
  #region AdminUser exception
  /// <summary>
  /// Same shape as BroadcastException: Message is whatever string was given, unchanged.
  /// </summary>
  [Serializable]
  public class AdminUserException: ZaldarenLiveAppException
  {
    // string maintains private AdminUser exception data
    // littered with prefabricated exception strings
    private string exceptionString;

    protected AdminUserException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      exceptionString = info.GetString("exceptionString");
    }
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      info.AddValue("exceptionString", exceptionString);
      base.GetObjectData(info, context);
    }

    public string ExceptionString
    {
      get
      {
        return exceptionString;
      }
    }

    // constructor using specific member variables		
    public AdminUserException (string es):base()
    {
      exceptionString = es;
    }

    public override string Message
    {
      get
      {
        return exceptionString;
      }
    }
  }
  #endregion

  #region GroupState exception
  /// <summary>
  /// States are kept as strings. Message names the current state first, then the proposed one.
  /// </summary>
  [Serializable]
  public class GroupStateException: ZaldarenLiveAppException
  {
    // placeholders for exception
    private string proposedState;
    private string currentState;

    protected GroupStateException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      proposedState = info.GetString("proposedState");
      currentState = info.GetString("currentState");
    }
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      info.AddValue("proposedState", proposedState);
      info.AddValue("currentState", currentState);
      base.GetObjectData(info, context);
    }

    public string ProposedState
    {
      get
      {
        return proposedState;
      }
    }

    public string CurrentState
    {
      get
      {
        return currentState;
      }
    }

    // constructor using specific member variables		
    public GroupStateException (string ps, string cs):base()
    {
      proposedState = ps;
      currentState = cs;
    }

    public override string Message
    {
      get
      {
        return "State change has caused an exception - " +
          "GroupState cannot be changed from " + currentState + " to " + proposedState + "!";
      }
    }

  }
  #endregion

  #region IllegalAuctionState exception
  /// <summary>
  /// Has no fields, so it needs no GetObjectData override. Message is the base default text.
  /// </summary>
  [Serializable]
  public class IllegalAuctionStateException: ZaldarenLiveAppException
  {
    public IllegalAuctionStateException():base()
    {
    }

    protected IllegalAuctionStateException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }
  }
  #endregion
  #region UserLogin exception
  /// <summary>
  /// Message is rebuilt from UserName on each read, so a null name leaves a gap in the text.
  /// </summary>
  [Serializable]
  public class UserLoginException: ZaldarenLiveAppException
  {
    // placeholders for login attempt
    private string userName;

    protected UserLoginException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      userName = info.GetString("userName");
    }
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      info.AddValue("userName", userName);
      base.GetObjectData(info, context);
    }

    public string UserName
    {
      get
      {
        return userName;
      }
    }

    // constructor using specific member variables		
    public UserLoginException (string un):base()
    {
      userName = un;
    }

    public override string Message
    {
      get
      {
        return "Login failed for UserName " + UserName + "!";
      }
    }
  }
  #endregion

  #region UserLogout exception
  /// <summary>
  /// Carries only the user name, serialized under "userName" and restored by the protected
  /// constructor.
  /// </summary>
  [Serializable]
  public class UserLogoutException: ZaldarenLiveAppException
  {
    // placeholders for logout attempt
    private string userName;

    protected UserLogoutException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      userName = info.GetString("userName");
    }

    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      info.AddValue("userName", userName);
      base.GetObjectData(info, context);
    }

    public string UserName
    {
      get
      {
        return userName;
      }
    }

    // constructor using specific member variables		
    public UserLogoutException (string un):base()
    {
      userName = un;
    }

    public override string Message
    {
      get
      {
        return "Logout failed for UserName " +
          userName + " please complete transaction before logging off???!";
      }
    }
  }
  #endregion

  #region AppLogGridEventArgs
  [Serializable]
  public class AppLogGridEventArgs : System.EventArgs
  {
    /// <summary>
    /// Accepts any enum value. Enums are serializable, so the value travels with the rest of the
    /// event.
    /// </summary>
    public System.Enum LogType;
    public string LogItem;

    public AppLogGridEventArgs( System.Enum logTyp, string logItem )
    {
      this.LogType = logTyp;
      this.LogItem = logItem;
    }
  }
  #endregion

  #region AskChangedEventArgs
  [Serializable]
  public class AskChangedEventArgs : System.EventArgs
  {
    /// <summary>
    /// Serializing this event also serializes the Ask, so Ask must be serializable too.
    /// </summary>
    public Ask NewAsk;

    public AskChangedEventArgs(Ask nu)
    {
      this.NewAsk = nu;
    }
  }
  #endregion
}
