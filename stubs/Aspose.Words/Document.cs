// A stand-in for Aspose.Words' Document (Aspose.Words is a paid library, not to be used), with only the members this project calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words
{
    /// <summary>
    /// Opened from a file name, reads a .docx through DocumentFormat.OpenXml and keeps its body's
    /// paragraphs; Save to a stream writes them as HTML, one &lt;p&gt; per paragraph with its text
    /// HTML-encoded, in UTF-8. Pictures, table layout and character formatting are not converted,
    /// and the ImageSavingCallback is never called.
    /// Opened from a stream, keeps the bytes it was given, and Save to a file writes them out
    /// unchanged: HTML to PDF is a renderer's work.
    /// </summary>
    public class Document
    {
        private readonly byte[] content;

        private readonly List<string> paragraphs = new List<string>();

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
            using (var word = WordprocessingDocument.Open(fileName, false))
            {
                paragraphs.AddRange(word.MainDocumentPart.Document.Body.Descendants<Paragraph>().Select(p => p.InnerText));
            }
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
            var html = new StringBuilder();
            foreach (var paragraph in paragraphs)
            {
                html.Append("<p>").Append(WebUtility.HtmlEncode(paragraph)).Append("</p>");
            }
            var bytes = Encoding.UTF8.GetBytes(html.ToString());
            stream.Write(bytes, 0, bytes.Length);
            return new Saving.SaveOutputParameters();
        }
    }
}
