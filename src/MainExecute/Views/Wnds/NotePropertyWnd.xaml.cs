/*
 * Window with no logic of its own; the constructor only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace Q.MainExecute.Views.Wnds
{
    /// <summary>
    /// NotePropertyWnd.xaml 的交互逻辑
    /// </summary>
    public partial class NotePropertyWnd : Window
    {
        public NotePropertyWnd()
        {
            InitializeComponent();
        }
    }
}
