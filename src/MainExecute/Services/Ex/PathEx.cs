namespace Q.MainExecute.Services.Ex
{
	internal static class PathEx
	{
		/// <summary>
		/// The prefix of an attachment's LocalFilePath, which is a file URL.
		/// </summary>
		public const string AttachmentRootFull = "file://";
	}
}
