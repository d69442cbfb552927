/*
 * Window whose constructor only loads its XAML layout; it holds no state and exposes Print and
 * PrintPreview, each taking text.
 */
using System.Windows;
using System.Windows.Controls;

namespace Q.MainExecute.Views.Wnds
{
    /// <summary>
    /// CreatePrintLoading.xaml 的交互逻辑
    /// </summary>
    public partial class CreatePrintLoading : Window
    {
        public CreatePrintLoading()
        {
            InitializeComponent();
        }

        public void Print(string conntent)
        {
        }

        public void PrintPreview(string content)
        {
        }
    }
}
