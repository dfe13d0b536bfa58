// Stand-in for the product's template generator COM server ("OBDELIXUtils.TemplateGenerator", also
// created as "ADXUtils.TemplateGenerator"), whose template library is not available. One managed
// class answers under both ProgIDs; GetTemplate(n) gives a short text for template n holding the
// placeholders its callers replace, its lines joined by the separator the caller splits on.
// IsRegistered() is the licence check: it answers 2 (not activated) unless a test sets another
// state through SetLicenceStateForTest.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace TemplateGeneratorStandIn
{
    [ComVisible(true)]
    [Guid("6E1F3D2A-93B4-4C1E-8F0B-2A7C5D9E4B11")]
    [ProgId("OBDELIXUtils.TemplateGenerator")]
    public partial class TemplateGenerator
    {
        public const string SecondProgID = "ADXUtils.TemplateGenerator";

        static int licenceState = 2;

        /// <summary>For tests only: sets the state IsRegistered reports (2 = not activated).</summary>
        public static void SetLicenceStateForTest(int state)
        {
            licenceState = state;
        }

        public int IsRegistered()
        {
            return licenceState;
        }

        /// <summary>
        /// Template n as one string. The wizard passes an int and the Delphi expert a byte.
        /// Lines are joined with ';' for VB and .rgs templates, '^' for Oxygene and StdAfx.h,
        /// real line breaks for the Delphi ones and the apostrophe for all others. A number with
        /// no text of its own gets a short generic text with the common placeholders.
        /// </summary>
        public string GetTemplate(object template)
        {
            int n = Convert.ToInt32(template);
            string text;
            if (!Texts.TryGetValue(n, out text))
                text = "// Template " + n + "\n// %SAFE_PROJECT_NAME% %SAFE_NAMESPACE_NAME%.%SAFE_CLASS_NAME%\n// ProgID %SAFE_PROGID%, GUID %SAFE_GUID%\n%SAFE_SUPPORTEDAPPS%";
            return text.Replace("\n", Separator(n));
        }

        static string Separator(int n)
        {
            if (Array.IndexOf(new int[] { 2, 4, 88, 95, 101, 102, 108, 115, 120, 128, 55, 73, 74 }, n) >= 0) return ";";
            if (Array.IndexOf(new int[] { 158, 162, 163, 164, 165, 166, 167, 168, 169, 170, 59, 65, 77 }, n) >= 0) return "^";
            if (Array.IndexOf(new int[] { 16, 17, 18, 28, 46, 47 }, n) >= 0) return "\r\n";
            return "'";
        }

        [ComRegisterFunction]
        static void RegisterSecondProgID(Type t)
        {
            using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(SecondProgID))
            {
                key.SetValue("", t.FullName);
                using (RegistryKey clsid = key.CreateSubKey("CLSID"))
                    clsid.SetValue("", t.GUID.ToString("B").ToUpperInvariant());
            }
        }

        [ComUnregisterFunction]
        static void UnregisterSecondProgID(Type t)
        {
            Registry.ClassesRoot.DeleteSubKeyTree(SecondProgID, false);
        }

        // ---- texts; "\n" marks a line break ----

        static string Cs(string body) { return "using System;\nusing System.Runtime.InteropServices;\n\nnamespace %SAFE_NAMESPACE_NAME%\n{\n" + body + "}"; }
        static string CsEvents(string baseClass) { return Cs("    public class %SAFE_CLASS_NAME% : ObroVik.MSO." + baseClass + "\n    {\n        public %SAFE_CLASS_NAME%(ObroVik.MSO.ADXAddinModule module) : base(module) { }\n    }\n"); }
        static string CsModule(string baseClass) { return Cs("    [GuidAttribute(\"%SAFE_GUID%\"), ProgId(\"%SAFE_PROGID%\")]\n    public class %SAFE_CLASS_NAME% : ObroVik.MSO." + baseClass + "\n    {\n    }\n"); }
        static string Vb(string body) { return "Imports System\nImports System.Runtime.InteropServices\n\n" + body; }
        static string VbEvents(string baseClass) { return Vb("Public Class %SAFE_CLASS_NAME%\n    Inherits ObroVik.MSO." + baseClass + "\nEnd Class"); }
        static string VbModule(string baseClass) { return Vb("<GuidAttribute(\"%SAFE_GUID%\"), ProgId(\"%SAFE_PROGID%\")> _\nPublic Class %SAFE_CLASS_NAME%\n    Inherits ObroVik.MSO." + baseClass + "\nEnd Class"); }
        static string Jsl(string body) { return "package %SAFE_PACKAGE_NAME%;\n\nimport System.*;\nimport System.Runtime.InteropServices.*;\n\n" + body; }
        static string JslEvents(string baseClass) { return Jsl("public class %SAFE_CLASS_NAME% extends ObroVik.MSO." + baseClass + "\n{\n}"); }
        static string JslModule(string baseClass) { return Jsl("/** @attribute GuidAttribute(\"%SAFE_GUID%\") */\n/** @attribute ProgId(\"%SAFE_PROGID%\") */\npublic class %SAFE_CLASS_NAME% extends ObroVik.MSO." + baseClass + "\n{\n}"); }
        static string Pas(string body) { return "namespace %SAFE_NAMESPACE_NAME%;\n\ninterface\n\nuses\n  System, System.Runtime.InteropServices, ObroVik.MSO;\n\n" + body + "\nimplementation\n\nend."; }
        static string PasEvents(string baseClass) { return Pas("type\n  %SAFE_CLASS_NAME% = public class(" + baseClass + ")\n  end;\n"); }
        static string PasModule(string baseClass) { return Pas("type\n  [Guid('%SAFE_GUID%'), ProgId('%SAFE_PROGID%')]\n  %SAFE_CLASS_NAME% = public class(" + baseClass + ")\n  end;\n"); }
        static string H(string body) { return "#pragma once\n\nusing namespace System;\nusing namespace System::Runtime::InteropServices;\n\nnamespace %SAFE_NAMESPACE_NAME%\n{\n" + body + "}"; }
        static string HEvents(string baseClass) { return H("    public ref class %SAFE_CLASS_NAME% : public ObroVik::MSO::" + baseClass + "\n    {\n    public:\n        %SAFE_CLASS_NAME%(ObroVik::MSO::ADXAddinModule^ module);\n    };\n"); }
        static string HModule(string baseClass) { return H("    [GuidAttribute(\"%SAFE_GUID%\"), ProgId(\"%SAFE_PROGID%\")]\n    public ref class %SAFE_CLASS_NAME% : public ObroVik::MSO::" + baseClass + "\n    {\n    public:\n        %SAFE_CLASS_NAME%();\n    };\n"); }
        static string HOld(string body) { return "#pragma once\n\nusing namespace System;\n\nnamespace %SAFE_NAMESPACE_NAME%\n{\n" + body + "}"; }
        static string Cpp(string header, string body) { return "#include \"stdafx.h\"\n#include \"" + header + "\"\n\nnamespace %SAFE_NAMESPACE_NAME%\n{\n" + body + "}"; }
        static string CppClass(string ctorArgs, string baseArgs) { return Cpp("%SAFE_CLASS_NAME%.h", "    %SAFE_CLASS_NAME%::%SAFE_CLASS_NAME%(" + ctorArgs + ")" + baseArgs + "\n    {\n    }\n"); }
        static string Delphi(string body) { return body; }

        static readonly Dictionary<int, string> Texts = new Dictionary<int, string>
        {
            // C#
            { 1, Cs("%SAFE_HOST_NAMESPACE%\n    /// <summary>Add-in module of %SAFE_MODULE_NAME%.</summary>\n    [GuidAttribute(\"%SAFE_GUID%\"), ProgId(\"%SAFE_PROGID%\")]\n    public class AddinModule : ObroVik.MSO.ADXAddinModule\n    {\n        public AddinModule()\n        {\n            this.AddinName = \"%SAFE_MODULE_NAME%\";\n            %SAFE_SHIMPROGID_PROPERTY%\n            %SAFE_SUPPORTEDAPPS%\n        }\n        %SAFE_HOST_ACCESS%\n    }\n") },
            { 3, Cs("    [GuidAttribute(\"%SAFE_GUID%\"), ProgId(\"%SAFE_PROGID%\")]\n    public class %SAFE_CLASS_NAME% : ObroVik.MSO.ADXOlPropertyPage\n    {\n    }\n") },
            { 87, CsModule("ADXAddinAdditionalModule") },
            { 94, Cs("    [GuidAttribute(\"%SAFE_GUID%\"), ProgId(\"%SAFE_PROGID%\")]\n    public class ExcelAddinModule : ObroVik.MSO.ADXExcelAddinModule\n    {\n        public ExcelAddinModule() { }\n    }\n") },
            { 99, CsEvents("ADXOutlookItemsEvents") }, { 100, CsEvents("ADXOutlookFoldersEvents") },
            { 107, CsEvents("ADXOutlookItemEvents") }, { 114, CsEvents("ADXExcelSheetEvents") },
            { 119, CsModule("ADXExcelSheetModule") }, { 127, CsModule("ADXWordDocumentModule") },
            // VB
            { 2, Vb("%SAFE_HOST_NAMESPACE%\n'AddinModule: add-in module of %SAFE_MODULE_NAME%\n<GuidAttribute(\"%SAFE_GUID%\"), ProgId(\"%SAFE_PROGID%\")> _\nPublic Class AddinModule\n    Inherits ObroVik.MSO.ADXAddinModule\n    Public Sub New()\n        MyBase.New()\n        Me.AddinName = \"%SAFE_MODULE_NAME%\"\n        %SAFE_SHIMPROGID_PROPERTY%\n        %SAFE_SUPPORTEDAPPS%\n    End Sub\n    %SAFE_HOST_ACCESS%\nEnd Class") },
            { 4, VbModule("ADXOlPropertyPage") },
            { 88, VbModule("ADXAddinAdditionalModule") },
            { 95, Vb("<GuidAttribute(\"%SAFE_GUID%\"), ProgId(\"%SAFE_PROGID%\")> _\nPublic Class ExcelAddinModule\n    Inherits ObroVik.MSO.ADXExcelAddinModule\nEnd Class") },
            { 101, VbEvents("ADXOutlookItemsEvents") }, { 102, VbEvents("ADXOutlookFoldersEvents") },
            { 108, VbEvents("ADXOutlookItemEvents") }, { 115, VbEvents("ADXExcelSheetEvents") },
            { 120, VbModule("ADXExcelSheetModule") }, { 128, VbModule("ADXWordDocumentModule") },
            // J#
            { 14, Jsl("%SAFE_HOST_NAMESPACE%\n/** @attribute GuidAttribute(\"%SAFE_GUID%\") */\n/** @attribute ProgId(\"%SAFE_PROGID%\") */\npublic class AddinModule extends ObroVik.MSO.ADXAddinModule\n{\n    public AddinModule()\n    {\n        this.set_AddinName(\"%SAFE_MODULE_NAME%\");\n        %SAFE_SHIMPROGID_PROPERTY%\n        %SAFE_SUPPORTEDAPPS%\n    }\n    %SAFE_HOST_ACCESS%\n}") },
            { 15, JslModule("ADXOlPropertyPage") },
            { 93, JslModule("ADXAddinAdditionalModule") },
            { 98, Jsl("/** @attribute GuidAttribute(\"%SAFE_GUID%\") */\n/** @attribute ProgId(\"%SAFE_PROGID%\") */\npublic class ExcelAddinModule extends ObroVik.MSO.ADXExcelAddinModule\n{\n}") },
            { 111, JslEvents("ADXOutlookItemsEvents") }, { 112, JslEvents("ADXOutlookFoldersEvents") },
            { 113, JslEvents("ADXOutlookItemEvents") }, { 118, JslEvents("ADXExcelSheetEvents") },
            { 124, JslModule("ADXExcelSheetModule") }, { 131, JslModule("ADXWordDocumentModule") },
            // Oxygene (Chrome)
            { 158, "namespace %SAFE_NAMESPACE_NAME%;\n\ninterface\n\nuses\n  System, System.Runtime.InteropServices, ObroVik.MSO%SAFE_HOST_NAMESPACE%\n\ntype\n  // add-in module of %SAFE_MODULE_NAME%\n  [Guid('%SAFE_GUID%'), ProgId('%SAFE_PROGID%')]\n  %SAFE_CLASS_NAME% = public class(ADXAddinModule)\n  public\n    constructor;\n  %SAFE_HOST_ACCESS%\n  end;\n\nimplementation\n\nconstructor %SAFE_CLASS_NAME%;\nbegin\n  self.AddinName := '%SAFE_MODULE_NAME%';\n  %SAFE_SHIMPROGID_PROPERTY%\n  %SAFE_SUPPORTEDAPPS%\nend;\n\nend." },
            { 162, PasModule("ADXAddinAdditionalModule") }, { 163, PasModule("ADXExcelAddinModule") },
            { 164, PasModule("ADXExcelSheetModule") }, { 165, PasModule("ADXWordDocumentModule") },
            { 166, PasModule("ADXOlPropertyPage") }, { 167, PasEvents("ADXExcelSheetEvents") },
            { 168, PasEvents("ADXOutlookFoldersEvents") }, { 169, PasEvents("ADXOutlookItemsEvents") },
            { 170, PasEvents("ADXOutlookItemEvents") },
            // C++ headers (C++/CLI; 7, 12 and 89 are the old managed syntax)
            { 0, H("    // %SAFE_CLASS_NAME% (ProgID %SAFE_PROGID%, GUID %SAFE_GUID%)\n") },
            { 133, H("    [GuidAttribute(\"%SAFE_GUID%\"), ProgId(\"%SAFE_PROGID%\")]\n    public ref class AddinModule : public ObroVik::MSO::ADXAddinModule\n    {\n    public:\n        AddinModule();\n        ~AddinModule() { }\n        // module of %SAFE_MODULE_NAME%\n        %SAFE_HOST_ACCESS%\n    };\n") },
            { 19, HOld("    [GuidAttribute(\"%SAFE_GUID%\"), ProgId(\"%SAFE_PROGID%\")]\n    public __gc class AddinModule : public ObroVik::MSO::ADXAddinModule\n    {\n    public:\n        AddinModule();\n        ~AddinModule() { }\n        // module of %SAFE_MODULE_NAME%\n        %SAFE_HOST_ACCESS%\n    };\n") },
            { 152, HModule("ADXOlPropertyPage") }, { 21, HOld("    [GuidAttribute(\"%SAFE_GUID%\"), ProgId(\"%SAFE_PROGID%\")]\n    public __gc class %SAFE_CLASS_NAME% : public ObroVik::MSO::ADXOlPropertyPage\n    {\n    };\n") },
            { 140, HModule("ADXAddinAdditionalModule") }, { 91, HOld("    [GuidAttribute(\"%SAFE_GUID%\"), ProgId(\"%SAFE_PROGID%\")]\n    public __gc class %SAFE_CLASS_NAME% : public ObroVik::MSO::ADXAddinAdditionalModule\n    {\n    };\n") },
            { 142, H("    [GuidAttribute(\"%SAFE_GUID%\"), ProgId(\"%SAFE_PROGID%\")]\n    public ref class ExcelAddinModule : public ObroVik::MSO::ADXExcelAddinModule\n    {\n    public:\n        ExcelAddinModule();\n    };\n") },
            { 96, HOld("    [GuidAttribute(\"%SAFE_GUID%\"), ProgId(\"%SAFE_PROGID%\")]\n    public __gc class ExcelAddinModule : public ObroVik::MSO::ADXExcelAddinModule\n    {\n    public:\n        ExcelAddinModule();\n    };\n") },
            { 151, HEvents("ADXOutlookItemsEvents") }, { 104, HEvents("ADXOutlookItemsEvents") },
            { 147, HEvents("ADXOutlookFoldersEvents") }, { 106, HEvents("ADXOutlookFoldersEvents") },
            { 148, HEvents("ADXOutlookItemEvents") }, { 110, HEvents("ADXOutlookItemEvents") },
            { 144, HEvents("ADXExcelSheetEvents") }, { 117, HEvents("ADXExcelSheetEvents") },
            { 153, HModule("ADXExcelSheetModule") }, { 121, HModule("ADXExcelSheetModule") },
            { 155, HModule("ADXWordDocumentModule") }, { 129, HModule("ADXWordDocumentModule") },
            // C++ implementations
            { 132, Cpp("AddinModule.h", "    AddinModule::AddinModule()\n    {\n        this->AddinName = \"%SAFE_MODULE_NAME%\";\n        %SAFE_SHIMPROGID_PROPERTY%\n        %SAFE_SUPPORTEDAPPS%\n    }\n") },
            { 20, Cpp("AddinModule.h", "    AddinModule::AddinModule()\n    {\n        this->AddinName = \"%SAFE_MODULE_NAME%\";\n        %SAFE_SHIMPROGID_PROPERTY%\n        %SAFE_SUPPORTEDAPPS%\n    }\n") },
            { 39, Cpp("%SAFE_CLASS_NAME%.h", "    // property page %SAFE_CLASS_NAME%\n") },
            { 141, Cpp("AddinAdditionalModule.h", "    %SAFE_CLASS_NAME%::%SAFE_CLASS_NAME%()\n    {\n    }\n") },
            { 92, Cpp("AddinAdditionalModule.h", "    // additional module %SAFE_CLASS_NAME%\n") },
            { 143, Cpp("ExcelAddinModule.h", "    ExcelAddinModule::ExcelAddinModule()\n    {\n    }\n") },
            { 97, Cpp("ExcelAddinModule.h", "    ExcelAddinModule::ExcelAddinModule()\n    {\n    }\n") },
            { 150, CppClass("ObroVik::MSO::ADXAddinModule^ module", " : ADXOutlookItemsEvents(module)") }, { 103, CppClass("ObroVik::MSO::ADXAddinModule^ module", " : ADXOutlookItemsEvents(module)") },
            { 146, CppClass("ObroVik::MSO::ADXAddinModule^ module", " : ADXOutlookFoldersEvents(module)") }, { 105, CppClass("ObroVik::MSO::ADXAddinModule^ module", " : ADXOutlookFoldersEvents(module)") },
            { 149, CppClass("ObroVik::MSO::ADXAddinModule^ module", " : ADXOutlookItemEvents(module)") }, { 109, CppClass("ObroVik::MSO::ADXAddinModule^ module", " : ADXOutlookItemEvents(module)") },
            { 145, CppClass("ObroVik::MSO::ADXAddinModule^ module", " : ADXExcelSheetEvents(module)") }, { 116, CppClass("ObroVik::MSO::ADXAddinModule^ module", " : ADXExcelSheetEvents(module)") },
            { 154, CppClass("", "") }, { 122, CppClass("", "") }, { 156, CppClass("", "") }, { 130, CppClass("", "") },
            // C++ shim (%SAFE_PROJECT_NAME% is the shim, in Config.cpp the main project)
            { 48, "#include \"stdafx.h\"\n#include \"Loader.h\"\n\n// Loads the CLR and creates the managed add-in object named in Config.cpp.\nHRESULT CLoader::CreateInstance(LPCWSTR assemblyName, LPCWSTR typeName, REFIID riid, void** ppv)\n{\n    return LoadManagedObject(assemblyName, typeName, riid, ppv);\n}" },
            { 49, "#pragma once\n\nclass CLoader\n{\npublic:\n    HRESULT CreateInstance(LPCWSTR assemblyName, LPCWSTR typeName, REFIID riid, void** ppv);\n};" },
            { 50, "// %SAFE_PROJECT_NAME%.cpp : DLL exports of the shim\n#include \"stdafx.h\"\n#include \"resource.h\"\n#include \"%SAFE_PROJECT_NAME%.h\"\n\nclass C%SAFE_PROJECT_NAME%Module : public CAtlDllModuleT<C%SAFE_PROJECT_NAME%Module> { };\nC%SAFE_PROJECT_NAME%Module _AtlModule;\n\nSTDAPI DllCanUnloadNow(void) { return _AtlModule.DllCanUnloadNow(); }\nSTDAPI DllGetClassObject(REFCLSID rclsid, REFIID riid, LPVOID* ppv) { return _AtlModule.DllGetClassObject(rclsid, riid, ppv); }\nSTDAPI DllRegisterServer(void) { return _AtlModule.DllRegisterServer(); }\nSTDAPI DllUnregisterServer(void) { return _AtlModule.DllUnregisterServer(); }" },
            { 51, "LIBRARY \"%SAFE_PROJECT_NAME%\"\n\nEXPORTS\n    DllCanUnloadNow     PRIVATE\n    DllGetClassObject   PRIVATE\n    DllRegisterServer   PRIVATE\n    DllUnregisterServer PRIVATE" },
            { 52, "import \"oaidl.idl\";\nimport \"msaddndr.idl\";\n\n[uuid(%SAFE_TLB_GUID%), version(1.0)]\nlibrary %SAFE_PROJECT_NAME%Lib\n{\n    [uuid(%SAFE_PROXY_GUID%)]\n    coclass Proxy { [default] interface _IDTExtensibility2; };\n};" },
            { 53, "#include \"stdafx.h\"\n#include \"Proxy.h\"\n#include \"Config.h\"\n\nHRESULT CProxy::FinalConstruct()\n{\n    return m_loader.CreateInstance(AddinAssembly, AddinClass, __uuidof(IDispatch), (void**)&m_pInner);\n}" },
            { 54, "#pragma once\n#include \"resource.h\"\n#include \"%SAFE_PROJECT_NAME%.h\"\n#include \"Loader.h\"\n\nclass ATL_NO_VTABLE CProxy : public CComObjectRootEx<CComSingleThreadModel>\n{\npublic:\n    DECLARE_REGISTRY_RESOURCEID(IDR_PROXY)\n    HRESULT FinalConstruct();\nprivate:\n    CLoader m_loader;\n    IDispatch* m_pInner;\n};" },
            { 55, "HKCR\n{\n    %SAFE_PROJECT_NAME%.Proxy = s 'Proxy Class'\n    {\n        CLSID = s '{%SAFE_PROXY_GUID%}'\n    }\n    NoRemove CLSID\n    {\n        ForceRemove {%SAFE_PROXY_GUID%} = s 'Proxy Class'\n        {\n            ProgID = s '%SAFE_PROJECT_NAME%.Proxy'\n            InprocServer32 = s '%MODULE%' { val ThreadingModel = s 'Apartment' }\n        }\n    }\n}" },
            { 56, "#include \"stdafx.h\"\n#include \"Config.h\"\n\n// The managed add-in the shim loads.\nLPCWSTR AddinAssembly = L\"%SAFE_PROJECT_NAME%, PublicKeyToken=%PUBLIC_KEY_TOKEN%\";\nLPCWSTR AddinClass = L\"%SAFE_PROGID%\";\nLPCWSTR RuntimeVersion = %SAFE_VERSION%;" },
            { 57, "#pragma once\n\n#define DEFAULT_NET_VERSION L\"v2.0.50727\"\nextern LPCWSTR AddinAssembly;\nextern LPCWSTR AddinClass;\nextern LPCWSTR RuntimeVersion;" },
            { 58, "// StdAfx.cpp : creates the precompiled header of %SAFE_PROJECT_NAME%\n#include \"stdafx.h\"" },
            { 59, "#pragma once\n#define STRICT\n#define _ATL_APARTMENT_THREADED\n#include <atlbase.h>\n#include <atlcom.h>\n#include <mscoree.h>\nusing namespace ATL;" },
            { 60, "#include \"resource.h\"\n#include \"winres.h\"\n\nIDR_PROXY REGISTRY \"Proxy.rgs\"\n\nSTRINGTABLE\nBEGIN\n    IDS_PROJNAME \"%SAFE_PROJECT_NAME%\"\nEND\n\n1 TYPELIB \"%SAFE_PROJECT_NAME%.tlb\"" },
            { 61, "// Resource.h of %SAFE_PROJECT_NAME%\n#define IDS_PROJNAME 100\n#define IDR_PROXY    101\n#define IDR_ACTION   102" },
            { 82, "// msaddndr.idl : the IDTExtensibility2 interface\nimport \"oaidl.idl\";\n[object, dual, uuid(B65AD801-ABAF-11D0-BB8B-00A0C90F2744)]\ninterface _IDTExtensibility2 : IDispatch\n{\n    HRESULT OnConnection([in] IDispatch* Application, [in] int ConnectMode, [in] IDispatch* AddInInst, [in] SAFEARRAY(VARIANT)* custom);\n    HRESULT OnDisconnection([in] int RemoveMode, [in] SAFEARRAY(VARIANT)* custom);\n};" },
            { 83, "/* msaddndr_i.c : interface IDs of msaddndr.idl */\n#include <rpc.h>\nconst IID IID__IDTExtensibility2 = {0xB65AD801,0xABAF,0x11D0,{0xBB,0x8B,0x00,0xA0,0xC9,0x0F,0x27,0x44}};" },
            { 63, "#include \"stdafx.h\"\n#include \"Proxy.h\"\n#include \"Config.h\"\n\n// RTD server proxy: forwards IRtdServer to the managed module.\nHRESULT CProxy::FinalConstruct()\n{\n    return m_loader.CreateInstance(AddinAssembly, AddinClass, __uuidof(IRtdServer), (void**)&m_pInner);\n}" },
            { 64, "#pragma once\n#include \"resource.h\"\n#include \"%SAFE_PROJECT_NAME%.h\"\n#include \"Loader.h\"\n\nclass ATL_NO_VTABLE CProxy : public CComObjectRootEx<CComSingleThreadModel>\n{\npublic:\n    DECLARE_REGISTRY_RESOURCEID(IDR_PROXY)\n    HRESULT FinalConstruct();\nprivate:\n    CLoader m_loader;\n    IRtdServer* m_pInner;\n};" },
            { 65, "#pragma once\n#define STRICT\n#define _ATL_APARTMENT_THREADED\n#include <atlbase.h>\n#include <atlcom.h>\n#include <mscoree.h>\n#include \"rtdserver.h\"\nusing namespace ATL;" },
            { 66, "#include \"stdafx.h\"\n#include \"Config.h\"\n\nLPCWSTR AddinAssembly = L\"%SAFE_PROJECT_NAME%, PublicKeyToken=%PUBLIC_KEY_TOKEN%\";\nLPCWSTR AddinClass = L\"%SAFE_PROGID%\";\nLPCWSTR RuntimeVersion = %SAFE_VERSION%;" },
            { 67, "#pragma once\n\n#define DEFAULT_NET_VERSION L\"v2.0.50727\"\nextern LPCWSTR AddinAssembly;\nextern LPCWSTR AddinClass;\nextern LPCWSTR RuntimeVersion;" },
            { 84, "import \"oaidl.idl\";\nimport \"rtdserver.idl\";\n\n[uuid(%SAFE_TLB_GUID%), version(1.0)]\nlibrary %SAFE_PROJECT_NAME%Lib\n{\n    [uuid(%SAFE_PROXY_GUID%)]\n    coclass Proxy { [default] interface IRtdServer; };\n};" },
            { 85, "// rtdserver.idl : the IRtdServer interface\nimport \"oaidl.idl\";\n[object, dual, uuid(EC0E6191-DB51-11D3-8F3E-00C04F3651B8)]\ninterface IRtdServer : IDispatch\n{\n    HRESULT ServerStart([in] IDispatch* CallbackObject, [out, retval] long* pfRes);\n    HRESULT ServerTerminate();\n};" },
            { 86, "/* rtdserver_i.c : interface IDs of rtdserver.idl */\n#include <rpc.h>\nconst IID IID_IRtdServer = {0xEC0E6191,0xDB51,0x11D3,{0x8F,0x3E,0x00,0xC0,0x4F,0x36,0x51,0xB8}};" },
            { 68, "import \"oaidl.idl\";\nimport \"mstag.idl\";\n\n[uuid(%SAFE_TLB_GUID%), version(1.0)]\nlibrary %SAFE_PROJECT_NAME%Lib\n{\n    [uuid(%SAFE_PROXY_GUID1%)] coclass STRecognizerProxy { [default] interface ISmartTagRecognizer; };\n    [uuid(%SAFE_PROXY_GUID2%)] coclass STActionProxy { [default] interface ISmartTagAction; };\n};" },
            { 69, "#include \"stdafx.h\"\n#include \"STRecognizerProxy.h\"\n#include \"Config.h\"\n\nHRESULT CSTRecognizerProxy::FinalConstruct()\n{\n    return m_loader.CreateInstance(AddinAssembly, RecognizerClass, __uuidof(ISmartTagRecognizer), (void**)&m_pInner);\n}" },
            { 70, "#pragma once\n#include \"resource.h\"\n#include \"%SAFE_PROJECT_NAME%.h\"\n#include \"Loader.h\"\n\nclass ATL_NO_VTABLE CSTRecognizerProxy : public CComObjectRootEx<CComSingleThreadModel>\n{\npublic:\n    DECLARE_REGISTRY_RESOURCEID(IDR_PROXY)\n    HRESULT FinalConstruct();\nprivate:\n    CLoader m_loader;\n    ISmartTagRecognizer* m_pInner;\n};" },
            { 71, "#include \"stdafx.h\"\n#include \"STActionProxy.h\"\n#include \"Config.h\"\n\nHRESULT CSTActionProxy::FinalConstruct()\n{\n    return m_loader.CreateInstance(AddinAssembly, ActionClass, __uuidof(ISmartTagAction), (void**)&m_pInner);\n}" },
            { 72, "#pragma once\n#include \"resource.h\"\n#include \"%SAFE_PROJECT_NAME%.h\"\n#include \"Loader.h\"\n\nclass ATL_NO_VTABLE CSTActionProxy : public CComObjectRootEx<CComSingleThreadModel>\n{\npublic:\n    DECLARE_REGISTRY_RESOURCEID(IDR_ACTION)\n    HRESULT FinalConstruct();\nprivate:\n    CLoader m_loader;\n    ISmartTagAction* m_pInner;\n};" },
            { 73, "HKCR\n{\n    %SAFE_PROJECT_NAME%.STRecognizerProxy = s 'Recognizer Proxy'\n    {\n        CLSID = s '{%SAFE_PROXY_GUID%}'\n    }\n    NoRemove CLSID\n    {\n        ForceRemove {%SAFE_PROXY_GUID%} = s 'Recognizer Proxy'\n        {\n            InprocServer32 = s '%MODULE%' { val ThreadingModel = s 'Apartment' }\n        }\n    }\n}" },
            { 74, "HKCR\n{\n    %SAFE_PROJECT_NAME%.STActionProxy = s 'Action Proxy'\n    {\n        CLSID = s '{%SAFE_PROXY_GUID%}'\n    }\n    NoRemove CLSID\n    {\n        ForceRemove {%SAFE_PROXY_GUID%} = s 'Action Proxy'\n        {\n            InprocServer32 = s '%MODULE%' { val ThreadingModel = s 'Apartment' }\n        }\n    }\n}" },
            { 75, "#include \"stdafx.h\"\n#include \"Config.h\"\n\nLPCWSTR AddinAssembly = L\"%SAFE_PROJECT_NAME%, PublicKeyToken=%PUBLIC_KEY_TOKEN%\";\nLPCWSTR RecognizerClass = L\"%SAFE_PROGID1%\";\nLPCWSTR ActionClass = L\"%SAFE_PROGID2%\";\nLPCWSTR ModuleClass = L\"%SAFE_PROGID3%\";\nLPCWSTR RuntimeVersion = %SAFE_VERSION%;" },
            { 76, "#pragma once\n\n#define DEFAULT_NET_VERSION L\"v2.0.50727\"\nextern LPCWSTR AddinAssembly;\nextern LPCWSTR RecognizerClass;\nextern LPCWSTR ActionClass;\nextern LPCWSTR ModuleClass;\nextern LPCWSTR RuntimeVersion;" },
            { 77, "#pragma once\n#define STRICT\n#define _ATL_APARTMENT_THREADED\n#include <atlbase.h>\n#include <atlcom.h>\n#include <mscoree.h>\n#include \"mstag.h\"\nusing namespace ATL;" },
            { 78, "#include \"resource.h\"\n#include \"winres.h\"\n\nIDR_PROXY  REGISTRY \"STRecognizerProxy.rgs\"\nIDR_ACTION REGISTRY \"STActionProxy.rgs\"\n\nSTRINGTABLE\nBEGIN\n    IDS_PROJNAME \"%SAFE_PROJECT_NAME%\"\nEND" },
            { 79, "// Resource.h of %SAFE_PROJECT_NAME%\n#define IDS_PROJNAME 100\n#define IDR_PROXY    101\n#define IDR_ACTION   102" },
            { 80, "// mstag.idl : the smart tag interfaces\nimport \"oaidl.idl\";\n[object, dual, uuid(4FFB6AC8-A2B3-4B2A-9E7C-2B1B0A3F8E01)] interface ISmartTagRecognizer : IDispatch { HRESULT get_ProgId([out, retval] BSTR* ProgId); };\n[object, dual, uuid(4FFB6AC8-A2B3-4B2A-9E7C-2B1B0A3F8E02)] interface ISmartTagAction : IDispatch { HRESULT get_ProgId([out, retval] BSTR* ProgId); };" },
            { 81, "/* mstag_i.c : interface IDs of mstag.idl */\n#include <rpc.h>\nconst IID IID_ISmartTagRecognizer = {0x4FFB6AC8,0xA2B3,0x4B2A,{0x9E,0x7C,0x2B,0x1B,0x0A,0x3F,0x8E,0x01}};\nconst IID IID_ISmartTagAction = {0x4FFB6AC8,0xA2B3,0x4B2A,{0x9E,0x7C,0x2B,0x1B,0x0A,0x3F,0x8E,0x02}};" },
            // Delphi expert (003): real line breaks, [!...] tokens
            { 16, Delphi("library [!Project];\n\nuses\n  ComServ,\n  [!Project]_TLB in '[!Project]_TLB.pas';\n\nexports\n  DllGetClassObject,\n  DllCanUnloadNow,\n  DllRegisterServer,\n  DllUnregisterServer;\n\n{$R *.TLB}\n{$R *.RES}\n\nbegin\nend.") },
            { 17, Delphi("unit AddinModule;\n\ninterface\n\nuses\n  ComObj, ObroVikAddin;\n\nconst\n  CLASS_[!ModuleName]: TGUID = '{[!Guid]}';\n  PROGID_[!ModuleName] = '[!ProgID]';\n\ntype\n  TAddInModule = class(TadxAddin)\n  end;\n\nimplementation\n\ninitialization\n  TadxFactory.Create(ComServer, TAddInModule, CLASS_[!ModuleName], PROGID_[!ModuleName]);\nend.") },
            { 18, Delphi("unit [!Unit];\n\ninterface\n\nuses\n  ComObj, ObroVikAddin;\n\nconst\n  CLASS_[!Unit]: TGUID = '{[!Guid]}';\n  PROGID_[!Unit] = '[!ProgID]';\n\ntype\n  T[!Unit] = class(TadxAddin)\n  end;\n\nimplementation\n\nend.") },
            { 28, Delphi("unit RTDServerModule;\n\ninterface\n\nuses\n  ComObj, ObroVikRTD;\n\nconst\n  CLASS_RTDServer: TGUID = '{[!Guid]}';\n  PROGID_RTDServer = '[!ProgID]';\n\ntype\n  TRTDServerModule = class(TadxRTDServer)\n  end;\n\nimplementation\n\nend.") },
            { 46, Delphi("unit SmartTagModule;\n\ninterface\n\nuses\n  ComObj, ObroVikSmartTag;\n\nconst\n  CLASS_SmartTag: TGUID = '{[!Guid]}';\n  PROGID_SmartTag = '[!ProgID]';\n  SmartTagType = 'urn:[!ProjectNameToLower]#tag';\n  SmartTagCaption = '[!ProjectName]';\n\ntype\n  TSmartTagModule = class(TadxSmartTagModule)\n  end;\n\nimplementation\n\nend.") },
            { 47, Delphi("unit SmartTagResources;\n\ninterface\n\nconst\n  RecognizerCLSID = '{[!Guid1]}';\n  ActionCLSID = '{[!Guid2]}';\n\nimplementation\n\nend.") },
        };
    }
}
