/*
 * Maps the shell's COM calls on IVsPackage and IOleCommandTarget onto protected virtuals, so a
 * derived package overrides only what it needs. Anything not overridden answers with a fixed
 * E_NOTIMPL or OLECMDERR_E_NOTSUPPORTED code. SetSite stores the OLE service provider and runs
 * Initialize only for a non-null one. GetService resolves services through that stored site, so it
 * finds nothing before siting. Close goes through Dispose, which clears the site, so after closing
 * GetService returns null for every type.
 */
using System;
using System.Runtime.InteropServices;

using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace ObroVik.Wizard
{
    /// <summary>
    /// Base of the package: the interfaces the shell calls (siting, commands, close) mapped onto the
    /// virtuals a package overrides. The site is the shell's OLE service provider.
    /// </summary>
    [ComVisible(true)]
    public abstract class VSPackage : IVsPackage, IOleCommandTarget, System.IServiceProvider, IDisposable
    {
        /// <summary>
        /// Set by IVsPackage.SetSite and cleared by Dispose(true); null before siting and after
        /// close.
        /// </summary>
        IOleServiceProvider site;

        protected VSPackage()
        {
        }

        protected virtual void Initialize()
        {
        }

        protected virtual void ResetDefaults(uint flags)
        {
        }

        /// <summary>
        /// Answers E_NOTIMPL unless overridden; the explicit IVsPackage.CreateTool hands this
        /// result straight back to the shell.
        /// </summary>
        protected virtual int CreateTool(ref Guid persistenceSlot)
        {
            return NativeMethods.E_NOTIMPL;
        }

        /// <summary>
        /// The default allows closing; IVsPackage.QueryClose turns the result into the 1 or 0 flag
        /// the shell reads.
        /// </summary>
        protected virtual bool QueryClose()
        {
            return true;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                this.site = null;
        }

        protected virtual int QueryStatus(ref Guid guidCmdGroup, uint cCmds, OLECMD[] prgCmds, IntPtr pCmdText)
        {
            return -2147221248; // OLECMDERR_E_NOTSUPPORTED
        }

        protected virtual int Exec(ref Guid guidCmdGroup, uint cmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            return -2147221248; // OLECMDERR_E_NOTSUPPORTED
        }

        /// <summary>
        /// The site itself is the answer for the OLE service provider; other services are asked of it.
        /// </summary>
        public object GetService(Type serviceType)
        {
            // A request for the OLE provider itself returns the stored site as is, null included,
            // without wrapping it.
            if (serviceType == typeof(IOleServiceProvider))
                return this.site;
            if (this.site == null)
                return null;
            // A new ServiceProvider over the site serves this one lookup and is disposed when the
            // call returns.
            using (ServiceProvider serviceProvider = new ServiceProvider(this.site))
            {
                return serviceProvider.GetService(serviceType);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #region IVsPackage Members

        int IVsPackage.SetSite(IOleServiceProvider psp)
        {
            this.site = psp;
            // A null provider clears the site without calling Initialize, so Initialize runs only
            // when a real site arrives.
            if (psp != null)
                Initialize();
            return NativeMethods.S_OK;
        }

        int IVsPackage.QueryClose(out int pfCanClose)
        {
            pfCanClose = QueryClose() ? 1 : 0;
            return NativeMethods.S_OK;
        }

        int IVsPackage.Close()
        {
            // Disposing here drops the site, and the shell is always told S_OK.
            Dispose();
            return NativeMethods.S_OK;
        }

        int IVsPackage.GetAutomationObject(string pszPropName, out object ppDisp)
        {
            ppDisp = null;
            return NativeMethods.E_NOTIMPL;
        }

        int IVsPackage.CreateTool(ref Guid rguidPersistenceSlot)
        {
            return CreateTool(ref rguidPersistenceSlot);
        }

        int IVsPackage.ResetDefaults(uint grfFlags)
        {
            ResetDefaults(grfFlags);
            return NativeMethods.S_OK;
        }

        int IVsPackage.GetPropertyPage(ref Guid rguidPage, VSPROPSHEETPAGE[] ppage)
        {
            return NativeMethods.E_NOTIMPL;
        }

        #endregion

        #region IOleCommandTarget Members

        int IOleCommandTarget.QueryStatus(ref Guid pguidCmdGroup, uint cCmds, OLECMD[] prgCmds, IntPtr pCmdText)
        {
            return QueryStatus(ref pguidCmdGroup, cCmds, prgCmds, pCmdText);
        }

        int IOleCommandTarget.Exec(ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            return Exec(ref pguidCmdGroup, nCmdID, nCmdexecopt, pvaIn, pvaOut);
        }

        #endregion
    }
}
