using System;
using System.Reflection;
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
            => IsAssemblySignedBy(Assembly.GetExecutingAssembly().CodeBase, companySubjectName);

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
                if (!certificate.Verify())
                    return false;

                subjectName = certificate.Subject;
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

            return subjectName.Contains(companySubjectName);
        }
    }
}
