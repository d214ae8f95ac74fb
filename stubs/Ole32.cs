// Stand-in for Windows COM and its ShellLink object.
using System;
using System.Runtime.InteropServices;

namespace Sage.UI.WindowsAPI
{
    internal static unsafe class Ole32
    {
        private static readonly void** _vtable = (void**)Marshal.AllocHGlobal(21 * sizeof(nint));
        private static readonly String[] _strings = new String[2];
        static Ole32()
        {
            _vtable[0] = (delegate* unmanaged<nint, Guid*, nint*, int>)&QueryInterface;
            _vtable[2] = (delegate* unmanaged<nint, int>)&Release;
            _vtable[6] = (delegate* unmanaged<nint, char*, int, int>)&Save;
            _vtable[7] = (delegate* unmanaged<nint, char*, int>)&SetDescription;
            _vtable[20] = (delegate* unmanaged<nint, char*, int>)&SetPath;
        }
        public static void CoInitialize(nint reserved)
        {
        }
        public static void CoUninitialize()
        {
        }
        /// <summary>
        /// Ignores its inputs and always succeeds, unlike COM, which fails for unregistered
        /// classes.
        /// </summary>
        public static int CoCreateInstance(ref Guid clsid, nint outer, int context, ref Guid iid, out nint ppv)
        {
            ppv = Marshal.AllocHGlobal(sizeof(nint));
            *(void***)ppv = _vtable;
            return 0;
        }
        [UnmanagedCallersOnly]
        private static int QueryInterface(nint self, Guid* iid, nint* ppv)
        {
            *ppv = self;
            return 0;
        }
        [UnmanagedCallersOnly]
        private static int Release(nint self)
        {
            return 0;
        }
        [UnmanagedCallersOnly]
        private static int SetPath(nint self, char* path)
        {
            _strings[0] = new String(path);
            return 0;
        }
        [UnmanagedCallersOnly]
        private static int SetDescription(nint self, char* description)
        {
            _strings[1] = new String(description);
            return 0;
        }
        /// <summary>
        /// Writes the path and description as text lines, where Windows writes a binary link.
        /// </summary>
        [UnmanagedCallersOnly]
        private static int Save(nint self, char* fileName, int remember)
        {
            try
            {
                System.IO.File.WriteAllLines(new String(fileName), _strings);
                return 0;
            }
            catch (Exception e)
            {
                return e.HResult;
            }
        }
    }
}
