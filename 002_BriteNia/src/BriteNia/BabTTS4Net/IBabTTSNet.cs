// BabTTS4Net uses the BabTTSNet types (enums, info types, the speech delegates) instead of copies.
global using BriteNia.BabTTSNet;
global using msclr.interop;
global using SpeakHandler = BriteNia.BabTTSNet.BabTTS.SpeakHandler;
global using EndHandler = BriteNia.BabTTSNet.BabTTS.EndHandler;
global using PauseHandler = BriteNia.BabTTSNet.BabTTS.PauseHandler;
global using ResumeHandler = BriteNia.BabTTSNet.BabTTS.ResumeHandler;
global using TextEndHandler = BriteNia.BabTTSNet.BabTTS.TextEndHandler;
global using PhoneHandler = BriteNia.BabTTSNet.BabTTS.PhoneHandler;
global using WordHandler = BriteNia.BabTTSNet.BabTTS.WordHandler;
global using SentenceHandler = BriteNia.BabTTSNet.BabTTS.SentenceHandler;
global using TextBeginHandler = BriteNia.BabTTSNet.BabTTS.TextBeginHandler;
using System;
using System.Collections;

namespace BriteNia.BabTTS4Net
{
	/// <summary>
	/// One engine instance. Load the engine first (IHelpers.Load), then IBabTTSNet.Create.
	/// </summary>
	public abstract class IBabTTSNet : IEnumerable, IDisposable
	{
		public delegate int UserMrkHandler(ulong mark);
		public delegate BabTtsDictProcActions DictImportEmptyWordHandler(IBabDictionary dic, uint line, string value);
		public delegate BabTtsDictProcActions DictImportEmptyNatureHandler(IBabDictionary dic, uint line, string value);
		public delegate BabTtsDictProcActions DictImportEmptyTranscriptionHandler(IBabDictionary dic, uint line, string value);
		public delegate BabTtsDictProcActions DictImportBadLineFormatHandler(IBabDictionary dic, uint line, string value);
		public delegate BabTtsDictProcActions DictImportInvalidNatureHandler(IBabDictionary dic, uint line, uint value);
		public delegate BabTtsDictProcActions DictImportDuplicateWordHandler(IBabDictionary dic, uint line, uint value);
		public delegate BabTtsDictProcActions DictImportOverWriteWordHandler(IBabDictionary dic, uint line, uint value);
		public delegate BabTtsDictProcActions DictImportInvalidPhonemeHandler(IBabDictionary dic, uint line, string value);
		public delegate BabTtsDictProcActions DictImportInvalidNatureNameHandler(IBabDictionary dic, uint line, string value);
		public delegate BabTtsDictProcActions DictImportProgressHandler(IBabDictionary dic, uint done, uint total);
		public delegate BabTtsDictProcActions DictImportOverWriteWordInfoHandler(IBabDictionary dic, string word, OverwriteInfo info);

		/// <summary>Creates an instance speaking with the voice named (null: the first of VoiceList).</summary>
		public static IBabTTSNet Create(string voice = null)
		{
			return new CBabTTSNet(voice);
		}

		void IDisposable.Dispose()
		{
			DisposeInstance();
		}

		internal abstract void DisposeInstance();

		public abstract int GetCodePage();
		public abstract BabTtsError LastError { get; }
		public abstract string DictDefList { get; set; }
		public abstract BABTTSINFO InstanceInfo { get; }
		public abstract IBabDictionaries Dictionaries { get; }
		public abstract IBabPhonemes Phonemes { get; }
		public abstract string[] VoiceList { get; }
		public abstract IDictionaryProp Dictionary { get; }
		public abstract IFilterValueProp FilterValue { get; }
		public abstract IPausesProp Pauses { get; }
		public abstract bool UseDictExFunctions { get; set; }
		public abstract IEnumerator GetEnumerator();

