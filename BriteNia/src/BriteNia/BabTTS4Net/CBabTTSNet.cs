/*
 * Wraps a native text-to-speech engine instance, held as a TTSWrap pointer, behind the IBabTTSNet
 * interface, and covers process-wide load and release, property accessors, event plumbing and
 * disposal. Each event keeps its own delegate field, changed only through synchronized add and
 * remove accessors. A matching raise_ method invokes the current handlers and returns their
 * answer, or a fixed default when nobody subscribed: 0 for speech events and CONTINUEANDSKIP for
 * dictionary import events. Dictionary-list calls store their status in m_lasterror, which
 * LastError reports. Explicit Dispose and the finalizer both end in ReleaseInstance.
 */
using System;
using System.Security.Permissions;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;


namespace BriteNia.BabTTS4Net
{
	internal partial class CBabTTSNet : IBabTTSNet
	{
		/// <summary>
		/// Static and tied to no instance; it only forwards to Helpers.Load, so it acts on state
		/// shared by the whole process.
		/// </summary>
		public static void LoadLorrolioTTS()
		{
			Helpers.Load();
		}

		public static void ReleaseLorrolioTTS()
		{
			// Release and the reset of m_bExplicingLoading run only while Helpers.m_bReleased
			// reads false; after they run, that flag decides whether a later call repeats them.
			if(!Helpers.m_bReleased)
			{
				Helpers.Release();
				// Cleared only after Release has returned, so if Release throws, the flag keeps
				// its old value.
				Helpers.m_bExplicingLoading = false;
			}
		}

		/// <summary>
		/// Static, so this single object is shared by every CBabTTSNet instance and is created when
		/// the type is initialized.
		/// </summary>
		private static object g_initializer = new object ();

		/// <summary>
		/// Backing delegate fields for the events below. Each one is null while it has no
		/// subscribers, and the raise_ methods test that null to pick their default result.
		/// </summary>
		private SpeakHandler m_speakHandler;
		private EndHandler m_endHandler;
		private PauseHandler m_pauseHandler;
		private ResumeHandler m_resumeHandler;
		private TextEndHandler m_textEndHandler;
		private PhoneHandler m_phoneHandler;
		private UserMrkHandler m_userMrkHandler;
		private WordHandler m_wordHandler;
		private SentenceHandler m_sentenceHandler;
		private TextBeginHandler m_textBeginHandler;
		private DictImportEmptyWordHandler m_dictImportEmptyWordHandler;
		private DictImportEmptyNatureHandler m_dictImportEmptyNatureHandler;
		private DictImportEmptyTranscriptionHandler m_dictImportEmptyTranscriptionHandler;
		private DictImportBadLineFormatHandler m_dictImportBadLineFormatHandler;
		private DictImportInvalidNatureHandler m_dictImportInvalidNatureHandler;
		private DictImportDuplicateWordHandler m_dictImportDuplicateWordHandler;
		private DictImportOverWriteWordHandler m_dictImportOverWriteWordHandler;
		private DictImportInvalidPhonemeHandler m_dictImportInvalidPhonemeHandler;
		private DictImportInvalidNatureNameHandler m_dictImportInvalidNatureNameHandler;
		private DictImportProgressHandler m_dictImportProgressHandler;
		private DictImportOverWriteWordInfoHandler m_dictImportOverWriteWordInfoHandler;
		/// <summary>
		/// Static, so the VoiceList of every instance returns this same array.
		/// </summary>
		internal static string [] m_voices;
		
		/// <summary>
		/// Status of the most recent call that assigns it, such as the DictDefList get or set;
		/// reading LastError does not reset it.
		/// </summary>
		private BabTtsError m_lasterror;

		/// <summary>
		/// Pointer to the native wrapper instance. The garbage collector does not free what it
		/// points to, so release runs through ReleaseInstance from both Dispose and the finalizer.
		/// </summary>
		unsafe private TTSWrap * m_tts;

