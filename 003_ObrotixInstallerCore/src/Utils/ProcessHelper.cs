using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace Obrotix.InstallerCore.Utils
{
    public static class ProcessHelper
    {
        private const int WaitingTimeMilliseconds = 60 * 1000;

        /// <summary>
        /// Creates and starts a process
        /// </summary>
        /// <param name="fileName">Path to the executable</param>
        /// <param name="arguments">Commandline arguments for the executable</param>
        /// <param name="waitForExit">Wait for the process to exit</param>
        /// <returns>Exit Code of the process</returns>
        public static int CreateProcess(string fileName, string arguments, bool waitForExit = false)
        {
            using var process = new Process
            {
                StartInfo =
                {
                    FileName = fileName,
                    Arguments = arguments,
                    UseShellExecute = false
                }
            };

            process.Start();

            if (!waitForExit)
                return -1;

            process.WaitForExit(WaitingTimeMilliseconds);
            if (process.HasExited)
                return process.ExitCode;

            return -1;
        }

        public static void StartProcessAsAdmin(string fileName, string args)
        {
            var processInfo = new ProcessStartInfo(fileName)
            {
                Arguments = args,
                UseShellExecute = true,
                Verb = "runas",
                WorkingDirectory = Path.GetDirectoryName(fileName),
                CreateNoWindow = true
            };

            Process.Start(processInfo);
        }

        /// <summary>
        /// Creates and starts a process and waits for it to exit.
        /// </summary>
        /// <param name="fileName">Path to the executable</param>
        /// <param name="arguments">Commandline arguments for the executable</param>
        /// <returns>Exit Code of the process</returns>
        public static async Task<int> CreateAndWaitForProcessAsync(string fileName, string arguments)
        {
            using var process = new Process
            {
                StartInfo =
                {
                    FileName = fileName,
                    Arguments = arguments,
                    UseShellExecute = false
                }
            };

            process.Start();
            while (!process.HasExited)
            {
                await Task.Delay(200);
            }
            
            return process.ExitCode;
        }

        public static void ShellExecuteNoWindow(string fileName, string arguments)
        {
            using var process = new Process
            {
                StartInfo =
                {
                    FileName = fileName,
                    Arguments = arguments,
                    WindowStyle = ProcessWindowStyle.Hidden
                }
            };

            process.Start();
        }
    }
}
