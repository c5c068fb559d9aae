/*
 * Provides the test scaffolding: a disposable temporary folder, a loopback HTTP server built on
 * that folder that also acts as the server address source, and setup for the per-user uninstall
 * registry key. TestServer inherits TempFolder, so a file written with Write can be downloaded at
 * Url plus the same relative path. Disposing a TestServer closes the listener before the folder is
 * deleted. Tests call EnsureUninstallKey before any code that writes under the uninstall key.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Microsoft.Win32;
using Obrotix.InstallerCore.Components;

namespace Obrotix.Installers.Tests
{
    public static class WindowsRegistry
    {
        /// <summary>
        /// Relative to HKEY_CURRENT_USER; tests append a product name to reach one entry.
        /// </summary>
        public const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// Windows always has the uninstall key that UninstallRegistryHelper writes beneath; Mono's registry starts empty.
        /// </summary>
        public static void EnsureUninstallKey() => Registry.CurrentUser.CreateSubKey(UninstallKey).Dispose();
    }

    /// <summary>
    /// A temporary folder, deleted on dispose.
    /// </summary>
    public class TempFolder : IDisposable
    {
        /// <summary>
        /// Each instance creates a fresh random subfolder under a shared "obrotix-tests" directory
        /// in the temp path, as soon as it is constructed, and stores the absolute path.
        /// </summary>
        public string Path { get; } = Directory.CreateDirectory(
            System.IO.Path.Combine(System.IO.Path.GetTempPath(), "obrotix-tests", System.IO.Path.GetRandomFileName())).FullName;

        /// <summary>
        /// Creates any missing parent folders, so relativePath may contain subfolders such as
        /// "Addins/x64/a.dll". An existing file is overwritten, and the full path is returned.
        /// </summary>
        public string Write(string relativePath, string content)
        {
            var path = System.IO.Path.Combine(Path, relativePath);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// Virtual so TestServer can stop listening first; the recursive delete also removes
        /// everything written inside.
        /// </summary>
        public virtual void Dispose() => Directory.Delete(Path, true);
    }

    /// <summary>
    /// Serves the files of a temporary folder on 127.0.0.1, as the Obrotix server does; 404 for anything else.
    /// </summary>
    public sealed class TestServer : TempFolder, IServerAddressProvider
    {
        private readonly HttpListener _listener = new HttpListener();

        /// <summary>
        /// Asks the OS for a free port by binding a TcpListener to port 0, reads the port number,
        /// releases it, and then has HttpListener claim the same port.
        /// </summary>
        public TestServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            _listener.Prefixes.Add(Url);
            _listener.Start();
            // The serving loop runs in the background without being awaited and handles requests
            // one at a time until the listener closes.
            Task.Run(Serve);
        }

        public string Url { get; }

        public string GetObrotixServerAddress() => Url;

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // GetContextAsync throws once Dispose closes the listener, and returning here
                    // is how the loop ends.
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                // The URL path is unescaped and taken relative to the folder, so
                // "/Addins/a%20b.dll" maps to "Addins/a b.dll" under Path.
                var path = System.IO.Path.Combine(Path, Uri.UnescapeDataString(context.Request.Url.AbsolutePath.TrimStart('/')));
                if (File.Exists(path))
                {
                    var bytes = File.ReadAllBytes(path);
                    // The length is set before the body is written so the response carries an
                    // exact Content-Length.
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }

                // Closing sends the response, including a 404 with an empty body.
                context.Response.Close();
            }
        }

        public override void Dispose()
        {
            // The listener is closed first so Serve stops before its files disappear.
            _listener.Close();
            base.Dispose();
        }
    }
}
