using System.Linq;

namespace Obrotix.CommonUtils.Utils
{
    public static class UrlHelper
    {
        /// <summary>
        /// Joins a base URL and path parts with exactly one '/' between each of them.
        /// </summary>
        public static string Combine(params string[] parts)
            => string.Join("/", parts.Select((part, i) => i == 0 ? part.TrimEnd('/') : part.Trim('/')));

        /// <summary>
        /// Trims the URL and makes it end with exactly one '/'; a null or blank URL is given back unchanged.
        /// </summary>
        public static string Normalize(string url)
            => string.IsNullOrWhiteSpace(url) ? url : url.Trim().TrimEnd('/') + "/";
    }
}
