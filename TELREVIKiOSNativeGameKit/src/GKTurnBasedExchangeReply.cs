/*
 * Wraps a native reply to a turn-based exchange, addressed by its uuid string, and exposes its
 * data, message and recipient as read-only properties. Each getter asks native code by uuid.
 * Object results are wrapped through the object cache, and strings are returned unchanged.
 */
using System.Runtime.InteropServices;
using TELREVIK.iOS.Native.Foundation;
using TELREVIK.iOS.Native.Internals;

namespace TELREVIK.iOS.Native.GameKit {
  public class GKTurnBasedExchangeReply : NSObject {
    [DllImport("__Internal")]
    protected static extern string UP_GKTurnBasedExchangeReply_get_data(string objUuid);
    [DllImport("__Internal")]
    protected static extern string UP_GKTurnBasedExchangeReply_get_message(string objUuid);
    [DllImport("__Internal")]
    protected static extern string UP_GKTurnBasedExchangeReply_get_recipient(string objUuid);
    public GKTurnBasedExchangeReply(_IosBaseClass._NewHelper helper) : base(helper) {}
    public GKTurnBasedExchangeReply(_IosBaseClass._NewHelper helper, string uuid) : base(helper) { _Init("GKTurnBasedExchangeReply", uuid); }
    public GKTurnBasedExchangeReply() : base(_IosBaseClass._newHelper) {
      string uuid = _IosBaseClass.UP_NSObject_alloc_init("GKTurnBasedExchangeReply");
      // A null or empty uuid from allocation skips _Init and leaves the wrapper unbound with _uuid
      // null.
      if( uuid != null && uuid.Length > 0 ) {
        _Init("GKTurnBasedExchangeReply", uuid);
      } else {
        _uuid = null;
      }
    }
    /// <summary>
    /// Reading the GameKit init flag makes that type's static initialization run first.
    /// </summary>
    static GKTurnBasedExchangeReply() {
      if( _GameKitInit._initialized ) { }
    }
    public static bool InstancesRespondToSelector(string selectorName) { return UP_NSObject_instancesRespondToSelector("GKTurnBasedExchangeReply", selectorName); }
    /// <summary>
    /// Probes for init to report whether the native class is available.
    /// </summary>
    public static bool ClassExists { get { return InstancesRespondToSelector("init"); } }
    public virtual NSData data { get {
      string native = UP_GKTurnBasedExchangeReply_get_data(Uuid);
      return _ObjectCache._Create(typeof(NSData), native) as NSData;
    } }
    public virtual string message { get {
      return UP_GKTurnBasedExchangeReply_get_message(Uuid);
    } }
    public virtual GKTurnBasedParticipant recipient { get {
      // The object cache wraps the returned reference string as a GKTurnBasedParticipant, the same
      // conversion the exchange's sender property uses.
      string native = UP_GKTurnBasedExchangeReply_get_recipient(Uuid);
      return _ObjectCache._Create(typeof(GKTurnBasedParticipant), native) as GKTurnBasedParticipant;
    } }
  }
}
