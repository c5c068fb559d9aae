/*
 * Installs, updates, uninstalls and removes a Windows application by downloading files from the
 * server URL given on the command line. The files are the application executable, CefSharp runtime
 * files, msalruntime.dll, a Word template and addins, and they go into paths supplied by
 * CloudAppInstanceHelper. Install runs a fixed sequence of steps and turns most step failures into
 * a step-specific exception. Update first backs up the main files into the instance's _fileBackups
 * list, then replaces them from the server, and restores them if a step throws. Uninstall undoes
 * the registrations and deletes the files, mostly logging failures instead of propagating them.
 * IsInstallOptionalFeatures, set by Install, decides which uninstall argument gets registered.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using log4net;
using Obrotix.CommonUtils.Utils;
using Obrotix.InstallerCore.Components;
using Obrotix.InstallerCore.Exceptions;
using Obrotix.InstallerCore.Model;
using Obrotix.InstallerCore.Utils;
using ProcessHelper = Obrotix.InstallerCore.Utils.ProcessHelper;

namespace Obrotix.CloudInstaller.Components
{
    /// <summary>
    /// Every file and registry location comes from CloudAppInstanceHelper and every download URL is
    /// built from CliParameterProvider.ObrotixServerUrl. One instance keeps backup state from
    /// CreateBackup until the purge or restore that follows it in Update.
    /// </summary>
    public class InstallationProcedures : IInstallationProcedures
    {
        /// <summary>
        /// Shared static logger; many steps catch errors without rethrowing, so this log is the
        /// only trace of those failures.
        /// </summary>
        protected static readonly ILog Log = LogProvider.GetLog(typeof(InstallationProcedures));

        /// <summary>
        /// Backups of the main application files, filled by CreateBackup before Update replaces
        /// anything. PurgeBackup discards them after success and RestoreAndPurgeBackup puts them
        /// back after a failure. Addin files get their own short-lived backups inside UpdateAddins
        /// and are not kept in this list.
        /// </summary>
        private readonly List<FileBackup> _fileBackups = new List<FileBackup>();

        /// <summary>
        /// Only stores the collaborators; no file, registry or network work happens until one of
        /// the public methods is called.
        /// </summary>
        public InstallationProcedures(ICliParameterProvider cliParameterProvider,
            IFileSystemHelper fileSystemHelper, IIniFileHelper iniFileHelper,
            IDownloader downloader, IWindowsAdminHelper windowsAdminHelper,
            ICloudAppInstanceHelper cloudAppInstanceHelper,
            IDotNetInstaller dotNetInstaller,
            IVsCppInstaller vsCppInstaller)
        {
            CliParameterProvider = cliParameterProvider;
            FileSystemHelper = fileSystemHelper;
            IniFileHelper = iniFileHelper;
            Downloader = downloader;
            WindowsAdminHelper = windowsAdminHelper;
            CloudAppInstanceHelper = cloudAppInstanceHelper;
            DotNetInstaller = dotNetInstaller;
            VsCppInstaller = vsCppInstaller;
        }

        public ICliParameterProvider CliParameterProvider { get; }
        public ICloudAppInstanceHelper CloudAppInstanceHelper { get; }
        public IVsCppInstaller VsCppInstaller { get; }
        public IDotNetInstaller DotNetInstaller { get; }

        /// <summary>
        /// Update never assigns this, so during an update RegisterUninstaller reads whatever value
        /// the property already holds.
        /// </summary>
        public bool IsInstallOptionalFeatures { get; set; }

        private IFileSystemHelper FileSystemHelper { get; }
        private IIniFileHelper IniFileHelper { get; }
        private IDownloader Downloader { get; }
        private IWindowsAdminHelper WindowsAdminHelper { get; }

        public async Task<bool> Install(bool isInstallOptionalFeatures)
        {
            Log.Info($"Starting Installation (InstallOptionalFeatures={isInstallOptionalFeatures})...");
            Log.Info("Destination: " + CloudAppInstanceHelper.CloudAppDirPath + ", Installer: " + CloudAppInstanceHelper.CurrentInstallerFilePath);

            // Must be assigned before RegisterUninstaller runs further down, because that method
            // reads the property to choose between /uninstalloptional and /uninstall.
            IsInstallOptionalFeatures = isInstallOptionalFeatures;

            Log.Info("Checking permission for installation directory...");
            try
            {
                // The directory has to exist before the installer copy and the downloads below
                // write into it; any failure is rethrown as CreateCloudAppDirFailedException
                // carrying the directory path.
                CloudAppInstanceHelper.EnsureCloudAppDirExists();
            }
            catch (Exception e)
            {
                throw new CreateCloudAppDirFailedException(CloudAppInstanceHelper.CloudAppDirPath, e);
            }

            try
            {
                // Places the running installer at TargetInstallerFilePath, the path
                // RegisterUninstaller later registers; copy errors become
                // CopyCloudInstallerFailedException with both paths.
                EnsureInstallerExeNameAndPath();
            }
            catch (Exception e)
            {
                throw new CopyCloudInstallerFailedException(CloudAppInstanceHelper.CurrentInstallerFilePath, CloudAppInstanceHelper.TargetInstallerFilePath, e);
            }


            Log.Info("Downloading cloud app...");
            var cloudAppUrl = UrlHelper.Combine(CliParameterProvider.ObrotixServerUrl, Definitions.CloudAppFileName);
            try
            {
                // The main executable goes through DownloadCheckSignatureAsync, the same call used
                // for .exe files elsewhere here; any error aborts the install as
                // DownloadFailedException.
                await Downloader.DownloadCheckSignatureAsync(cloudAppUrl, CloudAppInstanceHelper.CloudAppFilePath);
            }
            catch (Exception e)
            {
                throw new DownloadFailedException(cloudAppUrl, CloudAppInstanceHelper.CloudAppFilePath, e);
            }

            Log.Info("Installing CefSharp...");
            try
            {
                await InstallCefSharpFiles();
            }
            catch (Exception e)
            {
                throw new InstallCefSharpFailedException(e);
            }

            try
            {
                // Runs only after InstallCefSharpFiles has succeeded, so the fixed names are
                // removed from an already filled CefSharp directory.
                DeleteCefSharpFiles();
            }
            catch (Exception e)
            {
                throw new DeleteCefSharpFilesFailedException(e);
            }

            try
            {
                await InstallMsalRuntime();
            }
            catch (Exception e)
            {
                throw new InstallMsalRuntimeFailedException(e);
            }

            bool requireReboot;
            try
            {
                // The only step whose result leaves this method: the value from
                // VsCppInstaller.EnsureInstalled is returned as the reboot flag.
                requireReboot = await VsCppInstaller.EnsureInstalled();
            }
            catch (Exception e)
            {
                throw new InstallCppFailedException(e);
            }

            //Try to download WordTemplate-File
            Log.Info("Downloading ObrotixReport.dot...");
            // Uses the ignore-errors download, so a missing or unreachable template does not stop
            // the install.
            await Downloader.DownloadIgnoreErrorsAsync(UrlHelper.Combine(CliParameterProvider.ObrotixServerUrl, "ObrotixReport.dotm"),
                CloudAppInstanceHelper.ReportMacroFilePath);

            // Not wrapped in a try, so an ini write failure propagates as whatever exception
            // IniFileHelper throws.
            WriteIniFile();

            Log.Info("Creating Desktop shortcut...");
            try
            {
                CreateDesktopShortcut();
            }
            catch (Exception e)
            {
                throw new CreateDesktopShortcutFailedException(e);
            }

            // RegisterUninstaller logs and swallows its own failures, so a missing uninstall entry
            // never fails the install.
            RegisterUninstaller();

            // Both optional steps skip their work when the process lacks administrator rights; the
            // protocol handler step also logs its own errors instead of throwing.
            if (IsInstallOptionalFeatures)
            {
                Log.Info("Installing protocol handler and optional features...");
                await InstallProtocolHandler();
                await InstallOptionalFeatures();
            }

            return requireReboot;
        }

        private void WriteIniFile()
        {
            Log.Info("Writing ini file...");
            // Both values land in the Definitions.CloudAppSectionName section of the instance's
            // ini file; the Server value is the command-line server URL passed through
            // UrlHelper.Normalize.
            IniFileHelper.WriteValue(CloudAppInstanceHelper.IniFilePath, Definitions.CloudAppSectionName, "Server", UrlHelper.Normalize(CliParameterProvider.ObrotixServerUrl));
            IniFileHelper.WriteValue(CloudAppInstanceHelper.IniFilePath, Definitions.CloudAppSectionName, "Auto Update", "True");
        }

        /// <summary>
        /// Startet das Installierte Produkt (unabhängig vom Installationsverzeichnis / Name des Installationsdirectories)
        /// </summary>
        public void StartCloudApp()
        {
            // The path is wrapped in quotes when handed to explorer.exe, so an install directory
            // containing spaces arrives as one argument.
            var cloudAppFilePath = CloudAppInstanceHelper.CloudAppFilePath;
            Log.InfoFormat("Starting Application '" + cloudAppFilePath + "'");

            //With the variant below, the file is being started by the explorer.exe process.
            // This way, it doesn't need admin privileges and therefore the UAC prompt is shown again
            // (if UAC permission has been denied before)
            ProcessHelper.CreateProcess("explorer.exe", "\"" + cloudAppFilePath + "\"", false);
        }

        /// <summary>
        /// Deinstalliert das Produkt
        /// </summary>
        public async Task Uninstall(bool isInstallOptionalFeatures)
        {
            // COM and protocol handler registrations are undone only in optional mode and with
            // administrator rights, matching Install, which creates them only in optional mode.
            if (isInstallOptionalFeatures)
            {
                if (WindowsAdminHelper.CheckHasAdministratorRights())
                {
                    //Delphi-Libraries
                    try
                    {
                        //Uninstall via COM
                        Log.InfoFormat("Unregistering COM: " + CloudAppInstanceHelper.CloudAppFilePath + " /unregserver");
                        // Runs the application itself with /unregserver, so it must happen before
                        // TryDeleteFilesAndDirectories removes the executable; a failure is only
                        // logged.
                        ProcessHelper.CreateProcess(CloudAppInstanceHelper.CloudAppFilePath, "/unregserver", true);
                    }
                    catch (Exception e)
                    {
                        Log.Warn("Unregistering COM failed.", e);
                    }

                    //ProtocolHandler
                    try
                    {
                        // UninstallProtocolHandler checks administrator rights again through
                        // WindowsPrincipal, independently of WindowsAdminHelper.
                        await UninstallProtocolHandler();
                    }
                    catch (Exception e)
                    {
                        Log.Warn("Unregistering Protocol Handler failed.", e);
                    }
                }
            }
            // Runs in every mode and outside the administrator check; each addin failure is logged
            // inside DeregisterDelphiAddins and does not stop the uninstall.
            DeregisterDelphiAddins();


            // Uninstaller
            try
            {
                Log.InfoFormat("Unregistering Uninstaller: " + CloudAppInstanceHelper.CloudAppInstanceName);
                // Removes the entry RegisterUninstaller created under the same instance name; a
                // failure is logged so that file deletion below still runs.
                UninstallRegistryHelper.DeregisterUninstaller(CloudAppInstanceHelper.CloudAppInstanceName);
            }
            catch (Exception e)
            {
                Log.Warn("Unregistering Uninstaller failed.", e);
            }

            //Datein loeschen
            TryDeleteFilesAndDirectories();

            Log.InfoFormat("Uninstallation finished");
        }

        /// <summary>
        /// Deletes known files before their directories. The addins directory is removed
        /// non-recursively once its 32- and 64-bit files are gone, while the CefSharp directory is
        /// removed recursively. The shortcut path comes from GetDesktopShortCutNameAndPath, which
        /// CreateDesktopShortcut also uses, so creation and deletion agree on the file.
        /// </summary>
        private void TryDeleteFilesAndDirectories()
        {
            FileSystemHelper.TryDeleteFile(CloudAppInstanceHelper.CloudAppFilePath);
            FileSystemHelper.TryDeleteFile(CloudAppInstanceHelper.ReportMacroFilePath);
            FileSystemHelper.TryDeleteFile(CloudAppInstanceHelper.IniFilePath);
            FileSystemHelper.TryDeleteFile(CloudAppInstanceHelper.ProtocolHandlerFilePath);

            GetDesktopShortCutNameAndPath(out _, out var desktopShortcutPath);
            FileSystemHelper.TryDeleteFile(desktopShortcutPath);

            // Both bitness paths are tried for every addin, including the one for which only a
            // 32-bit file is ever downloaded.
            foreach (var addin in AddinHelper.List)
            {
                var addinPath32Bit = addin.GetFilePath32Bit(CloudAppInstanceHelper.DelphiAddinsDirPath);
                FileSystemHelper.TryDeleteFile(addinPath32Bit);

                var addinPath64Bit = addin.GetFilePath64Bit(CloudAppInstanceHelper.DelphiAddinsDirPath);
                FileSystemHelper.TryDeleteFile(addinPath64Bit);
            }

            FileSystemHelper.TryDeleteDirectory(CloudAppInstanceHelper.DelphiAddinsDirPath, false);
            FileSystemHelper.TryDeleteDirectory(CloudAppInstanceHelper.CefSharpDirectoryPath, true); // Recursive Delete of CefSharp Dir

        }

        /// <summary>
        /// Waits a few seconds, then deletes the Installer and shutsdown the application.
        /// Due to this functionality, the installer cannot exit regularly and must do so using "Environment.exit" instead
        /// </summary>
        public void ShutdownAndSelfDelete()
        {
            try
            {
                Log.InfoFormat("Preparing Deletion of the Installer {0}", CloudAppInstanceHelper.CurrentInstallerFilePath);

                //RmDir von Downloads- und Downloadss-Directories verbieten
                var cloudAppDirName = Path.GetFileName(CloudAppInstanceHelper.CloudAppDirPath);
                // The pattern matches only the names download and downloads, ignoring case. A
                // folder called Downloads therefore keeps its directory, while a folder such as
                // MyApp gets RMDIR appended. A null name also blocks the removal.
                var mayRemoveCloudAppDir = (cloudAppDirName != null && !Regex.IsMatch(cloudAppDirName, "^downloads?$", RegexOptions.IgnoreCase));

                //wait 2 seconds, then delete self
                var command = @"/C choice /C Y /N /D Y /T 2 & Del """ + CloudAppInstanceHelper.CurrentInstallerFilePathPattern + @"""";
                // cmd runs choice with default Y and a 2-second timeout purely as a delay, then
                // deletes via the installer path pattern. The delay lets this process exit first,
                // since Windows will not delete a running executable. RMDIR without /S removes the
                // directory only if it is empty by then.
                if (mayRemoveCloudAppDir)
                {
                    command += @" & RMDIR """ + CloudAppInstanceHelper.CloudAppDirPath + @"""";
                }

                // Starts cmd without a window and returns at once; the deletion happens after this
                // process has shut down.
                ProcessHelper.ShellExecuteNoWindow("cmd.exe", command);
            }
            catch (Exception e)
            {
                Log.Warn("Unable to delete the Installer", e);
            }
            // Outside the try, so shutdown is reached even when building or starting the command
            // failed.
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Aktualisiert das Produkt (unabhängig vom Installationsverzeichnis / Name des Installationsdirectories) auf die letzte Version (sofern eine installiert ist)
        /// Wenn nur die Installationsdatei kopiert wird, ist eine Aktualisierung nicht möglich, da die Obrotix.Cloud.exe im selben Directory stehen muss.
        /// </summary>
        public async Task<bool> Update()
        {
            Log.Info("Starting Update");
            Log.Info("Destination: " + CloudAppInstanceHelper.CloudAppDirPath + ", Installer: " + CloudAppInstanceHelper.CurrentInstallerFilePath);

            // Runs before the version check and backups, so the runtime may already be installed
            // even if the update stops right after.
            var requireReboot = await VsCppInstaller.EnsureInstalled();
            // Throws ObrotixInstallerOutOfDateException when the server offers a newer installer;
            // this happens before CreateBackup, so no file has been touched yet. Other
            // version-check errors are only logged.
            await CheckInstallerVersion();
            // Outside the try: all backups must exist before any file is replaced, and a failure
            // while creating them is not followed by a restore.
            CreateBackup();
            try
            {
                await UpdateFilesFromServer();
                RegisterUninstaller();
                // Reached only when every step above succeeded; the saved copies are then
                // discarded.
                PurgeBackup();
            }
            catch (Exception e)
            {
                Log.Error("An error occurred during update", e);
                // Restores every file in _fileBackups, then rethrows the original exception to the
                // caller. Addin files rely on UpdateAddins' own backups, and msalruntime.dll has
                // no backup.
                RestoreAndPurgeBackup();
                throw;
            }

            return requireReboot;
        }

        /// <summary>
        /// Passes the instance name, application path, installer copy at TargetInstallerFilePath
        /// and the chosen argument to UninstallRegistryHelper.RegisterUninstaller. With
        /// IsInstallOptionalFeatures true the argument is /uninstalloptional, otherwise /uninstall.
        /// Errors are logged, never thrown.
        /// </summary>
        private void RegisterUninstaller()
        {
            try
            {
                // Uninstaller
                Log.Info("Registering uninstaller...");
                var uninstallerParam = IsInstallOptionalFeatures ? "/uninstalloptional" : "/uninstall";
                UninstallRegistryHelper.RegisterUninstaller(CloudAppInstanceHelper.CloudAppInstanceName,
                    CloudAppInstanceHelper.CloudAppFilePath,
                    CloudAppInstanceHelper.TargetInstallerFilePath, uninstallerParam, CloudAppInstanceHelper.CloudAppInstanceName);
            }
            catch (Exception e)
            {
                Log.Warn("Unable to register Uninstaller.", e);
            }
        }

        /// <summary>
        /// Replaces files in this order: installer copy, executable, CefSharp files, report
        /// template, addins, MSAL runtime. Failures in the executable, CefSharp or MSAL steps reach
        /// Update and trigger the restore.
        /// </summary>
        private async Task UpdateFilesFromServer()
        {
            Log.Info("Starting Update");
            // Runs before the write-access check, so a copy failure surfaces as the raw File.Copy
            // exception.
            EnsureInstallerExeNameAndPath();

            // The check comes before any download, so an unwritable directory stops the update
            // before any server file is fetched.
            if (!FileSystemHelper.HasWriteAccess(CloudAppInstanceHelper.CloudAppDirPath))
            {
                throw new FileAccessDeniedException(CloudAppInstanceHelper.CloudAppDirPath);
            }

            var cloudAppUrl = UrlHelper.Combine(CliParameterProvider.ObrotixServerUrl, Definitions.CloudAppFileName);
            await Downloader.DownloadCheckSignatureAsync(cloudAppUrl, CloudAppInstanceHelper.CloudAppFilePath);

            Log.Info("Updated Application '" + CloudAppInstanceHelper.CloudAppFilePath + "'");

            await UpdateCefSharpFiles();
            // Runs even when UpdateCefSharpFiles skipped the download because the installed
            // version was current.
            DeleteCefSharpFiles();

            var reportUrl = UrlHelper.Combine(CliParameterProvider.ObrotixServerUrl, "ObrotixReport.dotm");
            await Downloader.DownloadIgnoreErrorsAsync(reportUrl, CloudAppInstanceHelper.ReportMacroFilePath);
            Log.Info("Updated WordTemplate '" + CloudAppInstanceHelper.ReportMacroFilePath + "'");

            await UpdateAddins();

            await InstallMsalRuntime();
        }

        /// <summary>
        /// Fetches the server path runtimes/win-x64/native/msalruntime.dll into
        /// MsalRuntimeDirectoryPath with the plain download, logging and rethrowing any error.
        /// Install wraps that error in InstallMsalRuntimeFailedException; in Update it causes the
        /// restore.
        /// </summary>
        private async Task InstallMsalRuntime()
        {
            Log.Info("Updating msalruntime.dll...");

            var msalRuntimeUrl = UrlHelper.Combine(CliParameterProvider.ObrotixServerUrl, "runtimes", "win-x64", "native", "msalruntime.dll");
            var msalRuntimeDestination = Path.Combine(CloudAppInstanceHelper.MsalRuntimeDirectoryPath, "msalruntime.dll");
            try
            {
                await Downloader.DownloadAsync(msalRuntimeUrl, msalRuntimeDestination);
                Log.Info("Updated msalruntime.dll file");
            }
            catch (Exception e)
            {
                Log.Error("Error updating msalruntime.dll file", e);
                throw;
            }
        }

        /// <summary>
        /// Copies the running installer over TargetInstallerFilePath unless both paths are equal
        /// ignoring case. For example, C:\App\Setup.exe and c:\app\setup.exe count as equal and
        /// nothing is copied; an existing different target is overwritten.
        /// </summary>
        private void EnsureInstallerExeNameAndPath()
        {
            if (!string.Equals(CloudAppInstanceHelper.CurrentInstallerFilePath, CloudAppInstanceHelper.TargetInstallerFilePath, StringComparison.OrdinalIgnoreCase))
            {
                File.Copy(CloudAppInstanceHelper.CurrentInstallerFilePath, CloudAppInstanceHelper.TargetInstallerFilePath, true);
            }
        }

        /// <summary>
        /// Each addin is updated under its own two-file backup: both paths are saved and
        /// downloaded, and on any error they are restored and purged before the next addin. One
        /// failing addin therefore neither stops the loop nor reaches Update's restore. The addin
        /// named AddinHelper.ProCallAddinName gets only its 32-bit file.
        /// </summary>
        private async Task UpdateAddins()
        {
            var addinUrl = UrlHelper.Combine(CliParameterProvider.ObrotixServerUrl, "Addins");
            foreach (var addin in AddinHelper.List)
            {
                var addinPath32Bit = addin.GetFilePath32Bit(CloudAppInstanceHelper.DelphiAddinsDirPath);
                var addinPath64Bit = addin.GetFilePath64Bit(CloudAppInstanceHelper.DelphiAddinsDirPath);


                var addinBackup = new List<FileBackup>
                {
                    new FileBackup(addinPath32Bit), new FileBackup(addinPath64Bit)
                };
                // Create runs outside the try, so a backup failure here escapes the loop and
                // reaches Update.
                addinBackup.ForEach(backup => backup.Create());

                try
                {
                    await Downloader.DownloadAsync(addin.GetFileUrl32Bit(addinUrl), addinPath32Bit);
                    // ProCall has no x64 binary, as in InstallOptionalFeatures
                    if (!string.Equals(addin.Name, AddinHelper.ProCallAddinName))
                    {
                        await Downloader.DownloadAsync(addin.GetFileUrl64Bit(addinUrl), addinPath64Bit);
                    }

                    addinBackup.ForEach(backup => backup.Purge());
                }
                catch (Exception e)
                {
                    Log.Error("Error updating Addin '" + addin.FullName + "'", e);

                    addinBackup.ForEach(backup =>
                    {
                        backup.Restore();
                        backup.Purge();
                    });
                }
            }
        }

        /// <summary>
        /// Downloads the CefSharp files and locales only when UpdateCefSharpFilesNeeded reports a
        /// missing or outdated install, from CefSharp/ and CefSharp/locales/ under the server URL.
        /// The first failing file is logged and rethrown, which ends the loop and lets Update
        /// restore the backups taken by CreateBackup.
        /// </summary>
        private async Task UpdateCefSharpFiles()
        {
            Log.Info("Checking CefSharp version...");
            var cefSharpUpdateRequired = await UpdateCefSharpFilesNeeded();

            if (!cefSharpUpdateRequired)
            {
                return;
            }
            Log.Info("Updating CefSharp files...");

            foreach (var fileName in ObrotixSpec.CefSharp.FileNames)
            {
                var url = UrlHelper.Combine(this.CliParameterProvider.ObrotixServerUrl, "CefSharp", fileName);
                var destination = Path.Combine(this.CloudAppInstanceHelper.CefSharpDirectoryPath, fileName);
                try
                {
                    // Names are lowercased before the check, so a file such as helper.EXE also
                    // goes through DownloadCheckSignatureAsync; every other file uses the plain
                    // download.
                    if (fileName.ToLower().EndsWith(".exe"))
                    {
                        await Downloader.DownloadCheckSignatureAsync(url, destination);
                    }
                    else
                    {
                        await Downloader.DownloadAsync(url, destination);
                    }

                    Log.Info("Updated CefSharp file '" + fileName + "'");
                }
                catch (Exception e)
                {
                    Log.Error("Error updating CefSharp file '" + fileName + "'", e);
                    throw;
                }
            }

            foreach (var fileName in ObrotixSpec.CefSharp.LocalesNames)
            {
                var url = UrlHelper.Combine(this.CliParameterProvider.ObrotixServerUrl, "CefSharp", "locales", fileName);
                var destination = Path.Combine(this.CloudAppInstanceHelper.CefSharpLocalesPath, fileName);
                try
                {
                    await Downloader.DownloadAsync(url, destination);
                    Log.InfoFormat("Updated CefSharp locale '" + fileName + "'");
                }
                catch (Exception e)
                {
                    Log.Error("Error updating CefSharp locale '" + fileName + "'", e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns true when the version file is absent, treating that as no CefSharp install, or
        /// when VersionInformer reports the local version as not current. Errors from the check are
        /// rethrown, so Update aborts instead of assuming an answer.
        /// </summary>
        private async Task<bool> UpdateCefSharpFilesNeeded()
        {
            var versionFile = Path.Combine(CloudAppInstanceHelper.CefSharpDirectoryPath,
                ObrotixSpec.CefSharp.VersionCheckFile);

            if (!File.Exists(versionFile))
            {
                Log.Info("No CefSharp installation found");
                return true;
            }

            try
            {
                var cefSharpUpToDate = await VersionInformer.CheckVersionUpToDateAsync(
                    CliParameterProvider.ObrotixServerUrl, versionFile, "cefsharp");

                if (cefSharpUpToDate)
                {
                    Log.Info("CefSharp installation is up-to-date (no newer version available)");
                    return false;
                }

                Log.Info("CefSharp installation is not up-to-date. There is a newer version available on the server '" + CliParameterProvider.ObrotixServerUrl + "'");
                return true;
            }
            catch (Exception e)
            {
                Log.Error("Error checking CefSharp version", e);
                throw;
            }
        }

        /// <summary>
        /// Appends backups for the executable, ini file, protocol handler, report template and
        /// every CefSharp file and locale to _fileBackups, then creates them all in one pass once
        /// the list is complete.
        /// </summary>
        private void CreateBackup()
        {
            Log.InfoFormat("Creating Backups");
            _fileBackups.Add(new FileBackup(CloudAppInstanceHelper.CloudAppFilePath));
            _fileBackups.Add(new FileBackup(CloudAppInstanceHelper.IniFilePath));
            _fileBackups.Add(new FileBackup(CloudAppInstanceHelper.ProtocolHandlerFilePath));
            _fileBackups.Add(new FileBackup(CloudAppInstanceHelper.ReportMacroFilePath));
            _fileBackups.AddRange(ObrotixSpec.CefSharp.FileNames.Select(n => new FileBackup(Path.Combine(CloudAppInstanceHelper.CefSharpDirectoryPath, n))));
            _fileBackups.AddRange(ObrotixSpec.CefSharp.LocalesNames.Select(n => new FileBackup(Path.Combine(CloudAppInstanceHelper.CefSharpLocalesPath, n))));
            _fileBackups.ForEach(fileBackup => fileBackup.Create());
        }

        /// <summary>
        /// Compares the entry assembly against the server. The exception filter lets
        /// ObrotixInstallerOutOfDateException, thrown here when a newer version exists, pass on to
        /// Update; any other error, such as an unreachable server, is logged and the update
        /// proceeds.
        /// </summary>
        private async Task CheckInstallerVersion()
        {
            try
            {
                var installerVersionUpToDate = await VersionInformer.CheckVersionUpToDateAsync(CliParameterProvider.ObrotixServerUrl, Assembly.GetEntryAssembly());
                if (installerVersionUpToDate)
                {
                    Log.Info("The Installer is up-to-date (no newer version available)");
                    return;
                }

                Log.Warn("The Installer is not up-to-date. There is a newer version available on the server '" + CliParameterProvider.ObrotixServerUrl + "'.");
                throw new ObrotixInstallerOutOfDateException();
            }
            catch (Exception e) when (!(e is ObrotixInstallerOutOfDateException))
            {
                Log.Error("Error getting the Installer Version", e);
            }
        }

        /// <summary>
        /// Calls ObrotixAddinInstallHelper.UninstallAddin with both bitness paths for every addin;
        /// each failure is logged with the addin's full name and the loop continues.
        /// </summary>
        private void DeregisterDelphiAddins()
        {
            foreach (var addin in AddinHelper.List)
            {
                var addinPath32Bit = addin.GetFilePath32Bit(CloudAppInstanceHelper.DelphiAddinsDirPath);
                var addinPath64Bit = addin.GetFilePath64Bit(CloudAppInstanceHelper.DelphiAddinsDirPath);
                try
                {
                    Log.InfoFormat("Uninstalling Addin: {0}", addin.Name);
                    ObrotixAddinInstallHelper.UninstallAddin(addinPath32Bit, addinPath64Bit);
                }
                catch (Exception e)
                {
                    Log.Warn("Uninstalling Addin " + addin.FullName + " failed.", e);
                }
            }
        }

        /// <summary>
        /// For each entry, Restore comes before Purge, so the saved copy is put back before it is
        /// discarded.
        /// </summary>
        private void RestoreAndPurgeBackup()
        {
            Log.Info("Restoring Backups");
            _fileBackups.ForEach(fileBackup =>
            {
                fileBackup.Restore();
                fileBackup.Purge();
            });
        }

        /// <summary>
        /// Called only after a successful update; drops the saved copies and leaves the newly
        /// downloaded files in place.
        /// </summary>
        private void PurgeBackup()
        {
            Log.Info("Purging Backups");
            _fileBackups.ForEach(fileBackup => { fileBackup.Purge(); });
        }

        /// <summary>
        /// The using block disposes the ShellLink after Create. The shortcut points at
        /// CloudAppFilePath, and any failure reaches Install, which wraps it in
        /// CreateDesktopShortcutFailedException.
        /// </summary>
        private void CreateDesktopShortcut()
        {
            GetDesktopShortCutNameAndPath(out var desktopShortcutName, out var desktopShortcutPath); //Desktop-Verknüpfung

            using (var link = new ShellLink(FileSystemHelper, desktopShortcutPath, CloudAppInstanceHelper.CloudAppFilePath,
                desktopShortcutName, null))
            {
                link.Create();
                Log.InfoFormat("Created Shortcut {0}", desktopShortcutPath);
            }
        }

        /// <summary>
        /// Combines the current user's desktop directory with the instance name plus .lnk, e.g.
        /// instance Foo gives Foo.lnk on the desktop; both creation and deletion use it.
        /// </summary>
        private void GetDesktopShortCutNameAndPath(out string shortCutName, out string shortCutFilePath)
        {
            var desktopDir = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            shortCutName = CloudAppInstanceHelper.CloudAppInstanceName + ".lnk";
            shortCutFilePath = Path.Combine(desktopDir, shortCutName);
        }

        /// <summary>
        /// Same download rules as UpdateCefSharpFiles but without a version check, and logging the
        /// full URL and destination on failure. The first error is rethrown, and Install turns it
        /// into InstallCefSharpFailedException.
        /// </summary>
        private async Task InstallCefSharpFiles()
        {
            foreach (var fileName in ObrotixSpec.CefSharp.FileNames)
            {
                var url = UrlHelper.Combine(this.CliParameterProvider.ObrotixServerUrl, "CefSharp", fileName);
                var destination = Path.Combine(this.CloudAppInstanceHelper.CefSharpDirectoryPath, fileName);
                try
                {
                    if (fileName.ToLower().EndsWith(".exe"))
                    {
                        await Downloader.DownloadCheckSignatureAsync(url, destination);
                    }
                    else
                    {
                        await Downloader.DownloadAsync(url, destination);
                    }

                    Log.InfoFormat("Downloaded CefSharp file '" + fileName + "'");
                }
                catch (Exception e)
                {
                    Log.Error("Error downloading CefSharp file '" + url + "' to " + destination, e);
                    throw;
                }
            }

            foreach (var fileName in ObrotixSpec.CefSharp.LocalesNames)
            {
                var url = UrlHelper.Combine(this.CliParameterProvider.ObrotixServerUrl, "CefSharp", "locales", fileName);
                var destination = Path.Combine(this.CloudAppInstanceHelper.CefSharpLocalesPath, fileName);
                try
                {
                    await Downloader.DownloadAsync(url, destination);
                    Log.InfoFormat("Downloaded CefSharp locale '" + fileName + "'");
                }
                catch (Exception e)
                {
                    Log.Error("Error downloading CefSharp locale '" + url + "' to " + destination, e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Passes six fixed names inside the CefSharp directory to FileSystemHelper.TryDeleteFile;
        /// both Install and Update call this right after their CefSharp downloads.
        /// </summary>
        private void DeleteCefSharpFiles()
        {
            var devFileNames = new List<string>
            {
                "cef.pak",
                "cef_100_percent.pak",
                "cef_200_percent.pak",
                "cef_extensions.pak",
                "devtools_resources.pak",
                "snapshot_blob.bin"
            };

            foreach (var fileName in devFileNames)
            {

                var devFileLocalPath = Path.Combine(this.CloudAppInstanceHelper.CefSharpDirectoryPath, fileName);
                FileSystemHelper.TryDeleteFile(devFileLocalPath);
            }
        }

        /// <summary>
        /// Does nothing without administrator rights. With them, each addin's files are fetched
        /// with the ignore-errors download and registered through
        /// ObrotixAddinInstallHelper.InstallAddin, and one addin's failure is logged before the
        /// next is tried. The application is then run with /regserver, which Uninstall reverses
        /// with /unregserver.
        /// </summary>
        private async Task InstallOptionalFeatures()
        {
            //Run REGSVR32
            if (HasCurrentUserAdministratorPrivileges())
            {
                foreach (var addin in AddinHelper.List)
                {
                    try
                    {
                        var addinUrl = UrlHelper.Combine(CliParameterProvider.ObrotixServerUrl, "Addins");
                        var addinPath32Bit = addin.GetFilePath32Bit(CloudAppInstanceHelper.DelphiAddinsDirPath);
                        var addinPath64Bit = addin.GetFilePath64Bit(CloudAppInstanceHelper.DelphiAddinsDirPath);

                        await Downloader.DownloadIgnoreErrorsAsync(addin.GetFileUrl32Bit(addinUrl), addinPath32Bit);

                        // Skip ProCall 64 Download because it was never compiled as x64 binary (its not a Delphi)
                        if (!string.Equals(addin.Name, AddinHelper.ProCallAddinName))
                        {
                            await Downloader.DownloadIgnoreErrorsAsync(addin.GetFileUrl64Bit(addinUrl), addinPath64Bit);
                        }
                        else
                        {
                            Log.InfoFormat("Skipping download of ProCall (x64)");
                        }

                        ObrotixAddinInstallHelper.InstallAddin(addinPath32Bit, addinPath64Bit, false);
                        Log.InfoFormat("Installed Addin {0}", addin.Name);
                    }
                    catch (Exception e)
                    {
                        Log.Error($"Error installing Addin {addin.Name}", e);
                    }
                }

                //COM die Cloud Application installieren
                ProcessHelper.CreateProcess(CloudAppInstanceHelper.CloudAppFilePath, "/regserver", true);
            }

        }

        /// <summary>
        /// Needs administrator rights and otherwise only logs an error and returns. The handler is
        /// downloaded through DownloadCheckSignatureAsync into ProtocolHandlerFilePath and run with
        /// /install; any failure is logged only, so Install continues.
        /// </summary>
        private async Task InstallProtocolHandler()
        {
            //Registers the executable being used to open "obrotix://" protocols.

            if (!HasCurrentUserAdministratorPrivileges())
            {
                Log.Error("ProtocolHandler not registered due to lack of administration rights.");
                return;
            }
            try
            {
                Log.InfoFormat("Downloading ProtocolHandler...");

                var protocolHandlerUrl = UrlHelper.Combine(this.CliParameterProvider.ObrotixServerUrl, ObrotixSpec.ProtocolHandler.FileName);
                var protocolHandlerDestination = this.CloudAppInstanceHelper.ProtocolHandlerFilePath;
                await Downloader.DownloadCheckSignatureAsync(protocolHandlerUrl, protocolHandlerDestination);

                Log.InfoFormat("Registering ProtocolHandler...");

                // Perform install suppressing errors
                var protocolHandlerArgs = "/install";
                ProcessHelper.CreateProcess(protocolHandlerDestination, protocolHandlerArgs, true);

                Log.InfoFormat("Finished installing ProtocolHandler");
            }
            catch (Exception e)
            {
                Log.Error("Error installing ProtocolHandler " + CloudAppInstanceHelper.ProtocolHandlerFilePath, e);
                //Registration is activated by default, but not required. Let the installer go on
            }
        }

        /// <summary>
        /// Runs synchronously despite the Task return type. It starts the handler at
        /// ProtocolHandlerFilePath with /uninstall and returns an already completed task on every
        /// path, so awaiting it in Uninstall finishes immediately. Errors and missing rights are
        /// logged, not thrown.
        /// </summary>
        private Task UninstallProtocolHandler()
        {
            //Unregisters the executable being used to open "obrotix://" protocols.

            if (!HasCurrentUserAdministratorPrivileges())
            {
                Log.Error("Uninstalling ProtocolHandler not performed due to lack of administrator rights.");
                return Task.FromResult(false);
            }
            try
            {
                Log.InfoFormat("Uninstalling ProtocolHandler...");

                // /uninstall hard codiert (kein Cloud:UNINSTALL o.ae). Begruendung: ProtocolHandler wird normalerweise nicht distribuiert,
                // der Uninstaller wird bei Updates nicht in cloudAppDirPath zurueckgeschrieben -> Uninstaller nicht loeschen.
                var protocolHandlerPath = CloudAppInstanceHelper.ProtocolHandlerFilePath;
                var protocolHandlerArgs = "/uninstall";
                ProcessHelper.CreateProcess(protocolHandlerPath, protocolHandlerArgs, true);

                Log.InfoFormat("Finished uninstalling ProtocolHandler");
            }
            catch (Exception e)
            {
                Log.Error("Error uninstalling ProtocolHandler " + CloudAppInstanceHelper.ProtocolHandlerFilePath, e);

            }

            return Task.FromResult(false);
        }

        /// <summary>
        /// Checks the current process token for the built-in Administrators role. Under UAC a
        /// non-elevated token is filtered and yields false, so the protocol handler and optional
        /// feature steps run only when the installer is elevated.
        /// </summary>
        private bool HasCurrentUserAdministratorPrivileges()
        {
            return new System.Security.Principal.WindowsPrincipal(System.Security.Principal.WindowsIdentity.GetCurrent()).IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
        }
    }
}
