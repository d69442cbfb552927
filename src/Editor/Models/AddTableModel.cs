/*
 * Holds the options for a table to insert; new instances have a border thickness of 1, no header
 * row, and zero rows and columns.
 */
namespace Q.Editor.Models
{
    public class AddTableModel
    {
        public uint ColCount { get; set; }
        public uint RowCount { get; set; }
        public bool HadHeader { get; set; }
        public int BorderThinkness { get; set; }
        public string BorderColor { get; set; }
        public string Background { get; set; }
                

        public AddTableModel()
        {
            BorderThinkness = 1;
            HadHeader = false;
            // Eight hex digits, so CreateColor reads the first pair as alpha.
            Background = "FFFFFF00";
            BorderColor = "FFFF0000";
        }
    }
}
