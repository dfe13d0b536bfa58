// Stand-in for what a new project needs of an installed Visual Studio: the .NET Framework SDK it installs (its root,
// HKLM\SOFTWARE\Microsoft\.NETFramework sdkInstallRootv2.0, is the Sdk folder next to the IDE stand-in, whose Bin
// holds the tlbimp stand-in) and a class-library template per language (ClassLibrary.vsz, MC++ClassLibrary.vsz for
// C++): the project engine's empty project plus the AssemblyInfo file of the language and, but for C++, System.dll.
using System;
using System.IO;
using Microsoft.Win32;

namespace VSStandIn
{
    public partial class Dte
    {
        public void InstallNewProjectPieces()
        {
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\.NETFramework"))
                if (k.GetValue("sdkInstallRootv2.0") == null)
                    k.SetValue("sdkInstallRootv2.0", Path.Combine(InstallDir, "Sdk") + Path.DirectorySeparatorChar);
            for (int i = 0; i < Languages.GetLength(0); i++)
                File.WriteAllText(Path.Combine(TemplateDir(Languages[i, 1]), Languages[i, 1] == VCKind ? "MC++ClassLibrary.vsz" : "ClassLibrary.vsz"),
                    "VSWIZARD 7.0\r\nWizard=" + EngineProgID + "\r\nParam=\"WIZARD_NAME = ClassLibrary\"\r\nParam=\"PROJECT_KIND = " + Languages[i, 1] + "\"\r\n");
        }

        void AddClassLibraryFiles(VsProject prj, object[] customParams)
        {
            if (Array.IndexOf(customParams, "WIZARD_NAME = ClassLibrary") < 0)
                return;
            string lang = LanguageRow(prj.Kind, 0), info = Path.Combine(prj.Directory, "AssemblyInfo" + LanguageRow(lang, 4));
            File.WriteAllText(info, Program.AssemblyInfo(lang));
            prj.AddItem(info, null);
            if (!prj.IsVC)
                ((LangProject)prj.LanguageObject).References.Add("System.dll");
        }
    }
}
