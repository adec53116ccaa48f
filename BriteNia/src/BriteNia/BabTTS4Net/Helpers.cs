/*
 * Exposes two static flags and the license string as properties that read and write the same-named
 * static members of IHelpers, hiding them with new. It also keeps m_bExplicingLoading, which
 * CBabTTSNet.ReleaseLorrolioTTS clears.
 */
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Runtime.CompilerServices;


namespace BriteNia.BabTTS4Net
{
	/// <summary>
	/// Help to load and release TTSWrap.
	/// </summary>
	internal class Helpers : IHelpers
	{
		internal static bool m_bExplicingLoading=false;

		public new static bool m_bReleased
		{
			// U1 marshals the bool as a single byte when it crosses to native code.
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return IHelpers.m_bReleased;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				IHelpers.m_bReleased = value;
			}
		}
		
		public new static bool m_isbundled
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return IHelpers.m_isbundled;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				IHelpers.m_isbundled = value;
			}
		}


		/// <summary>
		/// Manage BabTTS local license string parameter.
		/// </summary>
		public static new string m_licstring
		{
			get
			{
				return IHelpers.m_licstring;
			}
			set
			{
				IHelpers.m_licstring = value;
			}
		}
	}
}
