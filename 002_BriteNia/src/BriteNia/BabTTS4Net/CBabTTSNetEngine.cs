using System;
using System.Collections;

namespace BriteNia.BabTTS4Net
{
	/// <summary>
	/// Engine side of CBabTTSNet: instance creation, the callback dispatch and the dictionary calls.
	/// </summary>
	internal unsafe partial class CBabTTSNet : IDictionaryProp, IFilterValueProp, IPausesProp
	{
		internal CBabTTSNet(string voice)
		{
			lock (g_initializer)
			{
				if (Helpers.m_bReleased)
					throw new TTSCantCreateException();
				m_voices = BabTtsEngine.Voices;
				m_cb_del = OnEngineEvent;
				m_cb_del_import = OnDictImport;
				m_tts = (TTSWrap*)Module1.@new((ulong)sizeof(TTSWrap));
				if (BabTtsEngine.Create(voice, new BabTtsCallback(m_cb_del.Invoke), (d, p, u) => m_cb_del_import((IBabDictionary)d, p, u), m_tts, out m_tts->handle) != 0)
				{
					Dispose_();
					throw new TTSCantCreateException();
				}
			}
		}

		private long Handle => m_tts == null ? 0 : m_tts->handle;

		internal override void DisposeInstance()
		{
			Dispose();
		}

		/// <summary>Closes the engine instance and frees its block; later calls do nothing.</summary>
		private void Dispose_()
		{
			if (m_tts == null)
				return;
			BabTtsEngine.Close(m_tts->handle);
			Module1.delete(m_tts, (ulong)sizeof(TTSWrap));
			m_tts = null;
		}

		private void OnEngineEvent(void* userdata, uint reason, BABTTSPOSINFO* pPos)
		{
			BABTTSUNITINFO info = BabTTS.ToUnitInfo(pPos);
			switch (reason)
			{
				case BabTtsEngine.MSG_TEXTBEGIN: raise_OnTextBegin(info); break;
				case BabTtsEngine.MSG_SENTENCE: raise_OnSentence(info); break;
				case BabTtsEngine.MSG_WORD: raise_OnWord(info); break;
				case BabTtsEngine.MSG_TEXTEND: raise_OnTextEnd(); break;
				case BabTtsEngine.MSG_END: raise_OnEnd(); break;
			}
		}

		private void OnDictImport(IBabDictionary dic, uint line, void* data)
		{
			BABTTSIMPORTINFO* i = (BABTTSIMPORTINFO*)data;
			string text = i->szText == null ? null : new string(i->szText);
			BabTtsDictProcActions a = 0;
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
				case BabTtsEngine.IMPORT_OVERWRITEWORDINFO: a = raise_OnDictImportOverWriteWordInfo(dic, text, BabTTS.ToOverwriteInfo(i)); break;
				case BabTtsEngine.IMPORT_INVALIDPHONEME: a = raise_OnDictImportInvalidPhoneme(dic, line, text); break;
				case BabTtsEngine.IMPORT_PROGRESS: a = raise_OnDictImportProgress(dic, line, i->dwValue); break;
			}
			i->nAction = (int)a;
		}

		private BabTtsError GetInstanceInfo(out BABTTSINFO info)
		{
			return BabTTS.GetInstanceInfo(Handle, out info);
		}

		private static string CPToString(sbyte* str, uint codepage)
		{
			return BabTTS.CPToString(str, codepage);
		}

		/// <summary>Code page of the plain dictionary calls, UTF-8 for the Ex calls.</summary>
		private uint Cp(bool ex)
		{
			return ex ? 65001U : (uint)GetCodePage();
		}

		#region IDictionaryProp, IFilterValueProp
		IBabDictionary IDictionaryProp.this[uint idx]
		{
			get
			{
				long h = BabTtsEngine.DictGetHandle(Handle, idx);
				return h == 0 ? null : new CBabDictionary(this, m_tts, (void*)h);
			}
		}

		int IFilterValueProp.Count => BabTtsEngine.NumFilters;

		uint IFilterValueProp.this[uint filter]
		{
			get
			{
				BabTtsEngine.GetFilter(Handle, filter, out uint value);
				return value;
			}
			set { BabTtsEngine.SetFilter(Handle, filter, value); }
		}
		#endregion

		#region Dictionary calls
		internal int DictGetNumLoaded => BabTtsEngine.DictGetNumLoaded(Handle);
		internal int DictGetMax => BabTtsEngine.DictMax;
		internal BabTtsError DictSaveAll() => (BabTtsError)BabTtsEngine.DictSaveAll(Handle);
		internal BabTtsError DictUnloadAll() => (BabTtsError)BabTtsEngine.DictUnloadAll(Handle);
		internal BabTtsError DictGetDefList(ref string list) => (BabTtsError)BabTtsEngine.DictGetDefList(Handle, out list);
		internal BabTtsError DictSetDefList(string list) => (BabTtsError)BabTtsEngine.DictSetDefList(Handle, list);

