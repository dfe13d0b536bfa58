// Stand-in for ObroVik.RTD's ADXRTDServerModule, the base class of an Excel real-time-data server; the registration
// tool only recognises (and skips) classes derived from it.
using System.ComponentModel;

namespace ObroVik.RTD
{
    public class ADXRTDServerModule : Component
    {
    }
}
