/*
 * Copies a managed string into unmanaged UTF-16 memory, writes its address into the caller's
 * pointer slot, and frees that memory on disposal.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace msclr.interop
{
    internal class string_context_node : context_node_base, IDisposable
    {
        private IntPtr _ip;

        public unsafe string_context_node(char** _to_object, string _from_object)
        {
            // A null string gives IntPtr.Zero, so the caller's slot receives null and free_string
            // has nothing to release. The written pointer is valid only until this node is
            // disposed.
            _ip = Marshal.StringToHGlobalUni(_from_object);
            *(IntPtr*)_to_object = _ip;
            GC.KeepAlive(this);
        }

        private void cleanup()
        {
            free_string();
        }

        private void free_string()
        {
            // Setting _ip to zero after freeing makes later calls skip the free.
            if (_ip != IntPtr.Zero)
                Marshal.FreeHGlobal(_ip);
            _ip = IntPtr.Zero;

            GC.KeepAlive(this);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                free_string();
            }
            else
            {
                free_string();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
}
