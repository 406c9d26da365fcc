/*
 * For each launcher, reads the game's file name from the launcher's Program.cs and puts a shell
 * script of that name in a temporary folder. It then runs the built launcher with "lot 7 \"my
 * lot\"" and checks that the script received the launcher's flag followed by those arguments.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace CYVEFEN.Tests
{
    public class LauncherTests
    {
        /// <summary>The folder that holds the solution: the one above this file's.</summary>
        private static string Root([CallerFilePath] string self = "")
        {
            // Two levels up from this file's path: tests/LauncherTests.cs goes to tests, then to
            // the root.
            return Path.GetDirectoryName(Path.GetDirectoryName(self));
        }

        [Theory]
        [InlineData("NHShim", "-cb4")]
        [InlineData("TelteRia", "-cb1")]
        [InlineData("DDShim", "-cb3")]
        [InlineData("BFShim", "-cb3")]
        public void LauncherStartsTheGameByItsNameWithFlagAndArguments(string launcher, string flag)
        {
            // The game is found by the file name written in the launcher, in the working directory.
            var source = File.ReadAllText(Path.Combine(Root(), launcher, "src", "Program.cs"));
            // The first Process.Start call with a string literal supplies the name.
            var name = Regex.Match(source, "Process\\.Start\\(\"([^\"]+)\"").Groups[1].Value;
            var work = Directory.CreateTempSubdirectory().FullName;
            var game = Path.Combine(work, name);
            // The script writes args.tmp and renames it, so the test never reads a half-written
            // file.
            File.WriteAllText(game, "#!/bin/sh\nprintf '%s\\n' \"$@\" > args.tmp && mv args.tmp args.txt\n");
            // The execute bit is set through Unix file modes, so the test runs only on Unix.
            File.SetUnixFileMode(game, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, launcher + ".dll") + " lot 7 \"my lot\"")
            {
                WorkingDirectory = work,
                UseShellExecute = false
            };
            using (var p = Process.Start(start)) { p.WaitForExit(); Assert.Equal(0, p.ExitCode); }

            var args = Path.Combine(work, "args.txt");
            // The launcher may return before the script finishes, so the test polls up to 100 ×
            // 100 ms, or 10 s.
            for (int i = 0; i < 100 && !File.Exists(args); i++) { Thread.Sleep(100); }
            // An argument holding a space reaches the game whole.
            Assert.Equal(new[] { flag, "lot", "7", "my lot" }, File.ReadAllLines(args));
        }
    }
}
