/*
 * Describes a DELETE request that targets a note by note_id on its own route, distinct from
 * DeleteNoteItem's. The parameter key matches DeleteNoteItem's, and no default is set.
 */
using Q.MainExecute.Util;

namespace Q.MainExecute.Services.WebAPI
{
    class DeleteTrashItem : HttpWebAPI_Base<Q.MainExecute.Models.APIResult.ResultModelBase>
    {
        public string note_id
        {
            get
            {
                return Paramters[Encrypt.Decrypt("2dMhJH5wG3euF94/g8PPCA==")];// note_id
            }
            set
            {
                Paramters[Encrypt.Decrypt("2dMhJH5wG3euF94/g8PPCA==")] = value;// note_id
            }
        }


        public DeleteTrashItem()
        {
            
            RUrl = Encrypt.Decrypt("2dMhJH5wG3dKH7URw7hC/Q==");//notes/trash
            Method = HttpMethod.DELETE;
            
        }

    }
}
