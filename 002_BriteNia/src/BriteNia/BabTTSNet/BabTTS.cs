using System;
using System.Text;

namespace BriteNia.BabTTSNet
{
	/// <summary>
	/// Engine side of BabTTS: instance creation, speech, the callback dispatch and the dictionary calls.
	/// </summary>
	public unsafe partial class BabTTS
	{
		private unsafe delegate void delCallback(void* userdata, uint reason, BABTTSPOSINFO* pPos);
		private unsafe delegate void delImportCallback(BabDictionary dict, uint position, void* userData);

		/// <summary>
		/// Creates an engine instance speaking with the voice named (null: the first of VoiceList).
		/// The engine must be loaded (Helpers.Load).
		/// </summary>
		public BabTTS(string voice = null)
		{
			lock (g_initializer)
			{
				if (Helpers.m_bReleased)
					throw new TTSCantCreateException();
				m_cb_del = OnEngineEvent;
				m_cb_del_import = OnDictImport;
				m_tts = (TTSWrap*)Module1.@new((ulong)sizeof(TTSWrap));
				if (BabTtsEngine.Create(voice, new BabTtsCallback(m_cb_del.Invoke), (d, p, u) => m_cb_del_import((BabDictionary)d, p, u), m_tts, out m_tts->handle) != 0)
				{
					wm();
					throw new TTSCantCreateException();
				}
			}
		}

		private long Handle => m_tts == null ? 0 : m_tts->handle;

		#region Speech
		/// <summary>Switches the instance to another voice of VoiceList.</summary>
		public BabTtsError Open(string voice)
		{
			return m_lasterror = (BabTtsError)BabTtsEngine.Open(Handle, voice);
		}

		/// <summary>
		/// Speaks the text: OnTextBegin, OnSentence and OnWord for its parts, OnTextEnd, then OnEnd. Synchronous
		/// calls return after OnEnd; asynchronous ones return at once and the events come from another thread.
		/// E_BABTTS_BUSY while the instance is still speaking.
		/// </summary>
		public BabTtsError Speak(string text, bool async = false)
		{
			return m_lasterror = (BabTtsError)BabTtsEngine.Speak(Handle, text, async);
		}

		/// <summary>Stops the speech (OnEnd comes without OnTextEnd) and waits until it has ended.</summary>
		public BabTtsError Stop()
		{
			return m_lasterror = (BabTtsError)BabTtsEngine.Stop(Handle);
		}

		/// <summary>Version of the engine.</summary>
		public static string Version
		{
			get { return BabTtsEngine.Version; }
		}

		private void OnEngineEvent(void* userdata, uint reason, BABTTSPOSINFO* pPos)
		{
			BABTTSUNITINFO info = ToUnitInfo(pPos);
			switch (reason)
			{
				case BabTtsEngine.MSG_TEXTBEGIN: raise_OnTextBegin(info); break;
				case BabTtsEngine.MSG_SENTENCE: raise_OnSentence(info); break;
				case BabTtsEngine.MSG_WORD: raise_OnWord(info); break;
				case BabTtsEngine.MSG_TEXTEND: raise_OnTextEnd(); break;
				case BabTtsEngine.MSG_END: raise_OnEnd(); break;
			}
		}

		internal static BABTTSUNITINFO ToUnitInfo(BABTTSPOSINFO* p)
		{
			return p == null ? null : new BABTTSUNITINFO { dwPos = p->dwPos, dwLength = p->dwLength, dwTimeStamp = p->dwTimeStamp, dwDuration = p->dwDuration };
		}

