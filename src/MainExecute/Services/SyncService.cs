/*
 * Mirrors the current user's folders and notes from a web service into the local database. Sync
 * starts a folder-list request and a note-id request back to back. The folder handler updates
 * known folders, inserts new ones and deletes the rest in one transaction. The note-id handler
 * compares server update times with local rows, starts a detail request for each new or newer note
 * and deletes local notes the server no longer lists. Ref counts pending detail replies, and
 * ReleaseRef ends the run with SyncComplated once the last reply arrives.
 */
namespace Q.MainExecute.Services;
using DataModels;
using GalaSoft.MvvmLight;
using LinqToDB;
using Newtonsoft.Json;
using Q.MainExecute.Services.Ex;
using Q.MainExecute.Services.WebAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Windows;

internal class SyncService
{
    /// <summary>
    /// Created when the type loads and reached through Current, so every caller shares the same
    /// counters, status and IsSyncing flag.
    /// </summary>
    private static SyncService cur = new SyncService();
    public static SyncService Current => cur;


    /// <summary>
    /// Set by Sync and cleared only on the note path: a note-id error, nothing to download, or the
    /// last ReleaseRef.
    /// </summary>
    private bool IsSyncing;

    /// <summary>
    /// Counts the detail requests started in this run; it is reset by Sync and read once, after the
    /// note-id list has been processed.
    /// </summary>
    public long WillCount { get; private set; }

    public bool IsFirst { get; set; }

    public SyncStatus SyncStatus { get; private set; }

    /// <summary>
    /// Raised by every ReleaseRef, success or failure, so it counts finished detail requests rather
    /// than saved notes.
    /// </summary>
    public long ComplateCount { get; private set; }

    public event EventHandler SyncComplated;
    public event EventHandler SyncBegin;
    public void Sync()
    {

        // A call during an active run returns at once, without changing state or starting
        // requests.
        if (IsSyncing)
            return;
        IsFirst = true;
        // Queued on the WPF dispatcher because MainWindow belongs to the UI thread; the handler is
        // called with a null sender and null args.
        Application.Current.Dispatcher.InvokeAsync(() =>
        {
            var window = Application.Current.MainWindow;
            if (window.GetType() == typeof(MainWindow))
            {
                (window as MainWindow).rightEditGrid_NewTagCreated(null, null);
            }
        });




        // Counters are reset before either request starts, so this run's handlers begin from zero.
        WillCount = 0;
        ComplateCount = 0;
        IsSyncing = true;
        SyncStatus = SyncStatus.Syncing;
        var foldersItem = new GetAllFolderListItem() ;
        foldersItem.Complated += Folders_Complated;
        foldersItem.Errored += Folders_Errored;
        // Neither request is awaited, so the folder and note-id handlers may run in either order;
        // only the note path decides when the run ends.
        foldersItem.Start();
        var noteIdsItem = new GetAllNoteIdListItem() ;
        noteIdsItem.Complated += NoteIds_Complated;
        noteIdsItem.Errored += NoteIds_Errored;
        noteIdsItem.Start();
    }

    private void NoteIds_Errored(object sender, TEventArgs<string> e)
    {
        LogHelper.eLog(this, e.Data);
        // A failed note-id list ends the run as Unconnected without raising SyncComplated.
        SyncStatus = SyncStatus.Unconnected;
        this.IsSyncing = false;
    }

