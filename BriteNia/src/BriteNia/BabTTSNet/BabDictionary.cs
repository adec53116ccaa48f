/*
 * Wraps one native TTS dictionary handle, and provides two enumerable collections: the entries of
 * one dictionary and the dictionaries loaded in an engine. BabDictionary keeps the handle in a
 * small unmanaged block allocated by its constructor. Each member reads the handle back from that
 * block and passes it, with its arguments, to the matching Dict* method of the owning BabTTS; most
 * members also store the result in LastError. BabDictionaryEntries and BabDictionaries ask the
 * dictionary or engine for their counts on every access instead of caching them, so loads and
 * unloads between enumeration steps are seen. Dispose frees the handle block, and no member may be
 * called after that.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.ComponentModel;

namespace BriteNia.BabTTSNet
{
	public unsafe partial class BabDictionary: IDisposable
	{
		/// <summary>
		/// Unmanaged block whose first 8 bytes hold the native handle as an Int64; every member
		/// dereferences it, so it must stay allocated until Dispose.
		/// </summary>
		unsafe private TTSWrap* m_dicohandle;

		/// <summary>
		/// Engine wrapper that performs every dictionary call made by this class.
		/// </summary>
		private	BabTTS			m_babtts;
		unsafe private void*	m_tts;

		/// <summary>
		/// Result of the most recent call that records one; it starts as no-error.
		/// </summary>
		private BabTtsError m_lasterror;
		
		unsafe public BabDictionary(BabTTS pBabTTS, void* pbabtts, void* dicohandle)
		{
			m_tts = pbabtts;
			m_babtts = pBabTTS;
			
			// The block is sizeof(TTSWrap) bytes but is read and written only as one Int64, so the
			// handle is widened to 64 bits on both 32-bit and 64-bit processes.
			m_dicohandle = (TTSWrap*)Marshal.AllocHGlobal(sizeof(TTSWrap));
			if(m_dicohandle !=null)
				*(Int64*)m_dicohandle = 0;
	
			*(Int64*)m_dicohandle = (Int64)dicohandle;
			m_lasterror = BabTtsError.E_BABTTS_NOERROR;
		}

		unsafe private void FreeHandleBlock()
		{
			// Frees the same block as Dispose; the cleared pointer makes a second free do nothing.
			Marshal.FreeHGlobal((IntPtr)m_dicohandle);
			m_dicohandle = null;
			GC.KeepAlive(this);
		}

		#region Members
		public BabTtsError Unload()
		{
			// Casting the stored Int64 back to IntPtr restores the handle the constructor
			// received.
			IntPtr dicohandle = (IntPtr)(*(Int64*)(m_dicohandle));
			// Returns the engine result directly, so LastError keeps its previous value.
			BabTtsError res = m_babtts.DictUnload(dicohandle);
			
			// Keeps this wrapper reachable until the native call has returned.
			GC.KeepAlive(this);
			return res;
		}

		public BabTtsError Save(string filename)
		{
			IntPtr dicohandle = (IntPtr)(*(Int64*)(m_dicohandle));
			BabTtsError res = m_babtts.DictSave(dicohandle, filename);
			m_lasterror = res;
			GC.KeepAlive(this);
			return res;
		}

		public BabTtsError Save()
		{
			IntPtr dicohandle = (IntPtr)(*(Int64*)(m_dicohandle));
			// The overload without a file name calls DictSave with the handle alone.
			BabTtsError res = m_babtts.DictSave(dicohandle);
			m_lasterror = res;
			
			GC.KeepAlive(this);
			return res;
		}
		
		public BabTtsError SetPassword(string current, string password)
		{
			IntPtr dicohandle = (IntPtr)(*(Int64*)(m_dicohandle));
			BabTtsError res = m_babtts.DictSetPassword(dicohandle, current, password);
			m_lasterror = res;
			
			GC.KeepAlive(this);	
			return res;
		}
		
		public BabTtsError AddWord(string word, string transcription, BabTtsWordType wordtype)
		{
			IntPtr dicohandle = (IntPtr)(*(Int64*)(m_dicohandle));
			BabTtsError res = m_babtts.DictAddWord(dicohandle, word, transcription, wordtype);
			m_lasterror = res;
			
			GC.KeepAlive(this);
			return res;
		}

		public BabTtsError RemoveWord(string word)
		{
			IntPtr dicohandle = (IntPtr)(*(Int64*)(m_dicohandle));
			BabTtsError res = m_babtts.DictRemoveWord(dicohandle, word);
			m_lasterror = res;
			
			GC.KeepAlive(this);
			return res;
		}

		public BabTtsError GetWordTrans(string word, out string transcription, out BabTtsWordType wordtype)
		{
			IntPtr dicohandle = (IntPtr)(*(Int64*)(m_dicohandle));
			// The engine call fills both out parameters; the result code tells whether they hold a
			// real lookup.
			BabTtsError res = m_babtts.DictGetWordTrans(dicohandle, word, out transcription , out wordtype);
			m_lasterror = res;
			
			GC.KeepAlive(this);
			return res;
		}
		
		public BabTtsError AddWordEx(string word, string transcription, BabTtsWordType wordtype)
		{
			IntPtr dicohandle = (IntPtr)(*(Int64*)(m_dicohandle));
			// The Ex variants forward the same arguments to separate Dict*Ex methods of the
			// engine.
			BabTtsError res = m_babtts.DictAddWordEx(dicohandle, word, transcription, wordtype);
			m_lasterror = res;
			
			GC.KeepAlive(this);
			return res;
		}

		public BabTtsError RemoveWordEx(string word)
		{
			IntPtr dicohandle = (IntPtr)(*(Int64*)(m_dicohandle));
			BabTtsError res = m_babtts.DictRemoveWordEx(dicohandle, word);
			m_lasterror = res;
			
			GC.KeepAlive(this);
			return res;
		}
		public BabTtsError GetWordTransEx(string word, out string transcription, out BabTtsWordType wordtype)
		{
			IntPtr dicohandle = (IntPtr)(*(Int64*)(m_dicohandle));
			BabTtsError res = m_babtts.DictGetWordTransEx(dicohandle, word, out transcription , out wordtype);
			m_lasterror = res;

			GC.KeepAlive(this);	
			return res;
		}

		public BabTtsError Import(string buffer, BabTtsImportFlags flags)
		{
			IntPtr dicohandle = (IntPtr)(*(Int64*)(m_dicohandle));
			// Passing this as an argument keeps the wrapper reachable for the call; LastError is
			// not updated here.
			return m_babtts.DictImport(dicohandle, buffer, flags, this);
		}
		

		public BabTtsError Export(string filename, BabTtsExportFlags flags)
		{
			IntPtr dicohandle = (IntPtr)(*(Int64*)(m_dicohandle));
			BabTtsError res = m_babtts.DictExport(dicohandle, filename, flags);
			
			GC.KeepAlive(this);
			return res;
		}
		
		
		#endregion
		#region Properties
		public int NumEntries
		{
			get
			{
				IntPtr dicohandle = (IntPtr)(*(Int64 *)(m_dicohandle));
				// Asked of the engine on each read, so it reflects words added or removed since
				// the last read.
				Int32 n = m_babtts.DictGetNumEntries(dicohandle);

				GC.KeepAlive(this);
				return n;
			}
		}


		public BabTtsError LastError
		{
			get
			{
				return m_lasterror;
			}
		}
		public int IsModified
		{
			get
			{
				IntPtr dicohandle = (IntPtr)(*(Int64 *)(m_dicohandle));
				// Returns the engine's integer unchanged rather than converting it to a bool.
				int n =  m_babtts.DictIsModified(dicohandle);

				GC.KeepAlive(this);
				return n;
			}
		}

		public bool Enabled
		{
			// Write-only: true calls DictEnable, false calls DictDisable, and either result goes
			// to LastError.
			set
			{
				if(value == true)
				{
					IntPtr dicohandle = (IntPtr)(*(Int64*)(m_dicohandle));
					m_lasterror = m_babtts.DictEnable(dicohandle);
				}
				else
				{
					IntPtr dicohandle = (IntPtr)(*(Int64*)(m_dicohandle));
					m_lasterror = m_babtts.DictDisable(dicohandle);
				}
				GC.KeepAlive(this);
			}
		}

		public BABTTSDICTINFO Info
		{
			// The getter passes a null reference to GetInfo and returns whatever GetInfo leaves in
			// it.
			get{ BABTTSDICTINFO info=null;this.GetInfo(ref info); return info;}
			set{ this.SetInfo(value);}
		}

		public BabDictionaryEntries Entries
		{
			// Each read builds a new entries view over this dictionary.
			get { return new BabDictionaryEntries(this);}
		}

		public BabTtsError GetEntry(uint dwIndex, ref string word)
		{
			IntPtr dicohandle = (IntPtr)(*(Int64*)(m_dicohandle));
			// The word parameter is ref here but passed as out, so its incoming value is ignored
			// and overwritten.
			BabTtsError res = m_babtts.DictGetEntry(dicohandle, dwIndex, out word);
			m_lasterror = res;

			GC.KeepAlive(this);	
			return res;
		}
		public BabTtsError GetEntryEx(uint dwIndex, ref string word)
		{
			IntPtr dicohandle = (IntPtr)(*(Int64*)(m_dicohandle));
			BabTtsError res = m_babtts.DictGetEntryEx(dicohandle, dwIndex, out word);
			m_lasterror = res;
			
			GC.KeepAlive(this);	
			return res;
		}


		#endregion
		#region IDisposable Members
		/// <summary>
		/// Frees the block only when disposing is true; any member called afterwards would
		/// dereference the cleared pointer.
		/// </summary>
		unsafe protected virtual void Dispose(Boolean disposing)
		{
			if(disposing)
			{
				Marshal.FreeHGlobal((IntPtr)m_dicohandle);
				m_dicohandle = null;
				GC.KeepAlive(this);

			}
		}
		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			unsafe
			{
				Dispose(true);
				GC.SuppressFinalize(this);
				GC.KeepAlive(this);
			}
		}

		#endregion
	}

	/// <summary>
	/// Zero-based view of the words in one dictionary, read through GetEntryEx or GetEntry.
	/// </summary>
	[System.ComponentModel.Description("List of Dictionaries Entries")]
	public class BabDictionaryEntries :IEnumerable, IDisposable
	{
		/// <summary>
		/// Entry count captured at construction; Count asks the dictionary again on every call
		/// instead.
		/// </summary>
		private int nItems;
		BabDictionary m_dico;
		public BabDictionaryEntries(BabDictionary dico)
		{
			m_dico = dico;
			nItems = dico.NumEntries;
			GC.KeepAlive(this);
		}
		public string this[int idx]
		{
			get 
			{
				BabTtsError res;
				string val = null;

				res = m_dico.GetEntryEx((uint)(idx), ref val);
				// Falls back to the non-Ex call only for these two codes; any other failure
				// returns whatever val was left as, possibly null.
				if(res == BabTtsError.E_BABTTS_NOTVALIDPARAMETER || res == BabTtsError.E_BABTTS_NOTIMPLEMENTED)
					res = m_dico.GetEntry((uint)(idx), ref val);

				GC.KeepAlive(this);
				return val;
			}	
		}
		public int Count
		{
			get
			{
				int cnt = m_dico.NumEntries;
				GC.KeepAlive(this);
				return cnt;
			}
		}

		#region IEnumerable Members

		public virtual IEnumerator GetEnumerator() 
		{
			return new MyEnumerator(this);
		}
		#endregion

		#region My MyEnumerator class
		/// <summary>
		/// Starts at -1 so the first MoveNext lands on index 0; with 3 entries it yields 0, 1, 2
		/// and returns false on the fourth call.
		/// </summary>
		public class MyEnumerator :IEnumerator
		{
			private int nIndex;
			BabDictionaryEntries collection;
			public MyEnumerator(BabDictionaryEntries coll)
			{
				collection = coll;
				nIndex = -1;
			}

			#region IEnumerator Members
			public virtual void Reset()
			{
				nIndex = -1;
			}

			public virtual bool MoveNext()
			{
				nIndex ++;
				bool bRes = (nIndex < collection.Count);
				GC.KeepAlive(this);
				return bRes;
			}

			public virtual object Current
			{
				get
				{
					// Reading Current before the first MoveNext or past the end throws
					// InvalidOperationException.
					if (nIndex != -1)
					{
						int nSize = collection.Count;
						
						if(nIndex<nSize)
						{
							object res = collection[nIndex];
							GC.KeepAlive(this);
							return res;
						}
					}
					throw new InvalidOperationException();
				}
			}
			#endregion
		}
		#endregion

		/// <summary>
		/// Holds no unmanaged data, so disposing releases nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
		}
		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
		#endregion
	}	//	End of BabDictionaryEntries Class

	/// <summary>
	/// Dictionaries loaded in one engine, addressed by 1-based index through get_Dictionary.
	/// </summary>
	[System.ComponentModel.Description("List of Dictionaries")]
	public class BabDictionaries :IEnumerable, IDisposable
	{
		private int nItems;				//	number of dictionaries loaded
		
		private  BabTTS  m_tts;

		#region Constructor

		public BabDictionaries(BabTTS tts)
		{
			m_tts = tts;
			nItems = tts.DictGetNumLoaded;
			GC.KeepAlive(this);
		}
		#endregion

		[System.ComponentModel.Description("Load a new dictionary")]
		public BabDictionary Load(string filename)
		{
			int nDicoNb;
			IntPtr dicohandle=new IntPtr();

			// DictLoad signals success with 0; the new dictionary is taken to be the one at index
			// equal to the new loaded count, so with 2 already loaded it returns
			// get_Dictionary(3).
			if(m_tts.DictLoad (out dicohandle, filename) == 0)
			{
				nDicoNb = m_tts.DictGetNumLoaded;
				nItems = nDicoNb;
				BabDictionary dictionary = m_tts.get_Dictionary((uint)nDicoNb);
				GC.KeepAlive(this);
				return dictionary;
			}
			else
			{
				GC.KeepAlive(this);
				// A failed load gives null, and the engine's error code is not passed on.
				return null;
			}
		}

		[System.ComponentModel.Description("Save all dictionaries")]
		public BabTtsError SaveAll()
		{
			BabTtsError res = m_tts.DictSaveAll();

			GC.KeepAlive(this);
			return res;
		}

		[System.ComponentModel.Description("Unloads all dictionaries")]
		public BabTtsError UnloadAll()
		{
			BabTtsError res = m_tts.DictUnloadAll();
			// Refreshes the cached count after unloading.
			nItems = m_tts.DictGetNumLoaded;
			GC.KeepAlive(this);
			return res;
		}

#region Members
		public int Count
		{
			get
			{
				// Count and NumLoaded both ask the engine each time rather than using nItems.
				int cnt = m_tts.DictGetNumLoaded;
				GC.KeepAlive(this);
				return cnt;
			}
		}


		public int NumLoaded
		{
			get
			{
				int cnt = m_tts.DictGetNumLoaded;
				GC.KeepAlive(this);
				return cnt;
			}
		}


		public int Max
		{
			get
			{
				int cnt = m_tts.DictGetMax;
				GC.KeepAlive(this);
				return cnt;
			}
		}

		public BabDictionary this[int idx]
		{
			get
			{ 
				// The int index is cast to uint and passed unchanged, so it is 1-based like the
				// enumerator.
				BabDictionary dictionary = m_tts.get_Dictionary((uint)idx);
				GC.KeepAlive(this);
				return dictionary;
			}
		}

		#endregion


		#region IEnumerable Members

		public virtual IEnumerator GetEnumerator() 
		{
			return new MyEnumerator(this);
		}
		#endregion

		#region My MyEnumerator class
		/// <summary>
		/// Indices are 1-based, so this starts at 0; with 2 dictionaries MoveNext yields 1 and 2,
		/// then returns false on the third call.
		/// </summary>
		public class MyEnumerator :IEnumerator
		{
			private int nIndex;
			BabDictionaries collection;
			public MyEnumerator(BabDictionaries coll)
			{
				collection = coll;
				nIndex = 0;
			}

			#region IEnumerator Members
			public virtual void Reset()
			{
				nIndex = 0;
			}

			public virtual bool MoveNext()
			{
				
				nIndex ++;
				int nSize = collection.NumLoaded;
				bool bRes = (nIndex <= nSize);
				GC.KeepAlive(this);	
				return bRes;
			}

			public virtual object Current
			{
				get
				{
					// Index 0 means MoveNext has not yet been called, so Current throws, as it
					// does past the end.
					if (nIndex >= 1)
					{
						int nSize = collection.NumLoaded;
						
						if(nIndex<=nSize)
						{
							object res = collection[nIndex];
							GC.KeepAlive(this);
							return res;
						}
					}
					throw new InvalidOperationException();
				}
			}

		#endregion
		}
		#endregion

		protected virtual void Dispose(bool disposing)
		{
		}
		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}

		#endregion
	}
}
