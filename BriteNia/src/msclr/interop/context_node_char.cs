/*
 * Owns the native char buffer _ptr and frees it with NativeMemory.delete_array. Dispose frees it
 * and suppresses the finalizer, while the finalizer frees it through ReleaseUnmanaged.
 * GC.KeepAlive keeps the object reachable until each free has returned.
 */
namespace msclr.interop
{
	internal class context_node_char : context_node_base, System.IDisposable
	{
		private unsafe sbyte* _ptr;

		private unsafe void Release()
		{
			NativeMemory.delete_array(_ptr);
			System.GC.KeepAlive(this);
		}

		private unsafe void ReleaseUnmanaged()
		{
			NativeMemory.delete_array(_ptr);
			System.GC.KeepAlive(this);
		}

		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected virtual unsafe void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				NativeMemory.delete_array(_ptr);
				System.GC.KeepAlive(this);
			}
			else
			{
				ReleaseUnmanaged();
			}
		}

		~context_node_char()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
			System.GC.KeepAlive(this);
		}
	}
}
