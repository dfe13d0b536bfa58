/*
 * Adapts a COM IServiceProvider to System.IServiceProvider so managed code can look services up by
 * Type or GUID, and exposes the same lookups through IObjectWithSite. Every lookup goes through
 * the private GetService(Guid, Type). It answers two interface IDs locally and forwards the rest
 * to QueryService. SetSite can swap the wrapped provider later, and Dispose drops it.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.OLE.Interop;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace ObroVik.Wizard {
    internal sealed class ServiceProvider : System.IServiceProvider, System.IDisposable, IObjectWithSite {
        private IOleServiceProvider serviceProvider;
        static TraceSwitch TRACESERVICE = new TraceSwitch("TRACESERVICE", "ServiceProvider: Trace service provider requests.");
        public ServiceProvider(IOleServiceProvider sp) {
            if (sp == null) {
                throw new ArgumentNullException("sp");
            }
            this.serviceProvider = sp;
        }
        /// <summary>
        /// Only drops the reference; no COM release is done here. Afterwards GetService(Type)
        /// returns null.
        /// </summary>
        public void Dispose() {
            if (serviceProvider != null) {
                serviceProvider = null;
            }
        }
        /// <summary>
        /// Looks up by the type's GUID, which for a COM interface type is its IID.
        /// </summary>
        public object GetService(Type serviceType) {
            if (serviceType == null) {
                throw new ArgumentNullException("serviceType");
            }

            if (serviceProvider == null) {
                return null;
            }

            return this.GetService(serviceType.GUID, serviceType);
        }
        public object GetService(Guid guid) {
            return this.GetService(guid, null);
        }
        private object GetService(Guid guid, Type serviceType) {
            object service = null;
            // Guid.Empty is never forwarded, so it always gives null.
            if (guid.Equals(Guid.Empty)) {
                return null;
            }
            // These two IDs are answered without a COM call: the wrapped provider itself, or this
            // wrapper.
            if (guid.Equals(NativeMethods.IID_IServiceProvider)) {
                return serviceProvider;
            }
            else if (guid.Equals(NativeMethods.IID_IObjectWithSite)) {
                return this;
            }
            IntPtr serviceIntPtr;
            Guid guidService = NativeMethods.IID_IUnknown;
            // Asks for the service as IUnknown. A failing HRESULT yields null rather than an
            // exception.
            int hr = serviceProvider.QueryService(ref guid, ref guidService, out serviceIntPtr);
            if (NativeMethods.Succeeded(hr)) {
                try {
                    service = Marshal.GetObjectForIUnknown(serviceIntPtr);
                }
                finally {
                    // The runtime wrapper keeps its own reference, so the one returned by
                    // QueryService is released even if wrapping throws.
                    Marshal.Release(serviceIntPtr);
                }
            }
            else {
                service = null;
            }
            return service;
        }
        /// <summary>
        /// Looks the site up through the same GetService path. Null throws E_NOINTERFACE; otherwise
        /// the requested interface is queried from it.
        /// </summary>
        void IObjectWithSite.GetSite(ref Guid riid, out IntPtr ppvSite) {
            object site = GetService(riid);
            if (site == null) {
                Marshal.ThrowExceptionForHR(NativeMethods.E_NOINTERFACE);
            }
            IntPtr pUnknownForSite = Marshal.GetIUnknownForObject(site);
            int hr = Marshal.QueryInterface(pUnknownForSite, ref riid, out ppvSite);
            // The temporary IUnknown is released. ppvSite keeps the reference taken by
            // QueryInterface, for the caller to release.
            Marshal.Release(pUnknownForSite);
            if (NativeMethods.Failed(hr)) {
                Marshal.ThrowExceptionForHR(hr);
            }
        }
        /// <summary>
        /// A null site, or one without IServiceProvider, is ignored and the current provider is
        /// kept.
        /// </summary>
        void IObjectWithSite.SetSite(object pUnkSite) {
            if (pUnkSite is IOleServiceProvider) {
                this.serviceProvider = (IOleServiceProvider)pUnkSite;
            }
        }
    }
}
