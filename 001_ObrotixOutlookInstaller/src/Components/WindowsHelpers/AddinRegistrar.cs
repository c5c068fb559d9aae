/*
 * Registers and removes the Outlook add-in's COM classes and add-in keys in the Windows registry,
 * for all users under HKEY_LOCAL_MACHINE or for the current user only. Registration loads .reg
 * templates embedded in the assembly and adjusts their hive and CodeBase entries to the chosen
 * scope and the downloaded DLL paths. It then imports each template through reg.exe in the 32- or
 * 64-bit registry view. Removal opens SOFTWARE in the same hive and deletes a fixed list of keys
 * directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace Obrotix.OutlookInstaller.Components.WindowsHelpers
{
    public class AddinRegistrar : IAddinRegistrar
    {
        private bool RegisterOnLocalMachine { get; }

        public AddinRegistrar(bool registerOnLocalMachine)
        {
            RegisterOnLocalMachine = registerOnLocalMachine;
        }


        public void Unregister()
        {
            // Each CLSID appears twice, in the normal view and under WOW6432Node, so both the
            // 64-bit and the 32-bit registrations are removed; the last two entries are the
            // Outlook add-in keys in those views.
            var registryPaths = new List<string>
            {
                "Classes\\CLSID\\{580DF5B1-E8AD-4484-A8A4-B87A7E2CBD5C}",
                "Classes\\WOW6432Node\\CLSID\\{580DF5B1-E8AD-4484-A8A4-B87A7E2CBD5C}",
                "Classes\\CLSID\\{29647876-4C25-4859-9473-F161756569B8}",
                "Classes\\WOW6432Node\\CLSID\\{29647876-4C25-4859-9473-F161756569B8}",
                "Microsoft\\Office\\Outlook\\Addins\\Obrotix.Outlook.Addin",
                "Wow6432Node\\Microsoft\\Office\\Outlook\\Addins\\Obrotix.Outlook.Addin"
            };

            // If SOFTWARE cannot be opened for writing, the result is null, and the
            // null-conditional below makes the loop remove nothing.
            using var softwareKey = RegisterOnLocalMachine
                ? Registry.LocalMachine.OpenSubKey("SOFTWARE", true)
                : Registry.CurrentUser.OpenSubKey("SOFTWARE", true);

            foreach (var registryPath in registryPaths)
            {
                // Opening the key first keeps DeleteSubKeyTree from throwing for keys that do not
                // exist, such as the WOW6432Node entries on 32-bit Windows.
                using var subKey = softwareKey?.OpenSubKey(registryPath);
                if (subKey != null)
                {
                    softwareKey.DeleteSubKeyTree(registryPath);
                }
            }
        }

        /// <summary>
        /// The 32-bit classes are always registered and the 64-bit classes only on 64-bit Windows;
        /// the add-in keys come last, with no registry-view switch.
        /// </summary>
        public void Register(string pathToX86Dll, string pathToX64Dll)
        {
            AddToRegistryFromString(Bitness.X86, GetClassesRegFileAsString(Bitness.X86, pathToX86Dll));
            // 64 bit registration
            if (Environment.Is64BitOperatingSystem)
            {
                AddToRegistryFromString(Bitness.X64, GetClassesRegFileAsString(Bitness.X64, pathToX64Dll));
            }

            AddToRegistryFromString(Bitness.Invariant, GetOutlookAddinRegFileAsString());
        }


        private string GetOutlookAddinRegFileAsString()
        {
            var resource = "Obrotix.OutlookInstaller.EmbeddedResources.OutlookAddin.reg";
            if (RegisterOnLocalMachine)
            {
                resource = "Obrotix.OutlookInstaller.EmbeddedResources.OutlookAddinLocalMachine.reg";
            }

            // A missing resource falls back to an empty stream, so this returns empty text instead
            // of throwing.
            using var reader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(resource) ??
                                                Stream.Null);
            return reader.ReadToEnd();
        }


        /// <summary>
        /// codeBaseDir receives the full DLL path from Register, and that path becomes the CodeBase
        /// value of the classes.
        /// </summary>
        internal string GetClassesRegFileAsString(Bitness bitness, string codeBaseDir)
        {
            var resource = bitness == Bitness.X64
                ? "Obrotix.OutlookInstaller.EmbeddedResources.ClassesX64.reg"
                : "Obrotix.OutlookInstaller.EmbeddedResources.ClassesX86.reg";

            using var reader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(resource) ??
                                                Stream.Null);
            var content = reader.ReadToEnd();

            // The templates target HKEY_LOCAL_MACHINE; for a per-user install their section
            // headers are moved to HKEY_CURRENT_USER before the CodeBase is filled in.
            var localOrUserizedContent = RegisterOnLocalMachine ? content : RedirectLocalMachineToCurrentUser(content);
            localOrUserizedContent = ReplaceCodeBaseValues(localOrUserizedContent, codeBaseDir);
            return localOrUserizedContent;
        }

        internal string RedirectLocalMachineToCurrentUser(string regContent)
        {
            // With Multiline, ^ anchors at each line start, so only section headers beginning with
            // [HKEY_LOCAL_MACHINE\Software\Classes\ are rewritten, and the match is
            // case-sensitive. Example: [HKEY_LOCAL_MACHINE\Software\Classes\CLSID\{...}] becomes
            // [HKEY_CURRENT_USER\Software\Classes\CLSID\{...}].
            var redirectFrom = "^\\[HKEY_LOCAL_MACHINE\\\\Software\\\\Classes\\\\";
            var redirectTo = "[HKEY_CURRENT_USER\\Software\\Classes\\";
            return Regex.Replace(regContent, redirectFrom, redirectTo, RegexOptions.Multiline);
        }


        internal string ReplaceCodeBaseValues(string regContent, string codeBaseDir)
        {
            var codebaseMatchString = "^\"CodeBase\"=\"[^\"]*\"\r$";
            var codebaseDirForwardSlash = codeBaseDir.Replace('\\', '/');
            var codebaseReplaceString = $"\"CodeBase\"=\"file:///{codebaseDirForwardSlash}\"\r";
            return Regex.Replace(regContent, codebaseMatchString, codebaseReplaceString, RegexOptions.Multiline);
        }

        internal void AddToRegistryFromString(Bitness bitness, string regFileContent)
        {
            var tempFile = Path.GetTempFileName();
            try
            {
                // Written as UTF-16, the encoding regedit uses for its own .reg exports.
                File.WriteAllText(tempFile, regFileContent, Encoding.GetEncoding("utf-16"));
                var switchArgument = "";
                // Bitness.Invariant and any other value leave the switch empty, so reg.exe uses
                // its default registry view.
                switch (bitness)
                {
                    case Bitness.X86:
                        switchArgument = "/reg:32";
                        break;
                    case Bitness.X64:
                        switchArgument = "/reg:64";
                        break;
                }

                using var proc = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "reg.exe",
                    Arguments = $"import \"{tempFile}\" {switchArgument}",
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden
                });
                // Waits at most 10 seconds; if reg.exe is still running then, reading ExitCode
                // below throws InvalidOperationException, so a hung import also ends in an
                // exception.
                proc?.WaitForExit(10000);

                if (proc == null || proc.ExitCode != 0)
                {
                    throw new Exception("reg.exe failed");
                }
            }
            finally
            {
                // The temporary file is removed whether or not the import succeeded.
                File.Delete(tempFile);
            }
        }
    }
}
