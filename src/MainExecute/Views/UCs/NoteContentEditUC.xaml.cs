/*
 * Edits one note at a time in a WPF user control. FillNote loads a note's HTML, attachments, tags,
 * title and date into the embedded editor, and first auto-saves the note being left if it was
 * changed. SaveNote gathers the editor's content and tags into a ChangeNoteItem request. When that
 * request completes, the title, summary and content are written to the local database and the main
 * list is refreshed. Attachments are downloaded into a folder under the user's documents or
 * uploaded behind a modal progress window, and each result is reported back to the editor by
 * digest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Q.MainExecute.Services.WebAPI;
using Q.MainExecute.Models.APIResult;
using System.Timers;
using Q.MainExecute.Services;
using Q.MainExecute.Services.Ex;
using LinqToDB;
using DataModels;
using Q.Editor.Views;
using System.IO;
using Q.MainExecute.Models;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Q.MainExecute.Views.Wnds;
using Aspose.Words.Saving;
using Aspose.Words;

namespace Q.MainExecute.Views.UCs
{
    public partial class NoteContentEditUC : UserControl
    {

        /// <summary>
        /// 是否为全屏编辑
        /// </summary>
        public bool IsFullscreenEditor
        {
            get { return (bool)GetValue(IsFullscreenEditorProperty); }
            set { SetValue(IsFullscreenEditorProperty, value); }
        }

        /// <summary>
        /// Defaults to false. When true, FillNote disables the menu item that opens the full-screen
        /// editor, so a full-screen instance cannot open another one.
        /// </summary>
        public static readonly DependencyProperty IsFullscreenEditorProperty =
           DependencyProperty.Register("IsFullscreenEditor", typeof(bool), typeof(NoteContentEditUC), new PropertyMetadata(false));

        /// <summary>
        /// Shared by all instances. The constructor and Loaded add an instance, Loaded only when it
        /// is absent, and Unloaded removes it.
        /// </summary>
        public static List<NoteContentEditUC> UsedUCList = new List<NoteContentEditUC>();

        public MainListItemVM CurrentNote { get; set; }

        public event EventHandler NewTagCreated;

        public event EventHandler FullScreenEditorToEdit;

        /// <summary>
        /// Set to true only while FillNote saves the note being left. It is copied into
        /// ChangeNoteItem.isAutoSave, which makes Change_Complated skip refreshing the main list.
        /// </summary>
        bool isAutoSave;

        System.Timers.Timer timer;

        public NoteContentEditUC()
        {
            // MinValue makes the first fill pass the one-second gap test in FillNote.
            lastFillTime = DateTime.MinValue;
            UsedUCList.Add(this);
            InitializeComponent();
            this.Loaded += NoteContentEditUC_Loaded;
            this.Unloaded += NoteContentEditUC_Unloaded;
            // Every 2000 ms the summary of the current note is refreshed. Unloaded stops the timer
            // and Loaded starts it again.
            timer = new System.Timers.Timer();
            timer.Elapsed += Timer_Elapsed;
            timer.Interval = 2000;
            timer.Start();

        }
        ~NoteContentEditUC()
        {
            UsedUCList.Remove(this);
        }

        /// <summary>
        /// 在HTML内容中查找
        /// </summary>
        /// <param name="searchText"></param>
        public void Find(string searchText)
        {
            noteEditor_txtContent.Find(searchText);
        }

        /// <summary>
        /// 每2秒检测更新汇总一次
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {

            // System.Timers.Timer raises Elapsed on a thread-pool thread, so editor and view-model
            // access is moved to the UI thread with Dispatcher.Invoke. Because the lambda is
            // async, Invoke returns at its first await and the rest resumes on the UI thread.
            if (CurrentNote != null)
            {

                this.Dispatcher.Invoke(async () =>
                {
                    // Hidden or unloaded editors skip the summary query.
                    if (IsLoaded && IsVisible)
                    {
                        string text = await noteEditor_txtContent.GetSummary();
                        // CurrentNote is checked again because it can change while GetSummary is
                        // awaited.
                        if (text != null && CurrentNote != null)
                        {
                            // Keeps at most the first 50 characters. A 120-character summary is
                            // cut to 50, and a 30-character one is kept whole.
                            CurrentNote.Summary = text.Substring(0, text.Length > 50 ? 50 : text.Length);
                        }
                    }
                });
            }
        }

        private void NoteContentEditUC_Loaded(object sender, RoutedEventArgs e)
        {
            // Removing before adding keeps exactly one subscription per handler when Loaded fires
            // more than once.
            noteEditor_txtContent.Downloading -= NoteEditor_txtContent_Downloading;
            noteEditor_txtContent.Downloading += NoteEditor_txtContent_Downloading;
            noteEditor_txtContent.UploadAttachment -= NoteEditor_txtContent_UploadAttachment;
            noteEditor_txtContent.UploadAttachment += NoteEditor_txtContent_UploadAttachment;
            noteEditor_txtContent.AddNewCustomTag -= NoteEditor_txtContent_AddNewCustomTag;
            noteEditor_txtContent.AddNewCustomTag += NoteEditor_txtContent_AddNewCustomTag;
            timer.Start();
            if (!UsedUCList.Contains(this))
            {
                UsedUCList.Add(this);
            }
        }

        private void NoteContentEditUC_Unloaded(object sender, RoutedEventArgs e)
        {
            // Neither the running timer nor the list keeps an unloaded editor alive; Loaded adds
            // it back.
            timer.Stop();
            UsedUCList.Remove(this);
        }

        DateTime lastFillTime;

        internal async void FillNote(NoteDetailModel note, MainListItemVM vm, bool isAddNote = false)
        {
            // Remembers the selected folder and note on a background thread by editing a clone of
            // the settings and saving it back. IsBackground lets the process exit without waiting
            // for this thread.
            new Thread(() =>
            {
                SettingService setting = SettingService.Current.GetServiceClone();
                setting.LastSelectedFolderId = note.folder_id;
                setting.LastSelectedNoteId = note.id;
                setting.SaveCloneToService();
            })
            {
                IsBackground = true
            }.Start();


            //如果正在修改，则保存当前修改
            if (CurrentNote != null && ((DateTime.Now - lastFillTime) > TimeSpan.FromSeconds(1)) && noteEditor_txtContent.IsChanged)
            {
                // Auto-save runs only when a note is shown, the editor reports changes and more
                // than one second has passed since the last fill. For example, a second fill 0.5 s
                // after the first skips it.
                isAutoSave = true;
                SaveNoteBtn_Click(null, null);
                // Holds the note being left, so its summary is not written to the note loaded
                // next. Here the full summary text is stored, without the 50-character cut the
                // timer applies.
                MainListItemVM forSummaryVM = CurrentNote;
                string text = await noteEditor_txtContent.GetSummary();
                forSummaryVM.Summary = text;
                forSummaryVM = null;
                isAutoSave = false;
            }
            // Set after the auto-save check, so the check measures the gap between consecutive
            // fills.
            lastFillTime = DateTime.Now;

            CurrentNote = vm;
            CurrentNoteDetail = note;
            FullScreenEditorMenuItem.IsEnabled = !IsFullscreenEditor;

            // Attachments are keyed by digest, the same key the editor passes back when it asks
            // for a download. A later attachment with the same digest replaces an earlier one.
            UpdateEditorAttachDictionary dic = new UpdateEditorAttachDictionary();
            foreach (var item in CurrentNoteDetail.attachments)
            {
                dic.Dictionary[item.digest] = ConvertTo(item);
            }
            noteEditor_txtContent.SetHtml(note.content, dic);
            // Tags are keyed by id, and a duplicate id keeps the last name.
            Dictionary<long, string> pairs = new Dictionary<long, string>();
            foreach (var item in CurrentNoteDetail.tags)
            {
                pairs[item.id] = item.name;
            }
            noteEditor_txtContent.UpdateTags(pairs);

            noteEditor_txtDate.Text = note.create_at.ToQString();
            noteEditor_txtTitle.Text = note.title;


            // A read-only note gets a read-only title and a disabled content editor.
            noteEditor_txtTitle.IsReadOnly = vm.IsReadOnly;
            noteEditor_txtContent.IsEnabled = !vm.IsReadOnly;
        }

        private async void NoteEditor_txtContent_AddNewCustomTag(object sender, string e)
        {
            // The tag list is rebuilt from the editor's TagMap. The new tag is then appended with
            // only its name and no id.
            CurrentNoteDetail.tags = new List<TagModelBase>();
            foreach (var item in noteEditor_txtContent.TagMap)
            {
                CurrentNoteDetail.tags.Add(new TagModelBase()
                {
                    id = item.Key,
                    name = item.Value
                });
            }
            CurrentNoteDetail.tags.Add(new TagModelBase()
            {
                name = e
            });
            // Saves the note with the new tag in its tag text. When this save completes,
            // CreateTagItem_Complated runs and reads the note back.
            var tn = new ChangeNoteItem()
            {
                content = await noteEditor_txtContent.GetTNContent(),
                title = noteEditor_txtTitle.Text,
                tags = CurrentNoteDetail.tags.ToListText(R.TagSeparator),
                note_id = CurrentNote.Id.ToString(),
                surmer = CurrentNote.Summary
            };
            tn.isAutoSave = isAutoSave;
            tn.Complated += CreateTagItem_Complated;
            tn.Start();
            // Started alongside the note save, with no completion or error handlers attached.
            CreateTagItem ct = new CreateTagItem()
            {
                name = e
            };
            ct.Start();
        }
        private void GetNoteDetailItem_Complated(object sender, TEventArgs<NoteDetailItemModel> e)
        {
            // The server's tag list replaces the local one, so the added tag now carries its id.
            CurrentNoteDetail.tags = e.Data.note.tags;
            Dictionary<long, string> pairs = new Dictionary<long, string>();
            foreach (var item in CurrentNoteDetail.tags)
            {
                pairs[item.id] = item.name;
            }
            this.Dispatcher.Invoke(() =>
            {
                noteEditor_txtContent.UpdateTags(pairs);
                // The new tag now has its id: the main window reloads its tag tree.
                NewTagCreated?.Invoke(this, EventArgs.Empty);
            });
        }
        /// <summary>
        /// Runs when the ChangeNoteItem started in NoteEditor_txtContent_AddNewCustomTag completes,
        /// despite its name. It requests the saved note's detail, and GetNoteDetailItem_Complated
        /// takes the tags from it.
        /// </summary>
        private void CreateTagItem_Complated(object sender, TEventArgs<ResultModelBase> e)
        {
            GetNoteDetailItem n = new GetNoteDetailItem()
            {
                note_id = CurrentNote.Id.ToString()
            };
            n.Complated += GetNoteDetailItem_Complated;
            n.Start();

        }

        private void NoteEditor_txtContent_Downloading(object sender, string hash)
        {
            // SpecialFolder.Personal is the user's Documents folder. The path
            // QSciTools\Workspaces\Downloaded is built one level at a time, and each missing level
            // is created.
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "QSciTools");
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            dir = Path.Combine(dir, "Workspaces");
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            dir = Path.Combine(dir, "Downloaded");
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            // Finds the attachment whose digest equals the hash the editor sent.
            var info = NoteEditor_TxtContent_GetAttachmentInfo(hash);

            // GetFileName drops any directory part of the stored name. The check that follows
            // returns without downloading when the name is empty or when the combined path
            // resolves outside the download folder.
            string fileName = Path.GetFileName(info.name);
            string file = Path.Combine(dir, fileName);
            if (String.IsNullOrEmpty(fileName)
                || !String.Equals(Path.GetDirectoryName(Path.GetFullPath(file)), Path.GetFullPath(dir), StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            // An existing file is never overwritten. "report.pdf" becomes "report_1.pdf", or
            // "report_2.pdf" if that also exists, and so on until a free name is found.
            if (File.Exists(file))
            {
                string old = file;
                int i = 0;
                do
                {
                    i++;
                    file = Path.Combine(dir, Path.GetFileNameWithoutExtension(old) + "_" + i + Path.GetExtension(old));
                } while (File.Exists(file));
                info.LocalFilePath = file;
            }
            // Carries the target path, the attachment model and the hash so the completion and
            // error handlers can update the model and notify the editor.
            GetAttachItem getAttach = new GetAttachItem()
            {
                Id = info.id.ToString(),
                FileName = file,
                AttachInfo = info,
                Hash = hash
            };
            getAttach.Complated += GetAttachItem_Complated;
            getAttach.Errored += GetAttachItem_Errored;
            getAttach.Start();
        }

        private void GetAttachItem_Errored(object sender, TEventArgs<string> e)
        {
            // The renamed path set before the download holds no file, so the attachment stays
            // not downloaded and a double click tries again.
            (sender as GetAttachItem).AttachInfo.LocalFilePath = null;
            this.ShowErrorTip("附件下载失败");
        }

        private void GetAttachItem_Complated(object sender, TEventArgs<string> e)
        {
            // FileState 2 is the same value the upload path gives an attachment that has a local
            // file.
            GetAttachItem attach = sender as GetAttachItem;
            attach.AttachInfo.LocalFilePath = attach.FileName;
            attach.AttachInfo.FileState = 2;
            using (QDB db = new QDB())
            {
                try
                {
                    // Inserts a full row when the attachment id is new. For an existing row, only
                    // Filename is updated. Any database exception is ignored, and the editor is
                    // still notified below.
                    db.QNoteAttachment
                    .InsertOrUpdate(() => new QNoteAttachment
                    {
                        Id = attach.AttachInfo.id,
                        NoteId = CurrentNote.Id,

                        Size = attach.AttachInfo.size,
                        Digest = attach.AttachInfo.digest,
                        Name = attach.AttachInfo.name,
                        Type = (long)attach.AttachInfo.type,
                        Filename = attach.AttachInfo.LocalFilePath
                    }, t => new QNoteAttachment
                    {
                        Id = attach.AttachInfo.id,
                        Filename = attach.AttachInfo.LocalFilePath
                    });
                }
                catch (Exception)
                { }
            }
            noteEditor_txtContent.DownloadComplete(attach.Hash, ConvertTo(attach.AttachInfo));
        }

        /// <summary>
        /// Builds the editor's view of an attachment. A local path becomes
        /// PathEx.AttachmentRootFull followed by the path with backslashes turned into slashes, so
        /// "C:\a\b.png" becomes the root plus "C:/a/b.png". Without a local file, the path stays
        /// null. IsImage covers the enum values from jpg to ico inclusive, in the enum's order.
        /// </summary>
        private static UpdateEditorAttachObject ConvertTo(AttachmentItemModel item)
        {
            string path = null;
            if (!String.IsNullOrEmpty(item.LocalFilePath))
            {
                path = PathEx.AttachmentRootFull + item.LocalFilePath.Replace('\\', '/');
            }
            return new UpdateEditorAttachObject()
            {
                Id = item.id.ToString(),
                Size = item.size.ToComputerSizeText(),
                Title = item.name,
                Type = item.type.ToString(),
                IsImage = item.type >= AttachmentItemCategory.jpg && item.type <= AttachmentItemCategory.ico,
                LocalFilePath = path
            };
        }

        /// <summary>
        /// Linear search that returns the first attachment with a matching digest. It returns null
        /// when the list is missing or nothing matches.
        /// </summary>
        AttachmentItemModel NoteEditor_TxtContent_GetAttachmentInfo(string hash)
        {
            if (CurrentNoteDetail.attachments == null)
                return null;
            foreach (var item in CurrentNoteDetail.attachments)
            {
                if (item.digest == hash)
                {
                    return item;
                }
            }
            return null;
        }

        internal NoteDetailModel CurrentNoteDetail { get; set; }

        public void NoteEditor_txtContent_UploadAttachment(object sender, string e)
        {
            // The window is handed to the upload item so that SaveAttachItem_Complated can close
            // it when the upload finishes.
            UploadingWnd uploadingWnd = new UploadingWnd();
            UploadAttachItem saveAttachItem = new UploadAttachItem()
            {
                FileName = e,
                UploadWnd = uploadingWnd
            };
            // The handler is attached before Start.
            saveAttachItem.Complated += SaveAttachItem_Complated;
            saveAttachItem.Start();
            // ShowDialog blocks until SaveAttachItem_Complated sets DialogResult to true, or until
            // the user closes the window, which gives a result other than true.
            this.Dispatcher.Invoke(() =>
            {
                uploadingWnd.Owner = Window.GetWindow(this);

                if (uploadingWnd.ShowDialog() == true)
                {
                    AttachmentItemCategory type = AttachmentItemCategory.unkown;
                    // The type comes from the last four characters of the returned name,
                    // lower-cased; a shorter name is taken whole. For example, "Photo.JPG" gives
                    // ".jpg". A name like "a.jpeg" gives "jpeg", which matches no case and stays
                    // unkown.
                    switch (saveAttachItem.Result.name.Substring(Math.Max(0, saveAttachItem.Result.name.Length - 4)).ToLower())
                    {
                        case ".png":
                            type = AttachmentItemCategory.png;
                            break;
                        case ".jpg":
                            type = AttachmentItemCategory.jpg;
                            break;
                        case ".gif":
                            type = AttachmentItemCategory.gif;
                            break;
                        case ".svg":
                            type = AttachmentItemCategory.svg;
                            break;
                        case ".ico":
                            type = AttachmentItemCategory.ico;
                            break;
                        case ".tif":
                            type = AttachmentItemCategory.tif;
                            break;
                        case ".bmp":
                            type = AttachmentItemCategory.bmp;
                            break;
                        case ".mp3":
                            type = AttachmentItemCategory.mp3;
                            break;
                        case ".mid":
                            type = AttachmentItemCategory.mid;
                            break;
                        case ".avi":
                            type = AttachmentItemCategory.avi;
                            break;
                        case ".pdf":
                            type = AttachmentItemCategory.pdf;
                            break;
                        case ".txt":
                            type = AttachmentItemCategory.txt;
                            break;
                        case ".doc":
                            type = AttachmentItemCategory.doc;
                            break;
                        case ".rtf":
                            type = AttachmentItemCategory.rtf;
                            break;
                        case ".ppt":
                            type = AttachmentItemCategory.ppt;
                            break;
                        case ".htm":
                            type = AttachmentItemCategory.htm;
                            break;
                        case ".xls":
                            type = AttachmentItemCategory.xls;
                            break;
                        default:
                            break;
                    }
                    // The local source path becomes LocalFilePath, and FileState 2 marks the file
                    // as present. Adding the model to the note's attachments lets later digest
                    // lookups in NoteEditor_TxtContent_GetAttachmentInfo find it.
                    var info = new AttachmentItemModel()
                    {
                        digest = saveAttachItem.Result.md5,
                        size = saveAttachItem.Result.size,
                        FileState = 2,
                        LocalFilePath = saveAttachItem.FileName,
                        id = saveAttachItem.Result.id,
                        name = saveAttachItem.Result.name,
                        type = type
                    };
                    CurrentNoteDetail.attachments.Add(info);
                    noteEditor_txtContent.UploadComplated(saveAttachItem.Result.md5, ConvertTo(info));
                }
                else
                {
                    // When the dialog ends any other way, the upload is stopped and no attachment
                    // is added.
                    saveAttachItem.Stop();
                }
            });
        }
        private void SaveAttachItem_Complated(object sender, TEventArgs<UploadAttachResultModel> e)
        {
            // Setting DialogResult on a modal window closes it, and ShowDialog then returns true.
            this.Dispatcher.Invoke(() =>
            {
                //关闭上传对话框
                (sender as UploadAttachItem).UploadWnd.DialogResult = true;
            });
        }

        /// <summary>
        /// A left click opens the button's context menu, which otherwise opens only on right click.
        /// </summary>
        private void ShareBtn_Click(object sender, RoutedEventArgs e)
        {
            (sender as Button).ContextMenu.IsOpen = true;
        }

        private async void SaveToFile_Click(object sender, RoutedEventArgs e)
        {
            // With AddExtension off, the chosen name is used exactly as typed, and no ".html" is
            // appended.
            var dialog = new SaveFileDialog();
            dialog.AddExtension = false;
            dialog.CheckFileExists = false;
            dialog.CheckPathExists = true;
            dialog.CreatePrompt = false;
            dialog.Filter = "网页文件|*.html";
            dialog.OverwritePrompt = true;
            dialog.Title = "请选择保存位置";
            dialog.ValidateNames = true;
            if (dialog.ShowDialog().Value)
            {
                // File.Create creates or truncates the file before the content is awaited.
                // Encoding.UTF8 makes the writer emit a byte-order mark.
                using (StreamWriter writer = new StreamWriter(File.Create(dialog.FileName), System.Text.Encoding.UTF8))
                {
                    string html = await noteEditor_txtContent.GetTNContent();
                    writer.Write(html);
                }
                this.ShowNormalTip("导出成功");

            }
        }

        private void MoreBtn_Click(object sender, RoutedEventArgs e)
        {
            (sender as Button).ContextMenu.IsOpen = true;
        }

        private async void FullScreenEditorOpen_Click(object sender, RoutedEventArgs e)
        {
            // Stores the editor's current, possibly unsaved content in the note detail before
            // raising the event, so the full-screen handler sees these edits.
            CurrentNoteDetail.content = await noteEditor_txtContent.GetTNContent();
            FullScreenEditorToEdit?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Deletion is delegated to the main window, which receives the note id and its read-only
        /// flag.
        /// </summary>
        private void NoteDelete_Click(object sender, RoutedEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).DelNote(CurrentNote.Id, CurrentNote.IsReadOnly);
        }

        private void noteEditor_txtTitle_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Mirrors every title keystroke into the list item, so the list shows the new title
            // before any save.
            if (CurrentNote != null)
            {
                CurrentNote.Title = noteEditor_txtTitle.Text;
            }
        }

        public async void PrintNote_Click(object sender, RoutedEventArgs e)
        {
            // The print preview receives the editor's content, the current note's title and
            // creation time, and the tag text.
            PrintPreviewWnd ppw = new PrintPreviewWnd()
            {
                HtmlContent = await noteEditor_txtContent.GetTNContent(),
                NoteTitle = CurrentNote.Title,
                CreateTime = CurrentNote.CreateTime,
                Tags = noteEditor_txtContent.TagMap.ToListText(true)
            };
            ppw.Owner = Window.GetWindow(this);
            ppw.ShowDialog();
        }

        /// <summary>
        /// Save triggered by a command binding. It passes kbSaving as false, so no success tip is
        /// shown.
        /// </summary>
        private void SaveCmd_Click(object sender, ExecutedRoutedEventArgs e)
        {
            SaveNoteBtn_Click(null, null);
        }

        /// <summary>
        /// 保存笔记
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void SaveNoteBtn_Click(object sender, RoutedEventArgs e)
        {
            SaveNote();
        }
        /// <summary>
        /// 保存笔记
        /// </summary>
        public async void SaveNote(bool kbSaving = false)
        {
            // The save button stays disabled until Change_Complated or Change_Errored re-enables
            // it on the UI thread.
            OkBtn.IsEnabled = false;
            // The tags are rebuilt from the editor's TagMap on every save, so tags removed in the
            // editor drop out of the request.
            CurrentNoteDetail.tags = new List<TagModelBase>();
            foreach (var item in noteEditor_txtContent.TagMap)
            {
                CurrentNoteDetail.tags.Add(new TagModelBase()
                {
                    id = item.Key,
                    name = item.Value
                });
            }
            // The request reads CurrentNote's id and summary after the content has been awaited.
            var tn = new ChangeNoteItem()
            {
                content = await noteEditor_txtContent.GetTNContent(),
                title = noteEditor_txtTitle.Text,
                tags = CurrentNoteDetail.tags.ToListText(R.TagSeparator),
                note_id = CurrentNote.Id.ToString(),
                surmer = CurrentNote.Summary
            };
            // These flags travel with the request and are read back in Change_Complated:
            // isAutoSave skips the list refresh and isKbSave shows the success tip.
            tn.isAutoSave = isAutoSave;
            tn.isKbSave = kbSaving;
            tn.Errored += Change_Errored;
            tn.Complated += Change_Complated;
            tn.Start();
        }

        private void Change_Errored(object sender, TEventArgs<string> e)
        {
            // A failed save re-enables the save button, so the note can be saved again, and shows
            // the error.
            this.Dispatcher.Invoke(() =>
            {
                OkBtn.IsEnabled = true;
                this.ShowErrorTip(e.Data);
            });
        }

        /// <summary>
        /// Mirrors a successful server save into the local database for the current user, matching
        /// the note by its id as text.
        /// </summary>
        private void Change_Complated(object sender, TEventArgs<ResultModelBase> e)
        {
            var s = sender as ChangeNoteItem;
            using (QDB q = new QDB())
            {
                // Updates the note row's title, summary and update time.
                q.QNote
                    .Where(t => t.Id.ToString() == s.note_id && t.UserId == MemCache.CurrentUser.UserId)
                    .Update(t => new QNote
                    {
                        Title = s.title,
                        Summary = s.surmer,
                        UpdateAt = DateTime.Now
                    });
                // The detail row is updated when one exists. Otherwise a new row is inserted, with
                // the id parsed from the request's note_id.
                if (q.QNoteDetail.Where(t => t.Id.ToString() == s.note_id && t.UserId == MemCache.CurrentUser.UserId).Select(t => 1).Count() >= 1)
                {
                    q.QNoteDetail
                        .Where(t => t.Id.ToString() == s.note_id && t.UserId == MemCache.CurrentUser.UserId)
                        .Update(t => new QNoteDetail
                        {
                            Content = s.content
                        });
                }
                else
                {
                    q.QNoteDetail.Insert(() => new QNoteDetail()
                    {
                        Id = long.Parse(s.note_id),
                        Content = s.content,
                        UserId = MemCache.CurrentUser.UserId
                    });
                }
            }

            // The UI work runs through the Dispatcher: re-enabling the button, showing the tip and
            // refreshing the list for CurrentNote's id.
            this.Dispatcher.Invoke(() =>
            {
                OkBtn.IsEnabled = true;
                if (s.isKbSave)
                {
                    this.ShowNormalTip("保存成功");
                }
                if (!s.isAutoSave)
                {
                    //刷新列表
                    (Application.Current.MainWindow as MainWindow).UpdateList(CurrentNote.Id);
                }
            });
        }


        internal void RemoveTag(long? id)
        {
            // A null id is treated as 0. The tag is removed only when the editor holds it.
            if (noteEditor_txtContent.TagMap.ContainsKey(id ?? 0))
            {
                noteEditor_txtContent.RemoveTag(id ?? 0);
            }
        }
        /// <summary>
        /// Has an EventHandler signature so it can be subscribed to an event. It moves to the UI
        /// thread and saves with kbSaving set, so a successful save shows the success tip.
        /// </summary>
        void SaveThisNote(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                SaveNote(true);
            });
        }
    }
}