		internal BabTtsError DictLoad(out ulong handle, string filename)
		{
			BabTtsError res = (BabTtsError)BabTtsEngine.DictLoad(Handle, filename, out long h);
			handle = (ulong)h;
			return res;
		}

		internal BabTtsError DictUnload(void* d) => (BabTtsError)BabTtsEngine.DictUnload((long)d);
		internal BabTtsError DictSave(void* d, string filename) => (BabTtsError)BabTtsEngine.DictSave((long)d, filename);
		internal BabTtsError DictSetPassword(void* d, string current, string password) => (BabTtsError)BabTtsEngine.DictSetPassword((long)d, current, password);
		internal BabTtsError DictAddWord(void* d, string w, string t, BabTtsWordType wt) => BabTTS.AddWord((long)d, w, t, wt, false, Cp(false));
		internal BabTtsError DictRemoveWord(void* d, string w) => BabTTS.RemoveWord((long)d, w, false, Cp(false));
		internal BabTtsError DictGetWordTrans(void* d, string w, out string t, out BabTtsWordType wt) => BabTTS.GetWordTrans((long)d, w, false, Cp(false), out t, out wt);
		internal BabTtsError DictGetEntry(void* d, uint i, out string w) => BabTTS.GetEntry((long)d, i, false, Cp(false), out w);
		internal BabTtsError DictGetEntryEx(void* d, uint i, out string w) => BabTTS.GetEntry((long)d, i, true, Cp(true), out w);
		internal BabTtsError DictImport(void* d, string buffer, BabTtsImportFlags flags, CBabDictionary dic) => (BabTtsError)BabTtsEngine.DictImport((long)d, buffer, (uint)flags, dic);
		internal BabTtsError DictExport(void* d, string filename, BabTtsExportFlags flags) => (BabTtsError)BabTtsEngine.DictExport((long)d, filename, (uint)flags);
		internal int DictGetNumEntries(void* d) => BabTtsEngine.DictGetNumEntries((long)d);
		internal int DictIsModified(void* d) => BabTtsEngine.DictIsModified((long)d);
		internal BabTtsError DictEnable(void* d) => (BabTtsError)BabTtsEngine.DictEnable((long)d, true);
		internal BabTtsError DictDisable(void* d) => (BabTtsError)BabTtsEngine.DictEnable((long)d, false);
		internal BabTtsError DictGetInfo(void* d, ref BABTTSDICTINFO info) => BabTTS.GetDictInfo((long)d, ref info);
		internal BabTtsError DictSetInfo(void* d, BABTTSDICTINFO info) => BabTTS.SetDictInfo((long)d, info);
		#endregion
	}

	/// <summary>Walks the filter values of an instance, from filter 0.</summary>
	internal class MyFilterEnumerator : IEnumerator
	{
		private readonly IFilterValueProp m_filters;
		private int nIndex = -1;

		public MyFilterEnumerator(CBabTTSNet tts)
		{
			m_filters = tts;
		}

		public virtual void Reset()
		{
			nIndex = -1;
		}

		public virtual bool MoveNext()
		{
			return ++nIndex < m_filters.Count;
		}

		public virtual object Current
		{
			get
			{
				if (nIndex < 0 || nIndex >= m_filters.Count)
					throw new InvalidOperationException();
				return m_filters[(uint)nIndex];
			}
		}
	}

	internal unsafe partial class CBabDictionary
	{
		private void* Vpt => *(void**)m_dicohandle;

		public virtual BabTtsError Save(string filename) => m_babtts.DictSave(Vpt, filename);
		public virtual BabTtsError Save() => m_babtts.DictSave(Vpt, null);
		public virtual BabTtsError SetPassword(string current, string password) => m_babtts.DictSetPassword(Vpt, current, password);
		public virtual BabTtsError AddWord(string word, string transcription, BabTtsWordType wordtype) => m_babtts.DictAddWord(Vpt, word, transcription, wordtype);
		public virtual BabTtsError RemoveWord(string word) => m_babtts.DictRemoveWord(Vpt, word);
		public virtual BabTtsError GetWordTrans(string word, out string transcription, out BabTtsWordType wordtype) => m_babtts.DictGetWordTrans(Vpt, word, out transcription, out wordtype);
		internal BabTtsError GetEntry(uint index, out string word) => m_babtts.DictGetEntry(Vpt, index, out word);
		internal BabTtsError GetEntryEx(uint index, out string word) => m_babtts.DictGetEntryEx(Vpt, index, out word);
		/// <summary>Leaves info as it was when the engine fails.</summary>
		internal BabTtsError GetInfo(ref BABTTSDICTINFO info) => m_babtts.DictGetInfo(Vpt, ref info);
		internal BabTtsError SetInfo(BABTTSDICTINFO info) => m_babtts.DictSetInfo(Vpt, info);
	}
}
