using System.Collections.Generic;
using System.Linq;
using Q.MainExecute.Models;
using Q.MainExecute.Models.APIResult;

namespace Q.MainExecute.Services.Ex
{
	internal static class ListEx
	{
		/// <summary>
		/// The tag names joined with the separator; a new tag has a name and no id yet.
		/// </summary>
		public static string ToListText(this List<TagModelBase> tags, string separator)
		{
			return string.Join(separator, tags.Select(t => t.name));
		}

		/// <summary>
		/// The tag names (values) or ids (keys) joined with R.TagSeparator.
		/// </summary>
		public static string ToListText(this Dictionary<long, string> tags, bool isValue)
		{
			return isValue ? string.Join(R.TagSeparator, tags.Values) : string.Join(R.TagSeparator, tags.Keys);
		}
	}
}
