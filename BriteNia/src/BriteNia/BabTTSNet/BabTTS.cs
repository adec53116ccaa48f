/*
 * Drives one engine instance per BabTTS object and holds the engine's static load state.
 * CreateInstance allocates a native TTSWrap block under the g_initializer lock and stores the
 * engine handle in it. Each instance call then passes Handle to BabTtsEngine. The engine reports
 * speech progress through OnEngineEvent and import reports through OnDictImport, and both turn
 * each report into raise_* events. LoadAcaTTS and ReleaseAcaTTS switch the engine on and off under
 * the same lock, and CreateInstance refuses to run after a release. The static dictionary helpers
 * are shared with BabTTS4Net.
 */
using System;
using System.Text;
using static BabTtsEngine;

namespace BriteNia.BabTTSNet
{
	// Engine side of BabTTS: instance creation, speech, the callback dispatch and the dictionary calls.
	public unsafe partial class BabTTS
	{
		/// <summary>
		/// These are the shapes of the two engine callbacks. Each instance keeps one delegate of
		/// each shape in a field.
		/// </summary>
		private unsafe delegate void delCallback(void* userdata, uint reason, BABTTSPOSINFO* pPos);
		private unsafe delegate void delImportCallback(BabDictionary dict, uint position, void* userData);

		// voice null: the first of VoiceList. The engine must be loaded (Helpers.Load).
		public BabTTS(string voice = null)
		{
			m_cb_del = OnEngineEvent;
			m_cb_del_import = OnDictImport;
			// m_cb_del.Invoke is passed as the speech callback, and the import lambda reads
			// m_cb_del_import on each call. Both fields must therefore be set before
			// CreateInstance runs, as they are here.
			m_tts = CreateInstance(voice, m_cb_del.Invoke, (d, p, u) => m_cb_del_import((BabDictionary)d, p, u));
		}

		// Shared with CBabTTSNet.
		internal static TTSWrap* CreateInstance(string voice, BabTtsCallback callback, BabTtsImportCallback importCallback)
		{
			// The lock shared with LoadAcaTTS and ReleaseAcaTTS keeps the released check and the
			// Create call from interleaving with a load or release.
			lock (g_initializer)
			{
				// After a release the flag stays set until the next successful LoadAcaTTS, so
				// every construction in between throws.
				if (Helpers.m_bReleased)
					throw new TTSCantCreateException();
				// The block is allocated first because Create writes the new handle into
				// tts->handle and is also given tts itself.
				TTSWrap* tts = (TTSWrap*)NativeMemory.@new((ulong)sizeof(TTSWrap));
				if (BabTtsEngine.Create(voice, callback, importCallback, tts, out tts->handle) != 0)
				{
					// A failed Create still passes the block to CloseInstance, which closes its
					// handle and frees it, so the caller gets only the exception.
					CloseInstance(ref tts);
					throw new TTSCantCreateException();
				}
				return tts;
			}
		}

		// Later calls do nothing.
		internal static void CloseInstance(ref TTSWrap* tts)
		{
			// CloseInstance nulls the caller's pointer at the end, so a second call returns here.
			if (tts == null)
				return;
			BabTtsEngine.Close(tts->handle);
			NativeMemory.delete(tts, (ulong)sizeof(TTSWrap));
			tts = null;
		}

		private void CloseTts() => CloseInstance(ref m_tts);

		private long Handle => m_tts == null ? 0 : m_tts->handle;

		/// <summary>
		/// Open, Speak and Stop each store the engine's answer in m_lasterror as well as returning
		/// it.
		/// </summary>
		public BabTtsError Open(string voice) => m_lasterror = (BabTtsError)BabTtsEngine.Open(Handle, voice);

		// With async the events come from another thread; E_BABTTS_BUSY while the instance is still speaking.
		public BabTtsError Speak(string text, bool async = false) => m_lasterror = (BabTtsError)BabTtsEngine.Speak(Handle, text, async);

		// OnEnd comes without OnTextEnd; returns once the speech has ended.
		public BabTtsError Stop() => m_lasterror = (BabTtsError)BabTtsEngine.Stop(Handle);

		public static string Version => BabTtsEngine.Version;


