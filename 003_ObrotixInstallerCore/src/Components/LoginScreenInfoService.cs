/*
 * Fetches the server's login screen JSON from api/loginscreeninfo under the configured address and
 * reads it into LoginScreenInfo. Every failure, from the address lookup through the download to
 * parsing, is logged at debug level and becomes null. The view model's polling loop treats null as
 * "ask again".
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using Obrotix.CommonUtils.Utils;
using Obrotix.InstallerCore.Utils;

namespace Obrotix.InstallerCore.Components
{
    public interface ILoginScreenInfoService
    {
        Task<LoginScreenInfo> GetLoginScreenInfo();
    }

    /// <summary>
    /// The licence details the server shows on its login screen (api/loginscreeninfo).
    /// </summary>
    public class LoginScreenInfo
    {
        /// <summary>
        /// The serializer fills these properties by name from the JSON members, so renaming one
        /// stops it from being filled.
        /// </summary>
        public string InstanceName { get; set; }
        public string InstallName { get; set; }
        public string ProductLine { get; set; }
        public string ApplicationVersion { get; set; }
        public int UserCount { get; set; }

        /// <summary>
        /// Comma-separated module names, such as "ServicesCrm, Purchases".
        /// </summary>
        public string ModuleSet { get; set; }
    }

    public class LoginScreenInfoService : ILoginScreenInfoService
    {
        private static readonly log4net.ILog Log = LogProvider.GetLog(typeof(LoginScreenInfoService));

        private IServerAddressProvider ServerAddressProvider { get; }

        public LoginScreenInfoService(IServerAddressProvider serverAddressProvider)
        {
            ServerAddressProvider = serverAddressProvider;
        }

        /// <summary>
        /// Reads the server's answer; null while no answer can be had.
        /// </summary>
        public async Task<LoginScreenInfo> GetLoginScreenInfo()
        {
            try
            {
                using var client = new WebClient();
                var data = await client.DownloadDataTaskAsync(
                    UrlHelper.Combine(ServerAddressProvider.GetObrotixServerAddress(), "api", "loginscreeninfo"));
                using var stream = new MemoryStream(data);
                return (LoginScreenInfo)new DataContractJsonSerializer(typeof(LoginScreenInfo)).ReadObject(stream);
            }
            catch (Exception e)
            {
                Log.Debug("No login screen info from the server", e);
                // Returning null instead of throwing lets callers retry without handling
                // exceptions. An unreachable server and an unreadable answer look the same to
                // them.
                return null;
            }
        }
    }
}
