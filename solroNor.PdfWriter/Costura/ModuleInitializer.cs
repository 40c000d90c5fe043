using System;
using System.Runtime.CompilerServices;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Marks the method that the compiler calls from the module initializer (not in .NET Framework).
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace Costura
{
    static class ModuleInitializer
    {
        /// <summary>
        /// Attaches the loader of the embedded references when the assembly is loaded.
        /// </summary>
        [ModuleInitializer]
        internal static void Initialize()
        {
            AssemblyLoader.Attach();
        }
    }
}
