using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using _Relay = System.Func<System.Delegate, System.Collections.Generic.Dictionary<string, object>, object>;

namespace TELREVIK.iOS.Native.Internals {
  public static class _CallbackCache {
    static readonly Dictionary<string, (_Relay relay, Delegate handler, object owner)> _pending = new();
    static int _lastId;
    // Keeps the handler, and its owner alive, until native completes the call under the returned id.
    public static string _Add(_Relay relay, Delegate handler, object owner) {
      lock( _pending ) {
        string id = (++_lastId).ToString();
        _pending[id] = (relay, handler, owner);
        return id;
      }
    }
    // Native calls this once per completion with the id from _Add and the serialized named arguments.
    [UnmanagedCallersOnly]
    public static void _Complete(IntPtr id, IntPtr args) {
      (_Relay relay, Delegate handler, object owner) entry;
      lock( _pending ) {
        if( !_pending.Remove(Marshal.PtrToStringUTF8(id), out entry) ) {
          return;
        }
      }
      entry.relay(entry.handler, _Serializer._Deserialize(Marshal.PtrToStringUTF8(args)) as Dictionary<string, object>);
    }
  }
}
