/*
 * Exchange states, passed to native code as their int values.
 */
namespace TELREVIK.iOS.Native.GameKit {
  public enum GKTurnBasedExchangeStatus {
    Unknown = 0,
    Active = 1,
    Complete = 2,
    Resolved = 3,
    Canceled = 4
  }
}