		private void OnEngineEvent(void* userdata, uint reason, BABTTSPOSINFO* p)
		{
			// The position fields are copied into a managed BABTTSUNITINFO, so handlers never see
			// the native pointer. A null p gives a null info.
			BABTTSUNITINFO info = p == null ? null : new BABTTSUNITINFO { dwPos = p->dwPos, dwLength = p->dwLength, dwTimeStamp = p->dwTimeStamp, dwDuration = p->dwDuration };
			// Reasons that this switch does not list raise no event.
			switch (reason)
			{
				case MSG_TEXTBEGIN: raise_OnTextBegin(info); break;
				case MSG_SENTENCE: raise_OnSentence(info); break;
				case MSG_WORD: raise_OnWord(info); break;
				case MSG_TEXTEND: raise_OnTextEnd(); break;
				case MSG_END: raise_OnEnd(); break;
			}
		}

		private void OnDictImport(BabDictionary dic, uint line, void* data)
		{
			BABTTSIMPORTINFO* info = (BABTTSIMPORTINFO*)data;
			// szText is read up to its terminating zero before dispatch. The numeric report kinds
			// use dwValue instead.
			string text = new string(info->szText);
			// Report kinds that the switch does not list get this default answer.
			BabTtsDictProcActions action = BabTtsDictProcActions.BABTTSDICTPROC_ACTION_CONTINUEANDSKIP;
			switch (info->dwReason)
			{
				case IMPORT_EMPTYWORD: action = raise_OnDictImportEmptyWord(dic, line, text); break;
				case IMPORT_EMPTYNATURE: action = raise_OnDictImportEmptyNature(dic, line, text); break;
				case IMPORT_EMPTYTRANSCRIPTION: action = raise_OnDictImportEmptyTranscription(dic, line, text); break;
				case IMPORT_BADLINEFORMAT: action = raise_OnDictImportBadLineFormat(dic, line, text); break;
				case IMPORT_INVALIDNATURE: action = raise_OnDictImportInvalidNature(dic, line, info->dwValue); break;
				case IMPORT_INVALIDNATURENAME: action = raise_OnDictImportInvalidNatureName(dic, line, text); break;
				case IMPORT_DUPLICATEWORD: action = raise_OnDictImportDuplicateWord(dic, line, info->dwValue); break;
				case IMPORT_OVERWRITEWORD: action = raise_OnDictImportOverWriteWord(dic, line, info->dwValue); break;
				case IMPORT_OVERWRITEWORDINFO: action = raise_OnDictImportOverWriteWordInfo(dic, text, ToOverwriteInfo(info)); break;
				case IMPORT_INVALIDPHONEME: action = raise_OnDictImportInvalidPhoneme(dic, line, text); break;
				case IMPORT_PROGRESS: action = raise_OnDictImportProgress(dic, line, info->dwValue); break;
			}
			// The answer goes back in the info block the engine passed in.
			info->nAction = (int)action;
		}

		/// <summary>
		/// Copies both strings out of the native block, so the OverwriteInfo stays valid after the
		/// callback returns.
		/// </summary>
		internal static OverwriteInfo ToOverwriteInfo(BABTTSIMPORTINFO* info) =>
			new OverwriteInfo { existing = new string(info->szExisting), replace = new string(info->szReplace) };

		internal static bool LoadAcaTTS()
		{
			lock (g_initializer)
			{
				// The licence string is passed only when Helpers.m_isbundled is set; otherwise the
				// engine gets null.
				if (BabTtsEngine.Load(Helpers.AcaTTSPath, Helpers.m_isbundled ? Helpers.m_licstring : null) != 0)
					return false;
				m_voices = BabTtsEngine.Voices;
				Helpers.m_bReleased = false;
				return true;
			}
		}

		internal static void ReleaseAcaTTS()
		{
			lock (g_initializer)
			{
				// Setting m_bReleased under the lock makes each later CreateInstance throw, and
				// m_voices is cleared with it.
				BabTtsEngine.Release();
				m_voices = null;
				Helpers.m_bReleased = true;
			}
		}

		internal BabTtsError GetInstanceInfo(out BABTTSINFO info) => GetInstanceInfo(Handle, out info);