		/// <summary>
		/// Callback signature taking raw user data, a reason code and a pointer to a BABTTSPOSINFO;
		/// an instance of it is kept in m_cb_del.
		/// </summary>
		unsafe delegate void delCallback( void * userdata,  uint reason, BABTTSPOSINFO * pPos); 
		private delCallback m_cb_del;
		
		/// <summary>
		/// Import callback signature taking the dictionary, a uint position and raw user data; an
		/// instance of it is kept in m_cb_del_import.
		/// </summary>
		unsafe delegate void delImportCallback( IBabDictionary dict,  uint position, 
			void * userData);
		private delImportCallback m_cb_del_import;

		/// <summary>
		/// UseDictExFunctions reads and writes this flag, and its accessors have no other effect.
		/// </summary>
		private bool m_bUseDictEx;

		/// <summary>
		/// Managed disposal route; it only forwards to ReleaseInstance, so Dispose(true) and
		/// Dispose(false) do the same native work.
		/// </summary>
		private void Destroy()
		{
			ReleaseInstance();
		}

		/// <summary>
		/// Fills a BABTTSINFO through GetInstanceInfo and returns its dwCodePage cast to int.
		/// Unlike DictDefList, it writes nothing to m_lasterror.
		/// </summary>
		override public int GetCodePage()
		{
			BABTTSINFO info = new BABTTSINFO();
			GetInstanceInfo(out info);
			return (int)info.dwCodePage;
		}

		/// <summary>
		/// Finalizer path: passes false so ReleaseInstance runs without the managed Destroy route.
		/// </summary>
		~CBabTTSNet()
		{
			// Runs only if Dispose() has not already called GC.SuppressFinalize for this object.
			Dispose(false);
		}
		
		/// <summary>
		/// Return last error.
		/// </summary>
		public override BabTtsError LastError
		{
			// Returns the stored status without querying the engine again.
			get { return m_lasterror; }
		}

		/// <summary>
		/// Dictionaries to be used using 'set'.
		/// You can pass several dictionaries, the priority
		/// order. (from higher to lower, separated by ;).
		/// </summary>
		override public string DictDefList
		{
			// DictGetDefList fills l by reference. Because l starts as null, the getter returns
			// null if the call leaves it untouched, and the status goes to LastError either way.
			get { 
				string l = null;
				m_lasterror = DictGetDefList(ref l);
				return l;
			}
			set { 
	
				// A setter cannot return a status, so the result of DictSetDefList is kept in
				// m_lasterror for callers to check through LastError.
				m_lasterror = DictSetDefList(value); }
		}


		/// <summary>
		/// Instance Info
		/// </summary>
		override public BABTTSINFO InstanceInfo
		{
			// Same call as GetCodePage, but returns the whole BABTTSINFO; each read queries again
			// instead of caching.
			get
			{
				BABTTSINFO info=new BABTTSINFO();
				GetInstanceInfo(out info);
				return info;
			}
		}

		/// <summary>
		/// Get interface to dictionary collection.
		/// </summary>
		override public IBabDictionaries Dictionaries
		{
			// Builds a new CBabDictionaries bound to this instance on every read, so two reads
			// give two distinct objects.
			get { return new CBabDictionaries(this); }
		}

		/// <summary>
		/// Get interface to phoneme collection.
		/// </summary>
		override public IBabPhonemes Phonemes
		{
			// Builds a new CBabPhonemes on every read; its constructor only stores this instance
			// and sets its item count to zero.
			get { return new CBabPhonemes(this); }
		}

		/// <summary>
		/// Get the list of voices (for setting it).
		/// </summary>
		override public string [] VoiceList
		{
			get
			{
				// Returns the static array itself, not a copy, so any change a caller makes to it
				// is seen through every instance.
				return m_voices;
			}
		}

		/// <summary>
		/// Interface to add/remove dictionaries (allways valid).
		/// </summary>
		override public IDictionaryProp Dictionary
		{
			// The class implements IDictionaryProp itself, so this is never null and needs no
			// separate object; FilterValue and Pauses below follow the same pattern.
			get { return this; }
		}

