// Stands in for Windows' regsvr32.exe: "[/u] [/s] [/c] <server>" (server last) registers or unregisters a native
// COM server. It does not load the server; it records each registered server's full path, one a
// line, in "registered-servers.txt" in the working directory (Mono's system folder), and fails
// (exit code 3, as when the module cannot be loaded) for a file that does not exist.
using System;
using System.IO;
using System.Linq;

namespace Regsvr32
{
    static class Program
    {
        static int Main(string[] args)
        {
            bool unregister = args.Any(a => string.Equals(a, "/u", StringComparison.OrdinalIgnoreCase));
            string server = args.LastOrDefault(); // the switches come first
            if (server == null || !File.Exists(server))
                return 3;
            string list = "registered-servers.txt";
            string[] servers = File.Exists(list) ? File.ReadAllLines(list) : new string[0];
            servers = servers.Where(s => s != server).ToArray();
            if (!unregister)
                servers = servers.Concat(new[] { server }).ToArray();
            File.WriteAllLines(list, servers);
            return 0;
        }
    }
}
