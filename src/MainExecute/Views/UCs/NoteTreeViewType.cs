/*
 * Internal enum with three values, Tag, Folder and Del, numbered 0 to 2.
 */
using System.Windows;
using System.Windows.Controls;

namespace Q.MainExecute.Views.UCs
{
    enum NoteTreeViewType
    {
        Tag,
        Folder,
        Del
    }
}