		internal static BabTtsError GetInstanceInfo(long inst, out BABTTSINFO info)
		{
			// Without voice info, info is a default BABTTSINFO and the result is
			// NOTVALIDPARAMETER. Numeric fields are cast to the enums without range checks.
			BabVoiceInfo voice = BabTtsEngine.GetInfo(inst);
			info = voice == null ? new BABTTSINFO() : new BABTTSINFO
			{
				Name = voice.Name, Speaker = voice.Speaker, Language = voice.Language, Version = voice.Version,
				Freq = (BabTtsSamplingRate)voice.Freq, Type = (BabTtsType)voice.Type, Synth = (BabTtsSynth)voice.Synth,
				Gender = (BabTtsGender)voice.Gender, Age = (BabTtsAge)voice.Age, Dialect = voice.Dialect, Style = voice.Style,
				dwCodePage = voice.CodePage, dwSpeed = voice.Speed, wLangID = voice.LangID
			};
			return voice == null ? BabTtsError.E_BABTTS_NOTVALIDPARAMETER : BabTtsError.E_BABTTS_NOERROR;
		}

		// Text of a zero-terminated byte string in the code page given; null for null.
		internal static string CPToString(sbyte* str, uint codepage)
		{
			if (str == null)
				return null;
			// Counts bytes up to the first zero. For the bytes 0x48 0x69 0x00, n is 2 and only
			// those two bytes are decoded. A code page that the runtime cannot provide makes
			// GetEncoding throw.
			int n = 0;
			while (str[n] != 0)
				n++;
			return new string(str, 0, n, Encoding.GetEncoding((int)codepage));
		}

		// Dictionary calls by engine handle, shared with BabTTS4Net.
		internal static BabTtsError GetWordTrans(long dict, string word, bool ex, out string transcription, out BabTtsWordType wordtype)
		{
			// The nature comes back as a number and is cast as is, so a value outside
			// BabTtsWordType stays an unnamed enum value.
			BabTtsError res = (BabTtsError)BabTtsEngine.DictGetWordTrans(dict, word, ex, out transcription, out uint nature);
			wordtype = (BabTtsWordType)nature;
			return res;
		}

		// Leaves info as it was when the engine fails.
		internal static BabTtsError GetDictInfo(long dict, ref BABTTSDICTINFO info)
		{
			BabDictInfo dictInfo = BabTtsEngine.DictGetInfo(dict);
			if (dictInfo == null)
				return BabTtsError.E_BABTTS_NOTVALIDPARAMETER;
			info = new BABTTSDICTINFO
			{
				Filename = dictInfo.Filename, Language = dictInfo.Language, Version = dictInfo.Version, dwNumEntries = dictInfo.NumEntries,
				dwRevision = dictInfo.Revision, tCreated = dictInfo.Created, tModified = dictInfo.Modified,
				dwProperties = (BabTtsDictProperties)dictInfo.Properties, Description = dictInfo.Description, Diconame = dictInfo.Diconame
			};
			return BabTtsError.E_BABTTS_NOERROR;
		}

		internal static BabTtsError SetDictInfo(long dict, BABTTSDICTINFO info)
		{
			// Only Language, Version, Description and Diconame are sent. File name, counts, dates
			// and properties are not sent, and a null info is passed on as null.
			return (BabTtsError)BabTtsEngine.DictSetInfo(dict, info == null ? null : new BabDictInfo
				{ Language = info.Language, Version = info.Version, Description = info.Description, Diconame = info.Diconame });
		}

		internal BabTtsError DictLoad(out IntPtr dicohandle, string filename)
		{
			// dicohandle is set even when res is an error, so callers must check res before using
			// it.
			BabTtsError res = (BabTtsError)BabTtsEngine.DictLoad(Handle, filename, out long h);
			dicohandle = (IntPtr)h;
			return res;
		}

		// Counted from 1; null when there is none.
		internal BabDictionary get_Dictionary(uint index)
		{
			// Builds a new BabDictionary from the current handle list on each call. With one
			// dictionary loaded, index 2 gives null.
			long[] handles = BabTtsEngine.DictHandles(Handle);
			return index >= 1 && index <= handles.Length ? new BabDictionary(this, m_tts, (void*)handles[index - 1]) : null;
		}

