// STAND-IN for the native text-to-speech engine that the BriteNia wrappers (BabTTSNet, BabTTS4Net)
// drive. It is a plain renderer without audio, written from the wrappers' calls; the wrappers call it
// directly (managed code, no P/Invoke). Its types sit in the global namespace like a native header's.
//
// Voices: Load(path) takes every "*.voice" file directly in the folder that Helpers.AcaTTSPath names as
// one voice (sorted by file name; the first is the default voice). A voice file holds "Key=Value" lines:
// Name (default: the file name), Speaker, Language, Version, Dialect, Style, Freq (Hz, default 22050),
// Type, Synth, Gender (0 unknown, 1 male, 2 female), Age, LangID, CodePage (of the plain dictionary
// calls, default 1252), Speed (words a minute, default 150), Phonemes (the valid phoneme symbols,
// space separated; none given: any symbol of printable ASCII) and DictEx (0: the voice's language
// module lacks the Ex dictionary calls, which then answer E_NOTIMPLEMENTED).
//
// Dictionary file (UTF-8 text): the line "#BABDICT 1", header lines "#Key=Value" (Language, Version,
// Description, Diconame, Revision, Created and Modified in Unix seconds, Password as the SHA-256 hex of
// the password, empty when none), then one entry a line: word TAB transcription TAB nature number (the
// index in Natures). A transcription is phoneme symbols separated by spaces. Loading a file that does not
// exist, in a folder that does, starts an empty dictionary that Save writes there. Entries are kept in
// ordinal order of the word. Export writes the entry lines only (refused for a dictionary with a
// password); Import reads such lines (blank and '#' lines skipped, the nature a number or a name) and
// asks the instance's import callback about each problem line and after each line (progress).
//
// Words and transcriptions cross as byte strings: in the voice's code page for the plain calls, in UTF-8
// for the Ex calls; the engine hands them back zero-terminated. Other text crosses as .NET strings.
// Speak splits the text into sentences and words and calls the instance's callback with MSG_TEXTBEGIN,
// MSG_SENTENCE before the MSG_WORD calls of each sentence, MSG_TEXTEND, then MSG_END (only MSG_END after
// Stop). Time stamps follow the voice's speed; nothing waits for them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

/// <summary>Position of a spoken unit in the text (characters) and in time (milliseconds).</summary>
public struct BABTTSPOSINFO
{
	public uint dwPos, dwLength, dwTimeStamp, dwDuration;
}

/// <summary>What the import callback is asked about; the callback writes its answer to nAction.</summary>
public unsafe struct BABTTSIMPORTINFO
{
	public uint dwReason, dwValue;
	public char* szText, szExisting, szReplace;
	public int nAction;
}

public unsafe delegate void BabTtsCallback(void* userData, uint reason, BABTTSPOSINFO* pos);
public unsafe delegate void BabTtsImportCallback(object dict, uint position, void* info);

public class BabVoiceInfo
{
	public string Name, Speaker, Language, Version, Dialect, Style;
	public uint Freq, Type, Synth, Gender, Age, CodePage, Speed;
	public ushort LangID;
}

public class BabDictInfo
{
	public string Filename, Language, Version, Description, Diconame;
	public uint NumEntries, Revision, Properties;
	public int Created, Modified;
}

