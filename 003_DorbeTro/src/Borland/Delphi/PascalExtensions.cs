namespace Borland.Delphi
{
	using System;

	/*Factory interface for text devices.*/
	public interface ITextDeviceFactory
	{
		int Open(Text t, UInt16 Mode);
		int Close(Text t);
	}
	public enum TPackageFlag : byte
	{
		pf_NeverBuild,
		pf_DesignOnly,
		pf_RunOnly,
		pfDuplicateEnable
	}
	/// <summary>
	/// Each flag is a power of two, so a set of TPackageFlag values combines with bitwise OR into
	/// one byte.
	/// </summary>
	[Serializable]
	[Flags]
	[TSetElementType(typeof(TPackageFlag))]
	public enum TPackageFlags : byte
	{
		pf_NeverBuild = 1,
		pf_DesignOnly = 2,
		pf_RunOnly = 4,
		pfDuplicateEnable = 8
	}
	public enum TTextLineBreakStyle : byte
	{
		tlbsLF,
		tlbsCRLF
	}
	public delegate void TVCLFreeNotify(object AInstance);
	public delegate string TVCLGetClassName(Type AType, string ASuggestedName);
	public delegate void TVCLInitLocaleOverride();
	[TInt32Subrange(-2147483648, 2147483647, typeof(WordBool))]
	[TSubrange]
	public enum WordBool : short
	{
		/// <summary>
		/// False is zero and true is all bits set, so -1 is true.
		/// </summary>
		MinValue = 0,
		MaxValue = -1
	}
	public delegate void _FinalizeHandler();
}
