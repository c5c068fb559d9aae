namespace Obrotix.CommonUtils.Utils
{
    /// <summary>
    /// The files of the Cloud App that the server hands out beside Obrotix.Cloud.exe.
    /// </summary>
    public static class ObrotixSpec
    {
        public static class CefSharp
        {
            /// <summary>
            /// The CefSharp runtime files the Cloud App loads, in the folder CefSharp.
            /// </summary>
            public static readonly string[] FileNames =
            {
                "CefSharp.BrowserSubprocess.exe",
                "CefSharp.BrowserSubprocess.Core.dll",
                "CefSharp.Core.dll",
                "CefSharp.Core.Runtime.dll",
                "CefSharp.dll",
                "CefSharp.WinForms.dll",
                "chrome_100_percent.pak",
                "chrome_200_percent.pak",
                "chrome_elf.dll",
                "d3dcompiler_47.dll",
                "icudtl.dat",
                "libcef.dll",
                "libEGL.dll",
                "libGLESv2.dll",
                "resources.pak",
                "v8_context_snapshot.bin",
                "vk_swiftshader.dll",
                "vk_swiftshader_icd.json",
                "vulkan-1.dll"
            };

            /// <summary>
            /// The locale files, in the folder CefSharp/locales.
            /// </summary>
            public static readonly string[] LocalesNames = { "en-US.pak", "de.pak", "fr.pak", "it.pak" };

            /// <summary>
            /// The file whose file version is the installed CefSharp version.
            /// </summary>
            public const string VersionCheckFile = "CefSharp.dll";
        }

        public static class ProtocolHandler
        {
            /// <summary>
            /// The executable that opens "obrotix://" links.
            /// </summary>
            public const string FileName = "Obrotix.ProtocolHandler.exe";
        }
    }
}
