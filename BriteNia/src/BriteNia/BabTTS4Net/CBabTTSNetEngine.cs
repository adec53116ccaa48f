/*
 * Wraps one native engine instance for BabTTS4Net. The constructor creates it through
 * BabTTS.CreateInstance with only an import callback, and later calls pass Handle, read from the
 * native block m_tts, to BabTtsEngine. During a dictionary import the engine calls OnDictImport,
 * which turns each report into one raise_* event and writes the handler's answer back for the
 * engine. IDictionaryProp and the Dict* members address dictionaries by engine handle, and
 * CBabDictionary and MyFilterEnumerator also reach the engine through this instance's handle or
 * native block. After ReleaseInstance frees the block, Handle is 0.
 */
using System;
using System.Collections;
using static BabTtsEngine;

namespace BriteNia.BabTTS4Net
{
	// Engine side of CBabTTSNet: instance creation, the import callback dispatch and the dictionary calls.
	// Nothing speaks through it, so the engine gets no speech callback.
	internal unsafe partial class CBabTTSNet : IDictionaryProp, IFilterValueProp, IPausesProp
	{
		internal CBabTTSNet(string voice)
		{
			// The import lambda below calls through this field, so the handler is read on each
			// callback rather than fixed when the instance is made.
			m_cb_del_import = OnDictImport;
			// The cast to IBabDictionary expects d to be the dictionary object handed to
			// BabTtsEngine.DictImport, which is a CBabDictionary.
			m_tts = BabTTS.CreateInstance(voice, null, (d, p, u) => m_cb_del_import((IBabDictionary)d, p, u));
			m_voices = BabTtsEngine.Voices;
		}

		/// <summary>
		/// Gives 0 once ReleaseInstance has nulled m_tts, so later engine calls get handle 0
		/// instead of dereferencing a freed block.
		/// </summary>
		internal long Handle => m_tts == null ? 0 : m_tts->handle;

		internal override void DisposeInstance() => Dispose();

		private void ReleaseInstance() => BabTTS.CloseInstance(ref m_tts);

		private void OnDictImport(IBabDictionary dic, uint line, void* data)
		{
			BABTTSIMPORTINFO* info = (BABTTSIMPORTINFO*)data;
			string text = new string(info->szText);
			// Report kinds that the switch does not list keep this answer, so the engine is told
			// to continue and skip.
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
				// This report carries the word in szText and the old and new entries in the info
				// block, so it passes the word rather than the line number.
				case IMPORT_OVERWRITEWORDINFO: action = raise_OnDictImportOverWriteWordInfo(dic, text, ToOverwriteInfo(info)); break;
				case IMPORT_INVALIDPHONEME: action = raise_OnDictImportInvalidPhoneme(dic, line, text); break;
				case IMPORT_PROGRESS: action = raise_OnDictImportProgress(dic, line, info->dwValue); break;
			}
			// The engine reads the answer from the same info block it passed in, as the int value
			// of the action.
			info->nAction = (int)action;
		}

		private BabTtsError GetInstanceInfo(out BABTTSINFO info) => BabTTS.GetInstanceInfo(Handle, out info);

		IBabDictionary IDictionaryProp.this[uint idx]
		{
			get
			{
				// Counted from 1. With three dictionaries loaded, idx 3 wraps handles[2], while 0
				// or 4 gives null. Each read builds a new wrapper on the current handle list.
				long[] handles = BabTtsEngine.DictHandles(Handle);
				return idx >= 1 && idx <= handles.Length ? new CBabDictionary(this, m_tts, (void*)handles[idx - 1]) : null;
			}
		}

		uint IFilterValueProp.this[uint filter]
		{
			// The getter and the setter both use the collection that BabTtsEngine.Filters returns
			// for this instance, indexed by filter number.
			get { return BabTtsEngine.Filters(Handle)[filter]; }
			set { BabTtsEngine.Filters(Handle)[filter] = value; }
		}

		/// <summary>
		/// Counted from the handle list on each read, so it follows loads and unloads.
		/// </summary>
		internal int DictGetNumLoaded => BabTtsEngine.DictHandles(Handle).Length;
		internal int DictGetMax => BabTtsEngine.DictMax;
		internal BabTtsError DictSaveAll() => (BabTtsError)BabTtsEngine.DictSaveAll(Handle);
		internal BabTtsError DictUnloadAll() => (BabTtsError)BabTtsEngine.DictUnloadAll(Handle);
		internal BabTtsError DictGetDefList(ref string list) => (BabTtsError)BabTtsEngine.DictGetDefList(Handle, out list);
		internal BabTtsError DictSetDefList(string list) => (BabTtsError)BabTtsEngine.DictSetDefList(Handle, list);

