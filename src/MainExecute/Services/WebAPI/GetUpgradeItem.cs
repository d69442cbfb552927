/*
 * Sends a GET to v7.users.upgrade and parses the reply as a ClientVersionModel.
 */
namespace Q.MainExecute.Services.WebAPI
{
    class GetUpgradeItem : HttpWebAPI_Base<ClientVersionModel>
    {
        public GetUpgradeItem()
        {
            this.RUrl = "v7.users.upgrade";
            this.Method = HttpMethod.GET;
        }
    }
}
