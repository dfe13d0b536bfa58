/*
 * Defines the event argument types raised around a shell folder browse dialog, the structure
 * handed to the shell to describe that dialog, and a window object whose handle is zero.
 * TFolderSelChangedEventArgs carries a pidl for the newly selected folder. It resolves that pidl
 * to a path, and on Dispose hands it to SHMemFree, both through Units.ShellFolderBrowser.
 * TValidateFailedEventArgs lets a handler read the rejected text and set a flag for the caller to
 * read back. Each class has a nested MetaClass whose singleton Instance builds new objects through
 * Create, and each outer type's static constructor runs the unit's class constructor first.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

using BorRTL = Borland.Delphi;


namespace ShellFolderBrowser
{
	//event args
	[BorRTL.TUnitName("ShellFolderBrowser")]
	public class TFolderSelChangedEventArgs : System.EventArgs, System.IDisposable
	{
		#region Fields

		/// <summary>
		/// Pidl of the newly selected folder. CurSelFolderPidl returns this same pointer, not a
		/// copy, and Dispose passes it to SHMemFree.
		/// </summary>
		internal IntPtr FPIdlNewSelect;

		#endregion

		#region constructors and destructors

		/// <summary>
		/// Stores the pointer without copying or checking it, so IntPtr.Zero is accepted as is.
		/// </summary>
		public TFolderSelChangedEventArgs(IntPtr PIdlNewSelect)
		{
			this.FPIdlNewSelect = PIdlNewSelect;
		}

		/// <summary>
		/// Forces the class constructor of Units.ShellFolderBrowser to run before this type is used, so unit
		/// initialization always comes before any member access. The other types here do the same
		/// with their own unit.
		/// </summary>
		static TFolderSelChangedEventArgs()
		{
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Units.ShellFolderBrowser).TypeHandle);
		}

		#endregion

		#region Methods

		/// <summary>
		/// Callers get the raw pointer that this object later passes to SHMemFree in Dispose, so
		/// any use of it belongs before that call.
		/// </summary>
		public IntPtr CurSelFolderPidl()
		{
			IntPtr Result = default(IntPtr);

			Result = FPIdlNewSelect;
			return Result ;
		}

		/// <summary>
		/// Builds a fresh buffer on every call, so repeated calls query the shell again rather than
		/// caching a path.
		/// </summary>
		public String CurSelFolderPath()
		{
			String Result = default(String);

			// Capacity 260 matches the Windows MAX_PATH length, the size the shell path call
			// expects its output buffer to hold.
			var path = new StringBuilder(260);
			Units.ShellFolderBrowser.SHGetPathFromIDList(FPIdlNewSelect, path);
			// Returns whatever text the buffer holds after the call; if nothing was written, that
			// is an empty string.
			Result = path.ToString();

			return Result ;
		}

		/// <summary>
		/// Ties ownership of the constructor's pointer to this object: disposing it passes that
		/// pidl to Units.ShellFolderBrowser.SHMemFree.
		/// </summary>
		public void Dispose()
		{
			Units.ShellFolderBrowser.SHMemFree(FPIdlNewSelect);
		}

		#endregion

		#region Nested classes

		/// <summary>
		/// Class reference for TFolderSelChangedEventArgs. Its static constructor sets Instance
		/// before running the outer type's class constructor, and Create wraps a pidl in a new
		/// event args object typed as object.
		/// </summary>
		[System.CLSCompliant(false)]
		[System.Runtime.InteropServices.ComVisible(false)]
		public class MetaClass : BorRTL.TClass
		{
			public static MetaClass Instance;
			public MetaClass()
			{
				this.FInstanceTypeHandle = typeof(TFolderSelChangedEventArgs).TypeHandle;
			}
			static MetaClass()
			{
				Instance = new MetaClass();
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TFolderSelChangedEventArgs).TypeHandle);
			}
			virtual public System.Object Create(IntPtr PIdlNewSelect)
			{
				System.Object Result = default(System.Object);

				Result = new TFolderSelChangedEventArgs(PIdlNewSelect);
				return Result ;
			}
		}
		#endregion
	}

	[BorRTL.TUnitName("ShellFolderBrowser")]
	public class TIUnknownObtainedEventArgs : System.EventArgs
	{
		#region Fields

		/// <summary>
		/// Holds the object given to the constructor with no type or null check, exposed read-only
		/// through SiteUnknown.
		/// </summary>
		internal Object FSiteUnknown;

		#endregion

		#region constructors and destructors

		public TIUnknownObtainedEventArgs(Object SiteUnknown)
		{
			this.FSiteUnknown = SiteUnknown;
		}

		static TIUnknownObtainedEventArgs()
		{
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Units.ShellFolderBrowser).TypeHandle);
		}

		#endregion

		#region

		[System.ComponentModel.Browsable(false)]
		public Object SiteUnknown
		{
			get  { return FSiteUnknown; }
		}

		#endregion

		#region Nested classes

		/// <summary>
		/// As with the other MetaClass types, Create forwards its argument to the public
		/// constructor and returns the result typed as object.
		/// </summary>
		[System.CLSCompliant(false)]
		[System.Runtime.InteropServices.ComVisible(false)]
		public class MetaClass : BorRTL.TClass
		{
			public static MetaClass Instance;
			public MetaClass()
			{
				this.FInstanceTypeHandle = typeof(TIUnknownObtainedEventArgs).TypeHandle;
			}
			static MetaClass()
			{
				Instance = new MetaClass();
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TIUnknownObtainedEventArgs).TypeHandle);
			}
			virtual public System.Object Create(System.Object SiteUnknown)
			{
				System.Object Result = default(System.Object);

				Result = new TIUnknownObtainedEventArgs(SiteUnknown);
				return Result ;
			}
		}
		#endregion
	}

	[BorRTL.TUnitName("ShellFolderBrowser")]
	public class TValidateFailedEventArgs
	{
		#region Fields

		/// <summary>
		/// Text that failed validation, fixed at construction and only readable afterwards.
		/// </summary>
		internal String FInvalidText;
		/// <summary>
		/// Starts false in the constructor and changes only through the DismissDialog setter.
		/// </summary>
		internal bool FDismissDialog;

		#endregion

		#region constructors and destructors

		public TValidateFailedEventArgs(String InvalidText)
		{
			this.FDismissDialog = false;
			this.FInvalidText = InvalidText;
		}

		static TValidateFailedEventArgs()
		{
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Units.ShellFolderBrowser).TypeHandle);
		}

		#endregion

		#region

		[System.ComponentModel.Browsable(false)]
		public String InvalidText
		{
			get  { return FInvalidText; }
		}

		[System.ComponentModel.Browsable(false)]
		public bool DismissDialog
		{
			get  { return FDismissDialog; }
			set
			{
				FDismissDialog = value;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Free, ClassType and the class-query methods below each pass straight through to the
		/// matching BorRTL.TObjectHelper method.
		/// </summary>
		public void Free()
		{
			BorRTL.TObjectHelper.Free(this);
		}
		#endregion



		[return: BorRTL.TAliasType(typeof(BorRTL.TClass))]
		public BorRTL.TClass ClassType()
		{
			return BorRTL.TObjectHelper.ClassType(this);
		}

		/// <summary>
		/// Static queries take the MetaClass explicitly as Self, so they answer for the class
		/// rather than for an instance.
		/// </summary>
		[BorRTL.TMethod(4u)]
		static public String ClassName(TValidateFailedEventArgs.MetaClass Self)
		{
			return BorRTL.TObjectHelper.ClassName(Self);
		}

		[BorRTL.TMethod(4u)]
		static public bool ClassNameIs(TValidateFailedEventArgs.MetaClass Self, [System.Runtime.InteropServices.InAttribute()] 
		String Name)
		{
			return BorRTL.TObjectHelper.ClassNameIs(Self, Name);
		}

		[BorRTL.TMethod(4u)]
		[return: BorRTL.TAliasType(typeof(BorRTL.TClass))]
		static public BorRTL.TClass ClassParent(TValidateFailedEventArgs.MetaClass Self)
		{
			return BorRTL.TObjectHelper.ClassParent(Self);
		}

		[BorRTL.TMethod(4u)]
		static public System.Type ClassInfo(TValidateFailedEventArgs.MetaClass Self)
		{
			return BorRTL.TObjectHelper.ClassInfo(Self);
		}

		[BorRTL.TMethod(4u)]
		static public bool InheritsFrom(TValidateFailedEventArgs.MetaClass Self, BorRTL.TClass AClass)
		{
			return BorRTL.TObjectHelper.InheritsFrom(Self, AClass);
		}

		[BorRTL.TMethod(4u)]
		static public System.Reflection.MemberInfo MethodAddress(TValidateFailedEventArgs.MetaClass Self, [System.Runtime.InteropServices.InAttribute()] 
		String AName)
		{
			return BorRTL.TObjectHelper.MethodAddress(Self, AName);
		}

		[BorRTL.TMethod(4u)]
		static public System.String MethodName(TValidateFailedEventArgs.MetaClass Self, System.Reflection.MemberInfo ACode)
		{
			return BorRTL.TObjectHelper.MethodName(Self, ACode);
		}

		public System.Object FieldAddress([System.Runtime.InteropServices.InAttribute()] 
		String AName)
		{
			return BorRTL.TObjectHelper.FieldAddress(this, AName);
		}

		/// <summary>
		/// Message is passed by reference, so the helper may replace the caller's object.
		/// </summary>
		public void Dispatch(ref System.Object Message)
		{
			BorRTL.TObjectHelper.Dispatch(this, ref Message);
		}

		#region Nested classes

		[System.Runtime.InteropServices.ComVisible(false)]
		[System.CLSCompliant(false)]
		public class MetaClass : BorRTL.TClass
		{
			public static MetaClass Instance;
			public MetaClass()
			{
				this.FInstanceTypeHandle = typeof(TValidateFailedEventArgs).TypeHandle;
			}
			static MetaClass()
			{
				Instance = new MetaClass();
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TValidateFailedEventArgs).TypeHandle);
			}
			/// <summary>
			/// Every object built here starts with DismissDialog false.
			/// </summary>
			virtual public System.Object Create(String InvalidText)
			{
				System.Object Result = default(System.Object);

				Result = new TValidateFailedEventArgs(InvalidText);
				return Result ;
			}
		}
		#endregion
	}

	#region Supplementals

	/// <summary>
	/// Field order and types follow the shell BROWSEINFO structure, down to its trailing image
	/// index, and the fields are marshalled sequentially. Fields must not be reordered or retyped.
	/// </summary>
	public struct TBrowseInfo
	{
		/// <summary>
		/// Owner window for the dialog; IntPtr.Zero gives it no owner.
		/// </summary>
		public IntPtr HWndOwner;
		/// <summary>
		/// Root pidl for the browse tree; IntPtr.Zero lets the shell start at its default root.
		/// </summary>
		public IntPtr PIdlRoot;
		/// <summary>
		/// Marshalled as LPTStr, so the string is sent in the platform's character width.
		/// </summary>
		[System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPTStr)]
		public System.String Displayname;
		[System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPTStr)]
		public System.String Title;
		public int Flags;
		/// <summary>
		/// Marshalled as a function pointer. The delegate must stay referenced for as long as
		/// native code can call it, because the pointer alone does not keep it from being
		/// collected.
		/// </summary>
		[System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.FunctionPtr)]
		public TBrowseCallBackProc Callback;
		/// <summary>
		/// Passed through to the callback unchanged.
		/// </summary>
		public IntPtr LParam;
		public int Image;

		static TBrowseInfo()
		{
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Units.ShellFolderBrowser).TypeHandle);
		}
	}
	#endregion

	/// <summary>
	/// Supplies an IWin32Window whose Handle is IntPtr.Zero, for calls that take a window object
	/// where a zero handle is wanted.
	/// </summary>
	[BorRTL.TUnitName("ShellFolderBrowser")]
	public class TNullWindow : System.Windows.Forms.IWin32Window
	{
		#region Fields

		internal IntPtr FHandle;

		#endregion

		#region constructors and destructors

		public TNullWindow()
		{
			// Set only here, so Handle always returns IntPtr.Zero.
			FHandle = IntPtr.Zero;
		}

		static TNullWindow()
		{
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Units.ShellFolderBrowser).TypeHandle);
		}

		#endregion

		#region 

		#region IWin32Window Members

		public IntPtr Handle
		{
			get { return FHandle; }
		}

		#endregion

		#endregion

		#region Methods

		/// <summary>
		/// Free and the members that follow are the same BorRTL.TObjectHelper pass-throughs as in
		/// TValidateFailedEventArgs.
		/// </summary>
		public void Free()
		{
			BorRTL.TObjectHelper.Free(this);
		}
		#endregion



		[return: BorRTL.TAliasType(typeof(BorRTL.TClass))]
		public BorRTL.TClass ClassType()
		{
			return BorRTL.TObjectHelper.ClassType(this);
		}

		[BorRTL.TMethod(4u)]
		static public String ClassName(TNullWindow.MetaClass Self)
		{
			return BorRTL.TObjectHelper.ClassName(Self);
		}

		[BorRTL.TMethod(4u)]
		static public bool ClassNameIs(TNullWindow.MetaClass Self, [System.Runtime.InteropServices.InAttribute()] 
		String Name)
		{
			return BorRTL.TObjectHelper.ClassNameIs(Self, Name);
		}

		[BorRTL.TMethod(4u)]
		[return: BorRTL.TAliasType(typeof(BorRTL.TClass))]
		static public BorRTL.TClass ClassParent(TNullWindow.MetaClass Self)
		{
			return BorRTL.TObjectHelper.ClassParent(Self);
		}

		[BorRTL.TMethod(4u)]
		static public System.Type ClassInfo(TNullWindow.MetaClass Self)
		{
			return BorRTL.TObjectHelper.ClassInfo(Self);
		}

		[BorRTL.TMethod(4u)]
		static public bool InheritsFrom(TNullWindow.MetaClass Self, BorRTL.TClass AClass)
		{
			return BorRTL.TObjectHelper.InheritsFrom(Self, AClass);
		}

		[BorRTL.TMethod(4u)]
		static public System.Reflection.MemberInfo MethodAddress(TNullWindow.MetaClass Self, [System.Runtime.InteropServices.InAttribute()] 
		String AName)
		{
			return BorRTL.TObjectHelper.MethodAddress(Self, AName);
		}

		[BorRTL.TMethod(4u)]
		static public System.String MethodName(TNullWindow.MetaClass Self, System.Reflection.MemberInfo ACode)
		{
			return BorRTL.TObjectHelper.MethodName(Self, ACode);
		}

		public System.Object FieldAddress([System.Runtime.InteropServices.InAttribute()] 
		String AName)
		{
			return BorRTL.TObjectHelper.FieldAddress(this, AName);
		}

		public void Dispatch(ref System.Object Message)
		{
			BorRTL.TObjectHelper.Dispatch(this, ref Message);
		}

		#region Nested classes

		/// <summary>
		/// Create takes no arguments, so every window it builds has the zero handle.
		/// </summary>
		[System.CLSCompliant(false)]
		[System.Runtime.InteropServices.ComVisible(false)]
		public class MetaClass : BorRTL.TClass
		{
			public static MetaClass Instance;
			public MetaClass()
			{
				this.FInstanceTypeHandle = typeof(TNullWindow).TypeHandle;
			}
			static MetaClass()
			{
				Instance = new MetaClass();
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TNullWindow).TypeHandle);
			}
			virtual public System.Object Create()
			{
				System.Object Result = default(System.Object);

				Result = new TNullWindow();
				return Result ;
			}
		}
		#endregion
	}
}
