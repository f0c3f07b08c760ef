using System.IO;

internal static class aa
{
	public static Stream fx(Stream stream)
	{
		return stream;
	}
}
