/*
 * Exposes a native text-to-speech engine wrapper's callbacks as .NET events and owns the wrapper's
 * lifetime and a few state properties. Each event pairs a synchronized add/remove accessor with a
 * protected raise_ method. The raise_ method reads the backing delegate once, invokes it, and
 * returns its result, or a fixed default when nobody is subscribed. Speech events return int and
 * default to 0. Dictionary-import events return a BabTtsDictProcActions value and default to
 * BABTTSDICTPROC_ACTION_CONTINUEANDSKIP. Disposal, explicit or by the finalizer, goes through
 * CloseTts, and GC.KeepAlive calls keep the instance from being finalized while a call is still
 * running.
 */
using System;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security;

#pragma warning disable 1591

namespace BriteNia.BabTTSNet
{
	/// <summary>
	/// BabTTS Object
	/// </summary>
	[System.ComponentModel.Description("BabTTS Object")]
	public partial class BabTTS : System.IDisposable
	{
		/// <summary>
		/// This is a static field without readonly, so any code in the assembly can reassign it.
		/// Every instance then sees the new value.
		/// </summary>
		internal static int BABTTS_USEDEFAULT = -1;

		/// <summary>
		/// Each dictionary-import handler gets the dictionary being processed, a uint line number
		/// and one detail. The detail is a string for the text-shaped problems and a uint for the
		/// numeric ones. The handler returns the action the import should take for that line.
		/// </summary>
		public delegate BabTtsDictProcActions DictImportBadLineFormatHandler(BabDictionary dic, uint line, string value);
		public delegate BabTtsDictProcActions DictImportDuplicateWordHandler(BabDictionary dic, uint line, uint value);
		public delegate BabTtsDictProcActions DictImportEmptyNatureHandler(BabDictionary dic, uint line, string value);
		public delegate BabTtsDictProcActions DictImportEmptyTranscriptionHandler(BabDictionary dic, uint line, string value);
		public delegate BabTtsDictProcActions DictImportEmptyWordHandler(BabDictionary dic, uint line, string value);
		public delegate BabTtsDictProcActions DictImportInvalidNatureHandler(BabDictionary dic, uint line, uint value);
		public delegate BabTtsDictProcActions DictImportInvalidNatureNameHandler(BabDictionary dic, uint line, string value);
		public delegate BabTtsDictProcActions DictImportInvalidPhonemeHandler(BabDictionary dic, uint line, string value);
		public delegate BabTtsDictProcActions DictImportOverWriteWordHandler(BabDictionary dic, uint line, uint value);
		/// <summary>
		/// Unlike the other import handlers, this one gets the word itself and an OverwriteInfo
		/// instead of a line number.
		/// </summary>
		public delegate BabTtsDictProcActions DictImportOverWriteWordInfoHandler(BabDictionary dic, string word, OverwriteInfo info);
		/// <summary>
		/// Gets counts of work done and total work, so done/total gives the fraction complete. For
		/// example, 250 of 1000 means a quarter done. It returns an action like the other import
		/// handlers.
		/// </summary>
		public delegate BabTtsDictProcActions DictImportProgressHandler(BabDictionary dic, uint done, uint total);

		/// <summary>
		/// Speech-event handlers return an int, which becomes the raise_ method's return value.
		/// Those with no parameters signal only that the event happened.
		/// </summary>
		public delegate int EndHandler();
		public delegate int PauseHandler();
		/// <summary>
		/// Phone events carry a BABTTSPHONEINFO, while sentence, word and text-begin events carry a
		/// BABTTSUNITINFO.
		/// </summary>
		public delegate int PhoneHandler(BABTTSPHONEINFO info);
		public delegate int ResumeHandler();
		public delegate int SentenceHandler(BABTTSUNITINFO info);
		public delegate int SpeakHandler();
		public delegate int TextBeginHandler(BABTTSUNITINFO info);
		public delegate int TextEndHandler();
		/// <summary>
		/// Receives the uint mark value that the raise_ method is given.
		/// </summary>
		public delegate int UserMrkHandler(uint mark);
		public delegate int WordHandler(BABTTSUNITINFO info);