		private void OnDictImport(BabDictionary dic, uint line, void* data)
		{
			BABTTSIMPORTINFO* i = (BABTTSIMPORTINFO*)data;
			string text = i->szText == null ? null : new string(i->szText);
			BabTtsDictProcActions a = BabTtsDictProcActions.BABTTSDICTPROC_ACTION_CONTINUEANDSKIP;
			switch (i->dwReason)
			{
				case BabTtsEngine.IMPORT_EMPTYWORD: a = raise_OnDictImportEmptyWord(dic, line, text); break;
				case BabTtsEngine.IMPORT_EMPTYNATURE: a = raise_OnDictImportEmptyNature(dic, line, text); break;
				case BabTtsEngine.IMPORT_EMPTYTRANSCRIPTION: a = raise_OnDictImportEmptyTranscription(dic, line, text); break;
				case BabTtsEngine.IMPORT_BADLINEFORMAT: a = raise_OnDictImportBadLineFormat(dic, line, text); break;
				case BabTtsEngine.IMPORT_INVALIDNATURE: a = raise_OnDictImportInvalidNature(dic, line, i->dwValue); break;
				case BabTtsEngine.IMPORT_INVALIDNATURENAME: a = raise_OnDictImportInvalidNatureName(dic, line, text); break;
				case BabTtsEngine.IMPORT_DUPLICATEWORD: a = raise_OnDictImportDuplicateWord(dic, line, i->dwValue); break;
				case BabTtsEngine.IMPORT_OVERWRITEWORD: a = raise_OnDictImportOverWriteWord(dic, line, i->dwValue); break;
				case BabTtsEngine.IMPORT_OVERWRITEWORDINFO: a = raise_OnDictImportOverWriteWordInfo(dic, text, ToOverwriteInfo(i)); break;
				case BabTtsEngine.IMPORT_INVALIDPHONEME: a = raise_OnDictImportInvalidPhoneme(dic, line, text); break;
				case BabTtsEngine.IMPORT_PROGRESS: a = raise_OnDictImportProgress(dic, line, i->dwValue); break;
			}
			i->nAction = (int)a;
		}

		internal static OverwriteInfo ToOverwriteInfo(BABTTSIMPORTINFO* i)
		{
			return new OverwriteInfo { existing = new string(i->szExisting), replace = new string(i->szReplace) };
		}
		#endregion

		#region Load, info, release
		internal static bool LoadAcaTTS()
		{
			lock (g_initializer)
			{
				if (BabTtsEngine.Load(Helpers.AcaTTSPath, Helpers.m_isbundled ? Helpers.m_licstring : null) != 0)
					return false;
				m_voices = BabTtsEngine.Voices;
				Helpers.m_bReleased = false;
				Helpers.m_bExplicitLoading = true;
				return true;
			}
		}

		internal static void ReleaseAcaTTS()
		{
			lock (g_initializer)
			{
				BabTtsEngine.Release();
				m_voices = null;
				Helpers.m_bReleased = true;
				Helpers.m_bExplicitLoading = false;
			}
		}

		/// <summary>Closes the engine instance and frees its block; later calls do nothing.</summary>
		private void wm()
		{
			if (m_tts == null)
				return;
			BabTtsEngine.Close(m_tts->handle);
			Module1.delete(m_tts, (ulong)sizeof(TTSWrap));
			m_tts = null;
		}

		internal BabTtsError GetInstanceInfo(out BABTTSINFO info)
		{
			return GetInstanceInfo(Handle, out info);
		}

		internal static BabTtsError GetInstanceInfo(long inst, out BABTTSINFO info)
		{
			info = new BABTTSINFO();
			BabTtsError res = (BabTtsError)BabTtsEngine.GetInfo(inst, out BabVoiceInfo v);
			if (res == BabTtsError.E_BABTTS_NOERROR)
				info = new BABTTSINFO
				{
					Name = v.Name, Speaker = v.Speaker, Language = v.Language, Version = v.Version,
					Freq = (BabTtsSamplingRate)v.Freq, Type = (BabTtsType)v.Type, Synth = (BabTtsSynth)v.Synth,
					Gender = (BabTtsGender)v.Gender, Age = (BabTtsAge)v.Age, Dialect = v.Dialect, Style = v.Style,
					dwCodePage = v.CodePage, dwSpeed = v.Speed, wLangID = v.LangID
				};
			return res;
		}

		/// <summary>Text of a zero-terminated byte string in the code page given; null for null.</summary>
		internal static string CPToString(sbyte* str, uint codepage)
		{
			if (str == null)
				return null;
			int n = 0;
			while (str[n] != 0)
				n++;
			return new string(str, 0, n, Encoding.GetEncoding((int)codepage));
		}

