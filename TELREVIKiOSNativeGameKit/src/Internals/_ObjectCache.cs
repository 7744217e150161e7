using System;
using System.Collections.Generic;

namespace TELREVIK.iOS.Native.Internals {
  public static class _ObjectCache {
    static readonly Dictionary<string, WeakReference> _objects = new Dictionary<string, WeakReference>();
    internal static void _Put(string uuid, object wrapper) {
      lock( _objects ) { _objects[uuid] = new WeakReference(wrapper); }
    }
    // Returns the live wrapper for uuid, or a new one of type bound to it; null or empty means no object.
    public static object _Create(Type type, string uuid) {
      if( string.IsNullOrEmpty(uuid) ) {
        return null;
      }
      lock( _objects ) {
        WeakReference found;
        object wrapper = _objects.TryGetValue(uuid, out found) ? found.Target : null;
        if( wrapper != null ) {
          return wrapper;
        }
      }
      return Activator.CreateInstance(type, _IosBaseClass._newHelper, uuid);
    }
  }
}