		/// <summary>
		/// Interface to get access to filter list status
		/// </summary>
		override public IFilterValueProp FilterValue
		{
			get { return this; }
		}

		/// <summary>
		/// Interface to get access to pauses.
		/// </summary>
		override public IPausesProp Pauses
		{
			get { return this; }
		}

		/// <summary>
		/// Use dictionary ex functions.
		/// </summary>
		override public bool UseDictExFunctions
		{
			get
			{
				return m_bUseDictEx;
			}
			set
			{
				// Plain flag; setting it makes no native call.
				m_bUseDictEx=value;
			}
		}

		/// <summary>
		/// Get an enumerator, in order to iterate over the FilterX values.
		/// </summary>
		override public IEnumerator GetEnumerator()
		{
			// Builds a fresh enumerator over this instance on each call.
			return new MyFilterEnumerator(this);
		}


		// events
		override public event SpeakHandler OnSpeak
		{
			// Synchronized takes a lock on this instance, so a concurrent add and remove on this
			// event cannot lose each other's update.
			[MethodImpl(MethodImplOptions.Synchronized)] 
			add{
				// Delegate.Combine returns a new delegate instead of changing the old one, so the
				// field is reassigned. When the field is null, the result is just value.
				m_speakHandler = (SpeakHandler) Delegate.Combine(m_speakHandler, value);GC.KeepAlive(this);}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{
				// Delegate.Remove drops the last matching occurrence of value. When no handler
				// remains, the field returns to null.
				m_speakHandler = (SpeakHandler) Delegate.Remove(m_speakHandler, value);GC.KeepAlive(this);}
		}
		/// <summary>
		/// SpecialName marks the raise_ accessor naming for this event. The method is virtual, so a
		/// derived class can change how OnSpeak is raised.
		/// </summary>
		[SpecialName]
		protected virtual int raise_OnSpeak() 
		{
			// Copied to a local first, so a concurrent remove between the null test and the call
			// cannot leave a null delegate to invoke.
			SpeakHandler handler = m_speakHandler;
			if ( handler != null ) {
				// With several subscribers, a multicast delegate returns the value of the last
				// handler invoked, so the results of earlier handlers are dropped.
				int result = handler();
				// Keeps this object reachable until the handler returns. Without it, the
				// finalizer, which calls ReleaseInstance, could run while the handler is still
				// executing.
				GC.KeepAlive(this);
				return result;
			} else {
				GC.KeepAlive(this);
				// With no subscriber, the speech events report 0.
				return 0;
			}
		}

		override public event EndHandler OnEnd
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{
				m_endHandler = (EndHandler) Delegate.Combine(m_endHandler, value);GC.KeepAlive(this);}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{
				m_endHandler = (EndHandler) Delegate.Remove(m_endHandler, value);GC.KeepAlive(this);}
		}
		[SpecialName]
		protected virtual int raise_OnEnd() 
		{
			// Same pattern as raise_OnSpeak; OnEnd, OnPause, OnResume and OnTextEnd all take no
			// arguments.
			EndHandler handler = m_endHandler;
			if ( handler != null ) {
				int result = handler();
				GC.KeepAlive(this);
				return result;
			} else {
				GC.KeepAlive(this);
				return 0;
			}
		}

		override public event PauseHandler OnPause
		{
			[MethodImpl(MethodImplOptions.Synchronized)] 
			add{
				m_pauseHandler = (PauseHandler) Delegate.Combine(m_pauseHandler, value);GC.KeepAlive(this);}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{
				m_pauseHandler = (PauseHandler) Delegate.Remove(m_pauseHandler, value);GC.KeepAlive(this);}
		}
		[SpecialName]
		protected virtual int raise_OnPause() 
		{
			PauseHandler handler = m_pauseHandler;
			if ( handler != null ) {
				int result = handler();
				GC.KeepAlive(this);
				return result;
			} else {
				GC.KeepAlive(this);
				return 0;
			}
		}

