/*
 * Resolves assembly loads that the runtime cannot satisfy on its own. It returns either an
 * assembly that is already loaded or one loaded from bytes stored as manifest resources of the
 * executing assembly. RegisterResolver attaches OnAssemblyResolve to the current AppDomain's
 * AssemblyResolve event once. Each event first checks a cache of names that failed before, then
 * scans loaded assemblies by name and culture, and then falls back to LoadFromResources.
 * LoadFromResources builds a lookup key, maps it through the tables filled by the static
 * constructor to a resource name, and OpenResource inflates that resource when its name carries
 * the compressed suffix. The failure cache is shared across threads and guarded by syncRoot.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;

internal static class AssemblyResolver
{
    /// <summary>
    /// Lock object for failedNames, because AssemblyResolve can be raised on several threads at
    /// once and Dictionary does not support concurrent writes.
    /// </summary>
    private static object syncRoot;
    /// <summary>
    /// Holds full requested names (args.Name) that no resource could supply; only the key matters,
    /// and a hit makes later requests for that name return null at once.
    /// </summary>
    private static Dictionary<string, bool> failedNames;
    /// <summary>
    /// Maps a lookup key built by LoadFromResources (a lowercased simple name, optionally prefixed
    /// by culture) to a manifest resource name in this assembly.
    /// </summary>
    private static Dictionary<string, string> assemblyResources;
    /// <summary>
    /// Uses the same keys as assemblyResources; its values name symbol resources that are loaded
    /// together with the assembly bytes when present.
    /// </summary>
    private static Dictionary<string, string> symbolResources;
    /// <summary>
    /// Set to 1 by the first RegisterResolver call, and accessed only through Interlocked.Exchange.
    /// </summary>
    private static int registered;

    static AssemblyResolver()
    {
        syncRoot = new object();
        failedNames = new Dictionary<string, bool>();
        assemblyResources = new Dictionary<string, string>();
        symbolResources = new Dictionary<string, string>();
        // Each pair is a lookup key and the resource name it maps to; Add throws on a duplicate
        // key, which would make the static constructor fail and leave the type unusable.
        assemblyResources.Add(StringResolver.GetString(-1828367157), StringResolver.GetString(-1828367139));
        assemblyResources.Add(StringResolver.GetString(-1828367112), StringResolver.GetString(-1828367185));
        assemblyResources.Add(StringResolver.GetString(-1828367249), StringResolver.GetString(-1828367360));
        assemblyResources.Add(StringResolver.GetString(-1828366886), StringResolver.GetString(-1828366966));
        assemblyResources.Add(StringResolver.GetString(-1828367037), StringResolver.GetString(-1828366991));
        assemblyResources.Add(StringResolver.GetString(-1828366648), StringResolver.GetString(-1828366602));
        assemblyResources.Add(StringResolver.GetString(-1828366771), StringResolver.GetString(-1828366721));
        assemblyResources.Add(StringResolver.GetString(-1828366790), StringResolver.GetString(-1828366361));
        assemblyResources.Add(StringResolver.GetString(-1828366403), StringResolver.GetString(-1828366488));
        assemblyResources.Add(StringResolver.GetString(-1828366532), StringResolver.GetString(-1828368172));
        assemblyResources.Add(StringResolver.GetString(-1828368235), StringResolver.GetString(-1828368314));
        assemblyResources.Add(StringResolver.GetString(-1828368384), StringResolver.GetString(-1828368323));
        assemblyResources.Add(StringResolver.GetString(-1828367901), StringResolver.GetString(-1828367999));
        assemblyResources.Add(StringResolver.GetString(-1828368056), StringResolver.GetString(-1828368020));
        assemblyResources.Add(StringResolver.GetString(-1828368103), StringResolver.GetString(-1828368073));
        assemblyResources.Add(StringResolver.GetString(-1828367618), StringResolver.GetString(-1828367742));
        assemblyResources.Add(StringResolver.GetString(-1828367793), StringResolver.GetString(-1828367791));
        assemblyResources.Add(StringResolver.GetString(-1828367844), StringResolver.GetString(-1828367815));
        assemblyResources.Add(StringResolver.GetString(-1828367361), StringResolver.GetString(-1828367457));
        assemblyResources.Add(StringResolver.GetString(-1828367544), StringResolver.GetString(-1828367515));
        assemblyResources.Add(StringResolver.GetString(-1828367573), StringResolver.GetString(-1828365114));
        assemblyResources.Add(StringResolver.GetString(-1828365174), StringResolver.GetString(-1828365147));
        assemblyResources.Add(StringResolver.GetString(-1828365207), StringResolver.GetString(-1828365304));
        assemblyResources.Add(StringResolver.GetString(-1828365264), StringResolver.GetString(-1828364822));
        assemblyResources.Add(StringResolver.GetString(-1828364883), StringResolver.GetString(-1828364987));
        assemblyResources.Add(StringResolver.GetString(-1828365050), StringResolver.GetString(-1828365013));
        assemblyResources.Add(StringResolver.GetString(-1828364583), StringResolver.GetString(-1828364553));
        assemblyResources.Add(StringResolver.GetString(-1828364610), StringResolver.GetString(-1828364715));
        assemblyResources.Add(StringResolver.GetString(-1828364779), StringResolver.GetString(-1828364346));
        assemblyResources.Add(StringResolver.GetString(-1828364416), StringResolver.GetString(-1828364368));
        assemblyResources.Add(StringResolver.GetString(-1828364535), StringResolver.GetString(-1828364489));
        assemblyResources.Add(StringResolver.GetString(-1828366194), StringResolver.GetString(-1828366148));
        assemblyResources.Add(StringResolver.GetString(-1828366221), StringResolver.GetString(-1828366299));
        assemblyResources.Add(StringResolver.GetString(-1828365856), StringResolver.GetString(-1828365907));
        assemblyResources.Add(StringResolver.GetString(-1828365981), StringResolver.GetString(-1828366034));
        assemblyResources.Add(StringResolver.GetString(-1828365598), StringResolver.GetString(-1828365670));
        assemblyResources.Add(StringResolver.GetString(-1828365733), StringResolver.GetString(-1828365812));
        assemblyResources.Add(StringResolver.GetString(-1828365370), StringResolver.GetString(-1828365315));
        assemblyResources.Add(StringResolver.GetString(-1828365379), StringResolver.GetString(-1828365458));
        assemblyResources.Add(StringResolver.GetString(-1828365528), StringResolver.GetString(-1828371240));
        assemblyResources.Add(StringResolver.GetString(-1828371311), StringResolver.GetString(-1828371361));
        assemblyResources.Add(StringResolver.GetString(-1828371434), StringResolver.GetString(-1828371004));
        assemblyResources.Add(StringResolver.GetString(-1828371045), StringResolver.GetString(-1828371123));
        assemblyResources.Add(StringResolver.GetString(-1828371192), StringResolver.GetString(-1828371147));
        assemblyResources.Add(StringResolver.GetString(-1828370805), StringResolver.GetString(-1828370762));
        assemblyResources.Add(StringResolver.GetString(-1828370934), StringResolver.GetString(-1828370910));
        assemblyResources.Add(StringResolver.GetString(-1828370461), StringResolver.GetString(-1828370540));
        assemblyResources.Add(StringResolver.GetString(-1828370578), StringResolver.GetString(-1828370683));
        assemblyResources.Add(StringResolver.GetString(-1828372283), StringResolver.GetString(-1828372234));
        assemblyResources.Add(StringResolver.GetString(-1828372304), StringResolver.GetString(-1828372384));
        assemblyResources.Add(StringResolver.GetString(-1828372423), StringResolver.GetString(-1828371993));
        assemblyResources.Add(StringResolver.GetString(-1828372034), StringResolver.GetString(-1828372116));
        assemblyResources.Add(StringResolver.GetString(-1828372189), StringResolver.GetString(-1828371755));
        assemblyResources.Add(StringResolver.GetString(-1828371824), StringResolver.GetString(-1828371875));
        assemblyResources.Add(StringResolver.GetString(-1828371949), StringResolver.GetString(-1828371490));
        assemblyResources.Add(StringResolver.GetString(-1828371566), StringResolver.GetString(-1828371638));
        assemblyResources.Add(StringResolver.GetString(-1828371701), StringResolver.GetString(-1828371652));
    }

    private static string GetCultureName(CultureInfo culture)
    {
        // A missing culture counts as the empty name, which is also the invariant culture's Name,
        // so a neutral request matches a neutral assembly.
        if (culture == null)
        {
            return string.Empty;
        }
        return culture.Name;
    }

    private static Assembly FindLoadedAssembly(AssemblyName requested)
    {
        // Scans the assemblies loaded at this moment and returns the first whose simple name and
        // culture match, ignoring case; version and public key token are not compared, so a
        // request for version 2.0 is answered by a loaded 1.0.
        Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
        int index = 0;
        Assembly assembly;
        while (true)
        {
            if (index >= assemblies.Length)
            {
                return null;
            }

            assembly = assemblies[index];
            AssemblyName name = assembly.GetName();
            if (string.Equals(name.Name, requested.Name, StringComparison.InvariantCultureIgnoreCase) && 
                string.Equals(GetCultureName(name.CultureInfo), GetCultureName(requested.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
            {
                break;
            }

            index++;
        }
        return assembly;
    }

    private static void CopyTo(Stream source, Stream destination)
    {
        // Copies in chunks of 81920 bytes until Read returns 0, which marks the end of the stream.
        byte[] buffer = new byte[81920];
        int count;
        while ((count = source.Read(buffer, 0, buffer.Length)) != 0)
        {
            destination.Write(buffer, 0, count);
        }
    }
    
    private static Stream OpenResource(string resourceName)
    {
        Assembly executingAssembly = Assembly.GetExecutingAssembly();
        // Names with this suffix hold deflate-compressed data; the whole inflated content is
        // buffered in memory so that the manifest and deflate streams can be disposed before
        // returning.
        if (resourceName.EndsWith(StringResolver.GetString(-1828369162)))
        {
            using (Stream manifestResourceStream = executingAssembly.GetManifestResourceStream(resourceName))
            {
                DeflateStream deflateStream = new DeflateStream(manifestResourceStream, CompressionMode.Decompress);
                try
                {
                    MemoryStream memoryStream = new MemoryStream();
                    CopyTo(deflateStream, memoryStream);
                    // Rewinds to the start so that callers read every byte; ReadAll sizes its
                    // buffer from this stream's Length.
                    memoryStream.Position = 0;
                    return memoryStream;
                }
                finally
                {
                    deflateStream.Dispose();
                }
            }
        }
        // Other resources are returned as stored, and the result is null when no resource has this
        // name.
        return executingAssembly.GetManifestResourceStream(resourceName);
    }
    
    private static Stream OpenResource(Dictionary<string, string> resources, string name)
    {
        string resourceName;
        // A key missing from the table yields null, which LoadFromResources treats as not found.
        if (resources.TryGetValue(name, out resourceName))
        {
            return OpenResource(resourceName);
        }
        return null;
    }

    private static byte[] ReadAll(Stream stream)
    {
        // Allocates the buffer from Length in one step, so the stream passed in must support
        // Length.
        byte[] bytes = new byte[(int)stream.Length];
        stream.Read(bytes, 0, bytes.Length);
        return bytes;
    }

    private static Assembly LoadFromResources(
        Dictionary<string, string> assemblies,
        Dictionary<string, string> symbols, 
        AssemblyName assemblyName)
    {
        // For example, Foo with culture de-DE becomes the culture name, then the separator string,
        // then foo, while a neutral Foo becomes just foo; the culture part keeps its original
        // case.
        string key = assemblyName.Name.ToLowerInvariant();
        if (assemblyName.CultureInfo != null && !string.IsNullOrEmpty(assemblyName.CultureInfo.Name))
        {
            key = assemblyName.CultureInfo.Name + StringResolver.GetString(-1828369276) + key;
        }
        byte[] assemblyBytes;
        using (Stream assemblyStream = OpenResource(assemblies, key))
        {
            // When no resource matches this key, returning null lets OnAssemblyResolve record the
            // failure.
            if (assemblyStream == null)
            {
                return null;
            }
            
            assemblyBytes = ReadAll(assemblyStream);
        }
        // Symbols are looked up with the same key, only after the assembly bytes are read and
        // their stream is disposed.
        using (Stream symbolStream = OpenResource(symbols, key))
        {
            if (symbolStream != null)
            {
                return Assembly.Load(assemblyBytes, ReadAll(symbolStream));
            }
        }

        return Assembly.Load(assemblyBytes);
    }

    public static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
    {
        lock (syncRoot)
        {
            // Returns early for names that failed before; the lock is released before the slower
            // work below, so two threads may both try the same name.
            if (failedNames.ContainsKey(args.Name))
            {
                return null;
            }
        }

        AssemblyName assemblyName = new AssemblyName(args.Name);
        // An assembly that is already loaded is preferred, so the same assembly is not loaded a
        // second time from bytes.
        Assembly assembly = FindLoadedAssembly(assemblyName);
        if (assembly != null)
        {
            return assembly;
        }

        assembly = LoadFromResources(assemblyResources, symbolResources, assemblyName);
        if (assembly == null)
        {
            // The name is recorded before the retargetable fallback, so if Assembly.Load below
            // raises this event again for the same name, the nested call returns null instead of
            // recursing.
            lock (syncRoot)
            {
                failedNames[args.Name] = true;
            }
            // Only retargetable names get a second try through the regular loader; all other names
            // return null.
            if ((assemblyName.Flags & AssemblyNameFlags.Retargetable) != 0)
            {
                assembly = Assembly.Load(assemblyName);
            }
        }
        return assembly;
    }

    public static void RegisterResolver()
    {
        // Exchange returns the previous value, so only the first caller sees 0 and attaches the
        // handler; later calls from any thread do nothing.
        if (Interlocked.Exchange(ref registered, 1) == 1)
        {
            return;
        }
        AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
    }
}
