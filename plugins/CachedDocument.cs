/*
 * Immutable record of one document entry read from the binary index: folder, file name,
 * modification time, a revision number, a title and a code string, each set once by the
 * constructor and exposed read-only.
 */
using System;

internal class CachedDocument
{
	private readonly string directory;

	private readonly string fileName;

	private readonly DateTime modified;

	private readonly int revision;

	private readonly string title;

	private readonly string code;

	public string Directory => this.directory;

	public string FileName => this.fileName;

	public DateTime Modified => this.modified;

	public int Revision => this.revision;

	public string Title => this.title;

	public string Code => this.code;

	public CachedDocument(string directory, string fileName, DateTime modified, int revision, string title, string code)
	{
		this.directory = directory;
		this.fileName = fileName;
		this.modified = modified;
		this.revision = revision;
		this.title = title;
		this.code = code;
	}
}
