// Stand-in for GameDevWare.Serialization's MessagePack serializer and IndexedDictionary: not
// GameDevWare's code. Serialize hands the work on to the MessagePack package.
using System.Collections.Generic;
using System.IO;
using MessagePack;
using MessagePack.Resolvers;

namespace GameDevWare.Serialization
{
	public static class MsgPack
	{
		public static void Serialize(object value, Stream stream)
		{
			MessagePackSerializer.Serialize(value.GetType(), stream, value, ContractlessStandardResolver.Options);
		}
	}

	public class IndexedDictionary<TKey, TValue> : Dictionary<TKey, TValue>
	{
	}
}
