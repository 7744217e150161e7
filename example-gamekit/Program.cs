/*
 * Sets up, through Host, an exchange with three participants and one reply, prints each exchange
 * property as the wrappers read it, then calls Reply and Cancel and prints the state afterwards.
 * Every native object gets a readable name in _names under its uuid, so printed wrappers show that
 * name rather than the uuid. Completion handlers come from Print and report the error's
 * localizedDescription, or none when the error is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameKitNative;
using TELREVIK.iOS.Native.Foundation;
using TELREVIK.iOS.Native.GameKit;

// Does GameKit's part with the native stand-in: makes an exchange, reads it back through the
// wrappers, then replies and cancels with handlers that print the NSError they get.
public static class Program {
  /// <summary>
  /// Uuid to readable name, filled only by New and by the reply registered in Main.
  /// </summary>
  static readonly Dictionary<string, string> _names = new Dictionary<string, string>();

  static string New(string className, string name) {
    string uuid = Host.New(className);
    _names[uuid] = name;
    return uuid;
  }
  /// <summary>
  /// Null prints none and an unregistered uuid prints itself; a value that is not an NSObject fails
  /// the cast.
  /// </summary>
  static string Name(object o) { return o == null ? "none" : _names.GetValueOrDefault(((NSObject)o).Uuid, ((NSObject)o).Uuid); }
  /// <summary>
  /// Fixed 24-hour format, so the output does not depend on the culture.
  /// </summary>
  static string Date(DateTime d) { return d.ToString("yyyy-MM-dd HH:mm:ss"); }
  /// <summary>
  /// Each call gets its own handler whose printed line starts with the call's label.
  /// </summary>
  static Action<NSError> Print(string call) {
    return error => Console.WriteLine(call + " completed, error: " + (error == null ? "none" : error.localizedDescription));
  }

  public static void Main() {
    // Runs before any wrapper is created or any Host call is made.
    Host.Use();
    string data = New("NSData", "card data"), alice = New("GKTurnBasedParticipant", "alice"), bob = New("GKTurnBasedParticipant", "bob"), carol = New("GKTurnBasedParticipant", "carol");
    var reply = new GKTurnBasedExchangeReply();
    // The reply wrapper makes its own uuid in its constructor, so its name can only be registered
    // after it exists.
    _names[reply.Uuid] = "carol's reply";
    Host.stub_set(reply.Uuid, "Deal", data, carol);
    var exchange = new GKTurnBasedExchange();
    Host.stub_set(exchange.Uuid, "Trade a card?", data, alice);
    // The status goes to native code as the enum's int, here 1 for Active.
    Host.stub_set_exchange(exchange.Uuid, "exchange-1", (int)GKTurnBasedExchangeStatus.Active, 1700000000, 1700086400, 0);
    Host.stub_add(exchange.Uuid, 0, bob);
    Host.stub_add(exchange.Uuid, 0, carol);
    Host.stub_add(exchange.Uuid, 1, reply.Uuid);

    Console.WriteLine("exchangeID:     " + exchange.exchangeID);
    Console.WriteLine("message:        " + exchange.message);
    Console.WriteLine("data:           " + Name(exchange.data));
    Console.WriteLine("sender:         " + Name(exchange.sender));
    Console.WriteLine("recipients:     " + string.Join(", ", exchange.recipients.Select(Name)));
    Console.WriteLine("status:         " + exchange.status);
    Console.WriteLine("sendDate:       " + Date(exchange.sendDate));
    Console.WriteLine("timeoutDate:    " + Date(exchange.timeoutDate));
    Console.WriteLine("completionDate: " + Date(exchange.completionDate));
    foreach( GKTurnBasedExchangeReply r in exchange.replies ) {
      Console.WriteLine("reply:          " + Name(r) + ": \"" + r.message + "\" from " + Name(r.recipient) + " with " + Name(r.data));
    }

    // The exchange's own data is handed back as the reply's data, and the handler prints the error
    // it receives.
    exchange.Reply("No deal", new object[] { "card", 3 }, exchange.data, Print("Reply"));
    // The last entry of replies is taken as the reply just sent; an entry of another type would
    // fail the cast.
    var newReply = (GKTurnBasedExchangeReply)exchange.replies.Last();
    Console.WriteLine("new reply:      \"" + newReply.message + "\" from " + Name(newReply.recipient) + " with " + Name(newReply.data));
    // Cancel gets an empty argument array rather than null.
    exchange.Cancel("Trade withdrawn", new object[0], Print("Cancel"));
    Console.WriteLine("status:         " + exchange.status + ", completed " + Date(exchange.completionDate));
    // Replies with null arguments after the cancel; the handler prints whatever error comes back.
    exchange.Reply("Too late", null, null, Print("Reply after cancel"));
  }
}
