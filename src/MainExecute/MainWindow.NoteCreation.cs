/*
 * Code-behind handlers on the main window that open notes for editing, react to selection in the
 * note list and finish note creation, deletion, copying and Word import. A new note flows through
 * two requests: when a CreateNoteItem ends, a GetNoteDetailItem is started for the returned id,
 * and on completion the detail is saved locally and the note's folder is reopened. Results from
 * these requests are applied through Dispatcher.Invoke so that window controls and the list view
 * model are changed on the UI thread.
 */
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Aspose.Words;
using Aspose.Words.Saving;
using Microsoft.Win32;
using DataModels;
using Q.MainExecute.Models.APIResult;
using Q.MainExecute.Services;
using Q.MainExecute.Services.Ex;
using Q.MainExecute.Services.WebAPI;
using Q.MainExecute.Views.UCs;
using Q.MainExecute.Views.Wnds;

namespace Q.MainExecute
{
	/// <summary>
	/// 初始主窗口
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Hides the side editor and shows a full-screen window, then waits 400 ms after Show
		/// before filling that window's editor with the sender's note detail and note, and clears
		/// IsNoFullScreenEdit on the note the editor now holds.
		/// </summary>
		async void FullScreenOpen(object sender, EventArgs e)
		{
			var UC = (NoteContentEditUC)sender;
			this.rightEditGrid.Visibility = Visibility.Collapsed;
			var FullScreenWnd = new FullScreenEditWnd();
			FullScreenWnd.Show();
			await Task.Delay(400);
			FullScreenWnd.Editor.FillNote(UC.CurrentNoteDetail, UC.CurrentNote, false);
			FullScreenWnd.Editor.CurrentNote.IsNoFullScreenEdit = false;
		}

		/// <summary>
		/// Only folder entries are handled. With no tree node selected the folder is opened by id;
		/// otherwise the selected node is expanded, given 200 ms to create its children, and the
		/// child with the matching id is selected.
		/// </summary>
		async void NoteListBox_Selected(object sender, RoutedEventArgs e)
		{
			var listBox = (ListBox)sender;
			var item = listBox.SelectedItem as MainListItemVM;
			if (item != null)
			{
				if (item.IsFolder)
				{
					var treesel = this.MainTreeView.SelectedItem as NoteFolderTreeViewItem;
					if (treesel == null)
					{
						OpenFolder(item.Id);
						return;
					}
					else
					{
						if (!treesel.IsExpanded)
						{
							treesel.IsExpanded = true;
							await Task.Delay(200);
						}
						foreach (NoteFolderTreeViewItem t in treesel.Items.OfType<NoteFolderTreeViewItem>())
						{
							if (t.id == item.Id)
								t.IsSelected = true;
						}
					}
				}
			}
		}


		void GetNoteDetailItem_EndPost(object sender, TEventArgs<NoteDetailItemModel> e)
		{
			this.Dispatcher.Invoke(() =>
			{
				this.IconToList();
				this.NoteDetailLoading.Visibility = Visibility.Collapsed;
				this.rightEditGrid.FillNote(e.Data.note, CurrentNote, false);
				this.rightEditGrid.Visibility = Visibility.Visible;
			});
		}

		/// <summary>
		/// The note count is read from the local database, and 1 is added for the new note, which
		/// is saved locally only later in GetNoteDetailItem_Complated; for example, 3 stored notes
		/// show a count of 4.
		/// </summary>
		async void CreateNoteItem_EndPost(object sender, TEventArgs<CreateNoteItemResultModel> e)
		{
			this.CurrentId = e.Data.id.ToString();
			GetNoteDetailItem detailItem = new GetNoteDetailItem
			{

				note_id = this.CurrentId,
				IsOpenFolder = true,
				NoteId = e.Data.id,
				FileNameList = (sender as CreateNoteItem).AttachmemtFileList
			};

			if ((sender as CreateNoteItem).Paramters.ContainsKey("folder_name"))
			{
				long parentId = 0;
				long noteCount = 0;
				using (var DC = new QDB())
				{
					parentId = long.Parse((sender as CreateNoteItem).folder_id);
					noteCount = DC.QNote.Where(i => i.FolderId == parentId).Select(i => i.Id).Count();
				}
				
				this.Dispatcher.Invoke(() =>
				{ 
					var folderItem = GetTreeViewItem(this.FolderRoot, parentId);
					if (folderItem != null)
						folderItem.ChildCount = (noteCount + 1).ToString();
				});
				if ((sender as CreateNoteItem).folder_id != null)
					detailItem.FolderId = long.Parse((sender as CreateNoteItem).folder_id);

			}
			// The handler is attached before Start so that a completion raised early is still
			// received.
			detailItem.Complated += GetNoteDetailItem_Complated;

			detailItem.Start();

		}

