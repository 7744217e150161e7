using System;
using System.Runtime.InteropServices;

namespace TELREVIK.iOS.Native.Internals {
  public static unsafe class _GameKitInit {
    [DllImport("__Internal")]
    static extern void UP_GameKit_init(delegate* unmanaged<IntPtr, IntPtr, void> complete);
    public static readonly bool _initialized;
    static _GameKitInit() {
      // Hands the native side the entry through which its completion handlers come back.
      UP_GameKit_init(&_CallbackCache._Complete);
      _initialized = true;
    }
  }
}
