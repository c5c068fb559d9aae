using System;
using System.IO;
using System.Text.RegularExpressions;

namespace Obrotix.InstallerCore.Utils
{
    /// <summary>
    /// Encodes and decodes a server URL into a 'valid' - i.e. usable - file path
    /// </summary>
    public static class FileNameServerUrlEncoder
    {
        public const char Separator = '_';

        public static string Decode(string encodedFileName)
        {
            if (TryDecodeParts(encodedFileName, out _, out var scheme, out var host, out var port) == false)
                return string.Empty;
            return $"{scheme}://{host}:{port}/";
        }

        /// <summary>
        /// Get the parts of an encoded path
        /// </summary>
        /// <param name="encodedFilename"></param>
        /// <param name="filename"></param>
        /// <param name="scheme"></param>
        /// <param name="host"></param>
        /// <param name="port"></param>
        /// <returns></returns>
        private static bool TryDecodeParts(string encodedFilename, out string filename, out string scheme, out string host, out int port)
        {
            if (!string.IsNullOrWhiteSpace(encodedFilename))
            {
                // Characters that are invalid in file names throw instead of returning false, so
                // callers must pass a bare name, not a full path with separators.
                if (encodedFilename.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                    throw new ArgumentException("specified file name is not valid", nameof(encodedFilename));

                encodedFilename = encodedFilename.ToLower();

                if (encodedFilename.EndsWith(".exe"))
                    encodedFilename = encodedFilename.Substring(0, encodedFilename.Length - 4);

                var matches = Regex.Match(encodedFilename, @"(\([0-9]+\)+$)");
                if (matches.Success)
                {
                    var numberWithBrackets = matches.Groups[1].Value;
                    var lengthToRemove = numberWithBrackets.Length;
                    encodedFilename = encodedFilename.Substring(0, encodedFilename.Length - lengthToRemove);
                }

                // remove whitespaces
                encodedFilename = encodedFilename.Trim();

                var split = encodedFilename.Split(Separator);
                // Fewer than four parts fails; extra parts are ignored, and a non-numeric port
                // yields 0 while the call still succeeds.
                if (split.Length >= 4)
                {
                    filename = split[0];
                    scheme = split[1];
                    host = split[2];
                    port = int.TryParse(split[3], out var portNr) ? portNr : 0;
                    return true;
                }
            }
            
            // Null, blank or unsplittable input ends here, with every output empty or zero.
            filename = string.Empty;
            scheme = string.Empty;
            host = string.Empty;
            port = 0;
            return false;
        }
    }
}