    private void NoteIds_Complated(object sender, TEventArgs<AllNoteIdsResultModel> e)
    {
        ComplateCount = 0;
        List<QNote> removingNotes;
        using (var db = new QDB())
        {
            // Loads every local note of the current user, and each note the server lists is taken
            // out of this list. Example: local ids {1,2,3} and server ids {2,3,4} leave 1 to be
            // deleted and fetch 4.
            removingNotes = db.QNote
                .Where(n => n.UserId == MemCache.CurrentUser.UserId)
                .ToList();
            foreach (var item in e.Data.note_ids)
            {
                var notemodel = removingNotes.FirstOrDefault(m => m.Id == item.id);
                if (null != notemodel)
                {
                    // Only a strictly newer server update time starts a download; an equal time
                    // keeps the local row.
                    if(notemodel.UpdateAt < item.update_at)
                    {
                        // Ref is raised before the request starts so that it counts the reply
                        // still to come.
                        Ref++;
                        UpdateNoteToDb(item.id);
                    }
                    removingNotes.Remove(notemodel);
                }
                else
                {
                    // An id with no local row is always downloaded.
                    Ref++;
                    UpdateNoteToDb(item.id);
                }
            }
            // Stale notes are deleted one by one in a single transaction, after every detail
            // request has been started.
            db.BeginTransaction();
            foreach (var x in removingNotes)
            {
                db.QNote
                    .Delete(m => m.Id == x.Id);
            }
            db.CommitTransaction();
            
        }
        // With nothing to download, no detail reply will ever call ReleaseRef, so completion has to be
        // raised here or IsSyncing would stay true.
        if (WillCount == 0)
        {
            this.IsSyncing = false;
            SyncStatus = SyncStatus.Synced;
            SyncComplated?.Invoke(this, EventArgs.Empty);
        }
        else
        {
            // Raised only when at least one detail request is pending.
            SyncBegin?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Each call adds one to WillCount and starts one request; its Complated or Errored handler
    /// must call ReleaseRef exactly once to balance the matching Ref increment.
    /// </summary>
    private void UpdateNoteToDb(long id)
    {
        WillCount++;
        var item = new GetNoteDetailItem();
        item.Complated += DetailItem_Complated;
        item.Errored += DetailItem_Errored;
        item.note_id = id.ToString();
        item.Start();
    }

    /// <summary>
    /// Number of detail replies still pending; the run finishes when ReleaseRef brings it to zero.
    /// </summary>
    private long Ref;
    private void ReleaseRef()
    {
        ComplateCount++;
        Ref--;
        if(Ref == 0)
        {
            LogHelper.iLog(this, "全部下载完成,共计：" + ComplateCount);
            IsSyncing = false;
            SyncStatus = SyncStatus.Synced;
            SyncComplated?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// A failed detail request still releases its slot, so one bad note cannot hold the run open;
    /// that note's local row stays as it was.
    /// </summary>
    private void DetailItem_Errored(object sender, TEventArgs<string> e)
    {
        ReleaseRef();
        LogHelper.iLog(this, e.Data);
    }

    private void DetailItem_Complated(object sender, TEventArgs<NoteDetailItemModel> e)
    {
        using (var db = new QDB())
        {
            db.BeginTransaction();
            try
            {
                // The note row is upserted with the same values for insert and update and is
                // always tagged with the current user; IsAttachment is true when the attachment
                // list is not empty.
                db.QNote
               .InsertOrUpdate(() => new QNote()
               {
                   Id = e.Data.note.id,
                   FolderId = e.Data.note.folder_id,
                   UpdateAt = e.Data.note.update_at,
                   CreateAt = e.Data.note.create_at,
                   Size = e.Data.note.size,
                   Summary = e.Data.note.summary,
                   IsAttachment = e.Data.note.attachments.Count != 0,
                   ContentDigest = e.Data.note.content_digest,
                   Title = e.Data.note.title,
                   UserId = MemCache.CurrentUser.UserId
               },
               (m) => new QNote()
               {
                   Id = e.Data.note.id,
                   FolderId = e.Data.note.folder_id,
                   UpdateAt = e.Data.note.update_at,
                   CreateAt = e.Data.note.create_at,
                   Size = e.Data.note.size,
                   Summary = e.Data.note.summary,
                   IsAttachment = e.Data.note.attachments.Count != 0,
                   ContentDigest = e.Data.note.content_digest,
                   Title = e.Data.note.title,
                   UserId = MemCache.CurrentUser.UserId
               });
                // Content and attachments are stored only when the NoteDetailToSync setting is on;
                // otherwise only the summary row is written.
                if(SingletonService<SettingService>.Current.NoteDetailToSync)
                {
                    db.QNoteDetail
                       .InsertOrUpdate(() => new QNoteDetail()
                       {
                           Content = e.Data.note.content,
                           Id = e.Data.note.id,
                           UserId = MemCache.CurrentUser.UserId
                       },
                       (m) => new QNoteDetail()
                       {
                           Content = e.Data.note.content,
                           Id = e.Data.note.id,
                           UserId = MemCache.CurrentUser.UserId
                       });
                    foreach (var item in e.Data.note.attachments)
                    {
                        // Insert sets Filename to null, but the update expression leaves Filename
                        // out, so an existing attachment keeps its stored Filename.
                        db.QNoteAttachment
                        .InsertOrUpdate(() => new QNoteAttachment()
                        {
                            Id = item.id,
                            Name = item.name,
                            Size = item.size,
                            Filename = null,
                            Digest = item.digest,
                            NoteId = e.Data.note.id,
                            Type = (long)item.type
                        },
                        (m) => new QNoteAttachment()
                        {
                            Id = item.id,
                            Name = item.name,
                            Size = item.size,
                            Digest = item.digest,
                            NoteId = e.Data.note.id,
                            Type = (long)item.type
                        });
                    }
                }
                db.CommitTransaction();
            }
            catch (Exception err)
            {
                // A failed write rolls back this note's rows, but ReleaseRef below still runs so the
                // overall count stays balanced.
                db.RollbackTransaction();
                LogHelper.eLog(this, "sync:", err);
            }
        }
        // Runs after the using block whether the write was committed or rolled back.
        ReleaseRef();
    }

    private void Folders_Errored(object sender, TEventArgs<string> e)
    {
        // A failed folder list is only logged; SyncStatus and IsSyncing are left unchanged.
        LogHelper.eLog(this, e.Data);
    }

    private void Folders_Complated(object sender, TEventArgs< AllFoldersResultModel>e)
    {
        using (var db = new QDB())
        {
            db.BeginTransaction();
            // Ids of the current user's local folders; each id the server sends is removed, and
            // the ids left over are deleted below.
            var folderList = db.QFolder.Where(m => m.UserId == MemCache.CurrentUser.UserId)
                .Select(m => m.Id).ToList();
            foreach (var item in e.Data.folders)
            {
                // Folders already stored go through InsertOrUpdate, and unseen ids go through a
                // plain Insert.
                if (folderList.Contains(item.id))
                {
                    db.QFolder
                        .InsertOrUpdate(() => new QFolder()
                        {
                            Id = item.id,
                            ParentId = item.parent_id,
                            CreateAt = item.create_at,
                            UpdateAt = item.update_at,
                            Deep = item.deep,
                            Name = item.name,
                            UserId = MemCache.CurrentUser.UserId
                        },
                        (m) => new QFolder()
                        {
                            Id = item.id,
                            ParentId = item.parent_id,
                            CreateAt = item.create_at,
                            UpdateAt = item.update_at,
                            Deep = item.deep,
                            Name = item.name,
                            UserId = MemCache.CurrentUser.UserId
                        });
                    folderList.Remove(item.id);
                }
                else
                {
                    db.QFolder
                        .Insert(() => new QFolder()
                        {
                            Id = item.id,
                            ParentId = item.parent_id,
                            CreateAt = item.create_at,
                            UpdateAt = item.update_at,
                            Deep = item.deep,
                            Name = item.name,
                            UserId = MemCache.CurrentUser.UserId
                        });
                }
            }
            
            // folderList holds only the current user's ids, so this delete touches only that
            // user's folders. Example: local {5,6} and server {6,7} update 6, insert 7 and delete
            // 5.
            db.QFolder
                .Delete(m => folderList.Contains(m.Id));
            db.CommitTransaction();
        }
    }
}

/// <summary>
/// Where a sync stands; MainWindow shows it in its status bar.
/// </summary>
internal enum SyncStatus
{
    Synced,
    Syncing,
    /// <summary>
    /// This class sets only Synced, Syncing and Unconnected.
    /// </summary>
    Unlogin,
    NeedUpgrade,
    Unconnected
}
