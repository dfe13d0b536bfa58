// Stand-in for Windows' COM registration of managed classes (what regasm and RegistrationServices write to HKCR).
// The real API is used first; where it throws NotImplementedException (Mono) the same keys are written in Mono's registry.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace ComStandIn
{
    public class RegistrationServices : System.Runtime.InteropServices.RegistrationServices
    {
        const string ManagedCategory = "{62C8FE65-4EBB-45E7-B440-6E39B2CDBF29}";

        public override Type[] GetRegistrableTypesInAssembly(Assembly assembly)
        {
            try { return base.GetRegistrableTypesInAssembly(assembly); }
            catch (NotImplementedException) { }
            List<Type> list = new List<Type>();
            // The fallback keeps only classes, whereas the real service also registers COM-visible
            // public value types, under Record keys.
            foreach (Type t in assembly.GetExportedTypes())
                if (t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition && !t.IsImport
                    && t.GetConstructor(Type.EmptyTypes) != null && IsComVisible(t))
                    list.Add(t);
            return list.ToArray();
        }

        public override bool RegisterAssembly(Assembly assembly, AssemblyRegistrationFlags flags)
        {
            try { return base.RegisterAssembly(assembly, flags); }
            catch (NotImplementedException) { }
            Type[] types = GetRegistrableTypesInAssembly(assembly);
            foreach (Type t in types)
            {
                string clsid = Com.ClassId(t), progID = GetProgIdForType(t);
                using (RegistryKey k = Registry.ClassesRoot.CreateSubKey(@"CLSID\" + clsid))
                {
                    k.SetValue("", t.FullName);
                    k.CreateSubKey(@"Implemented Categories\" + ManagedCategory).Close();
                    if (!string.IsNullOrEmpty(progID))
                        using (RegistryKey p = k.CreateSubKey("ProgId")) p.SetValue("", progID);
                    using (RegistryKey s = k.CreateSubKey("InprocServer32"))
                    {
                        s.SetValue("", "mscoree.dll");
                        s.SetValue("ThreadingModel", "Both");
                        WriteServerValues(s, t, flags);
                        using (RegistryKey v = s.CreateSubKey(assembly.GetName().Version.ToString())) WriteServerValues(v, t, flags);
                    }
                }
                if (!string.IsNullOrEmpty(progID))
                    using (RegistryKey k = Registry.ClassesRoot.CreateSubKey(progID))
                    {
                        k.SetValue("", t.FullName);
                        using (RegistryKey c = k.CreateSubKey("CLSID")) c.SetValue("", clsid);
                    }
                CallUserMethod(t, typeof(ComRegisterFunctionAttribute));
            }
            return types.Length > 0;
        }

        public override bool UnregisterAssembly(Assembly assembly)
        {
            try { return base.UnregisterAssembly(assembly); }
            catch (NotImplementedException) { }
            Type[] types = GetRegistrableTypesInAssembly(assembly);
            foreach (Type t in types)
            {
                CallUserMethod(t, typeof(ComUnregisterFunctionAttribute));
                string clsid = Com.ClassId(t), progID = GetProgIdForType(t);
                Registry.ClassesRoot.DeleteSubKeyTree(@"CLSID\" + clsid, false);
                // the ProgID goes only while it still points at this class
                if (!string.IsNullOrEmpty(progID))
                {
                    string owner;
                    using (RegistryKey c = Registry.ClassesRoot.OpenSubKey(progID + @"\CLSID"))
                        owner = c == null ? null : c.GetValue("") as string;
                    if (owner != null && string.Equals(owner, clsid, StringComparison.OrdinalIgnoreCase))
                        Registry.ClassesRoot.DeleteSubKeyTree(progID, false);
                }
            }
            return types.Length > 0;
        }

        static void WriteServerValues(RegistryKey k, Type t, AssemblyRegistrationFlags flags)
        {
            k.SetValue("Class", t.FullName);
            k.SetValue("Assembly", t.Assembly.FullName);
            k.SetValue("RuntimeVersion", t.Assembly.ImageRuntimeVersion);
            if ((flags & AssemblyRegistrationFlags.SetCodeBase) != 0)
                k.SetValue("CodeBase", t.Assembly.CodeBase);
        }

        // as Windows does: the nearest static method marked with the attribute, on the class or a base class,
        // gets the class (Type parameter) or its key name (string parameter)
        static void CallUserMethod(Type t, Type attribute)
        {
            for (Type c = t; c != null; c = c.BaseType)
                foreach (MethodInfo m in c.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.IsDefined(attribute, false))
                    {
                        Type p = m.GetParameters()[0].ParameterType;
                        m.Invoke(null, new object[] { p == typeof(string) ? @"HKEY_CLASSES_ROOT\CLSID\" + Com.ClassId(t) : (object)t });
                        return;
                    }
        }

        static bool IsComVisible(Type t)
        {
            object[] a = t.GetCustomAttributes(typeof(ComVisibleAttribute), false);
            if (a.Length == 0)
                a = t.Assembly.GetCustomAttributes(typeof(ComVisibleAttribute), false);
            return a.Length == 0 || ((ComVisibleAttribute)a[0]).Value;
        }
    }
}
