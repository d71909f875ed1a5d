using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EmsMobileApp.Tests
{
    /// <summary>
    /// Runs the phone stand-in (stubs/Device) with the app as a process and uses it as a person
    /// would: a command a line in, the screens and alerts it prints read back.
    /// </summary>
    public sealed class Phone : IDisposable
    {
        readonly Process process;
        readonly StringBuilder output = new StringBuilder();
        int mark;

        public string DataFolder { get; }

        public Phone(string dataFolder = null)
        {
            DataFolder = dataFolder ?? Directory.CreateTempSubdirectory("ems-phone-").FullName;
            var config = AppContext.BaseDirectory.Contains("/Release/") ? "Release" : "Debug";
            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "EmsMobileApp.slnx")))
            {
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            }
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            start.ArgumentList.Add(Path.Combine(root, "stubs", "Device", "bin", config, "net10.0", "Device.dll"));
            start.ArgumentList.Add(DataFolder);
            process = Process.Start(start);
            process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        /// <summary>
        /// All that the phone printed since the last command.
        /// </summary>
        public string Printed
        {
            get { lock (output) return output.ToString(mark, output.Length - mark); }
        }

        /// <summary>
        /// The newest whole screen.
        /// </summary>
        public string Screen
        {
            get
            {
                var text = Printed;
                var end = text.LastIndexOf("=== end", StringComparison.Ordinal);
                if (end < 0) return "";
                var begin = text.LastIndexOf("=== end", Math.Max(end - 1, 0), StringComparison.Ordinal);
                return text.Substring(begin < 0 ? 0 : begin + 7, end - (begin < 0 ? 0 : begin + 7));
            }
        }

        public Phone Do(string command)
        {
            lock (output) mark = output.Length;
            process.StandardInput.WriteLine(command);
            return this;
        }

        /// <summary>
        /// Waits until what the phone printed since the last command holds the text, asking for
        /// the screen again now and then.
        /// </summary>
        public string Expect(string text, int seconds = 20)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (!Printed.Contains(text))
            {
                Assert.True(DateTime.UtcNow < until, $"'{text}' not shown; the phone printed:\n{Printed}");
                Thread.Sleep(200);
                process.StandardInput.WriteLine();
            }
            return Printed;
        }

        /// <summary>
        /// Waits until the newest screen holds the text.
        /// </summary>
        public string ExpectScreen(string text, int seconds = 20)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (!Screen.Contains(text))
            {
                Assert.True(DateTime.UtcNow < until, $"'{text}' not on the screen:\n{Screen}");
                Thread.Sleep(200);
                process.StandardInput.WriteLine();
            }
            return Screen;
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                process.StandardInput.WriteLine("quit");
                if (!process.WaitForExit(10000)) process.Kill(true);
            }
        }
    }
}
