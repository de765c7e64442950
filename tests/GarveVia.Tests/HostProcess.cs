using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace GarveVia.Tests
{
    /// <summary>
    /// The phone stand-in run as its own program, as a user starts it, for what only a fresh
    /// process shows: the app's state is static, so the shared session cannot start anew.
    /// </summary>
    public sealed class HostProcess : IDisposable
    {
        readonly Process process;

        public string Screen { get; private set; }

        public HostProcess(string storage)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "GarveVia.Host.dll") + " --storage " + storage)
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8
            };
            start.Environment["GARVEVIA_SERVER_URL"] = "http://127.0.0.1:" + AppSession.Port;
            process = Process.Start(start);
            Screen = ReadScreen();
            process.StandardOutput.ReadLine();
        }

        string ReadScreen()
        {
            StringBuilder screen = new StringBuilder();
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null && line.Length > 0)
            {
                screen.AppendLine(line);
            }
            return screen.ToString();
        }

        public string Send(string command)
        {
            process.StandardInput.WriteLine(command);
            Screen = ReadScreen();
            return Screen;
        }

        /// <summary>
        /// Taps the numbered thing whose screen line, or the line below it, matches.
        /// </summary>
        public string Tap(string pattern)
        {
            Match m = Regex.Match(Screen, @"\[(\d+)\] (>\s*\n\s*)?" + pattern);
            Assert.True(m.Success, "no '" + pattern + "' in:\n" + Screen);
            return Send("tap " + m.Groups[1].Value);
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                process.StandardInput.WriteLine("quit");
                if (!process.WaitForExit(10000)) process.Kill();
            }
            process.Dispose();
        }
    }
}
