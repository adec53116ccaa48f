/*
 * Exposes the dictionaries loaded in a CBabTTSNet engine as an enumerable collection. Each count
 * and lookup is forwarded to the engine on every call rather than cached, so Count, the indexer
 * and the enumerator follow the engine's current state. Load and UnloadAll change that state
 * through the engine and report the result, and Load returns the dictionary it added. The nested
 * enumerator walks indices 1 through Count and re-reads Count at every step.
 */
using System; 
using System.Collections; 
using System.ComponentModel; 
using System.Runtime.InteropServices;

namespace BriteNia.BabTTS4Net
{
   internal class CBabDictionaries : IBabDictionaries
    {
        private int nItems;
        private CBabTTSNet m_tts;

        /// <summary>
        /// Same value as NumLoaded; the enumerator uses it as its upper bound.
        /// </summary>
        public virtual int Count
        {
            get
            {
                return NumLoaded;
            }
        }

        public virtual int NumLoaded
        {
            get
            {
                int dictGetNumLoaded;
                dictGetNumLoaded = m_tts.DictGetNumLoaded;
                GC.KeepAlive(this);
                return dictGetNumLoaded;
            }
        }

        public virtual int Max
        {
            get
            {
                int dictGetMax;
                dictGetMax = m_tts.DictGetMax;
                GC.KeepAlive(this);
                return dictGetMax;
            }
        }

        /// <summary>
        /// The index is cast to uint before it reaches the engine, so a negative idx becomes a
        /// large unsigned value instead of failing here.
        /// </summary>
        public virtual IBabDictionary this[int idx]
        {
            get
            {
                IBabDictionary dictionary;
                dictionary = m_tts.Dictionary[(uint)idx];
                GC.KeepAlive(this);
                return dictionary;
            }
        }

        public virtual IEnumerator GetEnumerator()
        {
            return new MyEnumerator(this);
        }

        [Description("Load a new dictionary")]
        public virtual IBabDictionary Load(string filename)
        {
            ulong handle;
            // On success the engine's loaded count has grown, and the dictionary at that count is
            // returned, which is the last position in the 1-based numbering the enumerator also
            // uses. On any error the method returns null and drops the error code.
            if (m_tts.DictLoad(out handle, filename) == BabTtsError.BabTTSErr_ok)
            {
                nItems = m_tts.DictGetNumLoaded;
                IBabDictionary dictionary = m_tts.Dictionary[(uint)nItems];
                GC.KeepAlive(this);
                return dictionary;
            }
            GC.KeepAlive(this);
            return null;
        }

        [Description("Save all dictionaries")]
        public virtual BabTtsError SaveAll()
        {
            BabTtsError babTtsError;
            babTtsError = m_tts.DictSaveAll();
            GC.KeepAlive(this);
            return babTtsError;
        }

        [Description("Unloads all dictionaries")]
        public virtual BabTtsError UnloadAll()
        {
            BabTtsError babTtsError;
            babTtsError = m_tts.DictUnloadAll();
            nItems = m_tts.DictGetNumLoaded;
            GC.KeepAlive(this);
            return babTtsError;
        }

        internal CBabDictionaries(CBabTTSNet tts)
        {
            m_tts = tts;
            nItems = tts.DictGetNumLoaded;
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Starts at 0, before the first item, and MoveNext advances to 1, so Current reads indices
        /// 1..Count. Count is queried at each step, so loading or unloading during enumeration
        /// changes where it stops.
        /// </summary>
        private class MyEnumerator : IEnumerator
        {
            private int nIndex;
            private IBabDictionaries collection;

            public MyEnumerator(IBabDictionaries coll)
            {
                collection = coll;
                nIndex = 0;
            }

            public virtual void Reset()
            {
                nIndex = 0;
            }

            [return: MarshalAs(UnmanagedType.U1)]
            public virtual bool MoveNext()
            {
                nIndex++;
                bool hasCurrent;
                if (nIndex > collection.Count)
                {
                    hasCurrent = false;
                }
                else
                {
                    hasCurrent = true;
                }
                GC.KeepAlive(this);
                return hasCurrent;
            }

            public virtual object Current
            {
                get
                {
                    // Throws before the first MoveNext (index 0) and after MoveNext has returned
                    // false (index Count+1).
                    if (nIndex >= 1)
                    {
                        if (nIndex <= collection.Count)
                        {
                            object obj = collection[nIndex];
                            GC.KeepAlive(this);
                            return obj;
                        }
                    }
                    throw new InvalidOperationException();
                }
            }
        }

        }
}
