/*
 * Holds two fixed, shared lists of display text, one of font family names and one of font size
 * names.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Q.MainExecute.Models;

internal class Font
{

	public static List<string> FontFamilyList { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
		= new List<string>() {
			"仿宋_GB2312",
			"微软雅黑",
			"幼圆",
			"楷体_GB2312",
			"宋体",
			"隶书",
			"默认字体"
		};
	/// <summary>
	/// The setter is private, so other code can read these seven size names but cannot replace the
	/// list itself.
	/// </summary>
	public static List<string> FontSizeList { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
		= new List<string>() {
			"初号",
			"小初",
			"一号",
			"小一",
			"二号",
			"小二",
			"三号",
		};

}
