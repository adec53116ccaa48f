// STAND-IN for the native text-to-speech engine that BriteNia wraps: a renderer without audio (managed code in the
// global namespace, like a native header), written from the wrappers' calls.
// A voice is a "*.voice" file in the folder given to Load, of "Key=Value" lines named like the fields of
// BabVoiceInfo (DictEx=0: no Ex dictionary calls); the first by file name is the default.
// A dictionary file (UTF-8) is "#BABDICT 1", "#Key=Value" lines of the Header fields, then one entry a line: word
// TAB transcription (printable ASCII phoneme symbols and spaces) TAB nature number. Export writes and Import reads
// such entry lines. Plain calls pass words through the voice's code page, Ex calls through UTF-8.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

public struct BABTTSPOSINFO
{
	public uint dwPos, dwLength, dwTimeStamp, dwDuration;
}

// What the import callback is asked about; the callback writes its answer to nAction.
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
	public string Name, Speaker = "", Language = "", Version = "", Dialect = "", Style = "";
	public uint Freq = 22050, Type, Synth, Gender, Age, CodePage = 1252, Speed = 150, DictEx = 1;
	public ushort LangID;
}

public class BabDictInfo
{
	public string Filename, Language, Version = "1", Description, Diconame;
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
	public const int ACTION_CONTINUEANDSKIP = 0, ACTION_CONTINUE = 1, ACTION_STOP = 2;
	public const uint IMPORT_FLAG_OVERWRITEINFO = 1, PROP_DISABLED = 1, PROP_PROTECTED = 2, NumNatures = 8;
	public const int DictMax = 16;
	public const string Version = "1.0.0.0";
	const string Magic = "#BABDICT 1";
	const string WordPattern = @"[\p{L}\p{N}]+(?:['\-][\p{L}\p{N}]+)*";
	static readonly string[] Header = { "Language", "Version", "Description", "Diconame", "Revision", "Created", "Modified", "Password" };

	class Entry { public string Trans; public uint Nature; }
	class Instance
	{
		public BabVoiceInfo Voice; public BabTtsCallback Callback; public BabTtsImportCallback ImportCallback; public void* UserData;
		public List<Dict> Dicts = new List<Dict>(); public string DefList; public uint[] Filters = new uint[4];
		public Thread Worker; public volatile bool Busy, Cancel;
	}
	class Dict : BabDictInfo
	{
		public long Handle; public Instance Owner; public string Password = ""; public bool Dirty, Enabled = true;
		public SortedList<string, Entry> Words = new SortedList<string, Entry>(StringComparer.Ordinal);
	}

	static readonly object Sync = new object();
	static BabVoiceInfo[] voices;
	static long lastHandle;
	static readonly Dictionary<long, Instance> instances = new Dictionary<long, Instance>();
	static readonly Dictionary<long, Dict> dicts = new Dictionary<long, Dict>();

	public static string[] Voices { get { lock (Sync) return voices?.Select(v => v.Name).ToArray(); } }

	public static int Load(string path, string licence)
	{
		lock (Sync)
		{
			if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
				return E_FILEOPEN;
			voices = Directory.GetFiles(path, "*.voice").OrderBy(f => f, StringComparer.Ordinal).Select(ReadVoice).ToArray();
			return E_NOERROR;
		}
	}

	public static void Release()
	{
		lock (Sync) { voices = null; }
	}

	static BabVoiceInfo ReadVoice(string file)
	{
		var v = new BabVoiceInfo { Name = Path.GetFileNameWithoutExtension(file) };
		foreach (string[] p in File.ReadAllLines(file).Select(l => l.Split(new[] { '=' }, 2)).Where(p => p.Length == 2))
			Set(v, p[0].Trim(), p[1].Trim());
		return v;
	}

