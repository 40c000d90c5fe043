/*
 * Resolves assembly load requests for the current application domain from assemblies embedded as
 * manifest resources of the executing assembly. Attach subscribes ResolveAssembly to
 * AssemblyResolve once. Each request is checked first against a cache of names that already
 * failed, then against loaded assemblies, and only then read from a resource, which is inflated
 * when its name ends in .compressed. Resource lookups use static maps keyed by the lowercase
 * simple name, prefixed by the culture name when there is one. Names that cannot be found are
 * remembered, so later requests for them return null at once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;

namespace Costura
{
    static class AssemblyLoader
    {
        /// <summary>
        /// nullCache is a plain Dictionary shared by every thread that raises AssemblyResolve, so
        /// all reads and writes of it happen while holding this lock.
        /// </summary>
        static object nullCacheLock = new object();
        static Dictionary<string, bool> nullCache = new Dictionary<string, bool>();
        /// <summary>
        /// Keys are lowercase simple names, prefixed with "culture." for satellite assemblies;
        /// values are manifest resource names of the executing assembly.
        /// </summary>
        static Dictionary<string, string> assemblyNames = new Dictionary<string, string>();
        /// <summary>
        /// Nothing in this class adds entries here, so the symbol lookup in
        /// ReadFromEmbeddedResources finds nothing and assemblies load without symbols.
        /// </summary>
        static Dictionary<string, string> symbolNames = new Dictionary<string, string>();
        /// <summary>
        /// 0 until Attach first runs, then 1; it is changed only through Interlocked so that
        /// concurrent Attach calls subscribe at most once.
        /// </summary>
        static int isAttached;

        static AssemblyLoader()
        {
            assemblyNames.Add("costura", "costura.costura.dll.compressed");
            assemblyNames.Add("edtftpnetpro", "costura.edtftpnetpro.dll.compressed");
        }

        /// <summary>
        /// Maps a null culture to the same value as the invariant culture's empty Name, so a
        /// neutral assembly matches a neutral request.
        /// </summary>
        static string CultureToString(CultureInfo culture)
        {
            if (culture == null)
                return "";

            return culture.Name;
        }

        /// <summary>
        /// Returns the first loaded assembly whose simple name and culture match, ignoring case;
        /// version and public key token are not compared.
        /// </summary>
        static Assembly ReadExistingAssembly(AssemblyName name)
        {
            var currentAssemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (var assembly in currentAssemblies)
            {
                var assemblyName  = assembly.GetName();
                if (string.Equals(assemblyName.Name, name.Name, StringComparison.InvariantCultureIgnoreCase) && string.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
                    return assembly;
            }

            return null;
        }

        /// <summary>
        /// Copies in 81920-byte chunks until Read returns 0, which marks the end of the source.
        /// </summary>
        static void CopyTo(Stream source, Stream destination)
        {
            var array = new byte[81920];
            
            int count;
            
            while ((count = source.Read(array, 0, array.Length)) != 0)
            {
                destination.Write(array, 0, count);
            }
        }

        /// <summary>
        /// The compressed branch inflates the whole resource into a rewound MemoryStream, so the
        /// caller still holds a readable stream after the resource and Deflate streams are
        /// disposed. Other names return the raw resource stream, which is null when no such
        /// resource exists.
        /// </summary>
        static Stream LoadStream(string fullName)
        {
            var executingAssembly = Assembly.GetExecutingAssembly();
            if (fullName.EndsWith(".compressed"))
            {
                using (var stream = executingAssembly.GetManifestResourceStream(fullName))
                using (var compressStream = new DeflateStream(stream, CompressionMode.Decompress))
                {
                    var memStream = new MemoryStream();
                    CopyTo(compressStream, memStream);
                    memStream.Position = 0;

                    return memStream;
                }
            }
            return executingAssembly.GetManifestResourceStream(fullName);
        }

        static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
        {
            string resourceName;
            if (resourceNames.TryGetValue(name, out resourceName))
            {
                return LoadStream(resourceName);
            }
            return null;
        }

        /// <summary>
        /// Sizes the buffer from stream.Length, so the stream must report its length, as both kinds
        /// returned by LoadStream do.
        /// </summary>
        static byte[] ReadStream(Stream stream)
        {
            var buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);
            return buffer;
        }

        static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            // Builds the map key, for example culture "de" and name "Foo" give "de.foo", while a
            // neutral "Foo" gives "foo".
            var assemblyName = requestedAssemblyName.Name.ToLowerInvariant();
            if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                assemblyName = requestedAssemblyName.CultureInfo.Name + "." + assemblyName;
            }

            byte[] assemblyData;
            using (var stream = LoadStream(assemblyNames, assemblyName))
            {
                if (stream == null)
                {
                    return null;
                }

                assemblyData = ReadStream(stream);
            }
            using (var stream = LoadStream(symbolNames, assemblyName))
            {
                if (stream != null)
                {
                    var assemblyPdb = ReadStream(stream);

                    return Assembly.Load(assemblyData, assemblyPdb);
                }
            }

            return Assembly.Load(assemblyData);
        }

        /// <summary>
        /// Runs on every failed assembly load in the application domain, possibly on several
        /// threads at once; returning null lets the runtime report the load failure.
        /// </summary>
        public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
        {
            var lockTaken = false;

            try
            {
                //http://code.google.com/p/dotnetzip/issues/detail?id=222
                Monitor.Enter(nullCacheLock, ref lockTaken);

                if (nullCache.ContainsKey(e.Name))
                {
                    return null;
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(nullCacheLock);
                }
            }

            var name = new AssemblyName(e.Name);
            
            // Check already loaded assemblies because Assembly.ReflectionOnlyLoad does not do this for us
            var existingAssembly = ReadExistingAssembly(name);
            if (existingAssembly != null)
            {
                return existingAssembly;
            }
            
            var assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, name);
            if (assembly == null)
            {
                lockTaken = false;
                
                try
                {
                    //http://code.google.com/p/dotnetzip/issues/detail?id=222
                    Monitor.Enter(nullCacheLock, ref lockTaken);
                    // Recorded before the retargetable fallback below, so if Assembly.Load raises
                    // AssemblyResolve again for the same name, the nested call returns null
                    // instead of recursing.
                    nullCache[e.Name] = true;
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(nullCacheLock);
                    }
                }

                if ((name.Flags & AssemblyNameFlags.Retargetable) != 0)
                    assembly = Assembly.Load(name);
            }
            return assembly;
        }

        /// <summary>
        /// Calling this more than once is harmless: only the call that changes isAttached from 0 to
        /// 1 subscribes the handler.
        /// </summary>
        public static void Attach()
        {
            if (Interlocked.Exchange(ref isAttached, 1) == 1)
            {
                return;
            }

            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
        }
    }
}
