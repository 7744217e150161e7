using TELREVIK.iOS.Native.Internals;

namespace TELREVIK.iOS.Native.Foundation {
  public class NSObject : _IosBaseClass {
    protected string _uuid;
    internal string _className;
    public string Uuid { get { return _uuid; } }
    public NSObject(_NewHelper helper) : base(helper) {}
    public NSObject(_NewHelper helper, string uuid) : base(helper) { _Init("NSObject", uuid); }
    // Binds the wrapper to its native object and makes it the one _ObjectCache hands out for that uuid.
    protected void _Init(string className, string uuid) {
      _className = className;
      _uuid = uuid;
      _ObjectCache._Put(uuid, this);
    }
  }
}
