/*
 * Describes a note-deletion request: DELETE on the same route literal that CreateNoteItem posts
 * to. It carries a single note_id parameter keyed through Encrypt.Decrypt, and no default is set
 * for it.
 */
using Q.MainExecute.Util;

namespace Q.MainExecute.Services.WebAPI
{
    class DeleteNoteItem : HttpWebAPI_Base<Q.MainExecute.Models.APIResult.ResultModelBase>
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


        public DeleteNoteItem()
        {
            
            RUrl = Encrypt.Decrypt("2dMhJH5wG3eO0sh/MfBiaw==");//notes
            Method = HttpMethod.DELETE;
            
        }

    }
}
