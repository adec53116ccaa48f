/*
 * Declares the numeric enums that the wrappers cast engine results to and from. Each enum relies
 * on its member order or explicit values to match the engine's numbers, so inserting or reordering
 * members changes what every cast means. Description attributes hold display texts.
 */
using System;
using System.ComponentModel;

namespace BriteNia.BabTTSNet
{
	// Status of an engine call, numbered like the engine's E_* codes. BabTTS4Net names three of them BabTTSErr_*.
	public enum BabTtsError
	{
		/// <summary>
		/// Implicitly numbered from 0 to 13 in this order, so E_BABTTS_BUSY is 13.
		/// </summary>
		[Description("No error")] E_BABTTS_NOERROR,
		[Description("Not a valid parameter")] E_BABTTS_NOTVALIDPARAMETER,
		[Description("Not implemented")] E_BABTTS_NOTIMPLEMENTED,
		[Description("Engine not loaded")] E_BABTTS_NOTLOADED,
		[Description("Unknown voice")] E_BABTTS_NOVOICE,
		[Description("Cannot open the file")] E_BABTTS_FILEOPEN,
		[Description("Cannot write the file")] E_BABTTS_FILEWRITE,
		[Description("Bad dictionary format")] E_BABTTS_BADFORMAT,
		[Description("Too many dictionaries")] E_BABTTS_MAXDICT,
		[Description("Word not found")] E_BABTTS_WORDNOTFOUND,
		[Description("Invalid phoneme")] E_BABTTS_INVALIDPHONEME,
		[Description("Wrong password")] E_BABTTS_PASSWORD,
		[Description("Aborted")] E_BABTTS_ABORTED,
		[Description("Busy")] E_BABTTS_BUSY,
		/// <summary>
		/// These aliases share values with the first three members. BabTTSErr_ok and
		/// E_BABTTS_NOERROR are both 0, so a value cannot tell which name was used.
		/// </summary>
		[Description("No error")] BabTTSErr_ok = E_BABTTS_NOERROR,
		[Description("Not a valid parameter")] BabTTSErr_bad_filename = E_BABTTS_NOTVALIDPARAMETER,
		[Description("Not implemented")] BabTTSErr_file_empty = E_BABTTS_NOTIMPLEMENTED,
	}

	// Numbered like the engine's ACTION_* answers (and the flags below like its flags).
	public enum BabTtsDictProcActions
	{
		/// <summary>
		/// 0 is the answer OnDictImport sends for report kinds it does not dispatch.
		/// </summary>
		BABTTSDICTPROC_ACTION_CONTINUEANDSKIP,
		BABTTSDICTPROC_ACTION_CONTINUE,
		BABTTSDICTPROC_ACTION_STOP,
	}

	public enum BabTtsWordType
	{
		/// <summary>
		/// The engine's nature numbers are cast straight to these, so 0 means undefined.
		/// </summary>
		[Description("Undefined")] BABTTSDICT_NATURE_UNDEFINED,
		[Description("Noun")] BABTTSDICT_NATURE_NOUN,
		[Description("Verb")] BABTTSDICT_NATURE_VERB,
		[Description("Adjective")] BABTTSDICT_NATURE_ADJECTIVE,
		[Description("Adverb")] BABTTSDICT_NATURE_ADVERB,
		[Description("Proper name")] BABTTSDICT_NATURE_PROPERNAME,
		[Description("Abbreviation")] BABTTSDICT_NATURE_ABBREVIATION,
		[Description("Acronym")] BABTTSDICT_NATURE_ACRONYM,
	}

	public enum BabTtsImportFlags
	{
		BABTTSDICT_IMPORT_DEFAULT = 0,
		// Words already in the dictionary are reported through OnDictImportOverWriteWordInfo.
		BABTTSDICT_IMPORT_OVERWRITEINFO = 1,
	}

	public enum BabTtsExportFlags { BABTTSDICT_EXPORT_DEFAULT = 0 }

	/// <summary>
	/// The values combine, so 3 means disabled and protected together.
	/// </summary>
	[Flags]
	public enum BabTtsDictProperties : uint
	{
		BABTTSDICT_PROP_NONE = 0,
		BABTTSDICT_PROP_DISABLED = 1,
		BABTTSDICT_PROP_PROTECTED = 2,
	}

	/// <summary>
	/// The values are the rates in hertz, so the engine's frequency casts straight in. A rate that
	/// is not listed stays an unnamed value.
	/// </summary>
	public enum BabTtsSamplingRate { BABTTS_FREQ_8KHZ = 8000, BABTTS_FREQ_11KHZ = 11025, BABTTS_FREQ_16KHZ = 16000, BABTTS_FREQ_22KHZ = 22050 }

	public enum BabTtsType { BABTTS_TYPE_STANDARD, BABTTS_TYPE_CUSTOM }

	public enum BabTtsSynth { BABTTS_SYNTH_DIPHONE, BABTTS_SYNTH_UNITSELECTION }

	public enum BabTtsGender { BABTTS_GENDER_UNKNOWN, BABTTS_GENDER_MALE, BABTTS_GENDER_FEMALE }

	public enum BabTtsAge { BABTTS_AGE_UNKNOWN, BABTTS_AGE_CHILD, BABTTS_AGE_ADULT, BABTTS_AGE_SENIOR }

	public enum LicRight { BABTTS_LIC_NORIGHT, BABTTS_LIC_RIGHT }

	public enum LicType { BABTTS_LIC_UNKNOWN, BABTTS_LIC_PERMANENT, BABTTS_LIC_EVALUATION }

	[Flags]
	public enum LicFeatures { BABTTS_LIC_FEATURE_NONE = 0, BABTTS_LIC_FEATURE_DICT = 1 }

	// The wrapper's native block that holds one engine handle.
	internal struct TTSWrap
	{
		/// <summary>
		/// Written by BabTtsEngine.Create in CreateInstance and read through each wrapper's Handle.
		/// </summary>
		internal long handle;
	}
}
