// A stand-in for Aspose.Words' Document (Aspose.Words is a paid library, not to be used), with only the members this project calls.
using System;
using System.IO;

namespace Aspose.Words
{
    /// <summary>
    /// Keeps the bytes it was given, and Save writes them out unchanged: no format is read or
    /// converted.
    /// </summary>
    public class Document
    {
        private readonly byte[] content;

        public Document(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                content = copy.ToArray();
            }
        }

        public Document(string fileName)
        {
            content = File.ReadAllBytes(fileName);
        }

        public Saving.SaveOutputParameters Save(string fileName)
        {
            File.WriteAllBytes(fileName, content);
            return new Saving.SaveOutputParameters();
        }

        public Saving.SaveOutputParameters Save(Stream stream, Saving.SaveOptions saveOptions)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }
            stream.Write(content, 0, content.Length);
            return new Saving.SaveOutputParameters();
        }
    }
}
