/*
 * Creates a Windows shortcut file through COM. Create checks that the object is not already open
 * and validates both paths. It forces the target to end in ".lnk" and records that target name,
 * which marks the object open. It then initializes COM, creates the object and a second interface
 * into an unmanaged block, sets the path and description through raw vtable calls, and saves.
 * Close releases both pointers and frees the block, so it must run before a second Create. Dispose
 * closes and then uninitializes COM.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Sage.UI.WindowsAPI
{
    public partial class ShellLinkFile : System.IDisposable
    {
        /// <summary>
        /// Unmanaged block holding both interface pointers; it is null until CreateInterfaces runs
        /// and is null again after Close.
        /// </summary>
        private unsafe ShellLinkInterfaces* _pShell;
        /// <summary>
        /// A non-null value means the object is open. It is set before the interfaces are created,
        /// so if creation throws, IsOpen stays true until Close.
        /// </summary>
        private String _fileName;
        public unsafe ShellLinkFile()
        {
            _pShell = null;
            _fileName = null;
        }
        private void DisposeManaged()
        {
            this.Uninitialize();
        }
        public void Create(String sourcePath, String targetPath, String description)
        {
            if (this.IsOpen())
            {
                throw new Exception("The link file is currently open");
            }
            this.ValidateNonEmptyStringArg(sourcePath, "sourcePath");
            this.ValidateNonEmptyStringArg(targetPath, "targetPath");
            // The comparison ignores case. For example, "a.LNK" is kept, "a.txt" becomes "a.lnk",
            // and "a" becomes "a.lnk".
            if (String.Compare(Path.GetExtension(targetPath), ".lnk", true) != 0)
            {
                if (Path.HasExtension(targetPath))
                {
                    targetPath = Path.ChangeExtension(targetPath, ".lnk");
                }
                else
                {
                    targetPath = String.Format("{0}.lnk", targetPath);
                }
            }
            this._fileName = targetPath;
            this.CreateInterfaces();
            this.SetPath(sourcePath);
            this.SetDescription(description);
            this.Save();
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsOpen()
        {
            return this._fileName != null;
        }
        private void ValidateNonEmptyStringArg(String argument, String name)
        {
            if (argument == null)
                throw new ArgumentNullException(name, string.Format("A NULL {0} argument was passed to a shell link file", name));
            if (argument.Length == 0)
                throw new ArgumentException(string.Format("An empty {0} argument was passed to a shell link file", name), name);
        }
        private void Uninitialize()
        {
            this.Close();
            Ole32.CoUninitialize();
        }
        /// <summary>
        /// When disposing is false, nothing is released.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.DisposeManaged();
            }
        }
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        private unsafe void CreateInterfaces()
        {
            Ole32.CoInitialize(0);
            // This memory is freed only in Close.
            this._pShell = (ShellLinkInterfaces*)Marshal.AllocHGlobal(sizeof(ShellLinkInterfaces));
            Guid clsid = new Guid("00021401-0000-0000-C000-000000000046");
            Guid iid = new Guid("000214F9-0000-0000-C000-000000000046");
            Marshal.ThrowExceptionForHR(Ole32.CoCreateInstance(ref clsid, 0, 1, ref iid, out this._pShell->pShellLink));
            iid = new Guid("0000010B-0000-0000-C000-000000000046");
            // The second interface is obtained from the first, and both are stored for Save and
            // Close.
            Marshal.ThrowExceptionForHR(Marshal.QueryInterface(this._pShell->pShellLink, in iid, out this._pShell->pPersistFile));
        }
        private void SetPath(String path)
        {
            this.CallShellLink(20, path);
        }
        private void SetDescription(String description)
        {
            this.CallShellLink(7, description);
        }
        private unsafe void CallShellLink(int slot, String value)
        {
            nint pLink = this._pShell->pShellLink;
            fixed (char* pValue = value)
            {
                // Reads the vtable from the object's first pointer-sized field and calls the entry
                // at slot with the object and the pinned string. A failing HRESULT becomes an
                // exception.
                Marshal.ThrowExceptionForHR(((delegate* unmanaged<nint, char*, int>)(*(void***)pLink)[slot])(pLink, pValue));
            }
        }
        private unsafe void Save()
        {
            nint pFile = this._pShell->pPersistFile;
            fixed (char* pName = this._fileName)
            {
                // Makes the same kind of vtable call on the second interface at index 6, passing
                // the pinned file name and 1.
                Marshal.ThrowExceptionForHR(((delegate* unmanaged<nint, char*, int, int>)(*(void***)pFile)[6])(pFile, pName, 1));
            }
        }
        public unsafe void Close()
        {
            // The null check makes repeated Close calls harmless, and the pointers are released in
            // the reverse order of how they were obtained.
            if (this._pShell != null)
            {
                Marshal.Release(this._pShell->pPersistFile);
                Marshal.Release(this._pShell->pShellLink);
                Marshal.FreeHGlobal((nint)this._pShell);
                this._pShell = null;
            }
            // Clears the open state even when no interfaces were ever created.
            this._fileName = null;
        }
    }
    internal struct ShellLinkInterfaces
    {
        public nint pShellLink;
        public nint pPersistFile;
    }
}
