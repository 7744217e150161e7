using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

// TCP link to the main server. Connecting and reading run on a background thread so a frame
// never waits; messages sent before the socket is up are kept and go out once it is. Each
// direction is an EncryptStream with its own seed, carrying frames of an Int32 length and a
// MessageRoot.
public class MainServerConnection
{
	private TcpClient client = new TcpClient();
	private Stream output;
	private MemoryStream unsent = new MemoryStream();
	private Queue<MessageRoot> received = new Queue<MessageRoot>();
	private volatile bool closed;
	private float lastActivityTime = Time.realtimeSinceStartup;

	public MainServerConnection(int sendSeed, int receiveSeed)
	{
		Thread thread = new Thread(() => Run(sendSeed, receiveSeed));
		thread.IsBackground = true;
		thread.Start();
	}

	void Run(int sendSeed, int receiveSeed)
	{
		try
		{
			if(!client.ConnectAsync(TwoPlayerFunGlobal.MainServerAddress, TwoPlayerFunGlobal.MainServerPort).Wait(TimeSpan.FromSeconds(OnlineSetupControl.WaitingForConnectionTimeout)))
				throw new TimeoutException();
			lock(unsent)
			{
				output = new EncryptStream(sendSeed, client.GetStream());
				Flush();
			}
			BinaryReader input = new BinaryReader(new EncryptStream(receiveSeed, client.GetStream()));
			while(!closed)
			{
				MessageRoot message = MessageRoot.Read(new BinaryReader(new MemoryStream(input.ReadBytes(input.ReadInt32()))));
				lock(received)
					received.Enqueue(message);
			}
		}
		catch(Exception)
		{
		}
		CloseConnection();
	}

	// Callers hold the lock on unsent.
	void Flush()
	{
		if(output == null)
			return;
		output.Write(unsent.GetBuffer(), 0, (int)unsent.Length);
		unsent.SetLength(0);
	}

	// True from creation until the connection fails or is closed, so also while connecting.
	public bool IsConnected()
	{
		return !closed;
	}

	public void CloseConnection()
	{
		closed = true;
		client.Close();
	}

	public void SendMessage(MessageRoot message)
	{
		lastActivityTime = Time.realtimeSinceStartup;
		MemoryStream body = new MemoryStream();
		message.Write(new BinaryWriter(body));
		lock(unsent)
		{
			new BinaryWriter(unsent).Write((int)body.Length);
			body.WriteTo(unsent);
			try
			{
				Flush();
			}
			catch(Exception)
			{
				CloseConnection();
			}
		}
	}

	public bool HasMessage()
	{
		lock(received)
			return received.Count > 0;
	}

	public MessageRoot GetNextMessage()
	{
		lastActivityTime = Time.realtimeSinceStartup;
		lock(received)
			return received.Dequeue();
	}

	// Seconds since the last message went out or was taken in.
	public float GetConnectionIdleTime()
	{
		return Time.realtimeSinceStartup - lastActivityTime;
	}
}
