/*
 * Serves text by numeric id from a table loaded once from an embedded resource. The Lookup
 * singleton reads consecutive strings from the resource stream and keys each by a value computed
 * from the position where that string starts, and Text forwards an id to that dictionary.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;

internal sealed class StringTable
{
	private delegate string StringDecoder(int key);

	private sealed class Lookup
	{
		private static readonly StringDecoder decoder;

		public static readonly Lookup instance;

		private Dictionary<int, string> strings;

		static Lookup()
		{
			// The decoder is assigned before the instance is created because the Lookup
			// constructor calls it to get the resource name.
			decoder = new StringDecoder(DecodeChars);
			instance = new Lookup();
		}

		private Lookup()
		{
			Stream stream = aa.fx(Assembly.GetExecutingAssembly().GetManifestResourceStream(decoder(0)));
			long length = stream.Length;
			BinaryReader reader = new BinaryReader(stream);
			strings = new Dictionary<int, string>();
			while (stream.Position < length)
			{
				// The key is computed from the position before ReadString advances the stream, so
				// each id names the offset where its string begins; distinct offsets give distinct
				// keys.
				strings.Add(((int)stream.Position + 41) ^ 37003, reader.ReadString());
			}
		}

		public string Find(int id)
		{
			// An id missing from the table throws KeyNotFoundException.
			return strings[id];
		}
	}

	public static string Text(int id)
	{
		return Lookup.instance.Find(id);
	}

	public static string DecodeChars(int key)
	{
		char[] array = "".ToCharArray();
		int index = array.Length;
		while (--index >= 0)
		{
			array[index] = (char)(array[index] ^ 114 ^ key);
		}
		return new string(array);
	}
}
