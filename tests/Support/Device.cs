using System;
using System.Diagnostics;
using System.IO;

namespace Tests.Support
{
    /// <summary>
    /// Runs stubs/devices/device.py as one device kind on Port for the life of a test, optionally
    /// with its own register table, and stops it (removing the /dev link) on Dispose.
    /// </summary>
    public sealed class Device : IDisposable
    {
        public const string Port = "/dev/ttyUSB0";

        public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);

        private readonly Process _process;

        public Device(string kind, string table = null)
        {
            var script = Path.Combine(Root, "stubs", "devices", "device.py");
            _process = Process.Start(new ProcessStartInfo("python3", $"\"{script}\" {kind} {Port} {(table == null ? "" : $"\"{table}\"")}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            if (_process.StandardOutput.ReadLine() != "ready " + Port)
                throw new InvalidOperationException("The device stand-in did not start: " + kind);
        }

        /// <summary>
        /// The kind's table file with the lines that start with any of the given texts left out.
        /// </summary>
        public static string TableWithout(string kind, params string[] starts)
        {
            var path = Path.GetTempFileName();
            File.WriteAllLines(path, Array.FindAll(File.ReadAllLines(Path.Combine(Root, "stubs", "devices", "tables", kind + ".txt")),
                line => !Array.Exists(starts, line.StartsWith)));
            return path;
        }

        public void Dispose()
        {
            Process.Start("kill", _process.Id.ToString()).WaitForExit();
            _process.WaitForExit();
        }

        private static string FindRoot(string dir)
        {
            while (!File.Exists(Path.Combine(dir, "stubs", "devices", "device.py")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            return dir;
        }
    }

    /// <summary>
    /// A port that the system lists but that cannot be opened: a link to /dev/null, which is no
    /// terminal. Made after a device, it is listed before the device's port. Removed on Dispose.
    /// </summary>
    public sealed class BrokenPort : IDisposable
    {
        public const string Name = "/dev/ttyUSB9";

        public BrokenPort()
        {
            Process.Start("ln", "-sfn /dev/null " + Name).WaitForExit();
        }

        public void Dispose()
        {
            File.Delete(Name);
        }
    }
}