		/// <summary>
		/// Every event in this class follows this shape: a private delegate field, explicit
		/// add/remove accessors, and a protected raise_ method that callers inside the class
		/// hierarchy use to fire it.
		/// </summary>
		public event SpeakHandler OnSpeak
		{
			// Synchronized on an instance accessor locks on this object, so concurrent subscribe
			// and unsubscribe calls are serialized. They cannot lose each other's updates to the
			// field.
			[System.Runtime.CompilerServices.MethodImpl(
			      System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				// Combine with a null field simply yields value, so the first subscriber needs no
				// special case. Adding the same handler twice makes it run twice.
				m_speakHandler = (SpeakHandler)System.Delegate.Combine(m_speakHandler, value);
				// Keeps this instance reachable until the accessor finishes, so the finalizer
				// cannot run CloseTts partway through.
				System.GC.KeepAlive(this);
			}
			[System.Runtime.CompilerServices.MethodImpl(
			      System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				// Remove drops the last matching entry. When the list becomes empty, the field
				// returns to null, and raise_OnSpeak falls back to its default.
				m_speakHandler = (SpeakHandler)System.Delegate.Remove(m_speakHandler, value);
				System.GC.KeepAlive(this);
			}
		}

		/// <summary>
		/// Fires OnSpeak. It returns the subscriber's int, or 0 when there are no subscribers.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		protected int raise_OnSpeak()
		{
			SpeakHandler handler;
			// The field is copied to a local once. An unsubscribe on another thread can then only
			// affect the next raise, never turn the checked handler null before Invoke.
			handler = m_speakHandler;
			if (null != handler)
			{
				// For a multicast list, Invoke calls every handler in subscription order and
				// returns only the last one's result. For example, handlers returning 1 then 2
				// yield 2. An exception from a handler propagates to the caller and skips the
				// later handlers.
				var result = handler.Invoke();
				System.GC.KeepAlive(this);
				return result;
			}
			System.GC.KeepAlive(this);
			// With no subscribers, the caller receives 0.
			return 0;
		}

		/// <summary>
		/// Null whenever OnSpeak has no subscribers. Written only under the accessor lock.
		/// </summary>
		private SpeakHandler m_speakHandler;

		/// <summary>
		/// Same locking, combining and keep-alive rules as OnSpeak, applied to the end
		/// notification.
		/// </summary>
		public event EndHandler OnEnd
		{
			[System.Runtime.CompilerServices.MethodImpl(
			      System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				m_endHandler = (EndHandler)System.Delegate.Combine(m_endHandler, value);
				System.GC.KeepAlive(this);
			}
			[System.Runtime.CompilerServices.MethodImpl(
			      System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				m_endHandler = (EndHandler)System.Delegate.Remove(m_endHandler, value);
				System.GC.KeepAlive(this);
			}
		}

		/// <summary>
		/// Fires OnEnd. It returns the last subscriber's int, or 0 when none are attached.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		protected int raise_OnEnd()
		{
			EndHandler handler;
			handler = m_endHandler;
			if (null != handler)
			{
				var result = handler.Invoke();
				System.GC.KeepAlive(this);
				return result;
			}
			System.GC.KeepAlive(this);
			return 0;
		}

		private EndHandler m_endHandler;

		/// <summary>
		/// Pause notification, with the same subscription rules as OnSpeak.
		/// </summary>
		public event PauseHandler OnPause
		{
			[System.Runtime.CompilerServices.MethodImpl(
			      System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				m_pauseHandler = (PauseHandler)System.Delegate.Combine(m_pauseHandler, value);
				System.GC.KeepAlive(this);
			}
			[System.Runtime.CompilerServices.MethodImpl(
			      System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				m_pauseHandler = (PauseHandler)System.Delegate.Remove(m_pauseHandler, value);
				System.GC.KeepAlive(this);
			}
		}

		/// <summary>
		/// Fires OnPause. It returns the last subscriber's result or 0.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		protected int raise_OnPause()
		{
			PauseHandler handler;
			handler = m_pauseHandler;
			if (null != handler)
			{
				var result = handler.Invoke();
				System.GC.KeepAlive(this);
				return result;
			}
			System.GC.KeepAlive(this);
			return 0;
		}

		private PauseHandler m_pauseHandler;

		/// <summary>
		/// Resume notification. Add and remove lock on this instance like the other events.
		/// </summary>
		public event ResumeHandler OnResume
		{
			[System.Runtime.CompilerServices.MethodImpl(
			      System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				m_resumeHandler = (ResumeHandler)System.Delegate.Combine(m_resumeHandler, value);
				System.GC.KeepAlive(this);
			}
			[System.Runtime.CompilerServices.MethodImpl(
			      System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				m_resumeHandler = (ResumeHandler)System.Delegate.Remove(m_resumeHandler, value);
				System.GC.KeepAlive(this);
			}
		}

		/// <summary>
		/// Fires OnResume. It returns the last subscriber's result or 0.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		protected int raise_OnResume()
		{
			ResumeHandler handler;
			handler = m_resumeHandler;
			if (null != handler)
			{
				var result = handler.Invoke();
				System.GC.KeepAlive(this);
				return result;
			}
			System.GC.KeepAlive(this);
			return 0;
		}

		private ResumeHandler m_resumeHandler;

		/// <summary>
		/// Text-end notification without arguments, with the same accessor pattern.
		/// </summary>
		public event TextEndHandler OnTextEnd
		{
			[System.Runtime.CompilerServices.MethodImpl(
			      System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				m_textEndHandler = (TextEndHandler)System.Delegate.Combine(m_textEndHandler, value);
				System.GC.KeepAlive(this);
			}
			[System.Runtime.CompilerServices.MethodImpl(
			      System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				m_textEndHandler = (TextEndHandler)System.Delegate.Remove(m_textEndHandler, value);
				System.GC.KeepAlive(this);
			}
		}

		/// <summary>
		/// Fires OnTextEnd. It returns the last subscriber's result or 0.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		protected int raise_OnTextEnd()
		{
			TextEndHandler handler;
			handler = m_textEndHandler;
			if (null != handler)
			{
				var result = handler.Invoke();
				System.GC.KeepAlive(this);
				return result;
			}
			System.GC.KeepAlive(this);
			return 0;
		}

		private TextEndHandler m_textEndHandler;

		/// <summary>
		/// Phone-level notification carrying a BABTTSPHONEINFO.
		/// </summary>
		public event PhoneHandler OnPhone
		{
			[System.Runtime.CompilerServices.MethodImpl(
			      System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				m_phoneHandler = (PhoneHandler)System.Delegate.Combine(m_phoneHandler, value);
				System.GC.KeepAlive(this);
			}
			[System.Runtime.CompilerServices.MethodImpl(
			      System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				m_phoneHandler = (PhoneHandler)System.Delegate.Remove(m_phoneHandler, value);
				System.GC.KeepAlive(this);
			}
		}

		/// <summary>
		/// Passes info unchanged to every subscriber. It returns the last subscriber's int or 0.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		protected int raise_OnPhone(BABTTSPHONEINFO info)
		{
			PhoneHandler handler;
			handler = m_phoneHandler;
			if (null != handler)
			{
				var result = handler.Invoke(info);
				System.GC.KeepAlive(this);
				return result;
			}
			System.GC.KeepAlive(this);
			return 0;
		}

		private PhoneHandler m_phoneHandler;

		/// <summary>
		/// User-mark notification carrying a uint mark.
		/// </summary>
		public event UserMrkHandler OnUserMrk
		{
			[System.Runtime.CompilerServices.MethodImpl(
			      System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				m_userMrkHandler = (UserMrkHandler)System.Delegate.Combine(m_userMrkHandler, value);
				System.GC.KeepAlive(this);
			}
			[System.Runtime.CompilerServices.MethodImpl(
			      System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				m_userMrkHandler = (UserMrkHandler)System.Delegate.Remove(m_userMrkHandler, value);
				System.GC.KeepAlive(this);
			}
		}

		/// <summary>
		/// Hands the same mark value to each subscriber in turn. With nobody attached it returns 0.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		protected int raise_OnUserMrk(uint mark)
		{
			UserMrkHandler handler;
			handler = m_userMrkHandler;
			if (null != handler)
			{
				var result = handler.Invoke(mark);
				System.GC.KeepAlive(this);
				return result;
			}
			System.GC.KeepAlive(this);
			return 0;
		}

		private UserMrkHandler m_userMrkHandler;

		/// <summary>
		/// Word-level notification carrying a BABTTSUNITINFO.
		/// </summary>
		public event WordHandler OnWord
		{
			[System.Runtime.CompilerServices.MethodImpl(
			      System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				m_wordHandler = (WordHandler)System.Delegate.Combine(m_wordHandler, value);
				System.GC.KeepAlive(this);
			}
			[System.Runtime.CompilerServices.MethodImpl(
			      System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				m_wordHandler = (WordHandler)System.Delegate.Remove(m_wordHandler, value);
				System.GC.KeepAlive(this);
			}
		}

		/// <summary>
		/// Fires OnWord with the given info. It returns the last subscriber's int or 0.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		protected int raise_OnWord(BABTTSUNITINFO info)
		{
			WordHandler handler;
			handler = m_wordHandler;
			if (null != handler)
			{
				var result = handler.Invoke(info);
				System.GC.KeepAlive(this);
				return result;
			}
			System.GC.KeepAlive(this);
			return 0;
		}

		private WordHandler m_wordHandler;

		/// <summary>
		/// Sentence-level notification. It uses the same BABTTSUNITINFO type as OnWord and
		/// OnTextBegin.
		/// </summary>
		public event SentenceHandler OnSentence
		{
			[System.Runtime.CompilerServices.MethodImpl(
			      System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				m_sentenceHandler = (SentenceHandler)System.Delegate.Combine(m_sentenceHandler, value);
				System.GC.KeepAlive(this);
			}
			[System.Runtime.CompilerServices.MethodImpl(
			      System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				m_sentenceHandler = (SentenceHandler)System.Delegate.Remove(m_sentenceHandler, value);
				System.GC.KeepAlive(this);
			}
		}

		/// <summary>
		/// Fires OnSentence. It returns the last subscriber's int or 0.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		protected int raise_OnSentence(BABTTSUNITINFO info)
		{
			SentenceHandler handler;
			handler = m_sentenceHandler;
			if (null != handler)
			{
				var result = handler.Invoke(info);
				System.GC.KeepAlive(this);
				return result;
			}
			System.GC.KeepAlive(this);
			return 0;
		}

		private SentenceHandler m_sentenceHandler;

		/// <summary>
		/// Text-begin notification carrying a BABTTSUNITINFO.
		/// </summary>
		public event TextBeginHandler OnTextBegin
		{
			[System.Runtime.CompilerServices.MethodImpl(
			      System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				m_textBeginHandler = (TextBeginHandler)System.Delegate.Combine(m_textBeginHandler, value);
				System.GC.KeepAlive(this);
			}
			[System.Runtime.CompilerServices.MethodImpl(
			      System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				m_textBeginHandler = (TextBeginHandler)System.Delegate.Remove(m_textBeginHandler, value);
				System.GC.KeepAlive(this);
			}
		}

		/// <summary>
		/// Fires OnTextBegin. It returns the last subscriber's int or 0.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		protected int raise_OnTextBegin(BABTTSUNITINFO info)
		{
			TextBeginHandler handler;
			handler = m_textBeginHandler;
			if (null != handler)
			{
				var result = handler.Invoke(info);
				System.GC.KeepAlive(this);
				return result;
			}
			System.GC.KeepAlive(this);
			return 0;
		}

		private TextBeginHandler m_textBeginHandler;

		/// <summary>
		/// From here on, the events concern dictionary import. Their handlers choose an action
		/// instead of returning an int, but subscription works exactly as for the speech events.
		/// </summary>
		public event DictImportEmptyWordHandler OnDictImportEmptyWord
		{
			[System.Runtime.CompilerServices.MethodImpl(
			      System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				m_dictImportEmptyWordHandler = (DictImportEmptyWordHandler)System.Delegate.Combine(m_dictImportEmptyWordHandler, value);
				System.GC.KeepAlive(this);
			}
			[System.Runtime.CompilerServices.MethodImpl(
			      System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				m_dictImportEmptyWordHandler = (DictImportEmptyWordHandler)System.Delegate.Remove(m_dictImportEmptyWordHandler, value);
				System.GC.KeepAlive(this);
			}
		}

		/// <summary>
		/// Reports an empty word on the given line, with the line's text as value. The subscriber's
		/// action is returned to the caller.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		protected BabTtsDictProcActions raise_OnDictImportEmptyWord(BabDictionary dic, uint line, string value)
		{
			DictImportEmptyWordHandler handler;
			handler = m_dictImportEmptyWordHandler;
			if (null != handler)
			{
				var result = handler.Invoke(dic, line, value);
				System.GC.KeepAlive(this);
				return result;
			}
			System.GC.KeepAlive(this);
			// Without a subscriber, the import is told to continue and skip, the same default used
			// by every dictionary-import event here.
			return BabTtsDictProcActions.BABTTSDICTPROC_ACTION_CONTINUEANDSKIP;
		}

		private DictImportEmptyWordHandler m_dictImportEmptyWordHandler;

		/// <summary>
		/// Raised for a line whose nature is empty.
		/// </summary>
		public event DictImportEmptyNatureHandler OnDictImportEmptyNature
		{
			[System.Runtime.CompilerServices.MethodImpl(
			      System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				m_dictImportEmptyNatureHandler = (DictImportEmptyNatureHandler)System.Delegate.Combine(m_dictImportEmptyNatureHandler, value);
				System.GC.KeepAlive(this);
			}
			[System.Runtime.CompilerServices.MethodImpl(
			      System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				m_dictImportEmptyNatureHandler = (DictImportEmptyNatureHandler)System.Delegate.Remove(m_dictImportEmptyNatureHandler, value);
				System.GC.KeepAlive(this);
			}
		}

		/// <summary>
		/// Fires OnDictImportEmptyNature. It returns the last subscriber's action or
		/// continue-and-skip.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		protected BabTtsDictProcActions raise_OnDictImportEmptyNature(BabDictionary dic, uint line, string value)
		{
			DictImportEmptyNatureHandler handler;
			handler = m_dictImportEmptyNatureHandler;
			if (null != handler)
			{
				var result = handler.Invoke(dic, line, value);
				System.GC.KeepAlive(this);
				return result;
			}
			System.GC.KeepAlive(this);
			return BabTtsDictProcActions.BABTTSDICTPROC_ACTION_CONTINUEANDSKIP;
		}

		private DictImportEmptyNatureHandler m_dictImportEmptyNatureHandler;

		/// <summary>
		/// Raised for a line whose transcription is empty.
		/// </summary>
		public event DictImportEmptyTranscriptionHandler OnDictImportEmptyTranscription
		{
			[System.Runtime.CompilerServices.MethodImpl(
			      System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				m_dictImportEmptyTranscriptionHandler = (DictImportEmptyTranscriptionHandler)System.Delegate.Combine(m_dictImportEmptyTranscriptionHandler, value);
				System.GC.KeepAlive(this);
			}
			[System.Runtime.CompilerServices.MethodImpl(
			      System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				m_dictImportEmptyTranscriptionHandler = (DictImportEmptyTranscriptionHandler)System.Delegate.Remove(m_dictImportEmptyTranscriptionHandler, value);
				System.GC.KeepAlive(this);
			}
		}

		/// <summary>
		/// Fires OnDictImportEmptyTranscription. It returns the last subscriber's action or
		/// continue-and-skip.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		protected BabTtsDictProcActions raise_OnDictImportEmptyTranscription(BabDictionary dic, uint line, string value)
		{
			DictImportEmptyTranscriptionHandler handler;
			handler = m_dictImportEmptyTranscriptionHandler;
			if (null != handler)
			{
				var result = handler.Invoke(dic, line, value);
				System.GC.KeepAlive(this);
				return result;
			}
			System.GC.KeepAlive(this);
			return BabTtsDictProcActions.BABTTSDICTPROC_ACTION_CONTINUEANDSKIP;
		}

		private DictImportEmptyTranscriptionHandler m_dictImportEmptyTranscriptionHandler;

		/// <summary>
		/// Raised for a line whose format is not accepted. The value carries the text.
		/// </summary>
		public event DictImportBadLineFormatHandler OnDictImportBadLineFormat
		{
			[System.Runtime.CompilerServices.MethodImpl(
			      System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				m_dictImportBadLineFormatHandler = (DictImportBadLineFormatHandler)System.Delegate.Combine(m_dictImportBadLineFormatHandler, value);
				System.GC.KeepAlive(this);
			}
			[System.Runtime.CompilerServices.MethodImpl(
			      System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				m_dictImportBadLineFormatHandler = (DictImportBadLineFormatHandler)System.Delegate.Remove(m_dictImportBadLineFormatHandler, value);
				System.GC.KeepAlive(this);
			}
		}

		/// <summary>
		/// Fires OnDictImportBadLineFormat. With several subscribers, only the last one's action is
		/// returned.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		protected BabTtsDictProcActions raise_OnDictImportBadLineFormat(BabDictionary dic, uint line, string value)
		{
			DictImportBadLineFormatHandler handler;
			handler = m_dictImportBadLineFormatHandler;
			if (null != handler)
			{
				var result = handler.Invoke(dic, line, value);
				System.GC.KeepAlive(this);
				return result;
			}
			System.GC.KeepAlive(this);
			return BabTtsDictProcActions.BABTTSDICTPROC_ACTION_CONTINUEANDSKIP;
		}

		private DictImportBadLineFormatHandler m_dictImportBadLineFormatHandler;

		/// <summary>
		/// Raised for an invalid nature given as a number, so value is a uint rather than a string.
		/// </summary>
		public event DictImportInvalidNatureHandler OnDictImportInvalidNature
		{
			[System.Runtime.CompilerServices.MethodImpl(
			      System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				m_dictImportInvalidNatureHandler = (DictImportInvalidNatureHandler)System.Delegate.Combine(m_dictImportInvalidNatureHandler, value);
				System.GC.KeepAlive(this);
			}
			[System.Runtime.CompilerServices.MethodImpl(
			      System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				m_dictImportInvalidNatureHandler = (DictImportInvalidNatureHandler)System.Delegate.Remove(m_dictImportInvalidNatureHandler, value);
				System.GC.KeepAlive(this);
			}
		}

		/// <summary>
		/// Fires OnDictImportInvalidNature. It returns the last subscriber's action or
		/// continue-and-skip.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		protected BabTtsDictProcActions raise_OnDictImportInvalidNature(BabDictionary dic, uint line, uint value)
		{
			DictImportInvalidNatureHandler handler;
			handler = m_dictImportInvalidNatureHandler;
			if (null != handler)
			{
				var result = handler.Invoke(dic, line, value);
				System.GC.KeepAlive(this);
				return result;
			}
			System.GC.KeepAlive(this);
			return BabTtsDictProcActions.BABTTSDICTPROC_ACTION_CONTINUEANDSKIP;
		}

		private DictImportInvalidNatureHandler m_dictImportInvalidNatureHandler;

		/// <summary>
		/// Raised for a duplicate word. Value is a uint, not the word text.
		/// </summary>
		public event DictImportDuplicateWordHandler OnDictImportDuplicateWord
		{
			[System.Runtime.CompilerServices.MethodImpl(
			      System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				m_dictImportDuplicateWordHandler = (DictImportDuplicateWordHandler)System.Delegate.Combine(m_dictImportDuplicateWordHandler, value);
				System.GC.KeepAlive(this);
			}
			[System.Runtime.CompilerServices.MethodImpl(
			      System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				m_dictImportDuplicateWordHandler = (DictImportDuplicateWordHandler)System.Delegate.Remove(m_dictImportDuplicateWordHandler, value);
				System.GC.KeepAlive(this);
			}
		}

		/// <summary>
		/// Fires OnDictImportDuplicateWord. It returns the last subscriber's action or
		/// continue-and-skip.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		protected BabTtsDictProcActions raise_OnDictImportDuplicateWord(BabDictionary dic, uint line, uint value)
		{
			DictImportDuplicateWordHandler handler;
			handler = m_dictImportDuplicateWordHandler;
			if (null != handler)
			{
				var result = handler.Invoke(dic, line, value);
				System.GC.KeepAlive(this);
				return result;
			}
			System.GC.KeepAlive(this);
			return BabTtsDictProcActions.BABTTSDICTPROC_ACTION_CONTINUEANDSKIP;
		}

		private DictImportDuplicateWordHandler m_dictImportDuplicateWordHandler;

		/// <summary>
		/// Raised when a word would be overwritten, identified by a line and a uint value. Compare
		/// OnDictImportOverWriteWordInfo, which carries the word text.
		/// </summary>
		public event DictImportOverWriteWordHandler OnDictImportOverWriteWord
		{
			[System.Runtime.CompilerServices.MethodImpl(
			      System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				m_dictImportOverWriteWordHandler = (DictImportOverWriteWordHandler)System.Delegate.Combine(m_dictImportOverWriteWordHandler, value);
				System.GC.KeepAlive(this);
			}
			[System.Runtime.CompilerServices.MethodImpl(
			      System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				m_dictImportOverWriteWordHandler = (DictImportOverWriteWordHandler)System.Delegate.Remove(m_dictImportOverWriteWordHandler, value);
				System.GC.KeepAlive(this);
			}
		}

		/// <summary>
		/// Fires OnDictImportOverWriteWord. It returns the last subscriber's action or
		/// continue-and-skip.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		protected BabTtsDictProcActions raise_OnDictImportOverWriteWord(BabDictionary dic, uint line, uint value)
		{
			DictImportOverWriteWordHandler handler;
			handler = m_dictImportOverWriteWordHandler;
			if (null != handler)
			{
				var result = handler.Invoke(dic, line, value);
				System.GC.KeepAlive(this);
				return result;
			}
			System.GC.KeepAlive(this);
			return BabTtsDictProcActions.BABTTSDICTPROC_ACTION_CONTINUEANDSKIP;
		}

		private DictImportOverWriteWordHandler m_dictImportOverWriteWordHandler;

		/// <summary>
		/// Raised for an invalid phoneme. The string value carries the offending text.
		/// </summary>
		public event DictImportInvalidPhonemeHandler OnDictImportInvalidPhoneme
		{
			[System.Runtime.CompilerServices.MethodImpl(
			      System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				m_dictImportInvalidPhonemeHandler = (DictImportInvalidPhonemeHandler)System.Delegate.Combine(m_dictImportInvalidPhonemeHandler, value);
				System.GC.KeepAlive(this);
			}
			[System.Runtime.CompilerServices.MethodImpl(
			      System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				m_dictImportInvalidPhonemeHandler = (DictImportInvalidPhonemeHandler)System.Delegate.Remove(m_dictImportInvalidPhonemeHandler, value);
				System.GC.KeepAlive(this);
			}
		}

		/// <summary>
		/// Fires OnDictImportInvalidPhoneme. It returns the last subscriber's action or
		/// continue-and-skip.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		protected BabTtsDictProcActions raise_OnDictImportInvalidPhoneme(BabDictionary dic, uint line, string value)
		{
			DictImportInvalidPhonemeHandler handler;
			handler = m_dictImportInvalidPhonemeHandler;
			if (null != handler)
			{
				var result = handler.Invoke(dic, line, value);
				System.GC.KeepAlive(this);
				return result;
			}
			System.GC.KeepAlive(this);
			return BabTtsDictProcActions.BABTTSDICTPROC_ACTION_CONTINUEANDSKIP;
		}

		private DictImportInvalidPhonemeHandler m_dictImportInvalidPhonemeHandler;

		/// <summary>
		/// Raised for an invalid nature given by name, the string counterpart of
		/// OnDictImportInvalidNature.
		/// </summary>
		public event DictImportInvalidNatureNameHandler OnDictImportInvalidNatureName
		{
			[System.Runtime.CompilerServices.MethodImpl(
			      System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				m_dictImportInvalidNatureNameHandler = (DictImportInvalidNatureNameHandler)System.Delegate.Combine(m_dictImportInvalidNatureNameHandler, value);
				System.GC.KeepAlive(this);
			}
			[System.Runtime.CompilerServices.MethodImpl(
			      System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				m_dictImportInvalidNatureNameHandler = (DictImportInvalidNatureNameHandler)System.Delegate.Remove(m_dictImportInvalidNatureNameHandler, value);
				System.GC.KeepAlive(this);
			}
		}

		/// <summary>
		/// Fires OnDictImportInvalidNatureName. It returns the last subscriber's action or
		/// continue-and-skip.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		protected BabTtsDictProcActions raise_OnDictImportInvalidNatureName(BabDictionary dic, uint line, string value)
		{
			DictImportInvalidNatureNameHandler handler;
			handler = m_dictImportInvalidNatureNameHandler;
			if (null != handler)
			{
				var result = handler.Invoke(dic, line, value);
				System.GC.KeepAlive(this);
				return result;
			}
			System.GC.KeepAlive(this);
			return BabTtsDictProcActions.BABTTSDICTPROC_ACTION_CONTINUEANDSKIP;
		}

		private DictImportInvalidNatureNameHandler m_dictImportInvalidNatureNameHandler;

		/// <summary>
		/// Progress report during import. Its handler also returns an action, so a subscriber can
		/// influence the import from a progress callback.
		/// </summary>
		public event DictImportProgressHandler OnDictImportProgress
		{
			[System.Runtime.CompilerServices.MethodImpl(
			      System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				m_dictImportProgressHandler = (DictImportProgressHandler)System.Delegate.Combine(m_dictImportProgressHandler, value);
				System.GC.KeepAlive(this);
			}
			[System.Runtime.CompilerServices.MethodImpl(
			      System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				m_dictImportProgressHandler = (DictImportProgressHandler)System.Delegate.Remove(m_dictImportProgressHandler, value);
				System.GC.KeepAlive(this);
			}
		}

		/// <summary>
		/// Fires OnDictImportProgress with done and total passed through unchanged. It returns
		/// continue-and-skip when nobody listens.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		protected BabTtsDictProcActions raise_OnDictImportProgress(BabDictionary dic, uint done, uint total)
		{
			DictImportProgressHandler handler;
			handler = m_dictImportProgressHandler;
			if (null != handler)
			{
				var result = handler.Invoke(dic, done, total);
				System.GC.KeepAlive(this);
				return result;
			}
			System.GC.KeepAlive(this);
			return BabTtsDictProcActions.BABTTSDICTPROC_ACTION_CONTINUEANDSKIP;
		}

		private DictImportProgressHandler m_dictImportProgressHandler;

		/// <summary>
		/// Overwrite notification identified by the word text and an OverwriteInfo rather than a
		/// line number.
		/// </summary>
		public event DictImportOverWriteWordInfoHandler OnDictImportOverWriteWordInfo
		{
			[System.Runtime.CompilerServices.MethodImpl(
			      System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				m_dictImportOverWriteWordInfoHandler = (DictImportOverWriteWordInfoHandler)System.Delegate.Combine(m_dictImportOverWriteWordInfoHandler, value);
				System.GC.KeepAlive(this);
			}
			[System.Runtime.CompilerServices.MethodImpl(
			      System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				m_dictImportOverWriteWordInfoHandler = (DictImportOverWriteWordInfoHandler)System.Delegate.Remove(m_dictImportOverWriteWordInfoHandler, value);
				System.GC.KeepAlive(this);
			}
		}

		/// <summary>
		/// Fires OnDictImportOverWriteWordInfo. It returns the last subscriber's action or
		/// continue-and-skip.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		protected BabTtsDictProcActions raise_OnDictImportOverWriteWordInfo(BabDictionary dic, string word, OverwriteInfo info)
		{
			DictImportOverWriteWordInfoHandler handler;
			handler = m_dictImportOverWriteWordInfoHandler;
			if (null != handler)
			{
				var result = handler.Invoke(dic, word, info);
				System.GC.KeepAlive(this);
				return result;
			}
			System.GC.KeepAlive(this);
			return BabTtsDictProcActions.BABTTSDICTPROC_ACTION_CONTINUEANDSKIP;
		}

		private DictImportOverWriteWordInfoHandler m_dictImportOverWriteWordInfoHandler;

		/// <summary>
		/// Both branches call CloseTts, so native shutdown runs the same way whether the caller
		/// disposes explicitly (disposing true) or the finalizer runs (disposing false). Subclasses
		/// overriding this should still reach CloseTts.
		/// </summary>
		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				CloseTts();
			}
			else
			{
				CloseTts();
			}
		}

		/// <summary>
		/// The finalizer is the fallback for instances never disposed. It runs on the finalizer
		/// thread and takes the disposing=false path.
		/// </summary>
		~BabTTS()
		{
			Dispose(false);
		}

		/// <summary>
		/// Closes the engine now and skips the finalizer that would otherwise repeat the work.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			// Must come after Dispose(true), so that if CloseTts throws, the finalizer stays
			// registered as a fallback.
			System.GC.SuppressFinalize(this);
			System.GC.KeepAlive(this);
		}

		/// <summary>
		/// Holds the result of the most recent call that records a status, such as the DictDefList
		/// accessors. Read through LastError.
		/// </summary>
		private BabTtsError m_lasterror;
		/// <summary>
		/// Native wrapper pointer held by this instance.
		/// </summary>
		private unsafe TTSWrap* m_tts;
		/// <summary>
		/// A single lock object shared by every instance, because it is static.
		/// </summary>
		private static object g_initializer = new object();

		/// <summary>
		/// Delegates to CloseTts, the same shutdown path used by both Dispose branches.
		/// </summary>
		private void Cleanup()
		{
			CloseTts();
		}

		/// <summary>
		/// Static, so VoiceList returns this same array reference from every instance.
		/// </summary>
		private static string[] m_voices;
		/// <summary>
		/// Delegate fields owned by the instance. They stay reachable for as long as the BabTTS
		/// object does.
		/// </summary>
		private delCallback m_cb_del;
		private delImportCallback m_cb_del_import;
		/// <summary>
		/// Backing flag for UseDictExFunctions.
		/// </summary>
		private bool m_bUseDictEx;

		/// <summary>
		/// Reads the instance info and returns its dwCodePage field as an int. The initial new
		/// BABTTSINFO is replaced by the out parameter, and the call's return value is not checked.
		/// </summary>
		internal int GetCodePage()
		{
			BABTTSINFO info = new BABTTSINFO();
			GetInstanceInfo(out info);
			return (int)info.dwCodePage;
		}

		/// <summary>
		/// Converts a NUL-terminated byte string using code page 65001, the Windows identifier for
		/// UTF-8. The pointer must stay valid for the length of the call.
		/// </summary>
		internal static unsafe string UTF8ToString(sbyte* utf8)
		{
			return CPToString(utf8, 65001U);
		}

		/// <summary>
		/// Each read builds a new BabDictionaries bound to this instance, so two reads give two
		/// distinct wrapper objects.
		/// </summary>
		public BabDictionaries Dictionaries
		{
			get
			{
				return new BabDictionaries(this);
			}
		}

		/// <summary>
		/// Like Dictionaries, each read creates a fresh BabPhonemes tied to this instance.
		/// </summary>
		public BabPhonemes Phonemes
		{
			get
			{
				return new BabPhonemes(this);
			}
		}

		/// <summary>
		/// Only reflects calls that assign m_lasterror, so reading InstanceInfo, for example,
		/// leaves it unchanged.
		/// </summary>
		public BabTtsError LastError
		{
			get
			{
				return m_lasterror;
			}
		}

		/// <summary>
		/// Returns the shared static array itself, not a copy, so changing an element is visible
		/// through every BabTTS instance.
		/// </summary>
		public string[] VoiceList
		{
			get
			{
				return m_voices;
			}
		}

		/// <summary>
		/// Both accessors store the call's status in m_lasterror, so check LastError after reading
		/// or writing this property.
		/// </summary>
		public string DictDefList
		{
			get
			{
				string list = null;
				// list starts as null and is returned as is, so a failed call whose status lands
				// in LastError can leave the result null.
				m_lasterror = DictGetDefList(ref list);
				return list;
			}
			set
			{
				// Stores only the status. There is no return value to signal failure except
				// through LastError.
				m_lasterror = DictSetDefList(value);
			}
		}

		/// <summary>
		/// Returns a struct filled by GetInstanceInfo. The call's status is neither checked nor
		/// saved to LastError.
		/// </summary>
		public BABTTSINFO InstanceInfo
		{
			get
			{
				BABTTSINFO info = new BABTTSINFO();
				GetInstanceInfo(out info);
				return info;
			}
		}

		/// <summary>
		/// Plain flag with no side effect when set. The U1 marshalling attributes describe the bool
		/// as a single byte when marshalled.
		/// </summary>
		public bool UseDictExFunctions
		{
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			get
			{
				return m_bUseDictEx;
			}
			[param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			set
			{
				m_bUseDictEx = value;
			}
		}
	}
}
