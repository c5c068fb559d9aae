using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Diagnostics;

namespace Obrotix.CloudInstaller
{
    /// <summary>
    /// Custom assembly resolver which detects packed assemblies and loads them.
    /// </summary>
    public static class PackedAssemblyResolver
    {
        /// <summary>
        /// Collection of already loaded assemblies.
        /// </summary>
        private static readonly Dictionary<string, Assembly> LoadedAssemblies = new Dictionary<string, Assembly>();

        /// <summary>
        /// Do the custom resolving job.
        /// </summary>
        public static void Init()
        {
            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
        }

        /// <summary>
        /// Custom resource resolving infrastructure.
        /// </summary>
        /// <param name="hostAssembly">Host assembly to get resources from.</param>
        /// <param name="resourceName">Name of resource to retrieve.</param>
        /// <returns></returns>
        private static Stream GetResourceStream(Assembly hostAssembly, string resourceName)
        {
            string resourceId = hostAssembly.GetManifestResourceNames()
                .FirstOrDefault(x => string.Equals(x, resourceName, StringComparison.OrdinalIgnoreCase));
            return resourceId == null ? null : hostAssembly.GetManifestResourceStream(resourceId);
        }

        /// <summary>
        /// Assembly resolver - loads managed assemblies packed as resources of the entry assembly.
        /// </summary>
        /// <param name="sender" type="object">Sender object</param>
        /// <param name="args" type="ResolveEventArgs">Resolver event arguments</param>
        /// <returns type="System.Reflection.Assembly">The resolved assembly</returns>
        private static Assembly ResolveAssembly(object sender, ResolveEventArgs args)
        {
            var hostAssembly = Assembly.GetEntryAssembly();

            var assemblyName = args.Name.Contains(',') 
                ? args.Name.Substring(0, args.Name.IndexOf(',')) + ".dll" 
                : args.Name + ".dll";

            // Filter all satellite assemblies
            if (assemblyName.EndsWith("resources.dll"))
            {
                return null;
            }

            if (LoadedAssemblies.Keys.Contains(assemblyName))
            {
                return LoadedAssemblies[assemblyName];
            }

            var resourceName = $"{hostAssembly?.GetName().Name}.{assemblyName}";
            var resourceStream = GetResourceStream(hostAssembly, resourceName);

            if (resourceStream == null)
            {
                resourceName = resourceName.Replace(".dll", ".exe");
                resourceStream = GetResourceStream(hostAssembly, resourceName);
            }

            if (resourceStream == null) return null;
            var assemblyData = new byte[resourceStream.Length];
            resourceStream.Read(assemblyData, 0, assemblyData.Length);
            Assembly loadedAssembly;
            try
            {
                loadedAssembly = Assembly.Load(assemblyData);
                LoadedAssemblies.Add(assemblyName, loadedAssembly);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("*** Failed to load Assembly " + resourceName + ": " + ex.Message + "\n" + ex.StackTrace);
                resourceStream.Dispose();
                throw;
            }
            resourceStream.Dispose();

            return loadedAssembly;
        }
    }
}