		/// <summary>
		/// Removes the first list entry whose id text equals the deleted note_id; the break ends
		/// the loop right after Remove, because the collection is changed while it is being
		/// enumerated.
		/// </summary>
		void DelTrashItem(object sender, TEventArgs<ResultModelBase> e)
		{
			this.Dispatcher.Invoke(() =>
			{
				this.ShowNormalTip("删除成功");
				foreach (MainListItemVM v in this.ListVM)
				{
					if (v.Id.ToString() == (sender as DeleteTrashItem).note_id)
					{
						this.ListVM.Remove(v);
						break;
					}
				}
			});
		}

		/// <summary>
		/// Reopens the default folder view first, then removes the deleted folder's node, searching
		/// from FolderRoot.
		/// </summary>
		void DelFolderItem(object sender, TEventArgs<ResultModelBase> e)
		{
			var s = sender as DeleteFolderItem;
			this.Dispatcher.Invoke(() =>
			{
				this.OpenFolder();
				this.RemoveDelFolder(this.FolderRoot, s.folder_id);
			});
		}

		void GetNoteDetailItem_Complated(object sender, TEventArgs<NoteDetailItemModel> e)
		{
			var s = sender as GetNoteDetailItem;
			// The new note is kept locally, so the list read from the database holds it.
			this.SaveNoteDetail(e);
            // Reopens the note's folder, passing on the new note id and the attachment file names
            // gathered at creation.
            this.Dispatcher.Invoke(() => {
                this.OpenFolder(e.Data.note.folder_id, s.NoteId, s.FileNameList);
            });
		}

		/// <summary>
		/// CanPaste tells no change, so the menu reads it again each time it opens.
		/// </summary>
		void NoteItemMenu_Opened(object sender, RoutedEventArgs e)
		{
			((sender as ContextMenu).DataContext as MainListItemVM)?.RaisePropertyChanged(nameof(MainListItemVM.CanPaste));
		}

		/// <summary>
		/// Copies the note stored in MemCache.CurrentCopyNoteId. Its title and content are read
		/// from the local database on a worker thread. If the content is empty, it is fetched from
		/// the server. The new note takes the original title with the suffix 副本.
		/// </summary>
		private async void MenuSaveAs_Click(object sender, RoutedEventArgs e)
		{
            string title = "";
            string content = "";
            long noteId = MemCache.CurrentCopyNoteId.Value;

			await Task.Run(async () =>
			{
				QNote note;
				QNoteDetail noteDetail;
				using (var DC = new QDB())
				{
					noteDetail = DC.QNoteDetail.Find(noteId);
					note = DC.QNote.Find(noteId);
					title = note.Title;
					if (noteDetail != null)
					{
						content = noteDetail.Content;
					}
				}
				if (string.IsNullOrEmpty(content))
				{
					var item = await new GetNoteDetailItem { note_id = noteId.ToString() }.StartAsync();
					content = item.note.content;
				}
			});
            AddNewNote(title + "副本", content, null);

        }

		private async void ImportWord_Click(object sender, RoutedEventArgs e)
		{
			var dialog = new OpenFileDialog();
			dialog.Filter = "";
			dialog.Multiselect = false;
			if (dialog.ShowDialog() == true)
			{
				string fileName = dialog.FileName;
				await Task.Run(() =>
				{
					try
					{
						var doc = new Document(fileName);
						using (var stream = new MemoryStream())
						{
							var fileNames = new List<string>();
							var options = new HtmlSaveOptions();
							// Each image written during the HTML conversion reports its file name,
							// and the collected names become the new note's attachment list.
							options.ImageSavingCallback = new HandleImageSaving { FileCallBack = name => fileNames.Add(name) };
							doc.Save(stream, options);
							// The stream is rewound so that the reader starts at the beginning of
							// the HTML that was just written.
							stream.Position = 0;
							using (var reader = new StreamReader(stream))
							{
								string content = reader.ReadToEnd();
								this.Dispatcher.Invoke(() =>
								{
									this.AddNewNote(Path.GetFileName(fileName), content, fileNames);
								});
							}
						}
					}
					catch (Exception ex)
					{
						// Any failure to open or convert the file ends the import with its message
						// shown, and no note is created.
						OMessageBox.Show(ex.Message);
					}
				});
			}
		}
    }
}
