using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ObroVik.RegAddin;

namespace ObroVik.Wizard
{
    /// <summary>
    /// HRESULTs, interface IDs and the error report shared by the wizard and the package. The
    /// string helpers (CompareADXStrings, IndexOfADXString, ToUpperADXString) come from Globals.
    /// </summary>
    internal class NativeMethods : Globals
    {
        public const int S_OK = 0;
        public const int E_NOTIMPL = unchecked((int)0x80004001);
        public const int E_NOINTERFACE = unchecked((int)0x80004002);

        public static readonly Guid IID_IUnknown = new Guid("00000000-0000-0000-C000-000000000046");
        public static readonly Guid IID_IServiceProvider = new Guid("6D5140C1-7436-11CE-8034-00AA006009FA");
        public static readonly Guid IID_IObjectWithSite = new Guid("FC4801A3-2BA9-11CF-A229-00AA003D7352");

        public static bool Succeeded(int hr)
        {
            return hr >= 0;
        }

        public static bool Failed(int hr)
        {
            return hr < 0;
        }

        /// <summary>
        /// Shows the error to the user. It is called from catch blocks, so it never throws.
        /// </summary>
        public static void DoError(IWin32Window owner, Exception ex)
        {
            try
            {
                MessageBox.Show(owner, ex.Message, "ObroVik .NET", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch
            {
            }
        }
    }

    enum ADXNewProjectType
    {
        Addin,
        RTDServer,
        SmartTags
    };

    // The VC project engine's tool interfaces. The code only tests tools against them with "is"
    // and reaches every member late-bound, so they carry no members here.
    [Guid("80b63513-3e87-44a5-8e12-4ba7f981153e")] public interface IVCCLCompilerTool { }
    [Guid("6590d9e4-516e-447e-a9d9-a32c15bc562b")] public interface IVCLinkerTool { }
    [Guid("4cb3265a-dd3b-4f1e-bef8-88b68f27118d")] public interface IVCPreLinkEventTool { }
    [Guid("74d00da0-092b-4b51-a4d5-134233aebdf4")] public interface IVCPostBuildEventTool { }
    [Guid("e202e5ca-684b-4d9a-9485-6a2eee4937b6")] public interface IVCResourceCompilerTool { }
    [Guid("af958e5b-cab8-4aaa-9f6a-fb2fbadecd6e")] public interface IVCBscMakeTool { }
    [Guid("f5b8d246-74c0-4fd7-8522-3ecfd3e08a2d")] public interface IVCCustomBuildTool { }
    [Guid("2d745b8b-c934-47bd-ba16-ec0514ae4914")] public interface IVCMidlTool { }
}