		public abstract event SpeakHandler OnSpeak;
		public abstract event EndHandler OnEnd;
		public abstract event PauseHandler OnPause;
		public abstract event ResumeHandler OnResume;
		public abstract event TextEndHandler OnTextEnd;
		public abstract event PhoneHandler OnPhone;
		public abstract event UserMrkHandler OnUserMrk;
		public abstract event WordHandler OnWord;
		public abstract event SentenceHandler OnSentence;
		public abstract event TextBeginHandler OnTextBegin;
		public abstract event DictImportEmptyWordHandler OnDictImportEmptyWord;
		public abstract event DictImportEmptyNatureHandler OnDictImportEmptyNature;
		public abstract event DictImportEmptyTranscriptionHandler OnDictImportEmptyTranscription;
		public abstract event DictImportBadLineFormatHandler OnDictImportBadLineFormat;
		public abstract event DictImportInvalidNatureHandler OnDictImportInvalidNature;
		public abstract event DictImportDuplicateWordHandler OnDictImportDuplicateWord;
		public abstract event DictImportOverWriteWordHandler OnDictImportOverWriteWord;
		public abstract event DictImportInvalidPhonemeHandler OnDictImportInvalidPhoneme;
		public abstract event DictImportInvalidNatureNameHandler OnDictImportInvalidNatureName;
		public abstract event DictImportProgressHandler OnDictImportProgress;
		public abstract event DictImportOverWriteWordInfoHandler OnDictImportOverWriteWordInfo;
	}

	/// <summary>Loaded dictionaries, indexed from 1.</summary>
	public interface IBabDictionaries : IEnumerable
	{
		int Count { get; }
		int NumLoaded { get; }
		int Max { get; }
		IBabDictionary this[int idx] { get; }
		/// <summary>Null when the engine refuses the file.</summary>
		IBabDictionary Load(string filename);
		BabTtsError SaveAll();
		BabTtsError UnloadAll();
	}

	public interface IBabDictionary
	{
		BabTtsError Unload();
		BabTtsError Save(string filename);
		BabTtsError Save();
		BabTtsError SetPassword(string current, string password);
		BabTtsError AddWord(string word, string transcription, BabTtsWordType wordtype);
		BabTtsError RemoveWord(string word);
		BabTtsError GetWordTrans(string word, out string transcription, out BabTtsWordType wordtype);
		BabTtsError Import(string buffer, BabTtsImportFlags flags);
		BabTtsError Export(string filename, BabTtsExportFlags flags);
		int NumEntries { get; }
		BabTtsError LastError { get; }
		int IsModified { get; }
		bool Enabled { set; }
		BABTTSDICTINFO Info { get; set; }
		IBabDictionaryEntries Entries { get; }
	}

	/// <summary>Words of one dictionary, indexed from 0.</summary>
	public interface IBabDictionaryEntries : IEnumerable
	{
		int Count { get; }
		string this[int idx] { get; }
	}

	public abstract class IBabPhoneme
	{
		public abstract int ID { get; }
		public abstract string EnginePhoneme { get; }
		public abstract char IPASymbol { get; }
		public abstract string ExampleWord { get; }
	}

	public abstract class IBabPhonemes : IEnumerable
	{
		public abstract uint Count { get; }
		public abstract uint NumLoaded { get; }
		public abstract IBabPhoneme this[int idx] { get; }
		public abstract IEnumerator GetEnumerator();
	}

	public interface IDictionaryProp
	{
		/// <summary>The index-th loaded dictionary, counted from 1; null when there is none.</summary>
		IBabDictionary this[uint idx] { get; }
	}

	/// <summary>Values of the engine's text filters, indexed from 0.</summary>
	public interface IFilterValueProp
	{
		int Count { get; }
		uint this[uint filter] { get; set; }
	}

	/// <summary>Nothing calls for pause settings yet.</summary>
	public interface IPausesProp
	{
	}

	/// <summary>The BabTTSNet helpers (load state, path, licence), shared by both wrappers of the one engine.</summary>
	public abstract class IHelpers : BriteNia.BabTTSNet.Helpers
	{
	}
}
