// The public types of BabTTS4Net, which uses the BabTTSNet types (and CPToString) instead of copies.
global using BriteNia.BabTTSNet;
global using msclr.interop;
global using static BriteNia.BabTTSNet.BabTTS;
using System;
using System.Collections;

namespace BriteNia.BabTTS4Net
{
	// One engine instance. Load the engine first (IHelpers.Load).
	public abstract class IBabTTSNet : IEnumerable, IDisposable
	{
		/// <summary>
		/// Answers an engine user mark, which arrives as a ulong, with an int.
		/// </summary>
		public delegate int UserMrkHandler(ulong mark);
		/// <summary>
		/// Each import handler's return value goes back to the engine as its answer for that
		/// report, through OnDictImport.
		/// </summary>
		public delegate BabTtsDictProcActions DictImportEmptyWordHandler(IBabDictionary dic, uint line, string value);
		public delegate BabTtsDictProcActions DictImportEmptyNatureHandler(IBabDictionary dic, uint line, string value);
		public delegate BabTtsDictProcActions DictImportEmptyTranscriptionHandler(IBabDictionary dic, uint line, string value);
		public delegate BabTtsDictProcActions DictImportBadLineFormatHandler(IBabDictionary dic, uint line, string value);
		public delegate BabTtsDictProcActions DictImportInvalidNatureHandler(IBabDictionary dic, uint line, uint value);
		public delegate BabTtsDictProcActions DictImportDuplicateWordHandler(IBabDictionary dic, uint line, uint value);
		public delegate BabTtsDictProcActions DictImportOverWriteWordHandler(IBabDictionary dic, uint line, uint value);
		public delegate BabTtsDictProcActions DictImportInvalidPhonemeHandler(IBabDictionary dic, uint line, string value);
		public delegate BabTtsDictProcActions DictImportInvalidNatureNameHandler(IBabDictionary dic, uint line, string value);
		/// <summary>
		/// OnDictImport passes the callback's line number as done and the report's dwValue as
		/// total.
		/// </summary>
		public delegate BabTtsDictProcActions DictImportProgressHandler(IBabDictionary dic, uint done, uint total);
		/// <summary>
		/// Receives the word itself instead of a line number, with the existing and replacing
		/// entries in info.
		/// </summary>
		public delegate BabTtsDictProcActions DictImportOverWriteWordInfoHandler(IBabDictionary dic, string word, OverwriteInfo info);

		// voice null: the first of VoiceList.
		public static IBabTTSNet Create(string voice = null) => new CBabTTSNet(voice);

		/// <summary>
		/// Explicit, so Dispose is reached only through IDisposable, as a using block does, and it
		/// forwards to DisposeInstance.
		/// </summary>
		void IDisposable.Dispose() => DisposeInstance();

		/// <summary>
		/// Internal and abstract, so only types in this assembly, such as CBabTTSNet, can derive
		/// from IBabTTSNet.
		/// </summary>
		internal abstract void DisposeInstance();

		public abstract int GetCodePage();
		public abstract BabTtsError LastError { get; }
		public abstract string DictDefList { get; set; }
		public abstract BABTTSINFO InstanceInfo { get; }
		public abstract IBabDictionaries Dictionaries { get; }
		public abstract IBabPhonemes Phonemes { get; }
		public abstract string[] VoiceList { get; }
		/// <summary>
		/// Indexed from 1, as IDictionaryProp is. In CBabTTSNet an index out of range gives null.
		/// </summary>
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
		/// <summary>
		/// The import events map one to one onto the engine's IMPORT_* report kinds that
		/// OnDictImport dispatches.
		/// </summary>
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

	// Indexed from 1.
	public interface IBabDictionaries : IEnumerable
	{
		int Count { get; }
		IBabDictionary this[int idx] { get; }
		// Null when the engine refuses the file.
		IBabDictionary Load(string filename);
		BabTtsError UnloadAll();
	}

	public interface IBabDictionary
	{
		BabTtsError Unload();
		/// <summary>
		/// In CBabDictionary this passes null as the file name to BabTtsEngine.DictSave.
		/// </summary>
		BabTtsError Save();
		/// <summary>
		/// The plain AddWord passes false for the engine's ex flag. BabDictionary also has an Ex
		/// form, which passes true.
		/// </summary>
		BabTtsError AddWord(string word, string transcription, BabTtsWordType wordtype);
		BabTtsError RemoveWord(string word);
		BabTtsError GetWordTrans(string word, out string transcription, out BabTtsWordType wordtype);
		BabTtsError Import(string buffer, BabTtsImportFlags flags);
		BabTtsError Export(string filename, BabTtsExportFlags flags);
		int NumEntries { get; }
		BabTtsError LastError { get; }
		/// <summary>
		/// An int rather than a bool, taken as is from BabTtsEngine.DictIsModified.
		/// </summary>
		int IsModified { get; }
		/// <summary>
		/// Write-only, so the state cannot be read back here. BABTTSDICTINFO has a DISABLED flag
		/// among its properties.
		/// </summary>
		bool Enabled { set; }
		/// <summary>
		/// Setting goes through SetDictInfo, which sends only some of the fields to the engine.
		/// </summary>
		BABTTSDICTINFO Info { get; set; }
		IBabDictionaryEntries Entries { get; }
	}

	// Indexed from 0.
	public interface IBabDictionaryEntries : IEnumerable
	{
		int Count { get; }
		string this[int idx] { get; }
	}

	public abstract class IBabPhoneme
	{
		public abstract int ID { get; }
		public abstract string EnginePhoneme { get; }
		/// <summary>
		/// Holds one UTF-16 char per phoneme.
		/// </summary>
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

	// Counted from 1.
	public interface IDictionaryProp
	{
		IBabDictionary this[uint idx] { get; }
	}

	// The engine's text filters, from 0.
	public interface IFilterValueProp
	{
		/// <summary>
		/// In CBabTTSNet both the getter and the setter go through BabTtsEngine.Filters.
		/// </summary>
		uint this[uint filter] { get; set; }
	}

	/// <summary>
	/// Has no members. CBabTTSNet implements it.
	/// </summary>
	public interface IPausesProp
	{
	}

	// The BabTTSNet helpers (load state, path, licence) shared by both wrappers of the one engine.
	public abstract class IHelpers : BriteNia.BabTTSNet.Helpers
	{
	}
}
