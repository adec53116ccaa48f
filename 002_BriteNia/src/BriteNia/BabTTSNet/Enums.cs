using System;
using System.ComponentModel;

namespace BriteNia.BabTTSNet
{
	/// <summary>
	/// Status of an engine call; the numbers are the engine's. The BabTTSErr_* names are the ones the
	/// BabTTS4Net classes use for the same engine codes.
	/// </summary>
	public enum BabTtsError
	{
		[Description("No error")] E_BABTTS_NOERROR = BabTtsEngine.E_NOERROR,
		[Description("Not a valid parameter")] E_BABTTS_NOTVALIDPARAMETER = BabTtsEngine.E_NOTVALIDPARAMETER,
		[Description("Not implemented")] E_BABTTS_NOTIMPLEMENTED = BabTtsEngine.E_NOTIMPLEMENTED,
		[Description("Engine not loaded")] E_BABTTS_NOTLOADED = BabTtsEngine.E_NOTLOADED,
		[Description("Unknown voice")] E_BABTTS_NOVOICE = BabTtsEngine.E_NOVOICE,
		[Description("Cannot open the file")] E_BABTTS_FILEOPEN = BabTtsEngine.E_FILEOPEN,
		[Description("Cannot write the file")] E_BABTTS_FILEWRITE = BabTtsEngine.E_FILEWRITE,
		[Description("Bad dictionary format")] E_BABTTS_BADFORMAT = BabTtsEngine.E_BADFORMAT,
		[Description("Too many dictionaries")] E_BABTTS_MAXDICT = BabTtsEngine.E_MAXDICT,
		[Description("Word not found")] E_BABTTS_WORDNOTFOUND = BabTtsEngine.E_WORDNOTFOUND,
		[Description("Invalid phoneme")] E_BABTTS_INVALIDPHONEME = BabTtsEngine.E_INVALIDPHONEME,
		[Description("Wrong password")] E_BABTTS_PASSWORD = BabTtsEngine.E_PASSWORD,
		[Description("Aborted")] E_BABTTS_ABORTED = BabTtsEngine.E_ABORTED,
		[Description("Busy")] E_BABTTS_BUSY = BabTtsEngine.E_BUSY,
		[Description("No error")] BabTTSErr_ok = E_BABTTS_NOERROR,
		[Description("Not a valid parameter")] BabTTSErr_bad_filename = E_BABTTS_NOTVALIDPARAMETER,
		[Description("Not implemented")] BabTTSErr_file_empty = E_BABTTS_NOTIMPLEMENTED,
	}

	/// <summary>What the importer does after a reported line.</summary>
	public enum BabTtsDictProcActions
	{
		[Description("Skip the line and continue")] BABTTSDICTPROC_ACTION_CONTINUEANDSKIP = BabTtsEngine.ACTION_CONTINUEANDSKIP,
		[Description("Take the line and continue")] BABTTSDICTPROC_ACTION_CONTINUE = BabTtsEngine.ACTION_CONTINUE,
		[Description("Stop the import")] BABTTSDICTPROC_ACTION_STOP = BabTtsEngine.ACTION_STOP,
	}

	/// <summary>Nature of a dictionary word (the engine's nature numbers).</summary>
	public enum BabTtsWordType
	{
		[Description("Undefined")] BABTTSDICT_NATURE_UNDEFINED = 0,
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
		/// <summary>Report words already in the dictionary through OnDictImportOverWriteWordInfo.</summary>
		BABTTSDICT_IMPORT_OVERWRITEINFO = (int)BabTtsEngine.IMPORT_FLAG_OVERWRITEINFO,
	}

	public enum BabTtsExportFlags
	{
		BABTTSDICT_EXPORT_DEFAULT = 0,
		/// <summary>Write the natures by name instead of by number.</summary>
		BABTTSDICT_EXPORT_NATURENAMES = (int)BabTtsEngine.EXPORT_FLAG_NATURENAMES,
	}

	[Flags]
	public enum BabTtsDictProperties : uint
	{
		[Description("None")] BABTTSDICT_PROP_NONE = 0,
		[Description("Disabled")] BABTTSDICT_PROP_DISABLED = BabTtsEngine.PROP_DISABLED,
		[Description("Password protected")] BABTTSDICT_PROP_PROTECTED = BabTtsEngine.PROP_PROTECTED,
	}

	public enum BabTtsSamplingRate
	{
		[Description("8 kHz")] BABTTS_FREQ_8KHZ = 8000,
		[Description("11 kHz")] BABTTS_FREQ_11KHZ = 11025,
		[Description("16 kHz")] BABTTS_FREQ_16KHZ = 16000,
		[Description("22 kHz")] BABTTS_FREQ_22KHZ = 22050,
	}

	public enum BabTtsType { BABTTS_TYPE_STANDARD = 0, BABTTS_TYPE_CUSTOM = 1 }

	public enum BabTtsSynth { BABTTS_SYNTH_DIPHONE = 0, BABTTS_SYNTH_UNITSELECTION = 1 }

	public enum BabTtsGender
	{
		[Description("Unknown")] BABTTS_GENDER_UNKNOWN = 0,
		[Description("Male")] BABTTS_GENDER_MALE = 1,
		[Description("Female")] BABTTS_GENDER_FEMALE = 2,
	}

	public enum BabTtsAge { BABTTS_AGE_UNKNOWN = 0, BABTTS_AGE_CHILD = 1, BABTTS_AGE_ADULT = 2, BABTTS_AGE_SENIOR = 3 }

	public enum LicRight { BABTTS_LIC_NORIGHT = 0, BABTTS_LIC_RIGHT = 1 }

	public enum LicType { BABTTS_LIC_UNKNOWN = 0, BABTTS_LIC_PERMANENT = 1, BABTTS_LIC_EVALUATION = 2 }

	[Flags]
	public enum LicFeatures { BABTTS_LIC_FEATURE_NONE = 0, BABTTS_LIC_FEATURE_DICT = 1 }

	/// <summary>The wrapper's native block that holds one engine handle (an instance or a dictionary).</summary>
	internal struct TTSWrap
	{
		internal long handle;
	}
}
