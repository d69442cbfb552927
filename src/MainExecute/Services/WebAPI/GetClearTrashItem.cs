using System.Threading.Tasks;
using Q.MainExecute.Models.APIResult;

namespace Q.MainExecute.Services.WebAPI
{
    /// <summary>
    /// 清空垃圾桶。Start returns the reply, or null when the request fails.
    /// </summary>
    class GetClearTrashItem : HttpWebAPI_Base<ClearTrashResultModel>
    {
        public GetClearTrashItem()
        {
            this.RUrl = "v7.notes.trash/clear";
            this.Method = HttpMethod.DELETE;
        }

        public new Task<ClearTrashResultModel> Start()
        {
            return StartAsync();
        }
    }

    /// <summary>
    /// This reply says 200 for success and carries its text in message.
    /// </summary>
    class ClearTrashResultModel : IResultModelBase
    {
        public long code { get; set; }
        public string message { get; set; }
        long IResultModelBase.Code { get { return code; } set { code = value; } }
        string IResultModelBase.Msg { get { return message; } set { message = value; } }
    }
}
