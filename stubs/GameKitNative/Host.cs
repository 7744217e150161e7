// Stand-in for the host side of iOS GameKit: resolves the library's "__Internal" to the native
// stand-in (gamekit.c) and lets a program create the objects GameKit would hand in.
using System;
using System.Runtime.InteropServices;
using TELREVIK.iOS.Native.Foundation;

namespace GameKitNative {
  public static class Host {
    const string Lib = "gamekitnative";
    static bool _used;
    public static void Use() {
      if( _used ) {
        return;
      }
      _used = true;
      NativeLibrary.SetDllImportResolver(typeof(NSObject).Assembly, (name, assembly, path) => name == "__Internal" ? NativeLibrary.Load(Lib, typeof(Host).Assembly, null) : IntPtr.Zero);
    }
    [DllImport(Lib, EntryPoint = "UP_NSObject_alloc_init")]
    public static extern string New(string className);
    [DllImport(Lib)]
    public static extern void stub_set(string uuid, string message, string data, string who);
    [DllImport(Lib)]
    public static extern void stub_set_exchange(string uuid, string exchangeID, int status, double sendDate, double timeoutDate, double completionDate);
    // list 0 holds an exchange's recipients, list 1 its replies.
    [DllImport(Lib)]
    public static extern void stub_add(string uuid, int list, string item);
  }
}
