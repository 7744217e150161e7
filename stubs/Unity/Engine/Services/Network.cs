// Stand-in for Unity's legacy networking (Network, NetworkView, NetworkViewID, NetworkPlayer, NetworkMessageInfo, BitStream, RPC, Ping) over TCP (not the real engine).
// The client side is the static Network, pumped once a frame by PlayerLoop (frames are paced to real time while a connection is open);
// NetworkServer is the host's side, used by the game-server stand-in. Frames: Int32 length, kind byte, body (BinaryWriter):
// Hello{password} Welcome{player, serverTime} Reject Rpc{viewID, name, time, tagged args} State{viewID, time, bytes} Ping{t} Pong{t, serverTime}.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public enum RPCMode { Server, Others, All }

	public enum NetworkStateSynchronization { Off = 0, ReliableDeltaCompressed = 1, Unreliable = 2 }

	public enum NetworkConnectionError { NoError = 0, ConnectionFailed = 15, InvalidPassword = 23 }

	public enum NetworkDisconnection { Disconnected = 19, LostConnection = 20 }

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class RPC : Attribute
	{
	}

	// Index 0 is the server, clients are numbered from 1 in the order they connect.
	public struct NetworkPlayer : IEquatable<NetworkPlayer>
	{
		internal int index;
		internal NetworkPlayer(int i) { index = i; }
		public bool Equals(NetworkPlayer other) => index == other.index;
		public override bool Equals(object o) => o is NetworkPlayer p && Equals(p);
		public override int GetHashCode() => index;
		public override string ToString() => "" + index;
		public static bool operator ==(NetworkPlayer a, NetworkPlayer b) => a.index == b.index;
		public static bool operator !=(NetworkPlayer a, NetworkPlayer b) => a.index != b.index;
	}

	// The owner is part of the id: owner * Stride + number; scene views (Scene(n)) and the server's belong to player 0.
	public struct NetworkViewID : IEquatable<NetworkViewID>
	{
		internal const int Stride = 100000;
		internal int id;
		public static NetworkViewID unassigned => default;
		public static NetworkViewID Scene(int n) => new NetworkViewID { id = n };
		public NetworkPlayer owner => new NetworkPlayer(id / Stride);
		public bool Equals(NetworkViewID other) => id == other.id;
		public override bool Equals(object o) => o is NetworkViewID v && Equals(v);
		public override int GetHashCode() => id;
		public override string ToString() => "ViewID " + id;
		public static bool operator ==(NetworkViewID a, NetworkViewID b) => a.id == b.id;
		public static bool operator !=(NetworkViewID a, NetworkViewID b) => a.id != b.id;
	}

	public struct NetworkMessageInfo
	{
		public NetworkPlayer sender { get; internal set; }
		public double timestamp { get; internal set; }
	}

	// Values written in order into bytes and read back in the same order.
	public class BitStream
	{
		readonly MemoryStream data;
		readonly BinaryWriter writer;
		readonly BinaryReader reader;
		bool writing;

		public BitStream(bool writing = false) : this(new MemoryStream()) { this.writing = writing; }
		public BitStream(byte[] bytes) : this(new MemoryStream(bytes)) { }

		BitStream(MemoryStream m)
		{
			data = m;
			writer = new BinaryWriter(m);
			reader = new BinaryReader(m);
		}

		public bool isWriting { get => writing; internal set { writing = value; data.Position = 0; } }
		public bool isReading => !writing;
		public byte[] ToArray() => data.ToArray();

		public void Serialize(ref bool v) { if (writing) writer.Write(v); else v = reader.ReadBoolean(); }
		public void Serialize(ref char v) { if (writing) writer.Write((ushort)v); else v = (char)reader.ReadUInt16(); }
		public void Serialize(ref short v) { if (writing) writer.Write(v); else v = reader.ReadInt16(); }
		public void Serialize(ref int v) { if (writing) writer.Write(v); else v = reader.ReadInt32(); }
		public void Serialize(ref float v) { if (writing) writer.Write(v); else v = reader.ReadSingle(); }
		public void Serialize(ref Vector3 v) { Serialize(ref v.x); Serialize(ref v.y); Serialize(ref v.z); }
		public void Serialize(ref Quaternion v) { Serialize(ref v.x); Serialize(ref v.y); Serialize(ref v.z); Serialize(ref v.w); }
		public void Serialize(ref NetworkViewID v) { Serialize(ref v.id); }
	}

	public class NetworkView : Behaviour
	{
		public NetworkViewID viewID { get; set; }
		public NetworkPlayer owner => viewID.owner;
		public Component observed { get; set; }
		public NetworkStateSynchronization stateSynchronization { get; set; } = NetworkStateSynchronization.ReliableDeltaCompressed;

		/// <summary>
		/// The mode is ignored, so every call goes only to the server and never runs locally, while
		/// Unity's All and Others also reach the other players and All runs it on the caller at
		/// once.
		/// </summary>
		public void RPC(string name, RPCMode mode, params object[] args) => Network.Send(viewID, name, args);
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

		/// <summary>
		/// Does nothing here, while Unity's DestroyPing destroys the ping.
		/// </summary>
		public void DestroyPing()
		{
		}
	}

	// The frame format and tagged RPC arguments shared by both sides.
	internal static class Wire
	{
		public const byte Hello = 0, Welcome = 1, Reject = 2, Rpc = 3, State = 4, Ping = 5, Pong = 6;

		public static void Send(TcpClient c, byte kind, Action<BinaryWriter> body)
		{
			MemoryStream m = new MemoryStream();
			BinaryWriter w = new BinaryWriter(m);
			w.Write(0);
			w.Write(kind);
			body(w);
			byte[] b = m.ToArray();
			BitConverter.TryWriteBytes(b.AsSpan(0, 4), b.Length - 4);
			try
			{
				lock (c)
					c.GetStream().Write(b);
			}
			catch (Exception)
			{
				c.Close();
			}
		}

		// Reads frames until the connection ends (then throws).
		public static void Read(TcpClient c, Action<byte, BinaryReader> handle)
		{
			BinaryReader r = new BinaryReader(c.GetStream());
			while (true)
			{
				int n = r.ReadInt32();
				byte[] b = r.ReadBytes(n);
				if (b.Length < n)
					throw new EndOfStreamException();
				BinaryReader f = new BinaryReader(new MemoryStream(b));
				handle(f.ReadByte(), f);
			}
		}

		public static void WriteRpc(BinaryWriter w, int view, string name, double time, object[] args)
		{
			w.Write(view);
			w.Write(name);
			w.Write(time);
			w.Write(args.Length);
			foreach (object v in args)
				switch (v)
				{
					case bool b: w.Write('b'); w.Write(b); break;
					case int i: w.Write('i'); w.Write(i); break;
					case float f: w.Write('f'); w.Write(f); break;
					case double d: w.Write('d'); w.Write(d); break;
					case short h: w.Write('h'); w.Write(h); break;
					case char c: w.Write('c'); w.Write((ushort)c); break;
					case string s: w.Write('s'); w.Write(s); break;
					case byte[] y: w.Write('y'); w.Write(y.Length); w.Write(y); break;
					case Vector3 p: w.Write('v'); w.Write(p.x); w.Write(p.y); w.Write(p.z); break;
					case Quaternion q: w.Write('q'); w.Write(q.x); w.Write(q.y); w.Write(q.z); w.Write(q.w); break;
					case NetworkViewID n: w.Write('n'); w.Write(n.id); break;
					case NetworkPlayer p: w.Write('p'); w.Write(p.index); break;
					case null: w.Write('z'); break;
					default: throw new ArgumentException("RPC argument of type " + v?.GetType() + " is not supported");
				}
		}

		public static object[] ReadArgs(BinaryReader r)
		{
			object[] args = new object[r.ReadInt32()];
			for (int i = 0; i < args.Length; i++)
				switch (r.ReadChar())
				{
					case 'b': args[i] = r.ReadBoolean(); break;
					case 'i': args[i] = r.ReadInt32(); break;
					case 'f': args[i] = r.ReadSingle(); break;
					case 'd': args[i] = r.ReadDouble(); break;
					case 'h': args[i] = r.ReadInt16(); break;
					case 'c': args[i] = (char)r.ReadUInt16(); break;
					case 's': args[i] = r.ReadString(); break;
					case 'y': args[i] = r.ReadBytes(r.ReadInt32()); break;
					case 'v': args[i] = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle()); break;
					case 'q': args[i] = new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle()); break;
					case 'n': args[i] = new NetworkViewID { id = r.ReadInt32() }; break;
					case 'p': args[i] = new NetworkPlayer(r.ReadInt32()); break;
					case 'z': args[i] = null; break;
				}
			return args;
		}
	}

	public static class Network
	{
		static readonly Stopwatch clock = Stopwatch.StartNew();
		static readonly ConcurrentQueue<(TcpClient from, Action act)> inbox = new ConcurrentQueue<(TcpClient, Action)>();
		static readonly List<(double until, int view, string name, object[] args, NetworkMessageInfo info)> early = new List<(double, int, string, object[], NetworkMessageInfo)>();
		static readonly Dictionary<(Type, string), MethodInfo[]> rpcs = new Dictionary<(Type, string), MethodInfo[]>();
		static TcpClient tcp;
		static double offset, nextSend, nextPing, wall = -1, lastReal, ping = -1;
		static int lastViewID, me;

		public static bool isServer { get; internal set; }
		public static bool isClient { get; internal set; }
		public static NetworkPlayer player => new NetworkPlayer(me);
		public static NetworkPlayer[] connections { get; internal set; } = new NetworkPlayer[0];
		// The server's clock (synchronised when connected).
		public static double time => clock.Elapsed.TotalSeconds + offset;
		public static float sendRate { get; set; } = 15f;

		// Connects in the background; OnConnectedToServer, OnFailedToConnect(error) or later OnDisconnectedFromServer follow as messages to all scripts.
		public static NetworkConnectionError Connect(string ip, int port, string password)
		{
			Close();
			TcpClient c = tcp = new TcpClient { NoDelay = true };
			new Thread(() =>
			{
				try
				{
					if (!c.ConnectAsync(ip, port).Wait(5000))
						throw new TimeoutException();
					Wire.Send(c, Wire.Hello, w => w.Write(password ?? ""));
					Wire.Read(c, (kind, r) => Receive(c, kind, r));
				}
				catch (Exception)
				{
				}
				inbox.Enqueue((c, () => Lost(c)));
			}) { IsBackground = true }.Start();
			// Always NoError here, even when a connection already exists; failures come only later
			// as OnFailedToConnect, while Unity's Connect can return an error code at once.
			return NetworkConnectionError.NoError;
		}

		public static void Disconnect()
		{
			bool was = isClient;
			Close();
			if (was)
				inbox.Enqueue((null, () => PlayerLoop.SendToAll("OnDisconnectedFromServer", NetworkDisconnection.Disconnected)));
		}

		static void Close()
		{
			tcp?.Close();
			tcp = null;
			isClient = false;
			connections = new NetworkPlayer[0];
			early.Clear();
		}

		static void Lost(TcpClient c)
		{
			bool was = isClient;
			Close();
			if (was)
				PlayerLoop.SendToAll("OnDisconnectedFromServer", NetworkDisconnection.LostConnection);
			else
				PlayerLoop.SendToAll("OnFailedToConnect", NetworkConnectionError.ConnectionFailed);
		}

		// Reader thread: parses a frame and queues its effect for the main thread.
		static void Receive(TcpClient c, byte kind, BinaryReader r)
		{
			switch (kind)
			{
				case Wire.Welcome:
					int p = r.ReadInt32();
					double t = r.ReadDouble();
					inbox.Enqueue((c, () =>
					{
						me = p;
						offset = t - clock.Elapsed.TotalSeconds;
						isClient = true;
						connections = new[] { new NetworkPlayer(0) };
						PlayerLoop.SendToAll("OnConnectedToServer", null);
					}));
					break;
				case Wire.Reject:
					inbox.Enqueue((c, () =>
					{
						Close();
						PlayerLoop.SendToAll("OnFailedToConnect", NetworkConnectionError.InvalidPassword);
					}));
					break;
				case Wire.Rpc:
					int view = r.ReadInt32();
					string name = r.ReadString();
					NetworkMessageInfo info = new NetworkMessageInfo { timestamp = r.ReadDouble() };
					object[] args = Wire.ReadArgs(r);
					inbox.Enqueue((c, () =>
					{
						if (!Deliver(view, name, args, info))
							early.Add((clock.Elapsed.TotalSeconds + 3, view, name, args, info));
					}));
					break;
				case Wire.State:
					int sv = r.ReadInt32();
					NetworkMessageInfo si = new NetworkMessageInfo { timestamp = r.ReadDouble() };
					byte[] bytes = r.ReadBytes(r.ReadInt32());
					inbox.Enqueue((c, () => Observe(sv, new BitStream(bytes), si)));
					break;
				case Wire.Pong:
					double sent = r.ReadDouble(), server = r.ReadDouble();
					inbox.Enqueue((c, () =>
					{
						double rtt = clock.Elapsed.TotalSeconds - sent;
						ping = ping < 0 ? rtt : ping * 0.8 + rtt * 0.2;
						offset = server + rtt / 2 - clock.Elapsed.TotalSeconds;
					}));
					break;
			}
		}

		internal static void Send(NetworkViewID view, string name, object[] args)
		{
			if (!isClient)
			{
				Debug.LogError("RPC " + name + " not sent: not connected");
				return;
			}
			Wire.Send(tcp, Wire.Rpc, w => Wire.WriteRpc(w, view.id, name, time, args));
		}

		// Runs the [RPC] methods of that name on the scripts of the view; false when no such view exists yet.
		static bool Deliver(int view, string name, object[] args, NetworkMessageInfo info)
		{
			NetworkView nv = Find(view);
			if (nv == null)
				return false;
			info.sender = new NetworkPlayer(0);
			bool any = false;
			foreach (Component c in nv.gameObject.components.ToArray())
				if (c is MonoBehaviour mb && !mb.destroyed)
					foreach (MethodInfo m in RpcMethods(mb.GetType(), name))
					{
						any = true;
						ParameterInfo[] ps = m.GetParameters();
						object[] values = new object[ps.Length];
						for (int i = 0, k = 0; i < ps.Length; i++)
							values[i] = ps[i].ParameterType == typeof(NetworkMessageInfo) ? info : k < args.Length ? args[k++] : null;
						try
						{
							m.Invoke(mb, values);
						}
						catch (Exception x)
						{
							Console.Error.WriteLine("Exception in RPC " + name + ": " + (x.InnerException ?? x));
						}
					}
			if (!any)
				Debug.LogError("RPC call failed because the function '" + name + "' does not exist on " + nv.name);
			return true;
		}

		static MethodInfo[] RpcMethods(Type type, string name)
		{
			if (rpcs.TryGetValue((type, name), out MethodInfo[] found))
				return found;
			List<MethodInfo> list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					if (m.Name == name && m.GetCustomAttribute<RPC>() != null && !list.Exists(x => x.GetBaseDefinition() == m.GetBaseDefinition()))
						list.Add(m);
			return rpcs[(type, name)] = list.ToArray();
		}

		static NetworkView Find(int view)
		{
			foreach (NetworkView nv in (NetworkView[])PlayerLoop.FindAll(typeof(NetworkView), false))
				if (nv.viewID.id == view && view != 0)
					return nv;
			return null;
		}

		static void Observe(int view, BitStream stream, NetworkMessageInfo info)
		{
			info.sender = new NetworkPlayer(0);
			NetworkView nv = Find(view);
			if (nv != null && nv.observed is MonoBehaviour mb && !mb.destroyed)
				Serialize(mb, stream, info);
		}

		static void Serialize(MonoBehaviour mb, BitStream stream, NetworkMessageInfo info)
		{
			MethodInfo m = null;
			for (Type t = mb.GetType(); m == null && t != null; t = t.BaseType)
				m = t.GetMethod("OnSerializeNetworkView", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			try
			{
				m?.Invoke(mb, new object[] { stream, info });
			}
			catch (Exception x)
			{
				Console.Error.WriteLine("Exception in OnSerializeNetworkView of " + mb.name + ": " + (x.InnerException ?? x));
			}
		}

		// Once a frame: handles what arrived, paces the frame to real time while connected, sends own views' state sendRate times a second.
		internal static void Pump()
		{
			while (inbox.TryDequeue(out var item))
				if (item.from == null || item.from == tcp)
					item.act();
			double now = clock.Elapsed.TotalSeconds;
			for (int i = 0; i < early.Count; i++)
				if (Deliver(early[i].view, early[i].name, early[i].args, early[i].info) || early[i].until < now)
					early.RemoveAt(i--);
			if (tcp == null)
			{
				wall = -1;
				return;
			}
			double step = Time.real - lastReal;
			lastReal = Time.real;
			if (wall < 0 || now - wall > 0.25 || step > 0.25)
				wall = now;
			else if ((wall += step) > now)
				Thread.Sleep((int)((wall - now) * 1000));
			if (!isClient)
				return;
			if (now >= nextPing)
			{
				nextPing = now + 1;
				Wire.Send(tcp, Wire.Ping, w => w.Write(clock.Elapsed.TotalSeconds));
			}
			if (time < nextSend)
				return;
			nextSend = time + 1 / sendRate;
			// Every mode but Off sends the full state each tick, while Unity's
			// ReliableDeltaCompressed sends only when the state has changed; an observed Transform
			// or other non-script component sends nothing here, while Unity synchronises it
			// automatically.
			foreach (NetworkView nv in (NetworkView[])PlayerLoop.FindAll(typeof(NetworkView), false))
				if (nv.enabled && nv.viewID.id != 0 && nv.owner.index == me && nv.stateSynchronization != NetworkStateSynchronization.Off && nv.observed is MonoBehaviour mb && !mb.destroyed)
				{
					BitStream s = new BitStream(true);
					Serialize(mb, s, new NetworkMessageInfo { sender = player, timestamp = time });
					byte[] b = s.ToArray();
					if (b.Length > 0)
						Wire.Send(tcp, Wire.State, w =>
						{
							w.Write(nv.viewID.id);
							w.Write(time);
							w.Write(b.Length);
							w.Write(b);
						});
				}
		}

		/// <summary>
		/// The player argument is ignored: this is always the smoothed round trip to the server,
		/// while Unity reports the ping of the given player.
		/// </summary>
		public static int GetAveragePing(NetworkPlayer player) => ping < 0 ? -1 : (int)Math.Round(ping * 1000);

		public static NetworkViewID AllocateViewID() => new NetworkViewID { id = me * NetworkViewID.Stride + ++lastViewID };
	}

	// The host's side (stand-in API for the game-server stand-in): accepts clients that give the password, numbers them 1, 2, ...
	// and queues what they send for Poll on the caller's thread: "OnPlayerConnected", "OnPlayerDisconnected", RPC names, and
	// "OnSerializeNetworkView" with Stream for state.
	public sealed class NetworkServer
	{
		public sealed class Message
		{
			public NetworkPlayer Sender;
			public string Name;
			public NetworkViewID View;
			public object[] Args;
			public BitStream Stream;
			public double Time;
		}

		readonly TcpListener listener;
		readonly string password;
		readonly Stopwatch clock = Stopwatch.StartNew();
		readonly ConcurrentQueue<Message> inbox = new ConcurrentQueue<Message>();
		readonly Dictionary<int, TcpClient> peers = new Dictionary<int, TcpClient>();
		int lastPlayer, lastView = 1000;

		public NetworkServer(int port, string password)
		{
			this.password = password ?? "";
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			new Thread(() =>
			{
				try
				{
					while (true)
					{
						TcpClient c = listener.AcceptTcpClient();
						c.NoDelay = true;
						new Thread(() => Serve(c)) { IsBackground = true }.Start();
					}
				}
				catch (Exception)
				{
				}
			}) { IsBackground = true }.Start();
		}

		public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;
		public double time => clock.Elapsed.TotalSeconds;

		void Serve(TcpClient c)
		{
			int p = 0;
			try
			{
				Wire.Read(c, (kind, r) =>
				{
					if (p == 0 && kind == Wire.Hello)
					{
						if (r.ReadString() != password)
						{
							Wire.Send(c, Wire.Reject, w => { });
							throw new IOException("wrong password");
						}
						p = Interlocked.Increment(ref lastPlayer);
						lock (peers)
							peers[p] = c;
						Wire.Send(c, Wire.Welcome, w => { w.Write(p); w.Write(time); });
						inbox.Enqueue(new Message { Sender = new NetworkPlayer(p), Name = "OnPlayerConnected", Time = time });
					}
					else if (p == 0)
						throw new IOException("no hello");
					else if (kind == Wire.Ping)
					{
						double t = r.ReadDouble();
						Wire.Send(c, Wire.Pong, w => { w.Write(t); w.Write(time); });
					}
					else if (kind == Wire.Rpc)
					{
						Message m = new Message { Sender = new NetworkPlayer(p), View = new NetworkViewID { id = r.ReadInt32() }, Name = r.ReadString(), Time = r.ReadDouble() };
						m.Args = Wire.ReadArgs(r);
						inbox.Enqueue(m);
					}
					else if (kind == Wire.State)
					{
						Message m = new Message { Sender = new NetworkPlayer(p), Name = "OnSerializeNetworkView", View = new NetworkViewID { id = r.ReadInt32() }, Time = r.ReadDouble() };
						m.Stream = new BitStream(r.ReadBytes(r.ReadInt32()));
						inbox.Enqueue(m);
					}
				});
			}
			catch (Exception)
			{
			}
			c.Close();
			if (p == 0)
				return;
			lock (peers)
				peers.Remove(p);
			inbox.Enqueue(new Message { Sender = new NetworkPlayer(p), Name = "OnPlayerDisconnected", Time = time });
		}

		public bool Poll(out Message m) => inbox.TryDequeue(out m);

		public NetworkViewID AllocateViewID() => new NetworkViewID { id = Interlocked.Increment(ref lastView) };

		TcpClient Peer(NetworkPlayer to)
		{
			lock (peers)
				return peers.TryGetValue(to.index, out TcpClient c) ? c : null;
		}

		public void RPC(NetworkPlayer to, NetworkViewID view, string name, params object[] args)
		{
			TcpClient c = Peer(to);
			if (c != null)
				Wire.Send(c, Wire.Rpc, w => Wire.WriteRpc(w, view.id, name, time, args));
		}

		// Sends the bytes of a stream written with new BitStream(true) as the view's state.
		public void SendState(NetworkPlayer to, NetworkViewID view, BitStream stream)
		{
			TcpClient c = Peer(to);
			byte[] b = stream.ToArray();
			if (c != null)
				Wire.Send(c, Wire.State, w => { w.Write(view.id); w.Write(time); w.Write(b.Length); w.Write(b); });
		}

		public void CloseConnection(NetworkPlayer p) => Peer(p)?.Close();

		public void Stop()
		{
			listener.Stop();
			lock (peers)
				foreach (TcpClient c in peers.Values)
					c.Close();
		}
	}
}
