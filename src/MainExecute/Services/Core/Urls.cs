namespace Q.MainExecute.Services.Core
{
	internal static class Urls
	{
		/// <summary>
		/// A folder: POST creates one, PUT renames one.
		/// </summary>
		public static string folder = "/notes/folder";
	}
}
