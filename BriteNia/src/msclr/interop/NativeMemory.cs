using System;
using System.Runtime.InteropServices;

namespace msclr.interop
{
	// Native memory of the wrappers: new and delete for the blocks holding engine handles, delete_array for a char buffer.
	internal static unsafe class NativeMemory
	{
		internal static void* @new(ulong size)
		{
			return (void*)Marshal.AllocHGlobal((IntPtr)(long)size);
		}

		internal static void delete(void* ptr, ulong size)
		{
			Marshal.FreeHGlobal((IntPtr)ptr);
		}

		internal static void delete_array(void* ptr)
		{
			Marshal.FreeHGlobal((IntPtr)ptr);
		}
	}
}