		internal static byte[] ToEngine(string s, uint codepage)
		{
			return s == null ? null : Encoding.GetEncoding((int)codepage).GetBytes(s);
		}

		internal static string FromEngine(byte[] s, uint codepage)
		{
			if (s == null)
				return null;
			fixed (byte* p = s)
				return CPToString((sbyte*)p, codepage);
		}
		#endregion

		#region Dictionary calls shared with BabTTS4Net (by engine handle)
		internal static BabTtsError AddWord(long dict, string word, string transcription, BabTtsWordType wordtype, bool ex, uint cp)
		{
			return (BabTtsError)BabTtsEngine.DictAddWord(dict, ToEngine(word, cp), ToEngine(transcription, cp), (uint)wordtype, ex);
		}

		internal static BabTtsError RemoveWord(long dict, string word, bool ex, uint cp)
		{
			return (BabTtsError)BabTtsEngine.DictRemoveWord(dict, ToEngine(word, cp), ex);
		}

		internal static BabTtsError GetWordTrans(long dict, string word, bool ex, uint cp, out string transcription, out BabTtsWordType wordtype)
		{
			BabTtsError res = (BabTtsError)BabTtsEngine.DictGetWordTrans(dict, ToEngine(word, cp), ex, out byte[] t, out uint n);
			transcription = FromEngine(t, cp);
			wordtype = (BabTtsWordType)n;
			return res;
		}

		internal static BabTtsError GetEntry(long dict, uint index, bool ex, uint cp, out string word)
		{
			BabTtsError res = (BabTtsError)BabTtsEngine.DictGetEntry(dict, index, ex, out byte[] w);
			word = FromEngine(w, cp);
			return res;
		}

		/// <summary>Leaves info as it was when the engine fails.</summary>
		internal static BabTtsError GetDictInfo(long dict, ref BABTTSDICTINFO info)
		{
			BabTtsError res = (BabTtsError)BabTtsEngine.DictGetInfo(dict, out BabDictInfo i);
			if (res == BabTtsError.E_BABTTS_NOERROR)
				info = new BABTTSDICTINFO
				{
					Filename = i.Filename, Language = i.Language, Version = i.Version, dwNumEntries = i.NumEntries,
					dwRevision = i.Revision, tCreated = i.Created, tModified = i.Modified,
					dwProperties = (BabTtsDictProperties)i.Properties, Description = i.Description, Diconame = i.Diconame
				};
			return res;
		}

		internal static BabTtsError SetDictInfo(long dict, BABTTSDICTINFO info)
		{
			return (BabTtsError)BabTtsEngine.DictSetInfo(dict, info == null ? null : new BabDictInfo
				{ Language = info.Language, Version = info.Version, Description = info.Description, Diconame = info.Diconame });
		}
		#endregion

		#region Dictionary calls of BabDictionary and BabDictionaries
		/// <summary>Code page of the plain dictionary calls, UTF-8 for the Ex calls.</summary>
		private uint Cp(bool ex)
		{
			return ex ? 65001U : (uint)GetCodePage();
		}

		internal BabTtsError DictLoad(out IntPtr dicohandle, string filename)
		{
			BabTtsError res = (BabTtsError)BabTtsEngine.DictLoad(Handle, filename, out long h);
			dicohandle = (IntPtr)h;
			return res;
		}

		/// <summary>The index-th loaded dictionary, counted from 1; null when there is none.</summary>
		internal BabDictionary get_Dictionary(uint index)
		{
			long h = BabTtsEngine.DictGetHandle(Handle, index);
			return h == 0 ? null : new BabDictionary(this, m_tts, (void*)h);
		}

