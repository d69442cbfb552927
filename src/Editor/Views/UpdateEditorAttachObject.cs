/*
 * Describes one editor attachment: an image flag, local path, type, title, size and id. ToString
 * serialises all six properties into a JSON object with Json.NET.
 */
using Newtonsoft.Json;
using System;

namespace Q.Editor.Views
{
    public class UpdateEditorAttachObject
    {
        public bool IsImage { get; set; }
        public string LocalFilePath { get; set; }
        public string Type { get; set; }
        public string Title { get; set; }
        public string Size { get; set; }
        public string Id { get; set; }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
