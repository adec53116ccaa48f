/*
 * Wraps one native dictionary handle and forwards each operation on it to the owning CBabTTSNet
 * engine. The handle is stored in a small natively allocated TTSWrap block, and the members shown
 * read the pointer from the block's first slot and pass it to an engine method. Engine error codes
 * are returned directly, except in the Enabled setter, which records its result for LastError.
 * Dispose frees the block, so members that read the handle must not be called after it.
 */
using System; 
using System.Runtime.InteropServices;

namespace BriteNia.BabTTS4Net
{
   internal partial class CBabDictionary : IBabDictionary, IDisposable
   {
        /// <summary>
        /// Native block whose first pointer-sized slot holds the dictionary handle given to the
        /// constructor.
        /// </summary>
        private unsafe TTSWrap* m_dicohandle;
        private CBabTTSNet m_babtts;
        private unsafe void* m_tts;
        private BabTtsError m_lasterror;

        private unsafe void cleanup()
        {
            NativeMemory.delete(m_dicohandle, (ulong)sizeof(TTSWrap));
            m_dicohandle = null;
            GC.KeepAlive(this);
        }

        public virtual unsafe BabTtsError Unload()
        {
            void* vpt;
            BabTtsError babTtsError;
            vpt = *(void**)m_dicohandle;
            babTtsError = m_babtts.DictUnload(vpt);
            GC.KeepAlive(this);
            return babTtsError;
        }

        public virtual unsafe BabTtsError Import(string buffer, BabTtsImportFlags flags)
        {
            void* vpt;
            vpt = *(void**)m_dicohandle;
            // Unlike the other calls, this one passes the wrapper itself to the engine along with
            // the handle.
            return m_babtts.DictImport(vpt, buffer, flags, this);
        }

        public virtual unsafe BabTtsError Export(string filename, BabTtsExportFlags flags)
        {
            void* vpt;
            BabTtsError babTtsError;
            vpt = *(void**)m_dicohandle;
            babTtsError = m_babtts.DictExport(vpt, filename, flags);
            GC.KeepAlive(this);
            return babTtsError;
        }

        public virtual unsafe int NumEntries
        {
            get
            {
                void* vpt;
                int count;
                vpt = *(void**)m_dicohandle;
                count = m_babtts.DictGetNumEntries(vpt);
                GC.KeepAlive(this);
                return count;
            }
        }

        public virtual BabTtsError LastError
        {
            get
            {
                return m_lasterror;
            }
        }

        public virtual unsafe int IsModified
        {
            get
            {
                void* vpt;
                int modified;
                vpt = *(void**)m_dicohandle;
                modified = m_babtts.DictIsModified(vpt);
                GC.KeepAlive(this);
                return modified;
            }
        }

        /// <summary>
        /// A setter cannot return an error, so the enable or disable result is stored in
        /// m_lasterror and read back through LastError.
        /// </summary>
        public virtual unsafe bool Enabled
        {
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                void* vpt;
                if (value == true)
                {
                    vpt = *(void**)m_dicohandle;
                    m_lasterror = m_babtts.DictEnable(vpt);
                }
                else
                {
                    vpt = *(void**)m_dicohandle;
                    m_lasterror = m_babtts.DictDisable(vpt);
                }
                GC.KeepAlive(this);
            }
        }

        public virtual BABTTSDICTINFO Info
        {
            // info starts as null and is passed by ref, so the getter returns whatever GetInfo
            // assigns, or null if it assigns nothing.
            get
            {
                BABTTSDICTINFO info;
                info = null;
                GetInfo(ref info);
                return info;
            }
            set
            {
                SetInfo(value);
            }
        }

        public virtual IBabDictionaryEntries Entries
        {
            get
            {
                // A new view is built on every access, and it reads entries through this wrapper,
                // so it stops working once this object is disposed.
                return new CBabDictionaryEntries(this);
            }
        }

        internal unsafe CBabDictionary(CBabTTSNet babtts, void* tts, void* dicohandle)
        {
            m_babtts = babtts;
            m_tts = tts;
            // Allocates the holder block and writes the raw handle into its first slot.
            // m_lasterror starts as ok, so LastError has a value before any Enabled call.
            m_dicohandle = (TTSWrap*)NativeMemory.@new((ulong)sizeof(TTSWrap));
            *(void**)m_dicohandle = dicohandle;
            m_lasterror = BabTtsError.BabTTSErr_ok;
        }

        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // The native block is freed only on explicit disposal; when disposing is false,
            // nothing is released.
            if (disposing)
            {
                NativeMemory.delete(m_dicohandle, (ulong)sizeof(TTSWrap));
                m_dicohandle = null;
                GC.KeepAlive(this);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
}
