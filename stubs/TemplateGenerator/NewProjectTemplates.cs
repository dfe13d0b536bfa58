// Stand-in texts of the template generator for the modules a new RTD server or smart-tag project starts with
// (C# 5/23, VB 6/24, C++ header 8/25 and implementation 10/26, J# 11/27, Oxygene 159/160). They are stored with
// the separator their caller splits on (';' VB, '^' Oxygene, the apostrophe otherwise) already in place.
namespace TemplateGeneratorStandIn
{
    public partial class TemplateGenerator
    {
        static TemplateGenerator()
        {
            string[] kinds = { "RTDServerModule", "ADXRTDServerModule", "RTD", "SmartTagModule", "ADXSmartTagModule", "SmartTag" };
            int[][] numbers = { new[] { 5, 6, 8, 10, 11, 159 }, new[] { 23, 24, 25, 26, 27, 160 } };
            for (int k = 0; k < 2; k++)
            {
                string cls = kinds[3 * k], baseClass = kinds[3 * k + 1], ns = "ObroVik." + kinds[3 * k + 2];
                string extra = k == 0 ? "" : "\n    public class SmartTagRecognizerImpl : " + ns + ".ADXSmartTagRecognizerImpl { }\n    public class SmartTagActionImpl : " + ns + ".ADXSmartTagActionImpl { }";
                int[] n = numbers[k];
                Texts[n[0]] = ("using System;\nusing System.Runtime.InteropServices;\n\nnamespace %SAFE_NAMESPACE_NAME%\n{\n    // " + cls + " of %SAFE_MODULE_NAME%\n    [GuidAttribute(\"%SAFE_GUID%\"), ProgId(\"%SAFE_PROGID%\")]\n    public class " + cls + " : " + ns + "." + baseClass + "\n    {\n        public " + cls + "()\n        {\n            %SAFE_SHIMPROGID_PROPERTY%\n        }\n    }" + extra + "\n}").Replace("\n", "'");
                Texts[n[1]] = ("Imports System\nImports System.Runtime.InteropServices\n\n' " + cls + " of %SAFE_MODULE_NAME%\n<GuidAttribute(\"%SAFE_GUID%\"), ProgId(\"%SAFE_PROGID%\")> _\nPublic Class " + cls + "\n    Inherits " + ns + "." + baseClass + "\n    Public Sub New()\n        MyBase.New()\n        %SAFE_SHIMPROGID_PROPERTY%\n    End Sub\nEnd Class").Replace("\n", ";");
                Texts[n[2]] = ("#pragma once\n\nusing namespace System;\nusing namespace System::Runtime::InteropServices;\n\nnamespace %SAFE_NAMESPACE_NAME%\n{\n    // " + cls + " of %SAFE_MODULE_NAME%\n    [GuidAttribute(\"%SAFE_GUID%\"), ProgId(\"%SAFE_PROGID%\")]\n    public ref class " + cls + " : public " + ns.Replace(".", "::") + "::" + baseClass + "\n    {\n    public:\n        " + cls + "();\n    };\n}").Replace("\n", "'");
                Texts[n[3]] = ("#include \"stdafx.h\"\n#include \"" + cls + ".h\"\n\nnamespace %SAFE_NAMESPACE_NAME%\n{\n    " + cls + "::" + cls + "()\n    {\n        %SAFE_SHIMPROGID_PROPERTY%\n    }\n}").Replace("\n", "'");
                Texts[n[4]] = ("package %SAFE_PACKAGE_NAME%;\n\nimport System.*;\nimport System.Runtime.InteropServices.*;\n\n// " + cls + " of %SAFE_MODULE_NAME%\n/** @attribute GuidAttribute(\"%SAFE_GUID%\") */\n/** @attribute ProgId(\"%SAFE_PROGID%\") */\npublic class " + cls + " extends " + ns + "." + baseClass + "\n{\n    public " + cls + "()\n    {\n        %SAFE_SHIMPROGID_PROPERTY%\n    }\n}").Replace("\n", "'");
                Texts[n[5]] = ("namespace %SAFE_NAMESPACE_NAME%;\n\ninterface\n\nuses\n  System, System.Runtime.InteropServices, " + ns + ";\n\ntype\n  // " + cls + " of %SAFE_MODULE_NAME%\n  [Guid('%SAFE_GUID%'), ProgId('%SAFE_PROGID%')]\n  " + cls + " = public class(" + baseClass + ")\n  public\n    constructor;\n  end;\n\nimplementation\n\nconstructor " + cls + ";\nbegin\n  %SAFE_SHIMPROGID_PROPERTY%\nend;\n\nend.").Replace("\n", "^");
            }
        }
    }
}
