/*
 * Parses a binary index into CachedDocument records: ReadDocuments skips a header, reads an entry
 * count, then has a ReadContext read that many entries one after another. Each entry skips a fixed
 * prefix before ReadDocument reads its fields, so all reads must stay in this exact stream order.
 */
using System;
using System.Linq;
using System.IO;

internal static class DocumentIndexReader
{
	private sealed class ReadContext
	{
		public BinaryReader Reader;

		internal CachedDocument ReadEntry(int index)
		{
			// The leading Int64 and Boolean of each entry are read only to advance the stream to
			// the document fields.
			this.Reader.ReadInt64();
			this.Reader.ReadBoolean();
			return DocumentIndexReader.ReadDocument(this.Reader);
		}
	}

	public static CachedDocument[] ReadDocuments(BinaryReader reader)
	{
		ReadContext context = new ReadContext();
		context.Reader = reader;
		context.Reader.ReadUInt32();
		context.Reader.ReadInt64();
		uint count = context.Reader.ReadUInt32();
		// The count is cast to int, so a value above int.MaxValue turns negative and
		// Enumerable.Range throws; the index handed to ReadEntry is ignored because entries are
		// read purely in sequence.
		return Enumerable.Range(1, (int)count).Select(context.ReadEntry).ToArray();
	}

	private static CachedDocument ReadDocument(BinaryReader reader)
	{
		string directory = reader.ReadString();
		string fileName = reader.ReadString();
		// The stored Int64 is taken as a tick count, and the resulting DateTime has Kind
		// Unspecified.
		DateTime modified = new DateTime(reader.ReadInt64());
		int revision = reader.ReadInt32();
		string title = reader.ReadString();
		// Only the code string is trimmed; the other strings are kept exactly as stored.
		string code = reader.ReadString().Trim();
		return new CachedDocument(directory, fileName, modified, revision, title, code);
	}
}
