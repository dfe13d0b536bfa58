// Stand-in for cmd.exe, which runs a C++ project's build events in the IDE (Mono has none): the event's lines and the
// batch files they call run line by line, with the commands the events use: @echo off, call <file.bat> [args],
// copy [/y] <source> <destination>, del [/f] [/q] <file>, if [not] exist <path> <command>, and any other word as a
// program (<word>.exe in the working folder or the IDE's folder). In a batch file %1 and %~1 give its arguments and
// %~nx1 an argument's file name. The exit code is the last command's.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace VSStandIn
{
    public static class Cmd
    {
        /// <summary>Runs the lines in the folder dir with the batch arguments args (args[0] is the batch file).</summary>
        public static int Run(string[] lines, string[] args, string dir, string ideDir)
        {
            int code = 0;
            foreach (string raw in lines)
            {
                string line = Regex.Replace(raw, "%~?(nx)?([0-9])", m =>
                {
                    int n = m.Groups[2].Value[0] - '0';
                    string v = n < args.Length ? args[n] : "";
                    return m.Groups[1].Success ? Path.GetFileName(Local(v)) : v;
                }).Trim().TrimStart('@');
                if (line.Length > 0)
                    code = Command(Words(line), dir, ideDir);
            }
            return code;
        }

        static int Command(List<string> w, string dir, string ideDir)
        {
            List<string> a = w.FindAll(x => !(x.Length == 2 && x[0] == '/'));
            switch (w[0].ToLowerInvariant())
            {
                case "echo":
                    return 0;
                case "call":
                    return Run(File.ReadAllLines(Local(w[1])), w.GetRange(1, w.Count - 1).ToArray(), dir, ideDir);
                case "copy":
                    string target = Local(a[2]);
                    if (Directory.Exists(target))
                        target = Path.Combine(target, Path.GetFileName(Local(a[1])));
                    try { File.Copy(Local(a[1]), target, true); }
                    catch (Exception ex) { Console.Error.WriteLine(ex.Message); return 1; }
                    return 0;
                case "del":
                    foreach (string f in a.GetRange(1, a.Count - 1))
                        File.Delete(Local(f));
                    return 0;
                case "if":
                    int i = string.Equals(w[1], "not", StringComparison.OrdinalIgnoreCase) ? 2 : 1;
                    if (!string.Equals(w[i], "exist", StringComparison.OrdinalIgnoreCase))
                        throw new NotSupportedException("if " + w[i]);
                    bool exists = File.Exists(Local(w[i + 1])) || Directory.Exists(Local(w[i + 1]));
                    return exists == (i == 1) ? Command(w.GetRange(i + 2, w.Count - i - 2), dir, ideDir) : 0;
                default:
                    string program = Array.Find(new[] { Path.Combine(dir, w[0] + ".exe"), Path.Combine(ideDir, w[0] + ".exe") }, File.Exists);
                    if (program == null)
                    {
                        Console.Error.WriteLine("'" + w[0] + "' is not recognized as an internal or external command.");
                        return 9009;
                    }
                    ProcessStartInfo psi = new ProcessStartInfo(program, string.Join(" ", w.GetRange(1, w.Count - 1).ConvertAll(x => "\"" + Local(x) + "\"")));
                    psi.UseShellExecute = false;
                    psi.WorkingDirectory = dir;
                    using (Process p = Process.Start(psi))
                    {
                        p.WaitForExit();
                        return p.ExitCode;
                    }
            }
        }

        // the words of a line; a quoted word may hold spaces, and its quotes are dropped
        static List<string> Words(string line)
        {
            List<string> words = new List<string>();
            foreach (Match m in Regex.Matches(line, "\"([^\"]*)\"|[^ \"]+"))
                words.Add(m.Groups[1].Success ? m.Groups[1].Value : m.Value);
            return words;
        }

        static string Local(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }
    }
}
