/*
 * Wraps a native GKTurnBasedParticipant by uuid; _Serializer rebuilds one when JSON names this
 * class.
 */
using TELREVIK.iOS.Native.Foundation;
using TELREVIK.iOS.Native.Internals;

namespace TELREVIK.iOS.Native.GameKit {
  public class GKTurnBasedParticipant : NSObject {
    public GKTurnBasedParticipant(_IosBaseClass._NewHelper helper, string uuid) : base(helper) { _Init("GKTurnBasedParticipant", uuid); }
  }
}
