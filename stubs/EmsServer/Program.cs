// Stand-in for the EMS server (test double, not the real product): command-line host.
// Usage: dotnet run --project stubs/EmsServer -- --urls http://127.0.0.1:PORT seed.json
// Then one command a line on standard input: alarm TAG CONTROLNAME | assign UUID MONITOR | state
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace EmsServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string url = "http://127.0.0.1:5000", seed = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--urls" && i + 1 < args.Length) url = args[++i].Split(';')[0];
                else if (args[i].StartsWith("--urls=")) url = args[i].Substring(7).Split(';')[0];
                else if (args[i].StartsWith("--")) i++;
                else seed ??= args[i];
            }
            if (seed == null)
            {
                Console.Error.WriteLine("usage: EmsServer --urls http://127.0.0.1:PORT SEED.json");
                return 2;
            }

            // dotnet run starts us in the project folder, so a path given relative to the caller's
            // folder (e.g. stubs/EmsServer/seed.json from the repo root) is looked up in parent folders too.
            for (var dir = Directory.GetCurrentDirectory(); !File.Exists(seed) && !Path.IsPathRooted(seed) && dir != null; dir = Path.GetDirectoryName(dir))
                if (File.Exists(Path.Combine(dir, seed))) seed = Path.Combine(dir, seed);

            Server server;
            try { server = Server.Start(url, seed); }
            catch (Exception e)
            {
                Console.Error.WriteLine("error: " + e.Message);
                return 1;
            }
            Console.WriteLine($"EMS stand-in listening on {server.BaseUrl} (seed {seed})");
            var quit = new ManualResetEventSlim();
            using var sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; quit.Set(); });
            using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; quit.Set(); });

            // Standard input is read on a background thread; closing it keeps the server up until Ctrl+C or SIGTERM.
            new Thread(() => ReadCommands(server)) { IsBackground = true }.Start();
            quit.Wait();
            server.Stop();
            return 0;
        }

        static void ReadCommands(Server server)
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var p = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    if (p.Length == 0) continue;
                    else if (p[0] == "alarm" && p.Length == 3) server.StartAlarm(p[1], p[2].Trim());
                    else if (p[0] == "assign" && p.Length == 3 && int.TryParse(p[2].Trim(), out var m)) server.Assign(p[1], m);
                    else if (p[0] == "state" && p.Length == 1) Console.Write(server.State());
                    else Console.WriteLine("error: commands are: alarm TAG CONTROLNAME | assign UUID MONITOR | state");
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e.Message);
                }
            }
        }
    }
}
