/*
 * View model for one row of the main list, standing for either a note or a folder depending on
 * IsFolder. Display fields raise change notifications through Set, but Id, ParentId, IsFolder,
 * CreateTime and IsReadOnly are plain fields. Each command handler casts
 * Application.Current.MainWindow to MainWindow and calls into it, so a row only works while that
 * window is the application's main window. Copy and paste share MemCache.CurrentCopyNoteId. Moving
 * opens a folder picker, then starts a web request whose completion handler updates the main
 * window through the dispatcher.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Q.MainExecute.Models;
using Q.MainExecute.Models.APIResult;
using Q.MainExecute.Services;
using Q.MainExecute.Services.Ex;
using Q.MainExecute.Services.WebAPI;
using Q.MainExecute.Views.Wnds;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Q.MainExecute.Views.UCs
{
    public class MainListItemVM : ViewModelBase
    {
        private long _id;
        public long Id
        {
            get { return _id; }
            set { _id = value; }
        }
        private long _ParentId;
        public long ParentId
        {
            get { return _ParentId; }
            set { _ParentId = value; }
        }
        private bool _IsFolder;
        public bool IsFolder
        {
            get { return _IsFolder; }
            set { _IsFolder = value; }
        }
        private string title;
        public string Title
        {
            get { return title; }
            set { Set(ref title, value); }
        }
        private string summary;
        public string Summary
        {
            // Removes line breaks so the summary shows on one line, e.g. "a\r\nb" becomes "ab"; a
            // null summary stays null.
            get {
                return summary==null ? null : summary.Replace("\r","").Replace("\n", ""); 
            }
            set { Set(ref summary, value); }
        }

        
        private string _search;
        public string SearchText
        {
            get { return _search; }
            set { Set(ref _search, value); }
        }
        private bool att;
        public bool HasAttment
        {
            get { return att; }
            set { Set(ref att, value); }
        }

        private System.DateTime time;
        public DateTime Time
        {
            get { return time; }
            set { Set(ref time, value); }
        }
        private long size;
        public long NoteSize
        {
            get { return size; }
            set { Set(ref size, value); }
        }

        /// <summary>
        /// Starts true.
        /// </summary>
        private bool isNoFullScreenEdit = true;
        public bool IsNoFullScreenEdit
        {
            get { return isNoFullScreenEdit; }
            set { Set(ref isNoFullScreenEdit, value); }
        }

        private bool canCopy = true;
        public bool CanCopy
        {
            get { return canCopy; }
            set { Set(ref canCopy, value); }
        }
        /// <summary>
        /// Read from the shared cache on every get; this class never raises a change notification
        /// for it, so bindings only see a new value when they read it again.
        /// </summary>
        public bool CanPaste
        {
            get {
                return MemCache.CurrentCopyNoteId != null;
            }
        }

        
        public RelayCommand CopyCmd
        {
            get; set;
        }
        public RelayCommand PasteCmd
        {
            get; set;
        }

        private DateTime createTime;
        public DateTime CreateTime
        {
            get { return createTime; }
            set { createTime = value; }
        }



        public RelayCommand NotePropertyCmd { get; set; }
        public RelayCommand ScreenEditorOpenCmd { get; set; }

        public RelayCommand MoveToNewFolderCmd{get;set;}
        public RelayCommand DeleteCmd { get; set; }

        
        public RelayCommand AddNoteCmd { get; set; }

        


        public RelayCommand PrintCmd { get; set; }

        private double iconModelWidth;
        public double IconModelWidth
        {
            get { return iconModelWidth; }
            set { Set(ref iconModelWidth, value); }
        }
        
        /// <summary>
        /// Wires each command to its private handler; the NoteItemModel constructor chains here so
        /// its rows get the same commands.
        /// </summary>
        public MainListItemVM()
        {
            NotePropertyCmd = new RelayCommand(NotePropertyCmdFunction);
            CopyCmd = new RelayCommand(CopyCmdFunction);
            PasteCmd = new RelayCommand(PasteCmdFunction);
            MoveToNewFolderCmd =new RelayCommand(MoveToNewFolderCmdFunction);
            DeleteCmd = new RelayCommand(DeleteCmdFunction);
            AddNoteCmd = new RelayCommand(AddNoteCmdFunction);
            PrintCmd = new RelayCommand(PrintCmdFunction);
        }

        /// <summary>
        /// A note row from a note of the server's lists.
        /// </summary>
        internal MainListItemVM(NoteItemModel note) : this()
        {
            Id = note.id;
            ParentId = note.folder_id;
            Title = note.title;
            Summary = note.summary;
            Time = note.update_at;
            CreateTime = note.create_at;
            NoteSize = note.size;
            HasAttment = note.is_attachment;
        }

        private void PrintCmdFunction()
        {
            (Application.Current.MainWindow as MainWindow).PrintCurrentNote();
        }

        private void AddNoteCmdFunction()
        {
            (Application.Current.MainWindow as MainWindow).AddNewNote(null, null, null);
        }

        private void DeleteCmdFunction()
        {
            MainWindow mw = (Application.Current.MainWindow as MainWindow);
            // Folders are deleted by id alone; notes also pass IsReadOnly.
            if (IsFolder)
            {
                mw.DelFolder(Id);
            }
            else
            {
                
                mw.DelNote(Id,IsReadOnly);
                
            }
        }


        public bool IsReadOnly { get; set; }

        private void MoveToNewFolderCmdFunction()
        {
            MoveToFolderTreeViewWnd mfw =new MoveToFolderTreeViewWnd();
            // The picker starts at the folder itself when moving a folder, and at the containing
            // folder when moving a note.
            mfw.CurrentFolderId = IsFolder ?  Id : ParentId;
            mfw.IsMoveFolder = IsFolder;
            mfw.Owner = Application.Current.MainWindow;
            // Nothing is sent unless the dialog returns true; a cancelled or closed dialog returns
            // false or null.
            if (mfw.ShowDialog()==true)
            {
                if (IsFolder)
                {
                    var mfApi = new MoveFolderItem()
                    {
                         folder_id = Id.ToString(),
                         parent_id = mfw.SelectedFolderId.ToString()
                    };
                    mfApi.Errored += MoveFolderItem_Errored;
                    mfApi.Complated += MoveFolderItem_Complated;
                    mfApi.Start();
                }
                else
                {
                    var cni = new ChangeNoteItem()
                    {
                        note_id = Id.ToString(),
                        folder_id = mfw.SelectedFolderId.ToString()
                    };
                    cni.Errored += ChangeNoteItem_Errored;
                    cni.Complated += ChangeNoteItem_Complated;
                    cni.Start();
                }
                
            }
        }

        private void MoveFolderItem_Errored(object sender, TEventArgs<string> e)
        {
            OMessageBox.Show(e.Data);
        }

        private void MoveFolderItem_Complated(object sender, TEventArgs<ResultModelBase> e)
        {
            OMessageBox.Show("操作成功!");
            // Reads parent_id back from the sender, which is the target folder id set above, not
            // this item's id.
            MoveItemToFolder((sender as MoveFolderItem).parent_id,true);
        }
        private void MoveItemToFolder(string folder_id, bool isFolder)
        {
            // Runs the main-window update through the dispatcher so it happens on the UI thread,
            // whichever thread raised the completion event.
            Application.Current.Dispatcher.Invoke(() =>
            {
                (Application.Current.MainWindow as MainWindow).MoveItemToFolder(Id, folder_id, isFolder);
            });
        }

        private void ChangeNoteItem_Errored(object sender, TEventArgs<string> e)
        {
            OMessageBox.Show(e.Data);
        }

        /// <summary>
        /// Shows a success message, then moves this note's row to the chosen folder.
        /// </summary>
        private void ChangeNoteItem_Complated(object sender, TEventArgs<ResultModelBase> e)
        {
            OMessageBox.Show("操作成功!");
            // folder_id read from the sender is the target folder picked in the dialog.
            MoveItemToFolder((sender as ChangeNoteItem).folder_id,false);
        }

        private void PasteCmdFunction()
        {
            (Application.Current.MainWindow as MainWindow).AddNewNote();
            // Clearing the id after pasting allows only one paste per copy and makes CanPaste
            // false again.
            MemCache.CurrentCopyNoteId = null;
        }

        private void CopyCmdFunction()
        {
            MemCache.CurrentCopyNoteId = Id;
        }

        /// <summary>
        /// async void: the dialog opens only after the word count has been fetched, and an
        /// exception there is not returned to the caller.
        /// </summary>
        private async void NotePropertyCmdFunction()
        {
            NotePropertyWnd window = new NotePropertyWnd();
            // The "yy" format gives a two-digit year, e.g. 24-03-05 14:07:09.
            window.txtCreateAt.Text = CreateTime.ToString("yy-MM-dd HH:mm:ss");
            window.txtUpdateAt.Text = Time.ToString("yy-MM-dd HH:mm:ss");
            window.txtFileSize.Text = NoteSize.ToComputerSizeText();
            // Looks for an open editor showing this same note; only the first match is used, and
            // if none is open the word-count box keeps its default text.
            foreach (var item in NoteContentEditUC.UsedUCList)
            {
                if (item.CurrentNote?.Id == Id)
                {
                    // The count is the length of the content string, i.e. characters, not words; a
                    // null content leaves the box empty.
                    window.txtWordsNum.Text = (await item.noteEditor_txtContent.GetTNContent())?.Length.ToString();
                    break;
                }
            }



            window.ShowDialog();
        }

        




    }
}
