using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

using NORSAVEX.Model;

namespace NORSAVEX.Utility
{
    /// <summary>
    /// Creates the plug-in class of a .NET library.
    /// </summary>
    public class LibLoader
    {
        private readonly Assembly _assembly;

        public LibLoader(Assembly assembly)
        {
            _assembly = assembly;
        }

        /// <summary>
        /// Creates the first public class that has the method taking these arguments.
        /// </summary>
        public bool TryCreateInstance(string methodName, object[] paramters, out object instance)
        {
            Type type = _assembly.GetExportedTypes().FirstOrDefault(p => p.IsClass && !p.IsAbstract && p.CheckMethod(methodName, paramters));
            instance = type == null ? null : Activator.CreateInstance(type);
            return instance != null;
        }
    }

    /// <summary>
    /// Gives the exports of a native library.
    /// </summary>
    public class UnmanagedLibLoader
    {
        private readonly UnmanagedLibEntity _libEntity;

        public UnmanagedLibLoader(UnmanagedLibEntity libEntity)
        {
            _libEntity = libEntity;
        }

        /// <summary>
        /// The export named after the delegate type, less its _X64 or _X86 suffix.
        /// </summary>
        /// <exception cref="EntryPointNotFoundException">The library has no such export.</exception>
        public T GetFunction<T>() where T : class
        {
            string name = typeof(T).TrimPlatformSuffix();
            IntPtr address = UnmanagedLibHelper.GetProcAddress(_libEntity.Handle, name);
            if (address == IntPtr.Zero)
                throw new EntryPointNotFoundException($"No export {name} in {_libEntity.Path}");
            return Marshal.GetDelegateForFunctionPointer<T>(address);
        }
    }
}
