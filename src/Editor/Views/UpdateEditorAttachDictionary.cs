/*
 * Holds attachment records keyed by string, and ToString serialises the whole map with Json.NET
 * into one JSON object whose property names are the keys.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Q.Editor.Views
{
    public class UpdateEditorAttachDictionary
    {
        public Dictionary<string, UpdateEditorAttachObject> Dictionary { get; set; }


        public UpdateEditorAttachDictionary()
        {
            Dictionary = new Dictionary<string, UpdateEditorAttachObject>();
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(Dictionary);
        }
    }
}