		internal int DictGetNumLoaded => BabTtsEngine.DictHandles(Handle).Length;
		internal int DictGetMax => BabTtsEngine.DictMax;
		internal BabTtsError DictSaveAll() => (BabTtsError)BabTtsEngine.DictSaveAll(Handle);
		internal BabTtsError DictUnloadAll() => (BabTtsError)BabTtsEngine.DictUnloadAll(Handle);
		internal BabTtsError DictGetDefList(ref string list) => (BabTtsError)BabTtsEngine.DictGetDefList(Handle, out list);
		internal BabTtsError DictSetDefList(string list) => (BabTtsError)BabTtsEngine.DictSetDefList(Handle, list);

		/// <summary>
		/// The IntPtr d is the dictionary's engine handle, cast back to long for each call.
		/// </summary>
		internal BabTtsError DictUnload(IntPtr d) => (BabTtsError)BabTtsEngine.DictUnload((long)d);
		internal BabTtsError DictSave(IntPtr d, string filename) => (BabTtsError)BabTtsEngine.DictSave((long)d, filename);
		/// <summary>
		/// Passes null as the file name, as CBabDictionary.Save does.
		/// </summary>
		internal BabTtsError DictSave(IntPtr d) => DictSave(d, null);
		internal BabTtsError DictSetPassword(IntPtr d, string current, string password) => (BabTtsError)BabTtsEngine.DictSetPassword((long)d, current, password);
		internal BabTtsError DictAddWord(IntPtr d, string w, string t, BabTtsWordType wt) => (BabTtsError)BabTtsEngine.DictAddWord((long)d, w, t, (uint)wt, false);
		/// <summary>
		/// Each *Ex member differs from its plain form only in passing true for the engine's ex
		/// flag.
		/// </summary>
		internal BabTtsError DictAddWordEx(IntPtr d, string w, string t, BabTtsWordType wt) => (BabTtsError)BabTtsEngine.DictAddWord((long)d, w, t, (uint)wt, true);
		internal BabTtsError DictRemoveWord(IntPtr d, string w) => (BabTtsError)BabTtsEngine.DictRemoveWord((long)d, w, false);
		internal BabTtsError DictRemoveWordEx(IntPtr d, string w) => (BabTtsError)BabTtsEngine.DictRemoveWord((long)d, w, true);
		internal BabTtsError DictGetWordTrans(IntPtr d, string w, out string t, out BabTtsWordType wt) => GetWordTrans((long)d, w, false, out t, out wt);
		internal BabTtsError DictGetWordTransEx(IntPtr d, string w, out string t, out BabTtsWordType wt) => GetWordTrans((long)d, w, true, out t, out wt);
		internal BabTtsError DictGetEntry(IntPtr d, uint i, out string w) => (BabTtsError)BabTtsEngine.DictGetEntry((long)d, i, false, out w);
		internal BabTtsError DictGetEntryEx(IntPtr d, uint i, out string w) => (BabTtsError)BabTtsEngine.DictGetEntry((long)d, i, true, out w);
		internal BabTtsError DictImport(IntPtr d, string buffer, BabTtsImportFlags flags, BabDictionary dic) => (BabTtsError)BabTtsEngine.DictImport((long)d, buffer, (uint)flags, dic);
		internal BabTtsError DictExport(IntPtr d, string filename, BabTtsExportFlags flags) => (BabTtsError)BabTtsEngine.DictExport((long)d, filename);
		internal int DictGetNumEntries(IntPtr d) => BabTtsEngine.DictGetNumEntries((long)d);
		internal int DictIsModified(IntPtr d) => BabTtsEngine.DictIsModified((long)d);
		internal BabTtsError DictEnable(IntPtr d) => (BabTtsError)BabTtsEngine.DictEnable((long)d, true);
		internal BabTtsError DictDisable(IntPtr d) => (BabTtsError)BabTtsEngine.DictEnable((long)d, false);
		internal BabTtsError DictGetInfo(IntPtr d, ref BABTTSDICTINFO info) => GetDictInfo((long)d, ref info);
		internal BabTtsError DictSetInfo(IntPtr d, BABTTSDICTINFO info) => SetDictInfo((long)d, info);
	}

	public unsafe partial class BabDictionary
	{
		public BabTtsError GetInfo(ref BABTTSDICTINFO info)
		{
			// Reads the handle from the native block at m_dicohandle on each call. GC.KeepAlive
			// keeps this object reachable until the engine call has returned.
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
