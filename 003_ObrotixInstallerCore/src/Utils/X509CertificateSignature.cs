using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Obrotix.InstallerCore.Utils
{
    public class X509CertificateSignature
    {
        /// <summary>
        /// Checks if current assembly is signed by the given company subject name.
        /// </summary>
        /// <param name="companySubjectName">Company subject name.</param>
        /// <returns>True if the given subject name matches the current assembly's subject name,
        /// otherwise <see cref="false"/> is returned, where the misssing valid authenticode signature.</returns>
        public static bool IsAssemblySignedBy(string companySubjectName)
            => IsAssemblySignedBy(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath, companySubjectName);

        /// <summary>
        /// Checks if current assembly is signed by the given company subject name
        /// </summary>
        /// <param name="assemblyPath">Path to assembly to verify.</param>
        /// <param name="companySubjectName">Company subject name.</param>
        /// <returns>True if the given subject name matches the current assembly's subject name,
        /// otherwise <see cref="false"/> is returned, where the misssing valid authenticode signature.</returns>
        public static bool IsAssemblySignedBy(string assemblyPath, string companySubjectName)
        {
            string subjectName;

            try
            {
                var certificate = new X509Certificate2(X509Certificate.CreateFromSignedFile(assemblyPath));
                if (!certificate.Verify() || !IsFileSignatureValid(assemblyPath))
                    return false;

                subjectName = certificate.GetNameInfo(X509NameType.SimpleName, false);
            }
            catch (CryptographicException)
            {
                // see https://en.wikibooks.org/wiki/C_Sharp_Programming/Security#Signing-specific_identifiers.2C_values.2C_and_contexts
                // no signature from publisher exists.
                return false;
            }
            catch (Exception)
            {
                return false;
            }

            return string.Equals(subjectName, companySubjectName, StringComparison.Ordinal);
        }

        /// <summary>
        /// Checks the file's Authenticode signature itself: the file must be unchanged since signing.
        /// </summary>
        private static bool IsFileSignatureValid(string filePath)
        {
            var fileInfo = new WinTrustFileInfo { StructSize = Marshal.SizeOf(typeof(WinTrustFileInfo)), FilePath = filePath };
            var fileInfoPointer = Marshal.AllocHGlobal(fileInfo.StructSize);
            Marshal.StructureToPtr(fileInfo, fileInfoPointer, false);
            try
            {
                var trustData = new WinTrustData
                {
                    StructSize = Marshal.SizeOf(typeof(WinTrustData)),
                    UiChoice = 2, // WTD_UI_NONE
                    UnionChoice = 1, // WTD_CHOICE_FILE
                    FileInfo = fileInfoPointer
                };
                var actionId = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE"); // WINTRUST_ACTION_GENERIC_VERIFY_V2
                return WinVerifyTrust(IntPtr.Zero, ref actionId, ref trustData) == 0;
            }
            finally
            {
                Marshal.DestroyStructure(fileInfoPointer, typeof(WinTrustFileInfo));
                Marshal.FreeHGlobal(fileInfoPointer);
            }
        }

        [DllImport("wintrust.dll")]
        private static extern int WinVerifyTrust(IntPtr windowHandle, ref Guid actionId, ref WinTrustData trustData);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WinTrustFileInfo
        {
            public int StructSize;
            public string FilePath;
            public IntPtr FileHandle;
            public IntPtr KnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustData
        {
            public int StructSize;
            public IntPtr PolicyCallbackData;
            public IntPtr SipClientData;
            public int UiChoice;
            public int RevocationChecks;
            public int UnionChoice;
            public IntPtr FileInfo;
            public int StateAction;
            public IntPtr StateData;
            public IntPtr UrlReference;
            public int ProvFlags;
            public int UiContext;
        }
    }
}
