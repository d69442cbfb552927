/*
 * Empty TreeViewItem subclass, kept as its own type for loading nodes.
 */
using Microsoft.Win32;
using Q.MainExecute.Models;
using Q.MainExecute.Services.WebAPI;
using System.Windows;
using System.Windows.Controls;

namespace Q.MainExecute.Views.UCs
{
    class NoteLoadingTreeViewItem : TreeViewItem
    {
    }
}
