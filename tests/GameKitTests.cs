/*
 * Checks the managed GameKit wrappers by planting native values through Host calls keyed by each
 * object's Uuid and reading them back through the getters. NewExchange builds an active exchange
 * with a message, a sender, one recipient, an id and three times, which the first test extends
 * with data and a reply. The second test calls Reply before and after Cancel and checks what
 * reaches the completion handler.
 */
using System;
using GameKitNative;
using TELREVIK.iOS.Native.Foundation;
using TELREVIK.iOS.Native.GameKit;
using TELREVIK.iOS.Native.Internals;
using Xunit;

public class GameKitTests {
  /// <summary>
  /// Runs once, before any test in this class creates or reads a wrapper.
  /// </summary>
  static GameKitTests() { Host.Use(); }

  static GKTurnBasedExchange NewExchange(string sender, string recipient) {
    var exchange = new GKTurnBasedExchange();
    // The arguments come back as message, data and sender, as the first test's assertions read
    // them.
    Host.stub_set(exchange.Uuid, "hello", null, sender);
    // Sets the id, the status and the send, timeout and completion times as seconds after the Unix
    // epoch: 100, 200 and 0.
    Host.stub_set_exchange(exchange.Uuid, "x1", (int)GKTurnBasedExchangeStatus.Active, 100, 200, 0);
    // List 0 holds recipients; the first test uses list 1 for replies.
    Host.stub_add(exchange.Uuid, 0, recipient);
    return exchange;
  }

  [Fact]
  public void GameKitGettersReadTheNativeObjects() {
    string data = Host.New("NSData"), alice = Host.New("GKTurnBasedParticipant"), bob = Host.New("GKTurnBasedParticipant");
    var reply = new GKTurnBasedExchangeReply();
    Host.stub_set(reply.Uuid, "ok", data, bob);
    var exchange = NewExchange(alice, bob);
    Host.stub_set(exchange.Uuid, "hello", data, alice);
    Host.stub_add(exchange.Uuid, 1, reply.Uuid);
    Assert.Equal("x1", exchange.exchangeID);
    Assert.Equal("hello", exchange.message);
    // The getter must return the one cached wrapper for that native id, so identity is checked,
    // not equality.
    Assert.Same(_ObjectCache._Create(typeof(NSData), data), exchange.data);
    Assert.Equal(alice, exchange.sender.Uuid);
    Assert.Equal(bob, Assert.IsType<GKTurnBasedParticipant>(Assert.Single(exchange.recipients)).Uuid);
    Assert.Same(reply, Assert.Single(exchange.replies));
    Assert.Equal(GKTurnBasedExchangeStatus.Active, exchange.status);
    Assert.Equal(DateTime.UnixEpoch.AddSeconds(100), exchange.sendDate.ToUniversalTime());
    Assert.Equal(DateTime.UnixEpoch.AddSeconds(200), exchange.timeoutDate.ToUniversalTime());
    Assert.Equal(DateTime.UnixEpoch, exchange.completionDate.ToUniversalTime());
    Assert.Equal("ok", reply.message);
    Assert.Same(exchange.data, reply.data);
    Assert.Same(exchange.recipients[0], reply.recipient);
  }

  [Fact]
  public void GameKitReplyCompletesThroughItsHandler() {
    var exchange = NewExchange(Host.New("GKTurnBasedParticipant"), Host.New("GKTurnBasedParticipant"));
    int calls = 0;
    NSError error = null;
    // The handler has already run by the next line, so the completion happens inside Reply.
    exchange.Reply("thanks", new object[] { "x", 1 }, null, e => { calls++; error = e; });
    Assert.Equal(1, calls);
    Assert.Null(error);
    Assert.Equal("thanks", ((GKTurnBasedExchangeReply)Assert.Single(exchange.replies)).message);
    exchange.Cancel("bye", null, null);
    exchange.Reply("late", null, null, e => { calls++; error = e; });
    Assert.Equal(2, calls);
    Assert.Equal("The exchange is no longer active.", error.localizedDescription);
  }
}
