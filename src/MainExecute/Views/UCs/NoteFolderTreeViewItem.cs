/*
 * Folder tree node that extends TreeViewItem with IconPath, ChildCount and ItemType as dependency
 * properties, so templates and styles can bind to them and follow their changes. ParentId, id and
 * HasChildFolder are plain properties that raise no change notifications, so bindings to them do
 * not refresh after they are set.
 */
using Microsoft.Win32;
using Q.MainExecute.Models;
using Q.MainExecute.Services;
using Q.MainExecute.Services.WebAPI;
using Q.MainExecute.Views.Wnds;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Q.MainExecute.Views.UCs
{
    class NoteFolderTreeViewItem:TreeViewItem
    {
        public static readonly DependencyProperty IconPathProperty =
        DependencyProperty.Register("IconPath", typeof(object), typeof(NoteFolderTreeViewItem), new PropertyMetadata(null));

        public static readonly DependencyProperty ChildCountProperty =
        DependencyProperty.Register("ChildCount", typeof(String), typeof(NoteFolderTreeViewItem), new PropertyMetadata(null));

        /// <summary>
        /// Nodes that never set ItemType count as folders, since the default value is
        /// NoteTreeViewType.Folder.
        /// </summary>
        public static readonly DependencyProperty ItemTypeProperty =
       DependencyProperty.Register("ItemType", typeof(NoteTreeViewType), typeof(NoteFolderTreeViewItem), new PropertyMetadata(NoteTreeViewType.Folder));




        private string _ParentId;
        public string ParentId
        {
            get { return _ParentId; }
            set { _ParentId = value; }
        }
        /// <summary>
        /// Nullable, so a node can exist without a numeric id; note that ParentId is kept as a
        /// string.
        /// </summary>
        private long? _id;
        public long? id
        {
            get { return _id; }
            set { _id = value; }
        }

        private bool hasChildFolder;
        public bool HasChildFolder
        {
            get { return hasChildFolder; }
            set { hasChildFolder = value; }
        }


        public object IconPath
        {
            get { return this.GetValue(IconPathProperty); }
            set { this.SetValue(IconPathProperty, value); }
        }
        public String ChildCount
        {
            get { return (String)this.GetValue(ChildCountProperty); }
            set { this.SetValue(ChildCountProperty, value); }
        }
        public NoteTreeViewType ItemType
        {
            get { return (NoteTreeViewType)this.GetValue(ItemTypeProperty); }
            set { this.SetValue(ItemTypeProperty, value); }
        }
        



    }
}