		override public event ResumeHandler OnResume
		{
			[MethodImpl(MethodImplOptions.Synchronized)] 
			add{
				m_resumeHandler = (ResumeHandler) Delegate.Combine(m_resumeHandler, value);GC.KeepAlive(this);}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{
				m_resumeHandler = (ResumeHandler) Delegate.Remove(m_resumeHandler, value);GC.KeepAlive(this);}
		}
		[SpecialName]
		protected virtual int raise_OnResume() 
		{
			ResumeHandler handler = m_resumeHandler;
			if ( handler != null ) {
				int result = handler();
				GC.KeepAlive(this);
				return result;
			} else {
				GC.KeepAlive(this);
				return 0;
			}
		}

		override public event TextEndHandler OnTextEnd
		{
			[MethodImpl(MethodImplOptions.Synchronized)] 
			add{
				m_textEndHandler = (TextEndHandler) Delegate.Combine(m_textEndHandler, value);GC.KeepAlive(this);}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{
				m_textEndHandler = (TextEndHandler) Delegate.Remove(m_textEndHandler, value);GC.KeepAlive(this);}
		}
		[SpecialName]
		protected virtual int raise_OnTextEnd() 
		{
			TextEndHandler handler = m_textEndHandler;
			if ( handler != null ) {
				int result = handler();
				GC.KeepAlive(this);
				return result;
			} else {
				GC.KeepAlive(this);
				return 0;
			}
		}
		
		override public event PhoneHandler OnPhone
		{
			[MethodImpl(MethodImplOptions.Synchronized)] 
			add{
				m_phoneHandler = (PhoneHandler) Delegate.Combine(m_phoneHandler, value);GC.KeepAlive(this);}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{
				m_phoneHandler = (PhoneHandler) Delegate.Remove(m_phoneHandler, value);GC.KeepAlive(this);}
		}
		[SpecialName]
		protected virtual int raise_OnPhone(BABTTSPHONEINFO info) 
		{
			PhoneHandler handler = m_phoneHandler;
			if ( handler != null ) {
				// The BABTTSPHONEINFO received is passed to the subscribers as given.
				int result = handler(info);
				GC.KeepAlive(this);
				return result;
			} else {
				GC.KeepAlive(this);
				return 0;
			}
		}

		override public event UserMrkHandler OnUserMrk
		{
			[MethodImpl(MethodImplOptions.Synchronized)] 
			add{
				m_userMrkHandler = (UserMrkHandler) Delegate.Combine(m_userMrkHandler, value);GC.KeepAlive(this);}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{
				m_userMrkHandler = (UserMrkHandler) Delegate.Remove(m_userMrkHandler, value);GC.KeepAlive(this);}
		}
		[SpecialName]
		protected virtual int raise_OnUserMrk(UInt64 mark) 
		{
			UserMrkHandler handler = m_userMrkHandler;
			if ( handler != null ) {
				// The 64-bit mark is handed to the handler unchanged.
				int result = handler(mark);
				GC.KeepAlive(this);
				return result;
			} else {
				GC.KeepAlive(this);
				return 0;
			}
		}

		override public event WordHandler OnWord
		{
			[MethodImpl(MethodImplOptions.Synchronized)] 
			add{
				m_wordHandler = (WordHandler) Delegate.Combine(m_wordHandler, value);GC.KeepAlive(this);}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{
				m_wordHandler = (WordHandler) Delegate.Remove(m_wordHandler, value);GC.KeepAlive(this);}
		}
		[SpecialName]
		protected virtual int raise_OnWord(BABTTSUNITINFO info) 
		{
			WordHandler handler = m_wordHandler;
			if ( handler != null ) {
				// OnWord, OnSentence and OnTextBegin all carry a BABTTSUNITINFO; they differ only
				// in the field and handler they use.
				int result = handler(info);
				GC.KeepAlive(this);
				return result;
			} else {
				GC.KeepAlive(this);
				return 0;
			}
		}

