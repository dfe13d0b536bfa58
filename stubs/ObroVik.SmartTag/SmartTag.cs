// Stand-in for ObroVik.SmartTag: the smart-tag action and recognizer base classes and the module they belong to;
// only the members the registration tool calls.
using System.ComponentModel;

namespace ObroVik.SmartTag
{
    // UseShim: the smart tag is loaded through a shim, which registers it itself
    public class ADXSmartTagModule : Component
    {
        public bool UseShim { get; set; }
    }

    public class ADXSmartTagActionImpl : Component
    {
        public ADXSmartTagModule SmartTagModule { get; set; }
    }

    public class ADXSmartTagRecognizerImpl : Component
    {
        public ADXSmartTagModule SmartTagModule { get; set; }
    }
}
