/*
 * Holds static helpers and process-wide settings for the TTS wrapper, plain data classes for
 * engine records, and an exception type. GetEnumDescription and GetEnumValue convert between an
 * enum value and the text of its DescriptionAttribute, in both directions. Static fields hold the
 * bundling flag and licence string, the library path, the release-on-finalize choice and whether
 * the library is released. Load and Release check m_bReleased: loading is attempted only while
 * released, and releasing only while loaded, with BabTTS doing the work. The info classes carry
 * fields only and have no behaviour.
 */
using System;
using System.ComponentModel;
using System.Reflection;


namespace BriteNia.BabTTSNet
{
	public class Helpers
	{
		/// <summary>
		/// Looks up the member named by ToString. For a flag combination or an undefined value,
		/// ToString gives text such as "A, B" or "5" that names no single member, so GetMember
		/// finds nothing and that text is returned.
		/// </summary>
		public static string GetEnumDescription(Enum en)
		{
			MemberInfo[] memInfo = en.GetType().GetMember(en.ToString());

			if (memInfo != null && memInfo.Length > 0)
			{
				object[] attrs = memInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);

				if (attrs != null && attrs.Length > 0)
					return ((DescriptionAttribute)attrs[0]).Description;
			}

			return en.ToString();
		}

		/// <summary>
		/// Scans every public field, with a case-sensitive exact match on the description text. It
		/// returns the boxed value of the first match, or null if none matches, so callers must
		/// cast and handle null.
		/// </summary>
		public static object GetEnumValue(System.Type type, string description)
		{
			foreach ( FieldInfo fi in type.GetFields() )
			{
				DescriptionAttribute[] attrs = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute),true);
				if ( attrs != null && attrs.Length > 0 )
				{
					for ( int i = 0; i < attrs.Length; i++ )
					if ( attrs[i].Description.Equals(description) )
						return fi.GetValue(null);
				}

			}
			return null;
		}

		internal static bool m_isbundled = false;
		/// <summary>
		/// Marks the library as bundled and stores the licence string in internal fields.
		/// </summary>
		public static void Bundle(string licstring)
		{
			m_isbundled = true;
			m_licstring = licstring;
		}

		private static string m_dll = "";
		public static String AcaTTSPath
		{
			set 
			{
				m_dll = value;
			}
			get
			{
				return m_dll;
			}
		}
		
		/// <summary>
		/// Defaults to true until set.
		/// </summary>
		private static bool	m_bReleaseOnFinalize = true;
		public static bool ReleaseOnFinalize
		{
			set 
			{
				m_bReleaseOnFinalize = value;
			}
			get
			{
				return m_bReleaseOnFinalize;
			}
		}

		internal static bool m_bExplicitLoading = false;
		/// <summary>
		/// Starts true, so the first Load call is allowed through to BabTTS.
		/// </summary>
		internal static bool m_bReleased		= true;
		internal static string m_licstring		= "";
		/// <summary>
		/// Returns false without calling BabTTS when the library is already loaded.
		/// </summary>
		public static bool Load()
		{
			if(m_bReleased)
				return BabTTS.LoadAcaTTS();
			else
				return false;
		}
		/// <summary>
		/// Does nothing while m_bReleased is true.
		/// </summary>
		public static void Release()
		{
			if(!m_bReleased)
				BabTTS.ReleaseAcaTTS();
		}
	}


	public class BABTTSUNITINFO
	{
		public uint 	dwPos;
		public uint 	dwLength;
		public uint 	dwTimeStamp;
		public uint 	dwDuration;
	}

	public class BABTTSINFO
	{
		public string 	Name;
		public string 	Speaker;
		
		public string 	Language;
		public string 	Version;
		
		public BabTtsSamplingRate 	Freq;
		public BabTtsType 			Type;
		
		public BabTtsSynth 	Synth;
		public BabTtsGender 	Gender;
		public BabTtsAge 	Age;
		
		public string 	Dialect; 
		public string 	Style; 
		
		public uint 	dwCodePage;
		public uint 	dwCharset;
		
		public uint 	dwSpeed;     
		
		public ushort	wLangID;
	}

	public class BABTTSINFO2
	{
		public uint dwStructSize;
		public uint dwStructVersion;
		public string Name;
		public string Speaker;
		public string Base;
		public string NlpEngine;
		public string Language;
		public string LanguageDisplay;
		public string DataVersion;
		public string NlpEngineVersion;
		
		public BabTtsSamplingRate 	Freq;
		public BabTtsType 			Type;
		
		public BabTtsSynth 	Synth;
		public BabTtsGender 	Gender;
		public BabTtsAge 	Age;
		
		public string LanguageCode;
		public string LanguageISOCode;
		
		public string Dialect;
		
		public ushort wLangID;
		public uint dwCodePage;
		public string Style;
		public uint dwSpeed;
		public string Path;
		public string LanguagePath;
	}

	public class BABTTSMOUTH
	{
		public byte 	bMouthHeight;
		public byte 	bMouthWidth;
		public byte 	bMouthUpturn;
		public byte 	bJawOpen;
		public byte 	bTeethUpperVisible;
		public byte 	bTeethLowerVisible;
		public byte 	bTonguePosn;
		public byte 	bLipTension;
	}

	public class BABTTSPHONEINFO
	{
		public uint       dwPhoneme;
		public uint       dwDuration;
		public uint       dwViseme;
		public BABTTSMOUTH mouth;
	}

	public class OverwriteInfo
	{
		public string existing;
		public string replace;
	}

	public class BABTTSDICTINFO
	{
		public string 					Filename;
		public string 					Language;
		public string 					Version;
		public uint 					dwNumEntries;
		public uint 					dwRevision;
		public Int32 					tCreated;
		public Int32 					tModified;
		public BabTtsDictProperties 	dwProperties;
		public string 					Description;
		public string 					Diconame;
	}

	public class BABTTSLICINFO
	{
		public LicRight	Right;
		public LicType	Type;
		public Int32	dwMaxChannels;
		public Int32	dwCurrentChannels;
		public LicFeatures	dwFeatures;
		public uint	dwRemainingDays;
	}

	public class TTSCantCreateException : System.ApplicationException
	{
		/// <summary>
		/// Uses a fixed message and sets Source to "BabTTSNet".
		/// </summary>
		public TTSCantCreateException() : base("Can't create instance of TTS")
		{
			this.Source = "BabTTSNet";
		}
	}
}