		override public event SentenceHandler OnSentence
		{
			[MethodImpl(MethodImplOptions.Synchronized)] 
			add{
				m_sentenceHandler = (SentenceHandler) Delegate.Combine(m_sentenceHandler, value);GC.KeepAlive(this);}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{
				m_sentenceHandler = (SentenceHandler) Delegate.Remove(m_sentenceHandler, value);GC.KeepAlive(this);}
		}
		[SpecialName]
		protected virtual int raise_OnSentence(BABTTSUNITINFO info) 
		{
			SentenceHandler handler = m_sentenceHandler;
			if ( handler != null ) {
				int result = handler(info);
				GC.KeepAlive(this);
				return result;
			} else {
				GC.KeepAlive(this);
				return 0;
			}
		}

		override public event TextBeginHandler OnTextBegin
		{
			[MethodImpl(MethodImplOptions.Synchronized)] 
			add{
				m_textBeginHandler = (TextBeginHandler) Delegate.Combine(m_textBeginHandler, value);GC.KeepAlive(this);}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{
				m_textBeginHandler = (TextBeginHandler) Delegate.Remove(m_textBeginHandler, value);GC.KeepAlive(this);}
		}
		[SpecialName]
		protected virtual int raise_OnTextBegin(BABTTSUNITINFO info) 
		{
			TextBeginHandler handler = m_textBeginHandler;
			if ( handler != null ) {
				int result = handler(info);
				GC.KeepAlive(this);
				return result;
			} else {
				GC.KeepAlive(this);
				return 0;
			}
		}


		override public event DictImportEmptyWordHandler OnDictImportEmptyWord
		{
			[MethodImpl(MethodImplOptions.Synchronized)] 
			add{
				m_dictImportEmptyWordHandler = (DictImportEmptyWordHandler) Delegate.Combine(m_dictImportEmptyWordHandler, value);GC.KeepAlive(this);}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{
				m_dictImportEmptyWordHandler = (DictImportEmptyWordHandler) Delegate.Remove(m_dictImportEmptyWordHandler, value);GC.KeepAlive(this);}
		}
		[SpecialName]
		protected virtual BabTtsDictProcActions raise_OnDictImportEmptyWord(IBabDictionary dic, uint line, string value) 
		{
			// Dictionary import events use the same copy-then-invoke pattern as the speech events.
			DictImportEmptyWordHandler handler = m_dictImportEmptyWordHandler;
			if ( handler != null ) {
				// The action chosen by the handler becomes the return value, so the last
				// subscriber decides when several are attached.
				BabTtsDictProcActions result = handler(dic, line, value);
				GC.KeepAlive(this);
				return result;
			} else {
				GC.KeepAlive(this);
				// With no handler attached, import events answer CONTINUEANDSKIP instead of the 0
				// that speech events return.
				return BabTtsDictProcActions.BABTTSDICTPROC_ACTION_CONTINUEANDSKIP;
			}
		}

		override public event DictImportEmptyNatureHandler OnDictImportEmptyNature
		{
			[MethodImpl(MethodImplOptions.Synchronized)] 
			add{
				m_dictImportEmptyNatureHandler = (DictImportEmptyNatureHandler) Delegate.Combine(m_dictImportEmptyNatureHandler, value);GC.KeepAlive(this);}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{
				m_dictImportEmptyNatureHandler = (DictImportEmptyNatureHandler) Delegate.Remove(m_dictImportEmptyNatureHandler, value);GC.KeepAlive(this);}
		}
		[SpecialName]
		protected virtual BabTtsDictProcActions raise_OnDictImportEmptyNature(IBabDictionary dic, uint line, string value) 
		{
			DictImportEmptyNatureHandler handler = m_dictImportEmptyNatureHandler;
			if ( handler != null ) {
				BabTtsDictProcActions result = handler(dic, line, value);
				GC.KeepAlive(this);
				return result;
			} else {
				GC.KeepAlive(this);
				return BabTtsDictProcActions.BABTTSDICTPROC_ACTION_CONTINUEANDSKIP;
			}
		}

