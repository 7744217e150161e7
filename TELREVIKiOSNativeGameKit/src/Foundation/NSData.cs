/*
 * Wraps a native NSData object, known only by its uuid.
 */
using TELREVIK.iOS.Native.Internals;

namespace TELREVIK.iOS.Native.Foundation {
  public class NSData : NSObject {
    public NSData(_IosBaseClass._NewHelper helper, string uuid) : base(helper) { _Init("NSData", uuid); }
  }
}
