using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

using BorRTL = Borland.Delphi;

namespace ShellFolderBrowser
{
	/// <summary>The shell's BIF_ flags for the folder browser.</summary>
	[Flags]
	public enum TBrowseFlags
	{
		dlgOnlyFileSystem = 0x1,
		dlgEditBox = 0x10,
		dlgShowWarning = 0x20,
		dlgAllowCreateDir = 0x40
	}

	public delegate int TBrowseCallBackProc(IntPtr hwnd, int msg, IntPtr lParam, IntPtr lpData);

	/// <summary>
	/// The shell's folder browser (SHBrowseForFolder). Initialized is raised once the dialog is up;
	/// SetSelection is valid from then on. Where shell32 is missing, WinForms' FolderBrowserDialog
	/// stands in: Title becomes its description, dlgAllowCreateDir its new-folder button, and the
	/// selection set during Initialized is the folder it opens on.
	/// </summary>
	[BorRTL.TUnitName("ShellFolderBrowser")]
	public class TShellFolderBrowser : Component
	{
		private const int BFFM_INITIALIZED = 1;
		private const int BFFM_SETSELECTIONW = 0x400 + 103;

		internal string FTitle = "";
		internal TBrowseFlags FBrowseFlags;
		internal string FFolderPath = "";
		internal IntPtr FHandle = IntPtr.Zero;
		internal FolderBrowserDialog FFallback;
		/// <summary>Kept in a field so the collector cannot take it while the shell may call it.</summary>
		internal TBrowseCallBackProc FCallBack;

		public event EventHandler Initialized;

		public string Title
		{
			set { FTitle = value; }
		}

		public TBrowseFlags BrowseFlags
		{
			set { FBrowseFlags = value; }
		}

		[Browsable(false)]
		public string FolderPath
		{
			get { return FFolderPath; }
		}

		public bool ShowDialog(IWin32Window owner)
		{
			TBrowseInfo info = new TBrowseInfo();
			info.HWndOwner = owner.Handle;
			info.Displayname = new string('\0', 260);
			info.Title = FTitle;
			info.Flags = (int)FBrowseFlags;
			FCallBack = new TBrowseCallBackProc(BrowseCallBack);
			info.Callback = FCallBack;
			IntPtr pidl;
			try
			{
				pidl = Units.ShellFolderBrowser.SHBrowseForFolder(ref info);
			}
			catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
			{
				return ShowFolderBrowserDialog(owner);
			}
			finally
			{
				FHandle = IntPtr.Zero;
			}
			if (pidl == IntPtr.Zero)
			{
				return false;
			}
			StringBuilder path = new StringBuilder(260);
			Units.ShellFolderBrowser.SHGetPathFromIDList(pidl, path);
			Units.ShellFolderBrowser.SHMemFree(pidl);
			FFolderPath = path.ToString();
			return true;
		}

		private bool ShowFolderBrowserDialog(IWin32Window owner)
		{
			using (FFallback = new FolderBrowserDialog())
			{
				FFallback.Description = FTitle;
				FFallback.ShowNewFolderButton = (FBrowseFlags & TBrowseFlags.dlgAllowCreateDir) != 0;
				OnInitialized();
				bool result = FFallback.ShowDialog(owner) == DialogResult.OK && FFallback.SelectedPath != "";
				if (result)
				{
					FFolderPath = FFallback.SelectedPath;
				}
				FFallback = null;
				return result;
			}
		}

		private int BrowseCallBack(IntPtr hwnd, int msg, IntPtr lParam, IntPtr lpData)
		{
			if (msg == BFFM_INITIALIZED)
			{
				FHandle = hwnd;
				OnInitialized();
			}
			return 0;
		}

		protected virtual void OnInitialized()
		{
			if (Initialized != null)
			{
				Initialized(this, EventArgs.Empty);
			}
		}

		/// <summary>Selects a folder in the open dialog.</summary>
		public void SetSelection(string path)
		{
			if (FFallback != null)
			{
				FFallback.SelectedPath = path;
			}
			else if (FHandle != IntPtr.Zero)
			{
				IntPtr text = Marshal.StringToHGlobalUni(path);
				Units.ShellFolderBrowser.SendMessage(FHandle, BFFM_SETSELECTIONW, new IntPtr(1), text);
				Marshal.FreeHGlobal(text);
			}
		}

		static TShellFolderBrowser()
		{
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Units.ShellFolderBrowser).TypeHandle);
		}
	}
}

namespace ShellFolderBrowser.Units
{
	/// <summary>The ShellFolderBrowser unit: the shell functions the browser and its event args call.</summary>
	public class ShellFolderBrowser
	{
		[DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "SHBrowseForFolderW")]
		public static extern IntPtr SHBrowseForFolder(ref global::ShellFolderBrowser.TBrowseInfo lpbi);

		[DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "SHGetPathFromIDListW")]
		public static extern bool SHGetPathFromIDList(IntPtr pidl, StringBuilder pszPath);

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

		/// <summary>Frees a PIDL with the shell's allocator, the COM task allocator.</summary>
		public static void SHMemFree(IntPtr pidl)
		{
			Marshal.FreeCoTaskMem(pidl);
		}
	}
}
