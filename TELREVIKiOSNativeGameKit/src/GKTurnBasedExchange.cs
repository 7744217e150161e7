/*
 * Wraps a native turn-based exchange object for managed code, addressing it by a uuid string. Each
 * property getter passes that uuid to a native function and converts the result: dates from
 * seconds since the Unix epoch, objects through the object cache, arrays through the serializer,
 * and status by an integer cast. Cancel and Reply forward their arguments the same way and store
 * the managed completion handler in the callback cache. A static callback later wraps the native
 * error reference as an NSError and invokes that handler.
 */
using System;
using System.Runtime.InteropServices;
using TELREVIK.iOS.Native.Foundation;
using TELREVIK.iOS.Native.Internals;

namespace TELREVIK.iOS.Native.GameKit {
  public class GKTurnBasedExchange : NSObject {
    /// <summary>
    /// Each native entry point takes the object's uuid; further string parameters carry object
    /// references, serialized arrays or callback-cache keys.
    /// </summary>
    [DllImport("__Internal")]
    protected static extern double UP_GKTurnBasedExchange_get_completionDate(string objUuid);
    [DllImport("__Internal")]
    protected static extern string UP_GKTurnBasedExchange_get_data(string objUuid);
    [DllImport("__Internal")]
    protected static extern string UP_GKTurnBasedExchange_get_exchangeID(string objUuid);
    [DllImport("__Internal")]
    protected static extern string UP_GKTurnBasedExchange_get_message(string objUuid);
    [DllImport("__Internal")]
    protected static extern string UP_GKTurnBasedExchange_get_recipients(string objUuid);
    [DllImport("__Internal")]
    protected static extern string UP_GKTurnBasedExchange_get_replies(string objUuid);
    [DllImport("__Internal")]
    protected static extern double UP_GKTurnBasedExchange_get_sendDate(string objUuid);
    [DllImport("__Internal")]
    protected static extern string UP_GKTurnBasedExchange_get_sender(string objUuid);
    [DllImport("__Internal")]
    protected static extern int UP_GKTurnBasedExchange_get_status(string objUuid);
    [DllImport("__Internal")]
    protected static extern double UP_GKTurnBasedExchange_get_timeoutDate(string objUuid);
    [DllImport("__Internal")]
    protected static extern void UP_GKTurnBasedExchange_cancelWithLocalizableMessageKey_arguments_completionHandler_(string objUuid, string key, string arguments, string completionHandler);
    [DllImport("__Internal")]
    protected static extern void UP_GKTurnBasedExchange_replyWithLocalizableMessageKey_arguments_data_completionHandler_(string objUuid, string key, string arguments, string data, string completionHandler);
    public GKTurnBasedExchange(_IosBaseClass._NewHelper helper) : base(helper) {}
    /// <summary>
    /// Binds this wrapper to an existing native object with the given uuid, rather than allocating
    /// a new one.
    /// </summary>
    public GKTurnBasedExchange(_IosBaseClass._NewHelper helper, string uuid) : base(helper) { _Init("GKTurnBasedExchange", uuid); }
    public GKTurnBasedExchange() : base(_IosBaseClass._newHelper) {
      string uuid = _IosBaseClass.UP_NSObject_alloc_init("GKTurnBasedExchange");
      // A null or empty uuid from allocation skips _Init and leaves _uuid null, so later getters
      // pass a null uuid to native code.
      if( uuid != null && uuid.Length > 0 ) {
        _Init("GKTurnBasedExchange", uuid);
      } else {
        _uuid = null;
      }
    }
    /// <summary>
    /// Reading the GameKit init flag makes that type's static initialization run before any member
    /// of this type is used.
    /// </summary>
    static GKTurnBasedExchange() {
      if( _GameKitInit._initialized ) { }
    }
    public static bool InstancesRespondToSelector(string selectorName) { return UP_NSObject_instancesRespondToSelector("GKTurnBasedExchange", selectorName); }
    /// <summary>
    /// Reports true when instances respond to init, which tests whether the class is available at
    /// runtime.
    /// </summary>
    public static bool ClassExists { get { return InstancesRespondToSelector("init"); } }
    public virtual System.DateTime completionDate { get {
      DateTime result;
      // The native value is seconds since the Unix epoch, and ToLocalTime treats this base of
      // unspecified kind as UTC, so 3600 becomes one hour past the epoch in UTC, expressed as
      // local time.
      DateTime _utcBase = new DateTime(1970, 1, 1);
      result = _utcBase.AddSeconds(UP_GKTurnBasedExchange_get_completionDate(Uuid)).ToLocalTime();
      return result;
    } }
    public virtual NSData data { get {
      string native = UP_GKTurnBasedExchange_get_data(Uuid);
      return _ObjectCache._Create(typeof(NSData), native) as NSData;
    } }
    public virtual string exchangeID { get {
      return UP_GKTurnBasedExchange_get_exchangeID(Uuid);
    } }
    public virtual string message { get {
      return UP_GKTurnBasedExchange_get_message(Uuid);
    } }
    /// <summary>
    /// The deserialized value is cast with as, so any result that is not an object array comes back
    /// as null.
    /// </summary>
    public virtual object[] recipients { get {
      return _Serializer._Deserialize(UP_GKTurnBasedExchange_get_recipients(Uuid)) as object[];
    } }
    public virtual object[] replies { get {
      return _Serializer._Deserialize(UP_GKTurnBasedExchange_get_replies(Uuid)) as object[];
    } }
    public virtual System.DateTime sendDate { get {
      DateTime result;
      DateTime _utcBase = new DateTime(1970, 1, 1);
      result = _utcBase.AddSeconds(UP_GKTurnBasedExchange_get_sendDate(Uuid)).ToLocalTime();
      return result;
    } }
    public virtual GKTurnBasedParticipant sender { get {
      string native = UP_GKTurnBasedExchange_get_sender(Uuid);
      return _ObjectCache._Create(typeof(GKTurnBasedParticipant), native) as GKTurnBasedParticipant;
    } }
    public virtual GKTurnBasedExchangeStatus status { get {
      // The integer is cast without a range check, so a value with no named member still yields an
      // enum value.
      int result = UP_GKTurnBasedExchange_get_status(Uuid);
      return (GKTurnBasedExchangeStatus)result;
    } }
    public virtual System.DateTime timeoutDate { get {
      DateTime result;
      DateTime _utcBase = new DateTime(1970, 1, 1);
      result = _utcBase.AddSeconds(UP_GKTurnBasedExchange_get_timeoutDate(Uuid)).ToLocalTime();
      return result;
    } }
    public virtual void Cancel(
      string key,
      object[] arguments,
      System.Action<NSError> completionHandler
    ) {
      // A null handler is sent as an empty string and nothing is registered; otherwise the cache
      // stores the handler with this instance and returns the key that native code uses to call
      // back.
      UP_GKTurnBasedExchange_cancelWithLocalizableMessageKey_arguments_completionHandler_(Uuid, key, _Serializer._Serialize(arguments), completionHandler == null ? "" : _CallbackCache._Add(_cancelWithLocalizableMessageKey_arguments_completionHandler__completionHandler_callback, completionHandler, this));
    }
    /// <summary>
    /// The callback cache calls this with the stored delegate and the native arguments. It wraps
    /// the error reference string as an NSError, calls the handler with it and always returns null.
    /// </summary>
    private static object _cancelWithLocalizableMessageKey_arguments_completionHandler__completionHandler_callback(Delegate _callbackGeneric, System.Collections.Generic.Dictionary<string, object> args) {
      var callback = _callbackGeneric as System.Action<NSError>;
      var error = _ObjectCache._Create(typeof(NSError), args["error"] as string) as NSError;
      callback(error);
      return null;
    }
    public virtual void Reply(
      string key,
      object[] arguments,
      NSData data,
      System.Action<NSError> completionHandler
    ) {
      // Null data is sent as an empty string instead of a uuid, and the handler follows the same
      // rule as in Cancel.
      UP_GKTurnBasedExchange_replyWithLocalizableMessageKey_arguments_data_completionHandler_(Uuid, key, _Serializer._Serialize(arguments), data == null ? "" : data.Uuid, completionHandler == null ? "" : _CallbackCache._Add(_replyWithLocalizableMessageKey_arguments_data_completionHandler__completionHandler_callback, completionHandler, this));
    }
    /// <summary>
    /// Takes the same steps as the cancel callback: it wraps the error reference as an NSError and
    /// calls the stored Action.
    /// </summary>
    private static object _replyWithLocalizableMessageKey_arguments_data_completionHandler__completionHandler_callback(Delegate _callbackGeneric, System.Collections.Generic.Dictionary<string, object> args) {
      var callback = _callbackGeneric as System.Action<NSError>;
      var error = _ObjectCache._Create(typeof(NSError), args["error"] as string) as NSError;
      callback(error);
      return null;
    }
  }
}