		override public event DictImportEmptyTranscriptionHandler OnDictImportEmptyTranscription
		{
			[MethodImpl(MethodImplOptions.Synchronized)] 
			add{
				m_dictImportEmptyTranscriptionHandler = (DictImportEmptyTranscriptionHandler) Delegate.Combine(m_dictImportEmptyTranscriptionHandler, value);GC.KeepAlive(this);}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{
				m_dictImportEmptyTranscriptionHandler = (DictImportEmptyTranscriptionHandler) Delegate.Remove(m_dictImportEmptyTranscriptionHandler, value);GC.KeepAlive(this);}
		}
		[SpecialName]
		protected virtual BabTtsDictProcActions raise_OnDictImportEmptyTranscription(IBabDictionary dic, uint line, string value) 
		{
			DictImportEmptyTranscriptionHandler handler = m_dictImportEmptyTranscriptionHandler;
			if ( handler != null ) {
				BabTtsDictProcActions result = handler(dic, line, value);
				GC.KeepAlive(this);
				return result;
			} else {
				GC.KeepAlive(this);
				return BabTtsDictProcActions.BABTTSDICTPROC_ACTION_CONTINUEANDSKIP;
			}
		}

		override public event DictImportBadLineFormatHandler OnDictImportBadLineFormat
		{
			[MethodImpl(MethodImplOptions.Synchronized)] 
			add{
				m_dictImportBadLineFormatHandler = (DictImportBadLineFormatHandler) Delegate.Combine(m_dictImportBadLineFormatHandler, value);GC.KeepAlive(this);}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{
				m_dictImportBadLineFormatHandler = (DictImportBadLineFormatHandler) Delegate.Remove(m_dictImportBadLineFormatHandler, value);GC.KeepAlive(this);}
		}
		[SpecialName]
		protected virtual BabTtsDictProcActions raise_OnDictImportBadLineFormat(IBabDictionary dic, uint line, string value) 
		{
			DictImportBadLineFormatHandler handler = m_dictImportBadLineFormatHandler;
			if ( handler != null ) {
				BabTtsDictProcActions result = handler(dic, line, value);
				GC.KeepAlive(this);
				return result;
			} else {
				GC.KeepAlive(this);
				return BabTtsDictProcActions.BABTTSDICTPROC_ACTION_CONTINUEANDSKIP;
			}
		}

		override public event DictImportInvalidNatureHandler OnDictImportInvalidNature
		{
			[MethodImpl(MethodImplOptions.Synchronized)] 
			add{
				m_dictImportInvalidNatureHandler = (DictImportInvalidNatureHandler) Delegate.Combine(m_dictImportInvalidNatureHandler, value);GC.KeepAlive(this);}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{
				m_dictImportInvalidNatureHandler = (DictImportInvalidNatureHandler) Delegate.Remove(m_dictImportInvalidNatureHandler, value);GC.KeepAlive(this);}
		}
		/// <summary>
		/// Unlike the empty-field events, the reported value here is a uint rather than the text of
		/// the line.
		/// </summary>
		[SpecialName]
		protected virtual BabTtsDictProcActions raise_OnDictImportInvalidNature(IBabDictionary dic, uint line, uint value) 
		{
			DictImportInvalidNatureHandler handler = m_dictImportInvalidNatureHandler;
			if ( handler != null ) {
				BabTtsDictProcActions result = handler(dic, line, value);
				GC.KeepAlive(this);
				return result;
			} else {
				GC.KeepAlive(this);
				return BabTtsDictProcActions.BABTTSDICTPROC_ACTION_CONTINUEANDSKIP;
			}
		}

		override public event DictImportDuplicateWordHandler OnDictImportDuplicateWord
		{
			[MethodImpl(MethodImplOptions.Synchronized)] 
			add{
				m_dictImportDuplicateWordHandler = (DictImportDuplicateWordHandler) Delegate.Combine(m_dictImportDuplicateWordHandler, value);GC.KeepAlive(this);}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{
				m_dictImportDuplicateWordHandler = (DictImportDuplicateWordHandler) Delegate.Remove(m_dictImportDuplicateWordHandler, value);GC.KeepAlive(this);}
		}
		/// <summary>
		/// The duplicate and overwrite events also pass a uint value together with the line number.
		/// </summary>
		[SpecialName]
		protected virtual BabTtsDictProcActions raise_OnDictImportDuplicateWord(IBabDictionary dic, uint line, uint value) 
		{
			DictImportDuplicateWordHandler handler = m_dictImportDuplicateWordHandler;
			if ( handler != null ) {
				BabTtsDictProcActions result = handler(dic, line, value);
				GC.KeepAlive(this);
				return result;
			} else {
				GC.KeepAlive(this);
				return BabTtsDictProcActions.BABTTSDICTPROC_ACTION_CONTINUEANDSKIP;
			}
		}

