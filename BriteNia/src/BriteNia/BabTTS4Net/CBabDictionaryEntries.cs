/*
 * Presents the entries of one CBabDictionary as a 0-based, enumerable list of strings. Count is
 * read from the dictionary on every call, and each item is fetched on demand through the indexer,
 * which the nested enumerator also uses.
 */
using System; 
using System.Collections; 
using System.Runtime.InteropServices;

namespace BriteNia.BabTTS4Net
{
   internal class CBabDictionaryEntries : IBabDictionaryEntries
   {
        private uint nItems;
        private CBabDictionary m_dico;

        public virtual IEnumerator GetEnumerator()
        {
            return new MyEnumerator(this);
        }

        public virtual int Count
        {
            get
            {
                int numEntries;
                numEntries = m_dico.NumEntries;
                GC.KeepAlive(this);
                return numEntries;
            }
        }

        public virtual string this[int idx]
        {
            get
            {
                BabTtsError error;
                string text;
                // Tries the extended lookup first. Only when it reports bad_filename or file_empty
                // is the plain lookup used, and its text replaces the first result. Neither error
                // code reaches the caller.
                error = m_dico.GetEntryEx((uint)idx, out text);
                if (error == BabTtsError.BabTTSErr_bad_filename || error == BabTtsError.BabTTSErr_file_empty)
                {
                    m_dico.GetEntry((uint)idx, out text);
                }
                GC.KeepAlive(this);
                return text;
            }
        }

        internal CBabDictionaryEntries(CBabDictionary dico)
        {
            m_dico = dico;
            nItems = (uint)dico.NumEntries;
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Starts at -1 so the first MoveNext lands on index 0. For a dictionary with 3 entries it
        /// yields 0, 1 and 2, then stops when nIndex reaches 3.
        /// </summary>
        private class MyEnumerator : IEnumerator
        {
            private int nIndex;

            private CBabDictionaryEntries collection;

            public MyEnumerator(CBabDictionaryEntries coll)
            {
                collection = coll;
                nIndex = -1;
            }

            public virtual void Reset()
            {
                nIndex = -1;
            }

            [return: MarshalAs(UnmanagedType.U1)]
            public virtual bool MoveNext()
            {
                nIndex++;
                bool hasCurrent = nIndex < collection.Count;
                GC.KeepAlive(this);
                return hasCurrent;
            }

            public virtual object Current
            {
                get
                {
                    // Outside 0..Count-1, that is before the first MoveNext or after the last,
                    // reading Current throws.
                    if (nIndex >= 0)
                    {
                        if (nIndex < collection.Count)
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
