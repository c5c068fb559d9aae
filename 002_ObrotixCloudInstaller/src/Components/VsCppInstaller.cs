/*
 * Detects and, when absent, installs the 64-bit Visual C++ 2015 runtime. The version is read from
 * the registry; to install, vc_redist.x64.exe is downloaded from the server's Redist folder into
 * the Cloud App directory with a signature check, run, and deleted. EnsureInstalled returns
 * whether the setup asked for a reboot.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using log4net;
using Microsoft.Win32;
using Obrotix.CommonUtils.Utils;
using Obrotix.InstallerCore.Components;
using Obrotix.InstallerCore.Utils;

namespace Obrotix.CloudInstaller.Components
{
    public class VsCppInstaller : IVsCppInstaller
    {
        private static readonly ILog Log = LogProvider.GetLog(typeof(VsCppInstaller));
        /// <summary>
        /// Windows Installer exit codes for success with reboot pending: 3010 means a restart is
        /// required, 1641 that one was initiated.
        /// </summary>
        private static readonly ISet<int> RebootRequiredExitCodes = new HashSet<int> {1641, 3010};
        /// <summary>
        /// Subject the downloaded setup's signature must carry; the check itself happens in the
        /// downloader.
        /// </summary>
        private const string SignatureSubjectName = "Microsoft Corporation";

        public VsCppInstaller(ICliParameterProvider cliParameterProvider, ICloudAppInstanceHelper cloudAppInstanceHelper, IDownloader downloader)
        {
            CliParameterProvider = cliParameterProvider;
            CloudAppInstanceHelper = cloudAppInstanceHelper;
            Downloader = downloader;
        }

        private ICliParameterProvider CliParameterProvider { get; }

        private ICloudAppInstanceHelper CloudAppInstanceHelper { get; }

        private IDownloader Downloader { get; }

        /// <summary>
        /// True when the registered runtime minor version is at least 30, e.g. minor 29 fails and
        /// 30 passes. A missing key makes Registry.GetValue return null, and casting null to int
        /// throws, which the catch turns into false; a missing value yields the default 0.
        /// </summary>
        public bool CheckIsInstalled()
        {
            try
            {
                var runtimeMinorVersion = (int)Registry.GetValue(
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\VisualStudio\14.0\VC\Runtimes\X64", 
                    "Minor", 
                    defaultValue: 0);
                return runtimeMinorVersion >= 30;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns false when the runtime is already there, so true only means the fresh setup
        /// requested a reboot.
        /// </summary>
        public async Task<bool> EnsureInstalled()
        {
            if (CheckIsInstalled())
            {
                Log.Info("Visual Studio C++ Runtime library is already installed, skipping...");
                return false;
            }

            Log.Info("Installing Visual Studio C++ Runtime library...");
            return await Install();
        }

        /// <summary>
        /// The catch blocks only log and rethrow; the finally deletes the setup file in every
        /// outcome, including a failed download. Any exit code other than the reboot codes returns
        /// false without throwing.
        /// </summary>
        private async Task<bool> Install()
        {
            var uri = UrlHelper.Combine(CliParameterProvider.ObrotixServerUrl, "Redist", "vc_redist.x64.exe");
            var path = Path.Combine(CloudAppInstanceHelper.CloudAppDirPath, "vc_redist.x64.exe");
            try
            {
                await Downloader.DownloadCheckSignatureAsync(uri, path, SignatureSubjectName);

                Log.InfoFormat(@"Downloaded Microsoft Visual C++ Runtime setup file 'vc_redist.x64.exe'");

                using var process = new Process();
                process.StartInfo.FileName = path;
                process.StartInfo.Arguments = GetStartInfoArguments();

                process.Start();
                process.WaitForExit();
                Log.InfoFormat($"Microsoft Visual C++ Runtime setup '{uri}' exited with code {process.ExitCode}");
                return RebootRequiredExitCodes.Contains(process.ExitCode);
            }
            catch (ArgumentException ex)
            {
                Log.Error($"invalid uri for vc runtime installer: '{uri}'", ex);
                throw;
            }
            catch (WebException ex)
            {
                Log.Error($"Network error while downloading vc runtime installer: '{uri}'", ex);
                throw;
            }
            catch (Exception ex)
            {
                Log.Error($"Error downloading and installing Microsoft Visual C++ Runtime setup '{uri}'", ex);
                throw;
            }
            finally
            {
                Cleanup(path);
            }
        }

        /// <summary>
        /// Tries up to ten times, one second apart, since the file can stay locked briefly after
        /// the setup exits. Only IOException and UnauthorizedAccessException are retried; other
        /// errors and the tenth failure are logged and the loop gives up without throwing.
        /// </summary>
        private static void Cleanup(string redistFilePath)
        {
            for (var i = 1; i <= 10; i++)
            {
                try
                {
                    File.Delete(redistFilePath);
                    Log.Info($"Microsoft Visual C++ Runtime setup file '{redistFilePath}' has been deleted");
                    break;
                }
                catch (Exception ex)
                {
                    if (i == 10 || !(ex is IOException || ex is UnauthorizedAccessException))
                    {
                        Log.Error($"Could not delete Microsoft Visual C++ Runtime setup file '{redistFilePath}'", ex);
                        break;
                    }

                    System.Threading.Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// /norestart stops the setup from rebooting by itself, leaving the decision to the caller
        /// through the exit code; interactive runs show progress with /passive, silent runs pass
        /// /silent instead.
        /// </summary>
        private static string GetStartInfoArguments()
        {
            var arguments = new List<string>();
            arguments.Add("/norestart");

            var app = (App)Application.Current;
            arguments.Add(app.IsSilent ? "/silent" : "/passive");

            return string.Join(" ", arguments);
        }
    }
}
