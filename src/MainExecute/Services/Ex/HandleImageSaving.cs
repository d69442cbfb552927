/*
 * Sends each image met during a Word-to-HTML save to a new temporary file and hands that file's
 * path to FileCallBack.
 */
using System;
using System.IO;
using Aspose.Words.Saving;

namespace Q.MainExecute.Services.Ex
{
	/// <summary>
	/// Word转HTML时将图片存为临时文件，并告知其完整路径（之后作为附件上传）。
	/// </summary>
	internal class HandleImageSaving : IImageSavingCallback
	{
		public Action<string> FileCallBack { get; set; }

		public void ImageSaving(ImageSavingArgs args)
		{
			// The 32-hex-digit name keeps the source extension, so "image001.png" becomes
			// "<guid>.png" and images don't overwrite each other.
			var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + Path.GetExtension(args.ImageFileName));
			args.ImageStream = File.Create(path);
			args.KeepImageStreamOpen = false;
			FileCallBack?.Invoke(path);
		}
	}
}
