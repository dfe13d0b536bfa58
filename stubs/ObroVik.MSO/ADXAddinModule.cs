// Stand-in for ObroVik.MSO's ADXAddinModule, the base class of an Office COM add-in: only the members the
// registration tool and the installer call.
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace ObroVik.MSO
{
    [Flags]
    public enum ADXOfficeHostApp
    {
        ohaUnknown = 0, ohaExcel = 1, ohaWord = 2, ohaOutlook = 4, ohaPowerPoint = 8, ohaAccess = 16,
        ohaProject = 32, ohaFrontPage = 64, ohaMapPoint = 128, ohaVisio = 256, ohaPublisher = 512
    }

    public class ADXAddinModule : Component
    {
        // where the module keeps the command bars it added to the hosts, one value per host
        internal const string CommandBarsKey = @"Software\ObroVik\CommandBars\";

        public string AddinName { get; set; } = "";
        public string Description { get; set; } = "";
        public bool RegisterForAllUsers { get; set; }
        public ADXOfficeHostApp SupportedApps { get; set; }
        public int LoadBehavior { get; set; } = 3;
        // the ProgID of the module's shim, which a generated module with a shim project sets
        public string ShimProgID { get; set; } = "";

        // the [ProgId] of the add-in class, else its full name (as COM registration does)
        public string GetProgID()
        {
            object[] a = GetType().GetCustomAttributes(typeof(ProgIdAttribute), false);
            return a.Length > 0 ? ((ProgIdAttribute)a[0]).Value : GetType().FullName;
        }

        // removes the add-in's command bars from the hosts, i.e. the record of them kept for this user
        public void UninstallControls()
        {
            Registry.CurrentUser.DeleteSubKeyTree(CommandBarsKey + GetProgID(), false);
        }
    }
}
