/*
 * Carries the address and display text for a link to insert.
 */
namespace Q.Editor.Models
{
    public class AddLinkModel
    {
        public string LinkUrl { get; set; }
        public string LinkText { get; set; }
    }
}
