using System;

using NORSAVEX.Utility;

namespace NORSAVEX.Model
{
    /// <summary>
    /// A native library loaded with LoadLibrary; Dispose frees it.
    /// </summary>
    public class UnmanagedLibEntity : IDisposable
    {
        public UnmanagedLibEntity(IntPtr handle, string path)
        {
            Handle = handle;
            Path = path;
        }

        public IntPtr Handle { get; }

        public string Path { get; }

        public void Dispose()
        {
            UnmanagedLibHelper.FreeLibrary(Handle);
        }
    }
}