		override public event DictImportOverWriteWordHandler OnDictImportOverWriteWord
		{
			[MethodImpl(MethodImplOptions.Synchronized)] 
			add{
				m_dictImportOverWriteWordHandler = (DictImportOverWriteWordHandler) Delegate.Combine(m_dictImportOverWriteWordHandler, value);GC.KeepAlive(this);}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{
				m_dictImportOverWriteWordHandler = (DictImportOverWriteWordHandler) Delegate.Remove(m_dictImportOverWriteWordHandler, value);GC.KeepAlive(this);}
		}
		[SpecialName]
		protected virtual BabTtsDictProcActions raise_OnDictImportOverWriteWord(IBabDictionary dic, uint line, uint value) 
		{
			DictImportOverWriteWordHandler handler = m_dictImportOverWriteWordHandler;
			if ( handler != null ) {
				BabTtsDictProcActions result = handler(dic, line, value);
				GC.KeepAlive(this);
				return result;
			} else {
				GC.KeepAlive(this);
				return BabTtsDictProcActions.BABTTSDICTPROC_ACTION_CONTINUEANDSKIP;
			}
		}

		override public event DictImportInvalidPhonemeHandler OnDictImportInvalidPhoneme
		{
			[MethodImpl(MethodImplOptions.Synchronized)] 
			add{
				m_dictImportInvalidPhonemeHandler = (DictImportInvalidPhonemeHandler) Delegate.Combine(m_dictImportInvalidPhonemeHandler, value);GC.KeepAlive(this);}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{
				m_dictImportInvalidPhonemeHandler = (DictImportInvalidPhonemeHandler) Delegate.Remove(m_dictImportInvalidPhonemeHandler, value);GC.KeepAlive(this);}
		}
		[SpecialName]
		protected virtual BabTtsDictProcActions raise_OnDictImportInvalidPhoneme(IBabDictionary dic, uint line, string value) 
		{
			DictImportInvalidPhonemeHandler handler = m_dictImportInvalidPhonemeHandler;
			if ( handler != null ) {
				BabTtsDictProcActions result = handler(dic, line, value);
				GC.KeepAlive(this);
				return result;
			} else {
				GC.KeepAlive(this);
				return BabTtsDictProcActions.BABTTSDICTPROC_ACTION_CONTINUEANDSKIP;
			}
		}

		override public event DictImportInvalidNatureNameHandler OnDictImportInvalidNatureName
		{
			[MethodImpl(MethodImplOptions.Synchronized)] 
			add{
				m_dictImportInvalidNatureNameHandler = (DictImportInvalidNatureNameHandler) Delegate.Combine(m_dictImportInvalidNatureNameHandler, value);GC.KeepAlive(this);}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{
				m_dictImportInvalidNatureNameHandler = (DictImportInvalidNatureNameHandler) Delegate.Remove(m_dictImportInvalidNatureNameHandler, value);GC.KeepAlive(this);}
		}
		[SpecialName]
		protected virtual BabTtsDictProcActions raise_OnDictImportInvalidNatureName(IBabDictionary dic, uint line, string value) 
		{
			DictImportInvalidNatureNameHandler handler = m_dictImportInvalidNatureNameHandler;
			if ( handler != null ) {
				BabTtsDictProcActions result = handler(dic, line, value);
				GC.KeepAlive(this);
				return result;
			} else {
				GC.KeepAlive(this);
				return BabTtsDictProcActions.BABTTSDICTPROC_ACTION_CONTINUEANDSKIP;
			}
		}

