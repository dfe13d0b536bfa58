/*
 * Declares shared runtime types: an interface whose text-device open and close calls return int,
 * package flags as both a bitmask and ordinals, a line-break style, callback delegates and a
 * 16-bit boolean.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Security;
using Borland.Delphi;
using Borland.Delphi.System;
using D = Borland.Delphi.System;
namespace Borland.Delphi
{
	/*Factory interface for text devices.*/
	public interface ITextDeviceFactory
	{
		int Open(Text t, ushort Mode);
		int Close(Text t);
	}
	[global::System.Serializable]
	[global::System.FlagsAttribute]
	[TSetElementType(typeof(TPackageFlag))]
	public enum TPackageFlags : byte
	{
		/// <summary>
		/// Each bit value is 1 shifted left by the matching TPackageFlag ordinal, so pf_RunOnly,
		/// ordinal 2, is 4.
		/// </summary>
		pf_NeverBuild = 1,
		pf_DesignOnly = 2,
		pf_RunOnly = 4,
		pfDuplicateEnable = 8
	}
	public enum TPackageFlag : byte
	{
		pf_NeverBuild = 0,
		pf_DesignOnly = 1,
		pf_RunOnly = 2,
		pfDuplicateEnable = 3
	}
	public enum TTextLineBreakStyle : byte
	{
		tlbsLF = 0,
		tlbsCRLF = 1
	}
	public delegate void TVCLFreeNotify(object AInstance);
	public delegate string TVCLGetClassName(Type AType, string ASuggestedName);
	public delegate void TVCLInitLocaleOverride();
	[TSubrange]
	[TInt32Subrange(-2147483648, 2147483647, typeof(WordBool))]
	public enum WordBool : short
	{
		/// <summary>
		/// False is 0 and true is -1, with all 16 bits set.
		/// </summary>
		MinValue = 0,
		MaxValue = -1
	}
	public delegate void _FinalizeHandler();
}
namespace Borland.Delphi.System
{
}
