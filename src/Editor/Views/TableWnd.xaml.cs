/*
 * A dialog window whose constructor only loads its markup-defined content.
 */
using System.Windows;

namespace Q.Editor.Views
{
    /// <summary>
    /// TableWnd.xaml 的交互逻辑
    /// </summary>
    public partial class TableWnd : Window
    {
        public TableWnd()
        {
            InitializeComponent();
        }
    }
}