public static unsafe class BabTtsEngine
{
	public const int E_NOERROR = 0, E_NOTVALIDPARAMETER = 1, E_NOTIMPLEMENTED = 2, E_NOTLOADED = 3, E_NOVOICE = 4,
		E_FILEOPEN = 5, E_FILEWRITE = 6, E_BADFORMAT = 7, E_MAXDICT = 8, E_WORDNOTFOUND = 9, E_INVALIDPHONEME = 10,
		E_PASSWORD = 11, E_ABORTED = 12, E_BUSY = 13;
	public const uint MSG_TEXTBEGIN = 1, MSG_SENTENCE = 2, MSG_WORD = 3, MSG_TEXTEND = 4, MSG_END = 5;
	public const uint IMPORT_EMPTYWORD = 1, IMPORT_EMPTYNATURE = 2, IMPORT_EMPTYTRANSCRIPTION = 3, IMPORT_BADLINEFORMAT = 4,
		IMPORT_INVALIDNATURE = 5, IMPORT_INVALIDNATURENAME = 6, IMPORT_DUPLICATEWORD = 7, IMPORT_OVERWRITEWORD = 8,
		IMPORT_OVERWRITEWORDINFO = 9, IMPORT_INVALIDPHONEME = 10, IMPORT_PROGRESS = 11;
	/// <summary>Answers of the import callback: skip the line, take it anyway (where it can be), stop.</summary>
	public const int ACTION_CONTINUEANDSKIP = 0, ACTION_CONTINUE = 1, ACTION_STOP = 2;
	public const uint IMPORT_FLAG_OVERWRITEINFO = 1, EXPORT_FLAG_NATURENAMES = 1, PROP_DISABLED = 1, PROP_PROTECTED = 2;
	public const int DictMax = 16, NumFilters = 4;
	public static readonly string[] Natures = { "undefined", "noun", "verb", "adjective", "adverb", "propername", "abbreviation", "acronym" };
	const string Magic = "#BABDICT 1";
	const string WordPattern = @"[\p{L}\p{N}]+(?:['\-][\p{L}\p{N}]+)*";

	class Voice { public BabVoiceInfo Info; public string[] Phonemes; public bool DictEx; }
	class Entry { public string Trans; public uint Nature; }
	class Instance
	{
		public Voice Voice; public BabTtsCallback Callback; public BabTtsImportCallback ImportCallback; public void* UserData;
		public List<Dict> Dicts = new List<Dict>(); public string DefList; public uint[] Filters = new uint[NumFilters];
		public Thread Worker; public volatile bool Busy, Cancel;
	}
	class Dict
	{
		public long Handle; public Instance Owner; public string File, Language, Version, Description, Diconame, Password = "";
		public uint Revision; public int Created, Modified; public bool Dirty, Enabled = true;
		public SortedList<string, Entry> Words = new SortedList<string, Entry>(StringComparer.Ordinal);
		public string Name => string.IsNullOrEmpty(Diconame) ? Path.GetFileNameWithoutExtension(File) : Diconame;
	}

	static readonly object Sync = new object();
	static Voice[] voices;
	static long lastHandle;
	static readonly Dictionary<long, Instance> instances = new Dictionary<long, Instance>();
	static readonly Dictionary<long, Dict> dicts = new Dictionary<long, Dict>();

	/// <summary>The licence string the wrapper handed over at Load (kept only; the stand-in checks none).</summary>
	public static string Licence { get; private set; }
	public static string Version => typeof(BabTtsEngine).Assembly.GetName().Version.ToString();
	/// <summary>Names of the voices found at Load; null while not loaded.</summary>
	public static string[] Voices { get { lock (Sync) return voices?.Select(v => v.Info.Name).ToArray(); } }

	public static int Load(string path, string licence)
	{
		lock (Sync)
		{
			if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
				return E_FILEOPEN;
			voices = Directory.GetFiles(path, "*.voice").OrderBy(f => f, StringComparer.Ordinal).Select(ReadVoice).ToArray();
			Licence = licence;
			return E_NOERROR;
		}
	}

	public static void Release()
	{
		lock (Sync) { voices = null; Licence = null; }
	}

