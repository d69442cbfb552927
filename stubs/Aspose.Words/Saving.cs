// A stand-in for Aspose.Words.Saving (Aspose.Words is a paid library, not to be used), with only the members this project calls.
using System.IO;

namespace Aspose.Words.Saving
{
    public class SaveOutputParameters
    {
        internal SaveOutputParameters()
        {
        }
    }

    public abstract class SaveOptions
    {
    }

    /// <summary>
    /// Pictures are not converted, so no image is written and the callback is never called.
    /// </summary>
    public class HtmlSaveOptions : SaveOptions
    {
        public IImageSavingCallback ImageSavingCallback { get; set; }
    }

    public interface IImageSavingCallback
    {
        void ImageSaving(ImageSavingArgs args);
    }

    public class ImageSavingArgs
    {
        public ImageSavingArgs(string imageFileName)
        {
            ImageFileName = imageFileName;
        }

        public string ImageFileName { get; set; }

        public Stream ImageStream { get; set; }

        public bool KeepImageStreamOpen { get; set; }
    }
}