		internal BabTtsError DictLoad(out ulong handle, string filename)
		{
			// The engine's long handle is reinterpreted as ulong with its bits unchanged, and it
			// is set even when res is an error.
			BabTtsError res = (BabTtsError)BabTtsEngine.DictLoad(Handle, filename, out long h);
			handle = (ulong)h;
			return res;
		}

		/// <summary>
		/// The d parameter is the dictionary's engine handle held as a pointer, and it is cast back
		/// to long for each call.
		/// </summary>
		internal BabTtsError DictUnload(void* d) => (BabTtsError)BabTtsEngine.DictUnload((long)d);
		internal BabTtsError DictImport(void* d, string buffer, BabTtsImportFlags flags, CBabDictionary dic) => (BabTtsError)BabTtsEngine.DictImport((long)d, buffer, (uint)flags, dic);
		internal BabTtsError DictExport(void* d, string filename, BabTtsExportFlags flags) => (BabTtsError)BabTtsEngine.DictExport((long)d, filename);
		internal int DictGetNumEntries(void* d) => BabTtsEngine.DictGetNumEntries((long)d);
		internal int DictIsModified(void* d) => BabTtsEngine.DictIsModified((long)d);
		/// <summary>
		/// DictEnable and DictDisable differ only in the bool passed to BabTtsEngine.DictEnable.
		/// </summary>
		internal BabTtsError DictEnable(void* d) => (BabTtsError)BabTtsEngine.DictEnable((long)d, true);
		internal BabTtsError DictDisable(void* d) => (BabTtsError)BabTtsEngine.DictEnable((long)d, false);
	}

	// Walks the filter values of an instance, from filter 0.
	internal class MyFilterEnumerator : IEnumerator
	{
		private readonly IEnumerator m_values;

		public MyFilterEnumerator(CBabTTSNet tts)
		{
			// The enumerator is taken once, at construction, from the filter collection of tts.
			// Reset restarts that same enumerator.
			m_values = BabTtsEngine.Filters(tts.Handle).GetEnumerator();
		}

		public virtual object Current => m_values.Current;
		public virtual bool MoveNext() => m_values.MoveNext();
		public virtual void Reset() => m_values.Reset();
	}

	// The dictionary calls that CBabDictionary does not make through CBabTTSNet.
	internal unsafe partial class CBabDictionary
	{
		/// <summary>
		/// Reads the engine handle stored at m_dicohandle on every call, so each member below uses
		/// whatever handle the native block holds at that moment.
		/// </summary>
		private long Vpt => (long)*(void**)m_dicohandle;

		public virtual BabTtsError Save() => (BabTtsError)BabTtsEngine.DictSave(Vpt, null);
		public virtual BabTtsError AddWord(string word, string transcription, BabTtsWordType wordtype) => (BabTtsError)BabTtsEngine.DictAddWord(Vpt, word, transcription, (uint)wordtype, false);
		public virtual BabTtsError RemoveWord(string word) => (BabTtsError)BabTtsEngine.DictRemoveWord(Vpt, word, false);
		/// <summary>
		/// GetWordTrans converts the engine's numeric nature to BabTtsWordType. GetEntryEx differs
		/// from GetEntry only in passing true for the ex flag.
		/// </summary>
		public virtual BabTtsError GetWordTrans(string word, out string transcription, out BabTtsWordType wordtype) => BabTTS.GetWordTrans(Vpt, word, false, out transcription, out wordtype);
		internal BabTtsError GetEntry(uint index, out string word) => (BabTtsError)BabTtsEngine.DictGetEntry(Vpt, index, false, out word);
		internal BabTtsError GetEntryEx(uint index, out string word) => (BabTtsError)BabTtsEngine.DictGetEntry(Vpt, index, true, out word);
		internal BabTtsError GetInfo(ref BABTTSDICTINFO info) => BabTTS.GetDictInfo(Vpt, ref info);
		internal BabTtsError SetInfo(BABTTSDICTINFO info) => BabTTS.SetDictInfo(Vpt, info);
	}
}