	static Voice ReadVoice(string file)
	{
		var kv = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		foreach (string[] p in File.ReadAllLines(file).Select(l => l.Split(new[] { '=' }, 2)).Where(p => p.Length == 2))
			kv[p[0].Trim()] = p[1].Trim();
		Func<string, string, string> s = (k, d) => kv.TryGetValue(k, out string v) ? v : d;
		Func<string, uint, uint> n = (k, d) => uint.TryParse(s(k, null), out uint v) ? v : d;
		return new Voice
		{
			Info = new BabVoiceInfo
			{
				Name = s("Name", Path.GetFileNameWithoutExtension(file)), Speaker = s("Speaker", ""), Language = s("Language", ""),
				Version = s("Version", ""), Dialect = s("Dialect", ""), Style = s("Style", ""), Freq = n("Freq", 22050),
				Type = n("Type", 0), Synth = n("Synth", 0), Gender = n("Gender", 0), Age = n("Age", 0),
				CodePage = n("CodePage", 1252), Speed = n("Speed", 150), LangID = (ushort)n("LangID", 0)
			},
			Phonemes = s("Phonemes", "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries),
			DictEx = n("DictEx", 1) != 0
		};
	}

	static Voice FindVoice(string name) =>
		voices?.FirstOrDefault(v => name == null || string.Equals(v.Info.Name, name, StringComparison.OrdinalIgnoreCase));

	#region Instances
	/// <summary>Creates an instance speaking with the voice named (null: the default voice).</summary>
	public static int Create(string voice, BabTtsCallback callback, BabTtsImportCallback importCallback, void* userData, out long inst)
	{
		inst = 0;
		lock (Sync)
		{
			if (voices == null)
				return E_NOTLOADED;
			Voice v = FindVoice(voice);
			if (v == null)
				return E_NOVOICE;
			inst = ++lastHandle;
			instances[inst] = new Instance { Voice = v, Callback = callback, ImportCallback = importCallback, UserData = userData };
			return E_NOERROR;
		}
	}

	public static int Open(long inst, string voice)
	{
		lock (Sync)
		{
			if (!instances.TryGetValue(inst, out Instance i))
				return E_NOTVALIDPARAMETER;
			Voice v = FindVoice(voice);
			if (v == null)
				return E_NOVOICE;
			i.Voice = v;
			return E_NOERROR;
		}
	}

	public static int Close(long inst)
	{
		Stop(inst);
		lock (Sync)
		{
			if (!instances.TryGetValue(inst, out Instance i))
				return E_NOTVALIDPARAMETER;
			DictUnloadAll(inst);
			instances.Remove(inst);
			return E_NOERROR;
		}
	}

	public static int GetInfo(long inst, out BabVoiceInfo info)
	{
		lock (Sync)
		{
			info = instances.TryGetValue(inst, out Instance i) ? i.Voice.Info : null;
			return info == null ? E_NOTVALIDPARAMETER : E_NOERROR;
		}
	}

	public static int GetFilter(long inst, uint index, out uint value)
	{
		lock (Sync)
		{
			value = 0;
			if (!instances.TryGetValue(inst, out Instance i) || index >= NumFilters)
				return E_NOTVALIDPARAMETER;
			value = i.Filters[index];
			return E_NOERROR;
		}
	}

	public static int SetFilter(long inst, uint index, uint value)
	{
		lock (Sync)
		{
			if (!instances.TryGetValue(inst, out Instance i) || index >= NumFilters)
				return E_NOTVALIDPARAMETER;
			i.Filters[index] = value;
			return E_NOERROR;
		}
	}
	#endregion

	#region Speech
	/// <summary>Renders the text; with async the callbacks come from a worker thread and this returns at once.</summary>
	public static int Speak(long inst, string text, bool async)
	{
		Instance i;
		lock (Sync)
		{
			if (!instances.TryGetValue(inst, out i) || text == null)
				return E_NOTVALIDPARAMETER;
			if (i.Busy)
				return E_BUSY;
			i.Busy = true;
			i.Cancel = false;
			if (async)
			{
				i.Worker = new Thread(() => Render(i, text)) { IsBackground = true };
				i.Worker.Start();
				return E_NOERROR;
			}
		}
		Render(i, text);
		return E_NOERROR;
	}

	/// <summary>Stops the speech of the instance and waits for its worker (unless called from it).</summary>
	public static int Stop(long inst)
	{
		Instance i;
		lock (Sync)
		{
			if (!instances.TryGetValue(inst, out i))
				return E_NOTVALIDPARAMETER;
			i.Cancel = true;
		}
		Thread w = i.Worker;
		if (w != null && w != Thread.CurrentThread)
			w.Join();
		return E_NOERROR;
	}

	static void Render(Instance i, string text)
	{
		try
		{
			uint ms = 60000 / Math.Max(1u, i.Voice.Info.Speed);
			Raise(i, MSG_TEXTBEGIN, 0, text.Length, 0, (uint)Regex.Matches(text, WordPattern).Count * ms);
			uint t = 0;
			foreach (Match s in Regex.Matches(text, @"[^.!?\s][^.!?]*[.!?]*"))
			{
				MatchCollection words = Regex.Matches(s.Value, WordPattern);
				if (i.Cancel)
					return;
				if (words.Count > 0)
					Raise(i, MSG_SENTENCE, s.Index, s.Value.TrimEnd().Length, t, (uint)words.Count * ms);
				foreach (Match w in words)
				{
					if (i.Cancel)
						return;
					Raise(i, MSG_WORD, s.Index + w.Index, w.Length, t, ms);
					t += ms;
				}
			}
			i.Callback?.Invoke(i.UserData, MSG_TEXTEND, null);
		}
		finally
		{
			i.Busy = false;
			i.Callback?.Invoke(i.UserData, MSG_END, null);
		}
	}

	static void Raise(Instance i, uint msg, int pos, int length, uint time, uint duration)
	{
		var p = new BABTTSPOSINFO { dwPos = (uint)pos, dwLength = (uint)length, dwTimeStamp = time, dwDuration = duration };
		i.Callback?.Invoke(i.UserData, msg, &p);
	}
	#endregion

	#region Dictionary list
	public static int DictLoad(long inst, string file, out long dict)
	{
		dict = 0;
		lock (Sync)
		{
			if (!instances.TryGetValue(inst, out Instance i) || string.IsNullOrEmpty(file))
				return E_NOTVALIDPARAMETER;
			if (i.Dicts.Count >= DictMax)
				return E_MAXDICT;
			file = Path.GetFullPath(file);
			var d = new Dict { Owner = i, File = file, Language = i.Voice.Info.Language, Version = "1", Diconame = Path.GetFileNameWithoutExtension(file), Created = Now() };
			if (File.Exists(file))
			{
				int e = Read(d);
				if (e != E_NOERROR)
					return e;
			}
			else if (!Directory.Exists(Path.GetDirectoryName(file)))
				return E_FILEOPEN;
			d.Handle = dict = ++lastHandle;
			dicts[dict] = d;
			i.Dicts.Add(d);
			return E_NOERROR;
		}
	}

	public static int DictUnload(long dict)
	{
		lock (Sync)
		{
			if (!dicts.TryGetValue(dict, out Dict d))
				return E_NOTVALIDPARAMETER;
			d.Owner.Dicts.Remove(d);
			dicts.Remove(dict);
			return E_NOERROR;
		}
	}

	public static int DictUnloadAll(long inst)
	{
		lock (Sync)
		{
			if (!instances.TryGetValue(inst, out Instance i))
				return E_NOTVALIDPARAMETER;
			foreach (Dict d in i.Dicts)
				dicts.Remove(d.Handle);
			i.Dicts.Clear();
			return E_NOERROR;
		}
	}

	/// <summary>Saves every modified dictionary of the instance; answers the first error.</summary>
	public static int DictSaveAll(long inst)
	{
		lock (Sync)
		{
			if (!instances.TryGetValue(inst, out Instance i))
				return E_NOTVALIDPARAMETER;
			int res = E_NOERROR;
			foreach (Dict d in i.Dicts.Where(d => d.Dirty).ToList())
			{
				int e = DictSave(d.Handle, null);
				if (res == E_NOERROR)
					res = e;
			}
			return res;
		}
	}

	public static int DictGetNumLoaded(long inst)
	{
		lock (Sync) return instances.TryGetValue(inst, out Instance i) ? i.Dicts.Count : 0;
	}

	/// <summary>Handle of the index-th loaded dictionary, counted from 1; 0 when there is none.</summary>
	public static long DictGetHandle(long inst, uint index)
	{
		lock (Sync)
			return instances.TryGetValue(inst, out Instance i) && index >= 1 && index <= i.Dicts.Count ? i.Dicts[(int)index - 1].Handle : 0;
	}

	/// <summary>The dictionaries used for speech, highest priority first, separated by ';' (by default the enabled ones in load order).</summary>
	public static int DictGetDefList(long inst, out string list)
	{
		lock (Sync)
		{
			list = null;
			if (!instances.TryGetValue(inst, out Instance i))
				return E_NOTVALIDPARAMETER;
			list = i.DefList ?? string.Join(";", i.Dicts.Where(d => d.Enabled).Select(d => d.Name));
			return E_NOERROR;
		}
	}

	/// <summary>Every name must be a loaded dictionary's; null or empty goes back to the default list.</summary>
	public static int DictSetDefList(long inst, string list)
	{
		lock (Sync)
		{
			if (!instances.TryGetValue(inst, out Instance i))
				return E_NOTVALIDPARAMETER;
			if (!string.IsNullOrEmpty(list) && list.Split(';').Any(n => !i.Dicts.Any(d => d.Name == n)))
				return E_NOTVALIDPARAMETER;
			i.DefList = string.IsNullOrEmpty(list) ? null : list;
			return E_NOERROR;
		}
	}
	#endregion

	#region One dictionary
	public static int DictSave(long dict, string file)
	{
		lock (Sync)
		{
			if (!dicts.TryGetValue(dict, out Dict d) || file == "")
				return E_NOTVALIDPARAMETER;
			file = file == null ? d.File : Path.GetFullPath(file);
			int now = Now();
			var sb = new StringBuilder(Magic).Append('\n');
			foreach (var h in new[] { ("Language", d.Language), ("Version", d.Version), ("Description", d.Description), ("Diconame", d.Diconame),
				("Revision", (d.Revision + 1).ToString()), ("Created", d.Created.ToString()), ("Modified", now.ToString()), ("Password", d.Password) })
				sb.Append('#').Append(h.Item1).Append('=').Append((h.Item2 ?? "").Replace('\n', ' ').Replace('\r', ' ')).Append('\n');
			foreach (var w in d.Words)
				sb.Append(w.Key).Append('\t').Append(w.Value.Trans).Append('\t').Append(w.Value.Nature).Append('\n');
			try
			{
				File.WriteAllText(file, sb.ToString(), new UTF8Encoding(false));
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
			{
				return E_FILEWRITE;
			}
			d.File = file;
			d.Revision++;
			d.Modified = now;
			d.Dirty = false;
			return E_NOERROR;
		}
	}

	static int Read(Dict d)
	{
		string[] lines;
		try
		{
			lines = File.ReadAllLines(d.File, Encoding.UTF8);
		}
		catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
		{
			return E_FILEOPEN;
		}
		if (lines.Length == 0 || lines[0] != Magic)
			return E_BADFORMAT;
		foreach (string l in lines.Skip(1).Where(l => l.Length > 0))
		{
			string[] f = l.Substring(1).Split('=');
			if (l[0] == '#' && f.Length >= 2)
			{
				string v = l.Substring(f[0].Length + 2);
				switch (f[0])
				{
					case "Language": d.Language = v; break;
					case "Version": d.Version = v; break;
					case "Description": d.Description = v; break;
					case "Diconame": d.Diconame = v; break;
					case "Revision": uint.TryParse(v, out d.Revision); break;
					case "Created": int.TryParse(v, out d.Created); break;
					case "Modified": int.TryParse(v, out d.Modified); break;
					case "Password": d.Password = v; break;
				}
				continue;
			}
			f = l.Split('\t');
			if (f.Length != 3 || f[0].Length == 0 || !uint.TryParse(f[2], out uint n) || n >= Natures.Length)
				return E_BADFORMAT;
			d.Words[f[0]] = new Entry { Trans = f[1], Nature = n };
		}
		return E_NOERROR;
	}

	static Encoding Enc(Dict d, bool ex) => ex ? Encoding.UTF8 : Encoding.GetEncoding((int)d.Owner.Voice.Info.CodePage);
	static string Decode(Dict d, byte[] b, bool ex) => b == null ? null : Enc(d, ex).GetString(b).TrimEnd('\0');
	static byte[] Encode(Dict d, string s, bool ex) => Enc(d, ex).GetBytes(s + "\0");
	static bool BadText(string s) => string.IsNullOrEmpty(s) || s.IndexOfAny(new[] { '\t', '\n', '\r' }) >= 0;

	/// <summary>Finds the dictionary and decodes the word; the Ex calls need a voice that has them.</summary>
	static int Word(long dict, byte[] word, bool ex, out Dict d, out string w)
	{
		w = null;
		if (!dicts.TryGetValue(dict, out d))
			return E_NOTVALIDPARAMETER;
		if (ex && !d.Owner.Voice.DictEx)
			return E_NOTIMPLEMENTED;
		w = Decode(d, word, ex);
		return BadText(w) || w[0] == '#' ? E_NOTVALIDPARAMETER : E_NOERROR;
	}

	/// <summary>The first symbol of the transcription that the voice does not know, or null.</summary>
	static string BadPhoneme(Voice v, string trans) =>
		trans.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
			.FirstOrDefault(p => v.Phonemes.Length > 0 ? Array.IndexOf(v.Phonemes, p) < 0 : p.Any(c => c < 33 || c > 126));

	/// <summary>Adds the word, or replaces its transcription and nature when it is there.</summary>
	public static int DictAddWord(long dict, byte[] word, byte[] trans, uint nature, bool ex)
	{
		lock (Sync)
		{
			int e = Word(dict, word, ex, out Dict d, out string w);
			if (e != E_NOERROR)
				return e;
			string t = Decode(d, trans, ex);
			if (BadText(t) || nature >= Natures.Length)
				return E_NOTVALIDPARAMETER;
			if (BadPhoneme(d.Owner.Voice, t) != null)
				return E_INVALIDPHONEME;
			d.Words[w] = new Entry { Trans = t, Nature = nature };
			d.Dirty = true;
			return E_NOERROR;
		}
	}

	public static int DictRemoveWord(long dict, byte[] word, bool ex)
	{
		lock (Sync)
		{
			int e = Word(dict, word, ex, out Dict d, out string w);
			if (e != E_NOERROR)
				return e;
			if (!d.Words.Remove(w))
				return E_WORDNOTFOUND;
			d.Dirty = true;
			return E_NOERROR;
		}
	}

	public static int DictGetWordTrans(long dict, byte[] word, bool ex, out byte[] trans, out uint nature)
	{
		lock (Sync)
		{
			trans = null;
			nature = 0;
			int e = Word(dict, word, ex, out Dict d, out string w);
			if (e != E_NOERROR)
				return e;
			if (!d.Words.TryGetValue(w, out Entry en))
				return E_WORDNOTFOUND;
			trans = Encode(d, en.Trans, ex);
			nature = en.Nature;
			return E_NOERROR;
		}
	}

	/// <summary>The word of the index-th entry, counted from 0.</summary>
	public static int DictGetEntry(long dict, uint index, bool ex, out byte[] word)
	{
		lock (Sync)
		{
			word = null;
			if (!dicts.TryGetValue(dict, out Dict d) || index >= d.Words.Count)
				return E_NOTVALIDPARAMETER;
			if (ex && !d.Owner.Voice.DictEx)
				return E_NOTIMPLEMENTED;
			word = Encode(d, d.Words.Keys[(int)index], ex);
			return E_NOERROR;
		}
	}

	public static int DictGetNumEntries(long dict)
	{
		lock (Sync) return dicts.TryGetValue(dict, out Dict d) ? d.Words.Count : 0;
	}

	public static int DictIsModified(long dict)
	{
		lock (Sync) return dicts.TryGetValue(dict, out Dict d) && d.Dirty ? 1 : 0;
	}

	/// <summary>A disabled dictionary stays loaded but leaves the default list.</summary>
	public static int DictEnable(long dict, bool enable)
	{
		lock (Sync)
		{
			if (!dicts.TryGetValue(dict, out Dict d))
				return E_NOTVALIDPARAMETER;
			d.Enabled = enable;
			return E_NOERROR;
		}
	}

	/// <summary>Changing or removing (empty new) a password takes the current one.</summary>
	public static int DictSetPassword(long dict, string current, string password)
	{
		lock (Sync)
		{
			if (!dicts.TryGetValue(dict, out Dict d))
				return E_NOTVALIDPARAMETER;
			if (d.Password != "" && d.Password != Hash(current))
				return E_PASSWORD;
			d.Password = string.IsNullOrEmpty(password) ? "" : Hash(password);
			d.Dirty = true;
			return E_NOERROR;
		}
	}

	static string Hash(string s) =>
		s == null ? null : string.Concat(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(s)).Select(b => b.ToString("x2")));

	public static int DictGetInfo(long dict, out BabDictInfo info)
	{
		lock (Sync)
		{
			info = null;
			if (!dicts.TryGetValue(dict, out Dict d))
				return E_NOTVALIDPARAMETER;
			info = new BabDictInfo
			{
				Filename = d.File, Language = d.Language, Version = d.Version, Description = d.Description, Diconame = d.Diconame,
				NumEntries = (uint)d.Words.Count, Revision = d.Revision, Created = d.Created, Modified = d.Modified,
				Properties = (d.Enabled ? 0 : PROP_DISABLED) | (d.Password != "" ? PROP_PROTECTED : 0)
			};
			return E_NOERROR;
		}
	}

	/// <summary>Sets the language, version, description and name; the rest is the engine's.</summary>
	public static int DictSetInfo(long dict, BabDictInfo info)
	{
		lock (Sync)
		{
			if (!dicts.TryGetValue(dict, out Dict d) || info == null)
				return E_NOTVALIDPARAMETER;
			d.Language = info.Language;
			d.Version = info.Version;
			d.Description = info.Description;
			d.Diconame = info.Diconame;
			d.Dirty = true;
			return E_NOERROR;
		}
	}

	public static int DictExport(long dict, string file, uint flags)
	{
		lock (Sync)
		{
			if (!dicts.TryGetValue(dict, out Dict d) || string.IsNullOrEmpty(file))
				return E_NOTVALIDPARAMETER;
			if (d.Password != "")
				return E_PASSWORD;
			try
			{
				File.WriteAllLines(file, d.Words.Select(w => w.Key + "\t" + w.Value.Trans + "\t" +
					((flags & EXPORT_FLAG_NATURENAMES) != 0 ? Natures[w.Value.Nature] : w.Value.Nature.ToString())), new UTF8Encoding(false));
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
			{
				return E_FILEWRITE;
			}
			return E_NOERROR;
		}
	}

	/// <summary>Imports the lines of the buffer; context goes back to the import callback as its dictionary.</summary>
	public static int DictImport(long dict, string buffer, uint flags, object context)
	{
		lock (Sync)
		{
			if (!dicts.TryGetValue(dict, out Dict d) || buffer == null)
				return E_NOTVALIDPARAMETER;
			string[] lines = buffer.Split('\n');
			var seen = new Dictionary<string, uint>(StringComparer.Ordinal);
			for (uint n = 1; n <= lines.Length; n++)
			{
				if (ImportLine(d, lines[n - 1].TrimEnd('\r'), n, flags, context, seen) == ACTION_STOP
					|| Ask(d, context, IMPORT_PROGRESS, n, (uint)lines.Length, null) == ACTION_STOP)
					return E_ABORTED;
			}
			return E_NOERROR;
		}
	}

	/// <summary>Imports one line; answers ACTION_STOP when the callback stopped the import.</summary>
	static int ImportLine(Dict d, string l, uint n, uint flags, object ctx, Dictionary<string, uint> seen)
	{
		if (l.Trim().Length == 0 || l.StartsWith("#"))
			return ACTION_CONTINUE;
		string[] f = l.Split('\t');
		if (f.Length != 3)
			return Ask(d, ctx, IMPORT_BADLINEFORMAT, n, 0, l);
		string w = f[0].Trim(), t = f[1].Trim(), nat = f[2].Trim();
		if (w.Length == 0)
			return Ask(d, ctx, IMPORT_EMPTYWORD, n, 0, l);
		if (t.Length == 0)
			return Ask(d, ctx, IMPORT_EMPTYTRANSCRIPTION, n, 0, l);
		int a = ACTION_CONTINUE;
		uint nature = 0;
		if (nat.Length == 0)
			a = Ask(d, ctx, IMPORT_EMPTYNATURE, n, 0, l);
		else if (uint.TryParse(nat, out nature))
		{
			if (nature >= Natures.Length)
			{
				a = Ask(d, ctx, IMPORT_INVALIDNATURE, n, nature, null);
				nature = 0;
			}
		}
		else
		{
			int k = Array.IndexOf(Natures, nat.ToLowerInvariant());
			if (k < 0)
				a = Ask(d, ctx, IMPORT_INVALIDNATURENAME, n, 0, nat);
			nature = (uint)Math.Max(k, 0);
		}
		string bad = a == ACTION_CONTINUE ? BadPhoneme(d.Owner.Voice, t) : null;
		if (bad != null)
			a = Ask(d, ctx, IMPORT_INVALIDPHONEME, n, 0, bad);
		if (a == ACTION_CONTINUE && seen.TryGetValue(w, out uint first))
			a = Ask(d, ctx, IMPORT_DUPLICATEWORD, n, first, null);
		else if (a == ACTION_CONTINUE && d.Words.TryGetValue(w, out Entry old))
			a = (flags & IMPORT_FLAG_OVERWRITEINFO) != 0
				? Ask(d, ctx, IMPORT_OVERWRITEWORDINFO, n, 0, w, old.Trans, t)
				: Ask(d, ctx, IMPORT_OVERWRITEWORD, n, (uint)d.Words.IndexOfKey(w), null);
		if (a != ACTION_CONTINUE)
			return a;
		if (!seen.ContainsKey(w))
			seen[w] = n;
		d.Words[w] = new Entry { Trans = t, Nature = nature };
		d.Dirty = true;
		return a;
	}

	/// <summary>Asks the import callback; with none, the line is skipped.</summary>
	static int Ask(Dict d, object ctx, uint reason, uint position, uint value, string text, string existing = null, string replace = null)
	{
		BabTtsImportCallback cb = d.Owner.ImportCallback;
		if (cb == null)
			return ACTION_CONTINUEANDSKIP;
		fixed (char* t = text, e = existing, r = replace)
		{
			var info = new BABTTSIMPORTINFO { dwReason = reason, dwValue = value, szText = t, szExisting = e, szReplace = r, nAction = ACTION_CONTINUEANDSKIP };
			cb(ctx, position, &info);
			return info.nAction;
		}
	}
	#endregion

	static int Now() => (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
}
