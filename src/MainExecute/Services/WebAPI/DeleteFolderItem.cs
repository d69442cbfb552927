/*
 * Describes a folder-deletion request sent with DELETE, carrying one folder_id parameter whose key
 * comes from Encrypt.Decrypt. Its route differs from CreateFolderItem's /notes/folder path, and
 * folder_id starts empty until the caller assigns the folder to remove.
 */
using Q.MainExecute.Util;

namespace Q.MainExecute.Services.WebAPI
{
    class DeleteFolderItem : HttpWebAPI_Base<Q.MainExecute.Models.APIResult.ResultModelBase>
    {
        public string folder_id
        {
            get
            {
                return Paramters[Encrypt.Decrypt("2dMhJH5wG3fdagGQ/KlX1g==")];// folder_id
            }
            set
            {
                Paramters[Encrypt.Decrypt("2dMhJH5wG3fdagGQ/KlX1g==")] = value;// folder_id
            }
        }

        public DeleteFolderItem()
        {
            
            RUrl = Encrypt.Decrypt("2dMhJH5wG3fBPEee4vCo+Q==");//subfolders
            Method = HttpMethod.DELETE;
            
            folder_id = "";
        }
            
    }
}
