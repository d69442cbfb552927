/*
 * Holds the list of folder items returned by an API call, on top of the fields shared by other API
 * result models.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Q.MainExecute.Models.APIResult
{
	internal class FoldersItemModel : ResultModelBase
	{
		public List<FolderItemModel> folders { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
	}
}
