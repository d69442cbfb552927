/*
 * Moves a file or folder under another folder by POSTing folder_id and parent_id to /move with the
 * token. No keys are seeded, so the getters throw until set.
 */
using Q.MainExecute.Models.APIResult;

namespace Q.MainExecute.Services.WebAPI
{
	/// <summary>
	/// 移动文件或文件夹到另外一个文件夹下
	/// </summary>
	internal class MoveFolderItem : HttpWebAPI_Base<ResultModelBase>
	{
		public string folder_id { get { return Paramters["folder_id"]; } set { Paramters["folder_id"] = value; } }

		public string parent_id { get { return Paramters["parent_id"]; } set { Paramters["parent_id"] = value; } }

		public MoveFolderItem()
		{
			Method = HttpMethod.POST;
			RUrl = "/move";
		}
	}
}
