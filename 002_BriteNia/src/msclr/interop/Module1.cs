using System;
using System.Runtime.InteropServices;

namespace msclr.interop
{
	/// <summary>
	/// Native memory of the wrappers: new and delete for the blocks that hold engine handles, vj for
	/// freeing a native char buffer.
	/// </summary>
	internal static unsafe class Module1
	{
		internal static void* @new(ulong size)
		{
			return (void*)Marshal.AllocHGlobal((IntPtr)(long)size);
		}

		internal static void delete(void* ptr, ulong size)
		{
			Marshal.FreeHGlobal((IntPtr)ptr);
		}

		internal static void vj(void* ptr)
		{
			Marshal.FreeHGlobal((IntPtr)ptr);
		}
	}
}
