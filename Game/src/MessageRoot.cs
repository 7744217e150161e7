using System.Collections.Generic;
using System.IO;

// A message between client and main server: a name and a data tree whose nodes are string,
// List<object> or Dictionary<string, object> (or null).
public class MessageRoot
{
	public string MessageName;
	public object Data;

	public MessageRoot(string messageName)
	{
		MessageName = messageName;
	}

	public void Write(BinaryWriter writer)
	{
		writer.Write(MessageName);
		WriteData(writer, Data);
	}

	public static MessageRoot Read(BinaryReader reader)
	{
		MessageRoot message = new MessageRoot(reader.ReadString());
		message.Data = ReadData(reader);
		return message;
	}

	// Each node is a tag byte (0 null, 1 string, 2 list, 3 dictionary), then the string, or an
	// Int32 count followed by the items, or by key string and value pairs.
	static void WriteData(BinaryWriter writer, object data)
	{
		if(data is string)
		{
			writer.Write((byte)1);
			writer.Write((string)data);
		}
		else if(data is List<object>)
		{
			List<object> list = (List<object>)data;
			writer.Write((byte)2);
			writer.Write(list.Count);
			foreach(object o in list)
				WriteData(writer, o);
		}
		else if(data is Dictionary<string, object>)
		{
			Dictionary<string, object> dict = (Dictionary<string, object>)data;
			writer.Write((byte)3);
			writer.Write(dict.Count);
			foreach(KeyValuePair<string, object> pair in dict)
			{
				writer.Write(pair.Key);
				WriteData(writer, pair.Value);
			}
		}
		else
		{
			writer.Write((byte)0);
		}
	}

	static object ReadData(BinaryReader reader)
	{
		switch(reader.ReadByte())
		{
		case 1:
			return reader.ReadString();
		case 2:
			List<object> list = new List<object>();
			for(int i = reader.ReadInt32(); i > 0; i--)
				list.Add(ReadData(reader));
			return list;
		case 3:
			Dictionary<string, object> dict = new Dictionary<string, object>();
			for(int i = reader.ReadInt32(); i > 0; i--)
				dict.Add(reader.ReadString(), ReadData(reader));
			return dict;
		}
		return null;
	}
}
