/*
 * Describes a parameterless GET request for the folder list and the reply model it is typed with.
 * Each FolderItemModel links to its parent through id and parent_id, which are both longs, and
 * also carries deep and two timestamps typed as DateTime.
 */
using System;
using System.Collections.Generic;
using Q.MainExecute.Util;

namespace Q.MainExecute.Services.WebAPI
{
    class GetAllFolderListItem : HttpWebAPI_Base<AllFoldersResultModel>
    {
        
        public GetAllFolderListItem()
        {
            
            Method = HttpMethod.GET;
            RUrl = Encrypt.Decrypt("jvl37SBRQT0ZLR5e46Svug==");//folders/all
            
        }

    }

    class AllFoldersResultModel : Q.MainExecute.Models.APIResult.ResultModelBase
    {
        public List<FolderItemModel> folders { get; set; }
    }
    class FolderItemModel
    {
        public string name { get; set; }
        public DateTime update_at { get; set; }
        public DateTime create_at { get; set; }
        public int deep { get; set; }
        public long parent_id { get; set; }
        public long id { get; set; }

    }
}
