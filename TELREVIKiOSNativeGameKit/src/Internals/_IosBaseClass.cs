using System.Runtime.InteropServices;

namespace TELREVIK.iOS.Native.Internals {
  public class _IosBaseClass {
    // Passed to a wrapper's constructor to build it without allocating a native object.
    public class _NewHelper {}
    public static readonly _NewHelper _newHelper = new _NewHelper();
    [DllImport("__Internal")]
    public static extern string UP_NSObject_alloc_init(string className);
    [DllImport("__Internal")]
    protected static extern bool UP_NSObject_instancesRespondToSelector(string className, string selectorName);
    protected _IosBaseClass(_NewHelper helper) {}
  }
}
