namespace Q.MainExecute.Models;

/// <summary>
/// Fixed values shared with the note server.
/// </summary>
internal static class R
{
	/// <summary>
	/// Separates the tag names of a note in the tags string sent to the server.
	/// </summary>
	public const string TagSeparator = ",";
}
