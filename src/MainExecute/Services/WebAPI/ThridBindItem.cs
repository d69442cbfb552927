/*
 * A request type with a ResultModelBase reply and no settings of its own.
 */
using Q.MainExecute.Models.APIResult;

namespace Q.MainExecute.Services.WebAPI
{
    class ThridBindItem : HttpWebAPI_Base<ResultModelBase>
    {
        public ThridBindItem()
        {
        }
    }
}
