using System;

namespace ObroVik.Wizard
{
    /// <summary>
    /// The package writes Register/Unregister; ADXPrimaryOutput reads the same values as
    /// ADXRegister/ADXUnregister, and ObroVik.RegAddin.2005.exe /regasm takes them as "1"/"2".
    /// </summary>
    public enum ADXMode
    {
        Unknown = 0,
        Register = 1,
        Unregister = 2,
        ADXRegister = Register,
        ADXUnregister = Unregister
    }

    /// <summary>
    /// The command set of the Register (256) and Unregister (257) commands of CTMENU 1000.
    /// </summary>
    public static class GuidList
    {
        public static readonly Guid guidADXPackageCmdSet = new Guid("2A961745-BE99-4F79-AC15-1CAE393A8EB3");
    }
}
