/*
 * Renames a folder by sending folder_id and name with PUT to Urls.folder, with the access token.
 * Both keys start empty, and empty entries are not sent.
 */
using Q.MainExecute.Models.APIResult;
using Q.MainExecute.Services.Core;

namespace Q.MainExecute.Services.WebAPI
{
	/// <summary>
	/// 重命名文件夹
	/// </summary>
	internal class RenameFolderItem : HttpWebAPI_Base<ResultModelBase>
	{
		public string folder_id { get { return Paramters["folder_id"]; } set { Paramters["folder_id"] = value; } }

		public string name { get { return Paramters["name"]; } set { Paramters["name"] = value; } }

		public RenameFolderItem()
		{
			Method = HttpMethod.PUT;
			RUrl = Urls.folder;
			folder_id = "";
			name = "";
		}
	}
}
