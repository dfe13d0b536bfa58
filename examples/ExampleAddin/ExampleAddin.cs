// Example add-in: an add-in module registered per user for Excel, Word and Outlook, one registered for all users
// for Excel and PowerPoint, a smart tag (action + recognizer) registered directly and one loaded through a shim.
using System.Reflection;
using System.Runtime.InteropServices;
using ObroVik.MSO;
using ObroVik.SmartTag;

[assembly: AssemblyTitle("ExampleAddin")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: Guid("A7B94E08-D76B-4FEE-863A-E9BF53C0B944")]

namespace ExampleAddin
{
    /// <summary>
    /// ComVisible with a fixed Guid and ProgId makes the class creatable through COM under that
    /// class ID; every class in this file carries its own pair, so no two can share a registration.
    /// </summary>
    [ComVisible(true), Guid("DD185D4D-8E8A-429C-BF5B-0ED045CE0DFA"), ProgId("ExampleAddin.AddinModule")]
    public class AddinModule : ADXAddinModule
    {
        public AddinModule()
        {
            AddinName = "Example Add-in";
            Description = "Shows the registration of an add-in";
            // The flags are combined with bitwise OR, so this one module is offered to Excel, Word
            // and Outlook at once.
            SupportedApps = ADXOfficeHostApp.ohaExcel | ADXOfficeHostApp.ohaWord | ADXOfficeHostApp.ohaOutlook;
            // False keeps this module's registration per user, in contrast to AllUsersModule
            // below.
            RegisterForAllUsers = false;
        }
    }

    [ComVisible(true), Guid("6FE5A857-EEA4-4630-888D-280B29191662"), ProgId("ExampleAddin.AllUsersModule")]
    public class AllUsersModule : ADXAddinModule
    {
        public AllUsersModule()
        {
            AddinName = "Example Add-in for all users";
            Description = "Registered under HKLM as well";
            SupportedApps = ADXOfficeHostApp.ohaExcel | ADXOfficeHostApp.ohaPowerPoint;
            // LoadBehavior is set only in this module; AddinModule keeps whatever value the
            // ADXAddinModule base gives it.
            LoadBehavior = 2;
            // True selects registration for all users, which the file's opening comment says also
            // goes under HKLM.
            RegisterForAllUsers = true;
        }
    }

    [ComVisible(true), Guid("65379CC9-F075-4E1E-96A9-8C7804707BC3"), ProgId("ExampleAddin.SmartTagAction")]
    public class SmartTagAction : ADXSmartTagActionImpl
    {
        /// <summary>
        /// The action and the recognizer each build their own ADXSmartTagModule with UseShim false,
        /// so they are registered directly; the two Shim classes below differ from them only by
        /// setting UseShim true.
        /// </summary>
        public SmartTagAction() { SmartTagModule = new ADXSmartTagModule { UseShim = false }; }
    }

    [ComVisible(true), Guid("C4FB674E-EB01-4434-8069-970DEFF29671"), ProgId("ExampleAddin.SmartTagRecognizer")]
    public class SmartTagRecognizer : ADXSmartTagRecognizerImpl
    {
        public SmartTagRecognizer() { SmartTagModule = new ADXSmartTagModule { UseShim = false }; }
    }

    [ComVisible(true), Guid("F5FA6645-366B-4423-AEBF-8246D68FE3EB"), ProgId("ExampleAddin.ShimSmartTagAction")]
    public class ShimSmartTagAction : ADXSmartTagActionImpl
    {
        public ShimSmartTagAction() { SmartTagModule = new ADXSmartTagModule { UseShim = true }; }
    }

    [ComVisible(true), Guid("30D7A65F-BE3D-44B4-BB29-A508C1820034"), ProgId("ExampleAddin.ShimSmartTagRecognizer")]
    public class ShimSmartTagRecognizer : ADXSmartTagRecognizerImpl
    {
        public ShimSmartTagRecognizer() { SmartTagModule = new ADXSmartTagModule { UseShim = true }; }
    }
}
