/*
 * Keeps the user's settings as typed properties on a SingletonService subclass. Each getter and
 * setter goes through the base class's GetUsedProp and SetUsedProp, with a key obtained from
 * kgbOBx7BanbFa22Hp9.ol99ukmDA. Most properties carry a Used attribute that names a group. The two
 * last-selected ids carry none. ExecuteUsedChanged raises one of five group events according to
 * the attribute's EventType, and the branch that raises NormalSettingChanged also rewrites the
 * startup entry through SetAutoRun. SetAutoRun writes a value under HKEY_CURRENT_USER, and when
 * that is refused it hands the same request to SetAutoRunImpl, which starts the given file as a
 * new process.
 */
using btFy13pd5uf4WC4h18;
using System;
using System.Diagnostics;
using System.IO;
using System.Security;
using System.Runtime.CompilerServices;
namespace Q.MainExecute.Services
{
	internal class SettingService : SingletonService<SettingService>
	{
		[Used("Normal")]
		public bool IsAutoStartup
		{
			get
			{
				// The getter and setter of a property pass the same key number, so they address
				// one stored value. A new property needs a key number that no other property uses.
				return base.GetUsedProp<bool>(kgbOBx7BanbFa22Hp9.ol99ukmDA(9576));
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				base.SetUsedProp<bool>(value, kgbOBx7BanbFa22Hp9.ol99ukmDA(9576));
			}
		}
		[Used("Normal")]
		public bool IsMiniToTaskBar
		{
			get
			{
				return base.GetUsedProp<bool>(kgbOBx7BanbFa22Hp9.ol99ukmDA(9606));
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				base.SetUsedProp<bool>(value, kgbOBx7BanbFa22Hp9.ol99ukmDA(9606));
			}
		}
		[Used("Normal")]
		public bool IsEveryTimeToTip
		{
			get
			{
				return base.GetUsedProp<bool>(kgbOBx7BanbFa22Hp9.ol99ukmDA(9640));
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				base.SetUsedProp<bool>(value, kgbOBx7BanbFa22Hp9.ol99ukmDA(9640));
			}
		}
		[Used("Normal")]
		public int AutoSaveTime
		{
			get
			{
				return base.GetUsedProp<int>(kgbOBx7BanbFa22Hp9.ol99ukmDA(9676));
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				base.SetUsedProp<int>(value, kgbOBx7BanbFa22Hp9.ol99ukmDA(9676));
			}
		}
		[Used("Editor")]
		public int DefaultFont
		{
			get
			{
				return base.GetUsedProp<int>(kgbOBx7BanbFa22Hp9.ol99ukmDA(9704));
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				base.SetUsedProp<int>(value, kgbOBx7BanbFa22Hp9.ol99ukmDA(9704));
			}
		}
		[Used("Editor")]
		public int DefaultFontSize
		{
			get
			{
				return base.GetUsedProp<int>(kgbOBx7BanbFa22Hp9.ol99ukmDA(9730));
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				base.SetUsedProp<int>(value, kgbOBx7BanbFa22Hp9.ol99ukmDA(9730));
			}
		}
		[Used("Editor")]
		public int DefaultRowBlank
		{
			get
			{
				return base.GetUsedProp<int>(kgbOBx7BanbFa22Hp9.ol99ukmDA(9764));
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				base.SetUsedProp<int>(value, kgbOBx7BanbFa22Hp9.ol99ukmDA(9764));
			}
		}
		[Used("Sync")]
		public int AutoSyncTime
		{
			get
			{
				return base.GetUsedProp<int>(kgbOBx7BanbFa22Hp9.ol99ukmDA(9798));
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				base.SetUsedProp<int>(value, kgbOBx7BanbFa22Hp9.ol99ukmDA(9798));
			}
		}
		[Used("Sync")]
		public bool NoteDetailToSync
		{
			get
			{
				return base.GetUsedProp<bool>(kgbOBx7BanbFa22Hp9.ol99ukmDA(9826));
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				base.SetUsedProp<bool>(value, kgbOBx7BanbFa22Hp9.ol99ukmDA(9826));
			}
		}
		[Used("Sync")]
		public bool NoteAttachToSync
		{
			get
			{
				return base.GetUsedProp<bool>(kgbOBx7BanbFa22Hp9.ol99ukmDA(9862));
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				base.SetUsedProp<bool>(value, kgbOBx7BanbFa22Hp9.ol99ukmDA(9862));
			}
		}
		[Used("Sync")]
		public bool ExitToSync
		{
			get
			{
				return base.GetUsedProp<bool>(kgbOBx7BanbFa22Hp9.ol99ukmDA(9898));
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				base.SetUsedProp<bool>(value, kgbOBx7BanbFa22Hp9.ol99ukmDA(9898));
			}
		}
		[Used("Sec")]
		public string LockPassword
		{
			get
			{
				// This value is stored through the same SetUsedProp path as every other setting.
				// ResetToDefault sets it to null.
				return base.GetUsedProp<string>(kgbOBx7BanbFa22Hp9.ol99ukmDA(9922));
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				base.SetUsedProp<string>(value, kgbOBx7BanbFa22Hp9.ol99ukmDA(9922));
			}
		}
		[Used("Sec")]
		public int AutoLockTime
		{
			get
			{
				return base.GetUsedProp<int>(kgbOBx7BanbFa22Hp9.ol99ukmDA(9950));
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				base.SetUsedProp<int>(value, kgbOBx7BanbFa22Hp9.ol99ukmDA(9950));
			}
		}
		[Used("Sec")]
		public bool AutoLoginToLock
		{
			get
			{
				return base.GetUsedProp<bool>(kgbOBx7BanbFa22Hp9.ol99ukmDA(9978));
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				base.SetUsedProp<bool>(value, kgbOBx7BanbFa22Hp9.ol99ukmDA(9978));
			}
		}
		[Used("Print")]
		public bool Print1
		{
			get
			{
				return base.GetUsedProp<bool>(kgbOBx7BanbFa22Hp9.ol99ukmDA(10012));
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				base.SetUsedProp<bool>(value, kgbOBx7BanbFa22Hp9.ol99ukmDA(10012));
			}
		}
		[Used("Print")]
		public bool Print2
		{
			get
			{
				return base.GetUsedProp<bool>(kgbOBx7BanbFa22Hp9.ol99ukmDA(10028));
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				base.SetUsedProp<bool>(value, kgbOBx7BanbFa22Hp9.ol99ukmDA(10028));
			}
		}
		[Used("Print")]
		public bool Print3
		{
			get
			{
				return base.GetUsedProp<bool>(kgbOBx7BanbFa22Hp9.ol99ukmDA(10044));
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				base.SetUsedProp<bool>(value, kgbOBx7BanbFa22Hp9.ol99ukmDA(10044));
			}
		}
		[Used("Print")]
		public bool Print4
		{
			get
			{
				return base.GetUsedProp<bool>(kgbOBx7BanbFa22Hp9.ol99ukmDA(10060));
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				base.SetUsedProp<bool>(value, kgbOBx7BanbFa22Hp9.ol99ukmDA(10060));
			}
		}
		[Used("Print")]
		public bool Print5
		{
			get
			{
				return base.GetUsedProp<bool>(kgbOBx7BanbFa22Hp9.ol99ukmDA(10076));
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				base.SetUsedProp<bool>(value, kgbOBx7BanbFa22Hp9.ol99ukmDA(10076));
			}
		}
		/// <summary>
		/// This property has no Used attribute, unlike the grouped settings above it.
		/// </summary>
		public long LastSelectedNoteId
		{
			get
			{
				return base.GetUsedProp<long>(kgbOBx7BanbFa22Hp9.ol99ukmDA(10092));
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				base.SetUsedProp<long>(value, kgbOBx7BanbFa22Hp9.ol99ukmDA(10092));
			}
		}
		public long LastSelectedFolderId
		{
			get
			{
				return base.GetUsedProp<long>(kgbOBx7BanbFa22Hp9.ol99ukmDA(10132));
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				base.SetUsedProp<long>(value, kgbOBx7BanbFa22Hp9.ol99ukmDA(10132));
			}
		}
		/// <summary>
		/// Notes are kept on the note server; this client has no local-only mode.
		/// </summary>
		public bool IsCloud
		{
			get { return true; }
		}
		public event EventHandler NormalSettingChanged;
		public event EventHandler EditorSettingChanged;
		public event EventHandler SyncSettingChanged;
		public event EventHandler SecSettingChanged;
		public event EventHandler PrintSettingChanged;
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void SetAutoRun(string fileName, bool isAutoRun)
		{
			// A null fileName falls back to the path of the running process's main module.
			if (fileName == null)
			{
				fileName = Process.GetCurrentProcess().MainModule.FileName;
			}
			Microsoft.Win32.RegistryKey registryKey = null;
			try
			{
				// This exception is not caught as a special case. It falls into the general catch
				// below and comes out wrapped in a new Exception.
				if (!File.Exists(fileName))
				{
					throw new Exception(kgbOBx7BanbFa22Hp9.ol99ukmDA(10176));
				}
				string valueName = kgbOBx7BanbFa22Hp9.ol99ukmDA(10194);
				// The subkey is opened writable. If OpenSubKey returns null, the subkey is created
				// instead, so registryKey is set before SetValue or DeleteValue runs.
				registryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(kgbOBx7BanbFa22Hp9.ol99ukmDA(10216), true);
				if (registryKey == null)
				{
					registryKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(kgbOBx7BanbFa22Hp9.ol99ukmDA(10216));
				}
				if (isAutoRun)
				{
					registryKey.SetValue(valueName, fileName);
				}
				else
				{
					// Passing false for throwOnMissingValue means disabling an entry that was
					// never written does nothing and does not throw.
					registryKey.DeleteValue(valueName, false);
				}
			}
			catch (SecurityException)
			{
				// When registry access is refused, the same request is retried through
				// SetAutoRunImpl instead of failing. Nothing reports back whether that retry
				// worked.
				SettingService.SetAutoRunImpl(fileName, isAutoRun);
			}
			catch (UnauthorizedAccessException)
			{
				SettingService.SetAutoRunImpl(fileName, isAutoRun);
			}
			catch (Exception ex)
			{
				// Any other failure, the missing-file case included, is rethrown as a plain
				// Exception whose message is the original's full ToString text. The original
				// exception type is lost.
				throw new Exception(ex.ToString());
			}
			finally
			{
				// The key is closed on every path, including the paths where the fallback ran or
				// an exception was rethrown.
				if (registryKey != null)
				{
					registryKey.Close();
				}
			}
		}
		/// <summary>
		/// Starts fileName through the shell with a fixed verb. The arguments are a fixed prefix
		/// followed by one of two fixed strings, chosen by isAutoRun. Any exception from
		/// Process.Start is discarded, so the caller cannot tell whether the process started.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void SetAutoRunImpl(string fileName, bool isAutoRun)
		{
			ProcessStartInfo processStartInfo = new ProcessStartInfo();
			processStartInfo.UseShellExecute = true;
			processStartInfo.Arguments = kgbOBx7BanbFa22Hp9.ol99ukmDA(10310) + ((isAutoRun ? kgbOBx7BanbFa22Hp9.ol99ukmDA(116) : kgbOBx7BanbFa22Hp9.ol99ukmDA(146)));
			// The new process inherits this process's current directory, not the directory that
			// holds fileName.
			processStartInfo.WorkingDirectory = Environment.CurrentDirectory;
			processStartInfo.FileName = fileName;
			processStartInfo.Verb = kgbOBx7BanbFa22Hp9.ol99ukmDA(10332);
			try
			{
				Process.Start(processStartInfo);
			}
			catch
			{
			}
		}
		/// <summary>
		/// A null EventType, or one that matches none of the five keys, returns without raising
		/// anything. Otherwise exactly one event fires. Each handler is copied to a local before
		/// the null check, so an unsubscribe between the check and the call cannot leave a null
		/// delegate to invoke.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void ExecuteUsedChanged(UsedAttribute attr)
		{
			string eventType = attr.EventType;
			if (eventType != null)
			{
				if (!(eventType == kgbOBx7BanbFa22Hp9.ol99ukmDA(10346)))
				{
					if (!(eventType == kgbOBx7BanbFa22Hp9.ol99ukmDA(10362)))
					{
						if (eventType != kgbOBx7BanbFa22Hp9.ol99ukmDA(10378))
						{
							if (eventType != kgbOBx7BanbFa22Hp9.ol99ukmDA(10390))
							{
								if (!(eventType == kgbOBx7BanbFa22Hp9.ol99ukmDA(10400)))
								{
									return;
								}
								// This event fires only when EventType matches the fifth key. Any
								// other value reaching this point returns at the line above.
								EventHandler eventHandler = this.PrintSettingChanged;
								if (eventHandler != null)
								{
									eventHandler(this, EventArgs.Empty);
								}
							}
							else
							{
								EventHandler eventHandler = this.SecSettingChanged;
								if (eventHandler != null)
								{
									eventHandler(this, EventArgs.Empty);
								}
							}
						}
						else
						{
							EventHandler eventHandler = this.SyncSettingChanged;
							if (eventHandler != null)
							{
								eventHandler(this, EventArgs.Empty);
							}
						}
					}
					else
					{
						EventHandler eventHandler = this.EditorSettingChanged;
						if (eventHandler != null)
						{
							eventHandler(this, EventArgs.Empty);
						}
					}
				}
				else
				{
					EventHandler eventHandler = this.NormalSettingChanged;
					if (eventHandler != null)
					{
						eventHandler(this, EventArgs.Empty);
					}
					// This call runs after the NormalSettingChanged handlers. A failure here,
					// rethrown by SetAutoRun as Exception, therefore reaches the caller after
					// subscribers have already been notified. Passing null makes SetAutoRun use
					// the running executable's path.
					SettingService.SetAutoRun(null, this.IsAutoStartup);
				}
			}
		}
		/// <summary>
		/// Every assignment here goes through its property setter, so each default is stored
		/// separately through SetUsedProp. ExitToSync, AutoLockTime, AutoLoginToLock,
		/// LastSelectedNoteId and LastSelectedFolderId are not assigned and keep their current
		/// values.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void ResetToDefault()
		{
			this.IsMiniToTaskBar = true;
			this.IsEveryTimeToTip = true;
			// A reset turns auto-startup on. If the change reaches ExecuteUsedChanged, SetAutoRun
			// then writes the startup entry.
			this.IsAutoStartup = true;
			this.AutoSaveTime = 1;
			this.AutoSyncTime = 1;
			this.DefaultFont = 1;
			this.DefaultFontSize = 2;
			this.DefaultRowBlank = 1;
			// Null is used here rather than an empty string, so code that reads LockPassword after
			// a reset must handle null.
			this.LockPassword = null;
			this.NoteAttachToSync = false;
			this.NoteDetailToSync = false;
			this.Print1 = true;
			this.Print2 = true;
			this.Print3 = true;
			this.Print4 = true;
			this.Print5 = true;
		}
		/// <summary>
		/// The constructor does no work of its own. Apart from the five events, the class holds no
		/// fields, so all of its state lives behind GetUsedProp and SetUsedProp.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public SettingService()
		{
		}
	}
}
