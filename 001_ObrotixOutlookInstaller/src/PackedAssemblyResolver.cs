/*
 * Loads dependency assemblies that are embedded as manifest resources of the entry assembly
 * whenever the runtime cannot find them on disk. Init hooks ResolveAssembly into AssemblyResolve.
 * The handler turns the requested name into a resource name, tries a .dll and then a .exe
 * resource, loads the bytes and caches the result by file name. It returns null when nothing
 * matches, so the normal load failure continues.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

// ReSharper disable once CheckNamespace
namespace Obrotix.OutlookInstaller
{
    public static class PackedAssemblyResolver
    {
        /// <summary>
        /// Keyed by simple name plus ".dll", even when the assembly came from an .exe resource.
        /// </summary>
        private static readonly Dictionary<string, Assembly> LoadedAssemblies = new Dictionary<string, Assembly>();

        public static void Init()
        {
            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
        }

        /// <summary>
        /// Matches the resource name without regard to case.
        /// </summary>
        private static Stream GetResourceStream(Assembly hostAssembly, string resourceName)
        {
            var matching = hostAssembly.GetManifestResourceNames()
                .FirstOrDefault(x => string.Equals(x, resourceName, StringComparison.OrdinalIgnoreCase));
            if (matching == null)
                return null;
            return hostAssembly.GetManifestResourceStream(matching);
        }

        private static Assembly ResolveAssembly(object sender, ResolveEventArgs args)
        {
            var hostAssembly = Assembly.GetEntryAssembly();
            var assemblyName = args.Name.Contains(',')
                ? args.Name.Substring(0, args.Name.IndexOf(',')) + ".dll"
                : args.Name + ".dll";
            // Satellite resource assemblies are never embedded here, so the runtime handles them
            // itself.
            if (assemblyName.EndsWith("resources.dll"))
                return null;

            if (LoadedAssemblies.Keys.Contains(assemblyName))
                return LoadedAssemblies[assemblyName];

            // With an entry assembly named "App", "Foo.Bar.dll" is looked up as "App.Foo.Bar.dll".
            var resourceName = hostAssembly?.GetName().Name + "." + assemblyName;
            var stream = GetResourceStream(hostAssembly, resourceName);

            //if we still don't have a stream let's try for an *.exe
            if (stream == null)
            {
                resourceName = resourceName.Replace(".dll", ".exe");
                stream = GetResourceStream(hostAssembly, resourceName);
            }

            if (stream != null)
            {
                var data = new byte[stream.Length];
                stream.Read(data, 0, data.Length);
                Assembly loadedAssembly;
                try
                {
                    loadedAssembly = Assembly.Load(data);
                    LoadedAssemblies.Add(assemblyName, loadedAssembly);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine($"*** Failed to load Assembly {resourceName}: {ex.Message}\n{ex.StackTrace}");
                    // Rethrown so the failure shows up at the load site rather than as a later
                    // missing type. The stream is disposed first.
                    stream.Dispose();
                    throw;
                }

                stream.Dispose();
                return loadedAssembly;
            }

            // Returning null lets other handlers or the default failure take over.
            return null;
        }
    }
}