		override public event DictImportProgressHandler OnDictImportProgress
		{
			[MethodImpl(MethodImplOptions.Synchronized)] 
			add{
				m_dictImportProgressHandler = (DictImportProgressHandler) Delegate.Combine(m_dictImportProgressHandler, value);GC.KeepAlive(this);}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{
				m_dictImportProgressHandler = (DictImportProgressHandler) Delegate.Remove(m_dictImportProgressHandler, value);GC.KeepAlive(this);}
		}
		/// <summary>
		/// Passes done and total counts instead of a line number. For example, done 30 and total
		/// 120 reach the handler as those two numbers, and any ratio is for the handler to compute.
		/// </summary>
		[SpecialName]
		protected virtual BabTtsDictProcActions raise_OnDictImportProgress(IBabDictionary dic, uint done, uint total) 
		{
			DictImportProgressHandler handler = m_dictImportProgressHandler;
			if ( handler != null ) {
				BabTtsDictProcActions result = handler(dic, done, total);
				GC.KeepAlive(this);
				return result;
			} else {
				GC.KeepAlive(this);
				return BabTtsDictProcActions.BABTTSDICTPROC_ACTION_CONTINUEANDSKIP;
			}
		}

		override public event DictImportOverWriteWordInfoHandler OnDictImportOverWriteWordInfo
		{
			[MethodImpl(MethodImplOptions.Synchronized)] 
			add{
				m_dictImportOverWriteWordInfoHandler = (DictImportOverWriteWordInfoHandler) Delegate.Combine(m_dictImportOverWriteWordInfoHandler, value);GC.KeepAlive(this);}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{
				m_dictImportOverWriteWordInfoHandler = (DictImportOverWriteWordInfoHandler) Delegate.Remove(m_dictImportOverWriteWordInfoHandler, value);GC.KeepAlive(this);}
		}
		/// <summary>
		/// Reports the word and an OverwriteInfo instead of a line number.
		/// </summary>
		[SpecialName]
		protected virtual BabTtsDictProcActions raise_OnDictImportOverWriteWordInfo(IBabDictionary dic, string word, OverwriteInfo info) 
		{
			DictImportOverWriteWordInfoHandler handler = m_dictImportOverWriteWordInfoHandler;
			if ( handler != null ) {
				BabTtsDictProcActions result = handler(dic, word, info);
				GC.KeepAlive(this);
				return result;
			} else {
				GC.KeepAlive(this);
				return BabTtsDictProcActions.BABTTSDICTPROC_ACTION_CONTINUEANDSKIP;
			}
		}

		/// <summary>
		/// Code page 65001 is UTF-8, so this forwards the pointer to CPToString with that code
		/// page.
		/// </summary>
		private static unsafe string UTF8ToString (sbyte * utf8)
		{
			return CPToString (utf8, 65001);
		}

		/// <summary>
		/// Call the right Dispose function when
        /// it is called manually or by the Garbage Collector.
		/// </summary>
		/// <param name="disposing">True if called manually and not by the GC</param>
		[HandleProcessCorruptedStateExceptions]
		virtual protected void Dispose (bool disposing)
		{
			// Both branches end up in ReleaseInstance; true goes through Destroy, false is the finalizer
			// path.
			if(disposing)
			{
				// Reached from Dispose(), which calls GC.SuppressFinalize afterwards, so the
				// finalizer will not release a second time through the false branch.
				Destroy();
			}
			else
			{
				ReleaseInstance();
			}
		}

		/// <summary>
		/// For speech object disposing.
		/// </summary>
		public void Dispose()
		{
			// Dispose of the managed and unmanaged resources
			Dispose(true);
			
			// Tell the GC that the Finalize process no longer needs
			// to be run for this object.
			GC.SuppressFinalize(this);
			// Keeps this object reachable until SuppressFinalize has returned, so the finalizer
			// cannot start while disposal is still in progress.
			GC.KeepAlive(this);
		}
	}
}
