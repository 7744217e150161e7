// Stand-in for Unity's legacy networking (Network, Ping, NetworkView, NetworkViewID, NetworkPlayer, NetworkMessageInfo, BitStream, RPC) - compile level only, no connection is made yet (not the real engine).
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
	public enum RPCMode { Server }

	public enum NetworkStateSynchronization { ReliableDeltaCompressed = 1, Unreliable = 2 }

	public enum NetworkConnectionError { NoError = 0 }

	public enum NetworkDisconnection { }

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class RPC : Attribute
	{
	}

	public struct NetworkPlayer : IEquatable<NetworkPlayer>
	{
		internal int index;
		public bool Equals(NetworkPlayer other) => index == other.index;
		public override bool Equals(object o) => o is NetworkPlayer p && Equals(p);
		public override int GetHashCode() => index;
		public static bool operator ==(NetworkPlayer a, NetworkPlayer b) => a.index == b.index;
		public static bool operator !=(NetworkPlayer a, NetworkPlayer b) => a.index != b.index;
	}

	public struct NetworkViewID : IEquatable<NetworkViewID>
	{
		internal int id;
		public static NetworkViewID unassigned => default;
		public bool Equals(NetworkViewID other) => id == other.id;
		public override bool Equals(object o) => o is NetworkViewID v && Equals(v);
		public override int GetHashCode() => id;
		public static bool operator ==(NetworkViewID a, NetworkViewID b) => a.id == b.id;
		public static bool operator !=(NetworkViewID a, NetworkViewID b) => a.id != b.id;
	}

	public struct NetworkMessageInfo
	{
		public NetworkPlayer sender { get; internal set; }
		public double timestamp { get; internal set; }
	}

	// Values written in order and read back in the same order.
	public class BitStream
	{
		readonly List<object> values = new List<object>();
		int next;

		public bool isWriting { get; internal set; }
		public bool isReading => !isWriting;

		void Serialize<T>(ref T value)
		{
			if (isWriting)
				values.Add(value);
			else
				value = (T)values[next++];
		}

		public void Serialize(ref bool value) => Serialize<bool>(ref value);
		public void Serialize(ref char value) => Serialize<char>(ref value);
		public void Serialize(ref short value) => Serialize<short>(ref value);
		public void Serialize(ref int value) => Serialize<int>(ref value);
		public void Serialize(ref float value) => Serialize<float>(ref value);
		public void Serialize(ref Vector3 value) => Serialize<Vector3>(ref value);
		public void Serialize(ref Quaternion value) => Serialize<Quaternion>(ref value);
	}

	public class NetworkView : Behaviour
	{
		public NetworkViewID viewID { get; set; }
		public NetworkPlayer owner { get; internal set; }
		public Component observed { get; set; }
		public NetworkStateSynchronization stateSynchronization { get; set; } = NetworkStateSynchronization.ReliableDeltaCompressed;

		public void RPC(string name, RPCMode mode, params object[] args)
		{
		}
	}

	// An ICMP echo sent at once; isDone only turns true when a reply comes back.
	public sealed class Ping
	{
		public bool isDone { get; private set; }
		public int time { get; private set; } = -1;

		public Ping(string address)
		{
			new System.Net.NetworkInformation.Ping().SendPingAsync(address, 5000).ContinueWith(t =>
			{
				if (t.IsCompletedSuccessfully && t.Result.Status == System.Net.NetworkInformation.IPStatus.Success)
				{
					time = (int)t.Result.RoundtripTime;
					isDone = true;
				}
			});
		}

		public void DestroyPing()
		{
		}
	}

	public static class Network
	{
		static readonly Stopwatch clock = Stopwatch.StartNew();
		static int lastViewID;

		public static bool isServer { get; internal set; }
		public static bool isClient { get; internal set; }
		public static NetworkPlayer[] connections { get; internal set; } = new NetworkPlayer[0];
		public static double time => clock.Elapsed.TotalSeconds;
		public static float sendRate { get; set; } = 15f;

		public static NetworkConnectionError Connect(string ip, int port, string password) => NetworkConnectionError.NoError;

		public static void Disconnect()
		{
			isClient = isServer = false;
			connections = new NetworkPlayer[0];
		}

		public static int GetAveragePing(NetworkPlayer player) => -1;

		public static NetworkViewID AllocateViewID() => new NetworkViewID { id = ++lastViewID };
	}
}
