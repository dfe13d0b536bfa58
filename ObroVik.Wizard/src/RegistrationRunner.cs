/*
 * Runs add-in registration for one build output. It either launches an external registration
 * executable or loads the output into a throwaway AppDomain and calls ADXPrimaryOutput there
 * through a remoting proxy. Errors from either path surface as exceptions thrown from Execute.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Security.Policy;

namespace ObroVik.Wizard {
    internal class RegistrationRunner {
        /// <summary>
        /// For the project kind matched below, the work goes to the external
        /// ObroVik.RegAddin.2005.exe next to this assembly. Any text it prints is thrown as the
        /// error, so it must print nothing on success. Every other kind runs ADXPrimaryOutput in a
        /// new AppDomain with a unique GUID name, unloaded in finally so the loaded add-in assembly
        /// is released.
        /// </summary>
        public static void Execute(string assemblyfile, ADXMode opMode, string kind, string configurationName, string projectFolder, int handle) {
            // Null evidence is passed straight to CreateDomain.
            Evidence evidence = null;
            AppDomain domain = null;
            string friendlyName = "ADXReg: " + Guid.NewGuid().ToString();
            string fullPath = System.IO.Path.GetFullPath(assemblyfile);
            // The project kind is matched by exact, case-sensitive string equality.
            if (kind == "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}") {
                // The executable is looked up in the folder this assembly was loaded from.
                string wizardsPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetAssembly(typeof(ADXPrimaryOutput)).Location);
                string regAddinPath = System.IO.Path.Combine(wizardsPath, "ObroVik.RegAddin.2005.exe");
                Process p = new Process();
                p.StartInfo.FileName = regAddinPath;
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardOutput = true;
                // The path is quoted so spaces survive, and it is passed as given rather than as
                // fullPath. The mode goes as its integer value.
                p.StartInfo.Arguments = "/regasm \"" + assemblyfile + "\" " + ((int)opMode).ToString();
                p.Start();
                // Standard output is read to the end before waiting. Waiting first could block if
                // the child fills the pipe. Standard error is not redirected, so it never reaches
                // the thrown message.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                p.Close();
                if (output != string.Empty) {
                    throw new Exception(output);
                }
            }
            else {
                ADXPrimaryOutput primaryOutput = null;
                AppDomain currentDomain = null;
                try {
                    currentDomain = AppDomain.CurrentDomain;
                    // The handler lets this domain resolve the wizard assembly when the proxy's
                    // type is unwrapped. It is detached in finally, and removing with a new
                    // delegate works because delegates compare by target and method.
                    currentDomain.AssemblyResolve += new ResolveEventHandler(AssemblyResolveEventHandler);
                    domain = AppDomain.CreateDomain(friendlyName, evidence);
                    if (domain == null) {
                        throw new ApplicationException("Unable to create an instance of the AppDomain class.");
                    }
                    // ADXPrimaryOutput is a MarshalByRefObject, so this returns a proxy and every
                    // call below runs inside the new domain. The add-in assembly is therefore
                    // loaded there, not here.
                    primaryOutput = (domain.CreateInstanceFromAndUnwrap(System.Reflection.Assembly.GetAssembly(typeof(ADXPrimaryOutput)).Location, typeof(ADXPrimaryOutput).FullName)) as ADXPrimaryOutput;
                    if (primaryOutput != null) {
                        primaryOutput.SetHandle(handle);
                        // The full path is passed because the other domain may resolve relative
                        // paths differently.
                        Exception exc = primaryOutput.RegisterPrimaryOutput(fullPath, (int)opMode, kind, configurationName, projectFolder, domain);
                        if (exc != null)
                            throw exc;
                    }
                    else {
                        throw new ApplicationException("Unable to create proxy for the ADXPrimaryOutput class.");
                    }
                }
                finally {
                    if (currentDomain != null) {
                        currentDomain.AssemblyResolve -= new ResolveEventHandler(AssemblyResolveEventHandler);
                    }
                    if (domain != null) {
                        // Unloading the domain releases the add-in assembly it loaded. This runs
                        // even when registration threw.
                        AppDomain.Unload(domain);
                    }
                }
            }
        }
        // Let's resolve the ADXPrimaryOutput lib assembly
        public static Assembly AssemblyResolveEventHandler(object sender, ResolveEventArgs args) {
            // Answers every failed resolution with this assembly, whatever name was requested.
            return Assembly.GetExecutingAssembly();
        }
    }
}