	// false when the text does not fit the field.
	static bool Set(object o, string field, string value)
	{
		FieldInfo f = o.GetType().GetField(field, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
		try
		{
			f?.SetValue(o, Convert.ChangeType(value, f.FieldType, CultureInfo.InvariantCulture));
			return true;
		}
		catch (Exception e) when (e is FormatException || e is OverflowException)
		{
			return false;
		}
	}

	static BabVoiceInfo FindVoice(string name) =>
		voices?.FirstOrDefault(v => name == null || string.Equals(v.Name, name, StringComparison.OrdinalIgnoreCase));

	static int On<T>(Dictionary<long, T> table, long handle, Func<T, int> f)
	{
		lock (Sync)
			return table.TryGetValue(handle, out T o) ? f(o) : E_NOTVALIDPARAMETER;
	}

	public static int Create(string voice, BabTtsCallback callback, BabTtsImportCallback importCallback, void* userData, out long inst)
	{
		inst = 0;
		lock (Sync)
		{
			BabVoiceInfo v = FindVoice(voice);
			if (v == null)
				return voices == null ? E_NOTLOADED : E_NOVOICE;
			inst = ++lastHandle;
			instances[inst] = new Instance { Voice = v, Callback = callback, ImportCallback = importCallback, UserData = userData };
			return E_NOERROR;
		}
	}

	public static int Open(long inst, string voice) => On(instances, inst, i =>
	{
		BabVoiceInfo v = FindVoice(voice);
		if (v == null)
			return E_NOVOICE;
		i.Voice = v;
		return E_NOERROR;
	});

	public static int Close(long inst)
	{
		Stop(inst);
		return On(instances, inst, i =>
		{
			DictUnloadAll(inst);
			instances.Remove(inst);
			return E_NOERROR;
		});
	}

	// null for an unknown handle.
	public static BabVoiceInfo GetInfo(long inst)
	{
		lock (Sync) return instances.TryGetValue(inst, out Instance i) ? i.Voice : null;
	}

	// The instance's filter values, changed in place.
	public static uint[] Filters(long inst)
	{
		lock (Sync) return instances.TryGetValue(inst, out Instance i) ? i.Filters : new uint[0];
	}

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

	// Waits for the worker, unless called from it.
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

	// Calls back MSG_TEXTBEGIN, MSG_SENTENCE before the MSG_WORD calls of each sentence, MSG_TEXTEND, then MSG_END
	// (only MSG_END after Stop). Time stamps follow Speed (words a minute); nothing waits for them.
	static void Render(Instance i, string text)
	{
		try
		{
			// No sound is made in this stub, unlike the native engine, whose Speak renders speech:
			// ms only spaces the callback time stamps (Speed 150 gives 60000 / 150 = 400 ms a
			// word), and every callback comes at once without waiting.
			uint ms = 60000 / Math.Max(1u, i.Voice.Speed), t = 0;
			Raise(i, MSG_TEXTBEGIN, 0, text.Length, 0, (uint)Regex.Matches(text, WordPattern).Count * ms);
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

	public static int DictLoad(long inst, string file, out long dict)
	{
		long h = 0;
		int res = On(instances, inst, i =>
		{
			if (string.IsNullOrEmpty(file))
				return E_NOTVALIDPARAMETER;
			if (i.Dicts.Count >= DictMax)
				return E_MAXDICT;
			file = Path.GetFullPath(file);
			var d = new Dict { Owner = i, Filename = file, Language = i.Voice.Language, Diconame = Path.GetFileNameWithoutExtension(file), Created = Now() };
			int e = File.Exists(file) ? Read(d) : Directory.Exists(Path.GetDirectoryName(file)) ? E_NOERROR : E_FILEOPEN;
			if (e != E_NOERROR)
				return e;
			d.Handle = h = ++lastHandle;
			dicts[h] = d;
			i.Dicts.Add(d);
			return E_NOERROR;
		});
		dict = h;
		return res;
	}

	public static int DictUnload(long dict) => On(dicts, dict, d =>
	{
		d.Owner.Dicts.Remove(d);
		dicts.Remove(dict);
		return E_NOERROR;
	});

	public static int DictUnloadAll(long inst) => On(instances, inst, i =>
	{
		i.Dicts.ForEach(d => dicts.Remove(d.Handle));
		i.Dicts.Clear();
		return E_NOERROR;
	});

	public static int DictSaveAll(long inst) => On(instances, inst, i =>
	{
		List<int> res = i.Dicts.Where(d => d.Dirty).Select(d => DictSave(d.Handle, null)).ToList();
		return res.FirstOrDefault(e => e != E_NOERROR);
	});

	// The handles of the loaded dictionaries in load order (none for an unknown instance).
	public static long[] DictHandles(long inst)
	{
		lock (Sync) return instances.TryGetValue(inst, out Instance i) ? i.Dicts.Select(d => d.Handle).ToArray() : new long[0];
	}

	// By default the enabled dictionaries in load order.
	public static int DictGetDefList(long inst, out string list)
	{
		lock (Sync)
			list = instances.TryGetValue(inst, out Instance i) ? i.DefList ?? string.Join(";", i.Dicts.Where(d => d.Enabled).Select(d => d.Diconame)) : null;
		return list == null ? E_NOTVALIDPARAMETER : E_NOERROR;
	}

	public static int DictSetDefList(long inst, string list) => On(instances, inst, i =>
	{
		if (!string.IsNullOrEmpty(list) && list.Split(';').Any(n => !i.Dicts.Any(d => d.Diconame == n)))
			return E_NOTVALIDPARAMETER;
		i.DefList = string.IsNullOrEmpty(list) ? null : list;
		return E_NOERROR;
	});

	public static int DictSave(long dict, string file) => On(dicts, dict, d =>
	{
		if (file == "")
			return E_NOTVALIDPARAMETER;
		file = file == null ? d.Filename : Path.GetFullPath(file);
		uint revision = d.Revision++;
		int modified = d.Modified;
		d.Modified = Now();
		IEnumerable<string> head = Header.Select(h => "#" + h + "=" + Convert.ToString(typeof(Dict).GetField(h).GetValue(d)).Replace('\n', ' ').Replace('\r', ' '));
		if (!Write(file, head.Prepend(Magic).Concat(Lines(d))))
		{
			d.Revision = revision;
			d.Modified = modified;
			return E_FILEWRITE;
		}
		d.Filename = file;
		d.Dirty = false;
		return E_NOERROR;
	});

	static bool Write(string file, IEnumerable<string> lines)
	{
		try
		{
			File.WriteAllLines(file, lines, new UTF8Encoding(false));
			return true;
		}
		catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
		{
			return false;
		}
	}

	static int Read(Dict d)
	{
		string[] lines;
		try
		{
			lines = File.ReadAllLines(d.Filename, Encoding.UTF8);
		}
		catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
		{
			return E_FILEOPEN;
		}
		if (lines.Length == 0 || lines[0] != Magic)
			return E_BADFORMAT;
		foreach (string l in lines.Skip(1).Where(l => l.Length > 0))
		{
			string[] f = l.Substring(1).Split(new[] { '=' }, 2);
			if (l[0] == '#')
			{
				if (f.Length == 2 && Header.Contains(f[0]) && !Set(d, f[0], f[1]))
					return E_BADFORMAT;
				continue;
			}
			f = l.Split('\t');
			if (f.Length != 3 || f[0].Length == 0 || !uint.TryParse(f[2], out uint n) || n >= NumNatures)
				return E_BADFORMAT;
			d.Words[f[0]] = new Entry { Trans = f[1], Nature = n };
		}
		return E_NOERROR;
	}

	// The text as it crosses; null for text that a dictionary does not take.
	static string Cross(Dict d, string s, bool ex)
	{
		Encoding enc = ex ? Encoding.UTF8 : Encoding.GetEncoding((int)d.Owner.Voice.CodePage);
		s = s == null ? null : enc.GetString(enc.GetBytes(s));
		return string.IsNullOrEmpty(s) || s[0] == '#' || s.IndexOfAny(new[] { '\t', '\n', '\r' }) >= 0 ? null : s;
	}

	static int OnDict(long dict, bool ex, Func<Dict, int> f) => On(dicts, dict, d => ex && d.Owner.Voice.DictEx == 0 ? E_NOTIMPLEMENTED : f(d));

	static int OnWord(long dict, string word, bool ex, Func<Dict, string, int> f) => OnDict(dict, ex, d =>
	{
		string w = Cross(d, word, ex);
		return w == null ? E_NOTVALIDPARAMETER : f(d, w);
	});

	static string BadPhoneme(string trans) => trans.Split(' ').FirstOrDefault(p => p.Any(c => c < 33 || c > 126));

	public static int DictAddWord(long dict, string word, string trans, uint nature, bool ex) => OnWord(dict, word, ex, (d, w) =>
	{
		string t = Cross(d, trans, ex);
		if (t == null || nature >= NumNatures)
			return E_NOTVALIDPARAMETER;
		if (BadPhoneme(t) != null)
			return E_INVALIDPHONEME;
		d.Words[w] = new Entry { Trans = t, Nature = nature };
		d.Dirty = true;
		return E_NOERROR;
	});

	public static int DictRemoveWord(long dict, string word, bool ex) => OnWord(dict, word, ex, (d, w) =>
	{
		if (!d.Words.Remove(w))
			return E_WORDNOTFOUND;
		d.Dirty = true;
		return E_NOERROR;
	});

	public static int DictGetWordTrans(long dict, string word, bool ex, out string trans, out uint nature)
	{
		Entry en = null;
		string t = null;
		int e = OnWord(dict, word, ex, (d, w) =>
		{
			if (!d.Words.TryGetValue(w, out en))
				return E_WORDNOTFOUND;
			t = Cross(d, en.Trans, ex);
			return E_NOERROR;
		});
		trans = t;
		nature = en?.Nature ?? 0;
		return e;
	}

	public static int DictGetEntry(long dict, uint index, bool ex, out string word)
	{
		string w = null;
		int e = OnDict(dict, ex, d =>
		{
			if (index >= d.Words.Count)
				return E_NOTVALIDPARAMETER;
			w = Cross(d, d.Words.Keys[(int)index], ex);
			return E_NOERROR;
		});
		word = w;
		return e;
	}

	public static int DictGetNumEntries(long dict)
	{
		lock (Sync) return dicts.TryGetValue(dict, out Dict d) ? d.Words.Count : 0;
	}

	public static int DictIsModified(long dict)
	{
		lock (Sync) return dicts.TryGetValue(dict, out Dict d) && d.Dirty ? 1 : 0;
	}

	public static int DictEnable(long dict, bool enable) => On(dicts, dict, d =>
	{
		d.Enabled = enable;
		return E_NOERROR;
	});

	public static int DictSetPassword(long dict, string current, string password) => On(dicts, dict, d =>
	{
		if (d.Password != "" && d.Password != Hash(current))
			return E_PASSWORD;
		d.Password = string.IsNullOrEmpty(password) ? "" : Hash(password);
		d.Dirty = true;
		return E_NOERROR;
	});

	static string Hash(string s) =>
		s == null ? null : string.Concat(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(s)).Select(b => b.ToString("x2")));

	// The dictionary's own record, for the caller to copy.
	public static BabDictInfo DictGetInfo(long dict)
	{
		lock (Sync)
		{
			if (!dicts.TryGetValue(dict, out Dict d))
				return null;
			d.NumEntries = (uint)d.Words.Count;
			d.Properties = (d.Enabled ? 0 : PROP_DISABLED) | (d.Password != "" ? PROP_PROTECTED : 0);
			return d;
		}
	}

	public static int DictSetInfo(long dict, BabDictInfo info) => On(dicts, dict, d =>
	{
		if (info == null)
			return E_NOTVALIDPARAMETER;
		d.Language = info.Language;
		d.Version = info.Version;
		d.Description = info.Description;
		d.Diconame = info.Diconame ?? d.Diconame;
		d.Dirty = true;
		return E_NOERROR;
	});

	static IEnumerable<string> Lines(Dict d) => d.Words.Select(w => w.Key + "\t" + w.Value.Trans + "\t" + w.Value.Nature);

	public static int DictExport(long dict, string file) => On(dicts, dict, d =>
	{
		if (string.IsNullOrEmpty(file))
			return E_NOTVALIDPARAMETER;
		if (d.Password != "")
			return E_PASSWORD;
		return Write(file, Lines(d)) ? E_NOERROR : E_FILEWRITE;
	});

	public static int DictImport(long dict, string buffer, uint flags, object context) => On(dicts, dict, d =>
	{
		if (buffer == null)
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
	});

	static int ImportLine(Dict d, string l, uint n, uint flags, object ctx, Dictionary<string, uint> seen)
	{
		if (l.Trim().Length == 0 || l.StartsWith("#"))
			return ACTION_CONTINUE;
		string[] f = l.Split('\t');
		if (f.Length != 3)
			return Ask(d, ctx, IMPORT_BADLINEFORMAT, n, 0, l);
		string w = f[0].Trim(), t = f[1].Trim(), nat = f[2].Trim();
		if (w.Length == 0 || t.Length == 0)
			return Ask(d, ctx, w.Length == 0 ? IMPORT_EMPTYWORD : IMPORT_EMPTYTRANSCRIPTION, n, 0, l);
		int a = ACTION_CONTINUE;
		uint nature = 0;
		if (nat.Length == 0)
			a = Ask(d, ctx, IMPORT_EMPTYNATURE, n, 0, l);
		else if (!uint.TryParse(nat, out nature))
			a = Ask(d, ctx, IMPORT_INVALIDNATURENAME, n, 0, nat);
		else if (nature >= NumNatures)
			a = Ask(d, ctx, IMPORT_INVALIDNATURE, n, nature, null);
		string bad = a == ACTION_CONTINUE ? BadPhoneme(t) : null;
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
		d.Words[w] = new Entry { Trans = t, Nature = nature < NumNatures ? nature : 0 };
		d.Dirty = true;
		return a;
	}

	// With no callback the line is skipped.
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

	static int Now() => (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
}