		internal int DictGetNumLoaded => BabTtsEngine.DictGetNumLoaded(Handle);
		internal int DictGetMax => BabTtsEngine.DictMax;
		internal BabTtsError DictSaveAll() => (BabTtsError)BabTtsEngine.DictSaveAll(Handle);
		internal BabTtsError DictUnloadAll() => (BabTtsError)BabTtsEngine.DictUnloadAll(Handle);
		internal BabTtsError DictGetDefList(ref string list) => (BabTtsError)BabTtsEngine.DictGetDefList(Handle, out list);
		internal BabTtsError DictSetDefList(string list) => (BabTtsError)BabTtsEngine.DictSetDefList(Handle, list);

		internal BabTtsError DictUnload(IntPtr d) => (BabTtsError)BabTtsEngine.DictUnload((long)d);
		internal BabTtsError DictSave(IntPtr d, string filename) => (BabTtsError)BabTtsEngine.DictSave((long)d, filename);
		internal BabTtsError DictSave(IntPtr d) => (BabTtsError)BabTtsEngine.DictSave((long)d, null);
		internal BabTtsError DictSetPassword(IntPtr d, string current, string password) => (BabTtsError)BabTtsEngine.DictSetPassword((long)d, current, password);
		internal BabTtsError DictAddWord(IntPtr d, string w, string t, BabTtsWordType wt) => AddWord((long)d, w, t, wt, false, Cp(false));
		internal BabTtsError DictAddWordEx(IntPtr d, string w, string t, BabTtsWordType wt) => AddWord((long)d, w, t, wt, true, Cp(true));
		internal BabTtsError DictRemoveWord(IntPtr d, string w) => RemoveWord((long)d, w, false, Cp(false));
		internal BabTtsError DictRemoveWordEx(IntPtr d, string w) => RemoveWord((long)d, w, true, Cp(true));
		internal BabTtsError DictGetWordTrans(IntPtr d, string w, out string t, out BabTtsWordType wt) => GetWordTrans((long)d, w, false, Cp(false), out t, out wt);
		internal BabTtsError DictGetWordTransEx(IntPtr d, string w, out string t, out BabTtsWordType wt) => GetWordTrans((long)d, w, true, Cp(true), out t, out wt);
		internal BabTtsError DictGetEntry(IntPtr d, uint i, out string w) => GetEntry((long)d, i, false, Cp(false), out w);
		internal BabTtsError DictGetEntryEx(IntPtr d, uint i, out string w) => GetEntry((long)d, i, true, Cp(true), out w);
		internal BabTtsError DictImport(IntPtr d, string buffer, BabTtsImportFlags flags, BabDictionary dic) => (BabTtsError)BabTtsEngine.DictImport((long)d, buffer, (uint)flags, dic);
		internal BabTtsError DictExport(IntPtr d, string filename, BabTtsExportFlags flags) => (BabTtsError)BabTtsEngine.DictExport((long)d, filename, (uint)flags);
		internal int DictGetNumEntries(IntPtr d) => BabTtsEngine.DictGetNumEntries((long)d);
		internal int DictIsModified(IntPtr d) => BabTtsEngine.DictIsModified((long)d);
		internal BabTtsError DictEnable(IntPtr d) => (BabTtsError)BabTtsEngine.DictEnable((long)d, true);
		internal BabTtsError DictDisable(IntPtr d) => (BabTtsError)BabTtsEngine.DictEnable((long)d, false);
		internal BabTtsError DictGetInfo(IntPtr d, ref BABTTSDICTINFO info) => GetDictInfo((long)d, ref info);
		internal BabTtsError DictSetInfo(IntPtr d, BABTTSDICTINFO info) => SetDictInfo((long)d, info);
		#endregion
	}

	public unsafe partial class BabDictionary
	{
		/// <summary>Fills info when the engine answers; LastError holds the status.</summary>
		public BabTtsError GetInfo(ref BABTTSDICTINFO info)
		{
			m_lasterror = m_babtts.DictGetInfo((IntPtr)(*(Int64*)(m_dicohandle)), ref info);
			GC.KeepAlive(this);
			return m_lasterror;
		}

		public BabTtsError SetInfo(BABTTSDICTINFO info)
		{
			m_lasterror = m_babtts.DictSetInfo((IntPtr)(*(Int64*)(m_dicohandle)), info);
			GC.KeepAlive(this);
			return m_lasterror;
		}
	}
}
