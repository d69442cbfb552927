/*
 * These are WPF extension helpers. They show timed tips in a window's WindowInTipUC, build an API
 * user agent from cached app and OS versions, and let a borderless window be resized from its
 * edges. For resizing, AddWindowBorderNoneToResize hooks the window's events. On load, the content
 * is wrapped in a three-by-three grid with transparent edge rectangles. Moving over a rectangle
 * sets a resize cursor, and dragging one sends WM_SYSCOMMAND to the native handle stored in
 * HwndMap. That map is filled on SourceInitialized, so the hook must be attached before the window
 * is shown.
 */
using Q.MainExecute.Views.UCs;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Q.MainExecute.Services.Ex
{
	internal static class WindowEx
	{
		/// <summary>
		/// These caches are filled on first use by GetAppVersion, GetWinName and GetApiUserAgent,
		/// and are then kept for the life of the process.
		/// </summary>
		static Version? AppVersion = null;
		static string? WinName = null;
		static string? UserAgent = null;

		/// <summary>
		/// 用于记录HwndSource
		/// </summary>
		static Dictionary<Window, HwndSource> HwndMap = new Dictionary<Window, HwndSource>();

		/// <summary>
		/// Only ResizeWindow uses this, to hand a drag to the system's own sizing loop.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
		/// <summary>
		/// ResizePressed parses rectangle names with "Resize" removed into these members.
		/// ResizeWindow adds the value to 61440 to form the command's wParam.
		/// </summary>
		enum ResizeDirection
		{
			Left = 1,
			Right = 2,
			Top = 3,
			TopLeft = 4,
			TopRight = 5,
			Bottom = 6,
			BottomLeft = 7,
			BottomRight = 8
		}

		/// <summary>
		/// Opposite edges and opposite corners share a cursor, for example TopLeft and BottomRight
		/// both use the NW-SE arrow.
		/// </summary>
		static Dictionary<ResizeDirection, Cursor> cursors = new Dictionary<ResizeDirection, Cursor>() {
			{ ResizeDirection.Top, Cursors.SizeNS },
			{ ResizeDirection.Bottom, Cursors.SizeNS },
			{ ResizeDirection.Left, Cursors.SizeWE },
			{ ResizeDirection.Right, Cursors.SizeWE },
			{ ResizeDirection.TopLeft, Cursors.SizeNWSE },
			{ ResizeDirection.BottomRight, Cursors.SizeNWSE },
			{ ResizeDirection.TopRight, Cursors.SizeNESW },
			{ ResizeDirection.BottomLeft, Cursors.SizeNESW }
		};

		#region 在指定区域显示错误提示语句
		/// <summary>
		/// 在指定区域显示错误提示语句
		/// </summary>
		/// <param name="thisObject">错误提示区域：输入框 按钮</param>
		/// <param name="tipText">错误提示语句</param>
		/// <param name="duration"></param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		static void ShowTipImpl(ContentControl thisObject, string tipText, TimeSpan duration, WindowInTipType tipType = WindowInTipType.ErrorTip)
		{
			// The control may be the window itself or sit anywhere inside one. It must be inside a
			// window, because win is used below without a check.
			Window? win = null;
			if (thisObject is not Window window)
			{
				win = Window.GetWindow(thisObject);
			}
			else
			{
				win = window;
			}
			WindowInTipUC? ucBase = null;
			// The name scope lookup is tried first. If it fails, a non-public instance method
			// FindChildByName on the window's runtime type is called by reflection, so the window
			// type must declare it.
			var ucObj = win.FindName("windowInTipUC");
			if (ucObj == null)
			{
				var findChildMethod = win.GetType().GetMethod("FindChildByName", BindingFlags.NonPublic | BindingFlags.Instance);
				ucObj = findChildMethod.Invoke(win, new object[] { "windowInTipUC" });
				if (ucObj != null)
				{
					if (ucObj is WindowInTipUC tipUC)
					{
						ucBase = tipUC;
					}
				}
			}
			else
			{
				ucBase = ucObj as WindowInTipUC;
			}
			// A window without a tip control shows nothing and raises no error.
			if (ucBase == null)
				return;

			ucBase.FileMsgToShow(tipText,tipType, duration);
		}

		/// <summary>
		/// 在指定区域显示错误提示语句
		/// </summary>
		/// <param name="thisObject">错误提示区域：输入框 按钮</param>
		/// <param name="errTipText">错误提示语句</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void ShowErrorTip(this ContentControl thisObject, string errTipText)
		{
			// Dispatcher.Invoke blocks the calling thread until the tip has been shown on the UI
			// thread. The other overloads skip this, so they must be called on the UI thread.
			void DispatcherInvoke()
			{
				ShowTipImpl(thisObject, errTipText, TimeSpan.FromMilliseconds(1500), WindowInTipType.ErrorTip);
			}
			if(Application.Current.Dispatcher.Thread != Thread.CurrentThread)
			{
				Application.Current.Dispatcher.Invoke(DispatcherInvoke);
			}
			else
			{
				ShowTipImpl(thisObject, errTipText, TimeSpan.FromMilliseconds(1500), WindowInTipType.ErrorTip);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void ShowNormalTip(this ContentControl thisObject,string normalTipText)
		{
			// Normal tips last 500 ms, shorter than the 1500 ms used for error tips.
			ShowTipImpl(thisObject, normalTipText, TimeSpan.FromMilliseconds(500), WindowInTipType.NormalTip);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void ShowNormalTip(this ContentControl thisObject, string title, string normalTipText)
		{
			// The title and the text are joined by a full-width colon.
			ShowNormalTip(thisObject, title + "：" + normalTipText);
		}

		/// <summary>
		/// 在指定区域显示错误提示语句
		/// </summary>
		/// <param name="thisObject">错误提示区域：输入框 按钮</param>
		/// <param name="errTipText">错误提示语句</param>
		/// <param name="waitTipTS">显示错误多长时间后隐藏</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static async Task ShowErrorTip(this ContentControl thisObject, string errTipText, TimeSpan waitTipTS)
		{
			ShowTipImpl(thisObject, errTipText, waitTipTS, WindowInTipType.ErrorTip);
			// The delay does not hide the tip. It only lets a caller who awaits wait out the
			// display time.
			await Task.Delay(waitTipTS);
		}

		/// <summary>
		/// 在指定区域显示错误提示语句
		/// </summary>
		/// <param name="thisObject">错误提示区域：输入框 按钮</param>
		/// <param name="errTipText">错误提示语句</param>
		/// <param name="waitTipMS">显示错误多长时间后隐藏</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static async Task ShowErrorTip(this ContentControl thisObject, string errTipText, long waitTipMS = 500)
		{
			// A call with only a text binds to the two-argument overload, which takes no default
			// values, so this one runs only when a millisecond count is passed. The inner task is
			// not awaited, so the returned task finishes before the delay ends.
			_ = thisObject.ShowErrorTip(errTipText, TimeSpan.FromMilliseconds(waitTipMS));
		}
		#endregion

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetNtVersion(this object obj)
		{
			// Gives all four version parts, not just major and minor.
			return Environment.OSVersion.Version.ToString();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetWinName(this object obj)
		{
			// Major.Minor is mapped once, so "6.1" gives "Win7". Versions not listed leave WinName
			// null, which returns null and repeats the check on every call.
			if (WinName == null)
			{
				var osVer = Environment.OSVersion.Version.Major + "." + Environment.OSVersion.Version.Minor;
				switch (osVer)
				{
					case "6.3":
						WinName = "Win8.1";
						break;
					case "6.2":
						WinName = "Win8";
						break;
					case "6.1":
						WinName = "Win7";
						break;
					case "6.0":
						WinName = "WinVista";
						break;
					case "5.2":
						WinName = "WinXP";
						break;
				}
			}
			return WinName;

		}

		/// <summary>
		/// eg. 1.0.0.0
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Version GetAppVersion(this object obj)
		{
			if(AppVersion == null)
			{
				// Reads the version of the assembly that contains this class, not the one that
				// called it.
				AppVersion = Assembly.GetExecutingAssembly().GetName().Version;
			}
			return AppVersion;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetApiUserAgent(this object obj)
		{
			if (UserAgent == null)
			{
				UserAgent = $"{obj.GetAppVersion()}; {obj.GetNtVersion()}; {obj.GetWinName()}; uni;";
			}
			return UserAgent;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool AddWindowBorderNoneToResize(this Window me)
		{

			// Each hooked window keeps its HwndSource here until it closes, so that ResizeWindow
			// can get the native handle.
			me.SourceInitialized += (s, e) =>
			{
				// Every window that is hooked keeps an entry here until it closes.
				HwndMap[me] = PresentationSource.FromVisual((Visual)s) as HwndSource;
			};
			me.Closed += (s, e) => HwndMap.Remove(me);

			// The window-level MouseMove restores the arrow cursor, and Loaded wraps the content
			// in the resize grid.
			me.MouseMove += Me_MouseMove;
			me.Loaded += Me_Loaded;
			return true;
		}


		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void Me_Loaded(object sender, RoutedEventArgs e)
		{
			Window me = sender as Window;
			// A Grid tagged with this window means the content is already wrapped, so a second
			// Loaded does not nest another grid.
			if (me.Content is Grid && (me.Content as Grid).Tag == me)
				return;
			FrameworkElement fe = me.Content as FrameworkElement;
			Grid g = new Grid();
			g.Tag = me;
			// The outer columns and rows are twice the system resize frame thickness. The content
			// spans all cells, so the edge strips lie over it.
			g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(SystemParameters.ResizeFrameVerticalBorderWidth * 2, GridUnitType.Pixel) });
			g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
			g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(SystemParameters.ResizeFrameVerticalBorderWidth * 2, GridUnitType.Pixel) });
			g.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(SystemParameters.ResizeFrameHorizontalBorderHeight * 2, GridUnitType.Pixel) });
			g.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
			g.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(SystemParameters.ResizeFrameHorizontalBorderHeight * 2, GridUnitType.Pixel) });
			// The content is detached first, because an element can have only one logical parent
			// and adding it to the grid while it is still the window's content would throw.
			me.Content = null;
			g.Children.Add(fe);
			Grid.SetColumnSpan(fe, 3);
			Grid.SetRowSpan(fe, 3);

			// The rectangles are added after the content, so they sit above it in z-order and get
			// the mouse first. Each name must be "Resize" plus a ResizeDirection member name.
			AddRectangle("ResizeTopLeft", 0, 0, g, me);
			AddRectangle("ResizeTop", 1, 0, g, me);
			AddRectangle("ResizeTopRight", 2, 0, g, me);
			AddRectangle("ResizeLeft", 0, 1, g, me);
			AddRectangle("ResizeRight", 3, 1, g, me);
			AddRectangle("ResizeBottomLeft", 0, 3, g, me);
			AddRectangle("ResizeBottom", 1, 3, g, me);
			AddRectangle("ResizeBottomRight", 2, 3, g, me);
			me.Content = g;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void AddRectangle(string name, int col, int row, Grid grid, Window me)
		{
			Rectangle r = new Rectangle();
			// A transparent fill makes the rectangle hit-testable, which a null fill would not be.
			// The Tag lets ResizePressed find the window.
			r.Fill = Brushes.Transparent;
			r.Tag = me;
			r.Name = name;
			r.MouseMove += ResizePressed;
			grid.Children.Add(r);
			Grid.SetColumn(r, col);
			Grid.SetRow(r, row);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void Me_MouseMove(object sender, MouseEventArgs e)
		{
			// The cursor is left alone while the button is held, so a drag keeps its resize
			// cursor. Any element whose name contains "Resize" also keeps the current cursor.
			if (Mouse.LeftButton != MouseButtonState.Pressed)
			{
				FrameworkElement fe = e.OriginalSource as FrameworkElement;
				if (fe != null && !fe.Name.Contains("Resize"))
				{
					Window me = sender as Window;
					me.Cursor = Cursors.Arrow;
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void ResizePressed(object sender, MouseEventArgs e)
		{
			var win = Window.GetWindow(sender as FrameworkElement);
			// A maximized window is not resized from its edges.
			if (win.WindowState == WindowState.Maximized)
			{
				return;
			}
			FrameworkElement fe = sender as FrameworkElement;
			Window me = fe.Tag as Window;
			// For example, "ResizeTopLeft" becomes "TopLeft", which is ResizeDirection.TopLeft,
			// value 4.
			ResizeDirection direction = (ResizeDirection)Enum.Parse(typeof(ResizeDirection), fe.Name.Replace("Resize", ""));

			me.Cursor = cursors[direction];

			// Without a pressed button, moving only shows the cursor. Pressing starts the native
			// resize.
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				ResizeWindow(me, direction);
			}
		}
		private const int WM_SYSCOMMAND = 274;
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void ResizeWindow(Window me, ResizeDirection direction)
		{
			// For example, BottomRight (8) sends wParam 61448. The window must have gone through
			// SourceInitialized after being hooked, or the map lookup throws.
			SendMessage(HwndMap[me].Handle, WM_SYSCOMMAND, (IntPtr)(61440 + (int)direction), IntPtr.Zero);
		}
	}
}
