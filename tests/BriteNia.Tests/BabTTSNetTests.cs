using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BriteNia.BabTTSNet;
using Xunit;
using static BriteNia.BabTTSNet.BabTtsError;

// The engine and its load state are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BriteNia.Tests
{
	public class BabTTSNetTests
	{
		internal const BabTtsWordType Noun = BabTtsWordType.BABTTSDICT_NATURE_NOUN;
		internal const BabTtsDictProcActions Skip = BabTtsDictProcActions.BABTTSDICTPROC_ACTION_CONTINUEANDSKIP;
		internal const BabTtsDictProcActions Stop = BabTtsDictProcActions.BABTTSDICTPROC_ACTION_STOP;
		internal const string BadLineBuffer = "one\tw V n\tnoun\nnot a line\nthree\tT r i\t1";
		internal static readonly string Voices = MakeVoices();

		// Alice has the Ex dictionary calls; Old (code page 1250) lacks them.
		static string MakeVoices()
		{
			string dir = NewDir();
			File.WriteAllText(Path.Combine(dir, "a.voice"), "Name=Alice\nLanguage=English\nGender=2\n");
			File.WriteAllText(Path.Combine(dir, "b.voice"), "Name=Old\nLanguage=Polish\nGender=1\nCodePage=1250\nDictEx=0\n");
			return dir;
		}

		internal static string NewDir()
		{
			string dir = Path.Combine(Path.GetTempPath(), "britenia-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		internal static void Load()
		{
			Helpers.AcaTTSPath = Voices;
			Helpers.Load();
		}

		static BabTTS Tts(string voice = "Alice")
		{
			Load();
			return new BabTTS(voice);
		}

		[Fact]
		public void LoadAndRelease()
		{
			Load();
			Assert.False(Helpers.Load());
			Helpers.Release();
			Assert.Throws<TTSCantCreateException>(() => new BabTTS());
			Helpers.AcaTTSPath = Path.Combine(Voices, "missing");
			Assert.False(Helpers.Load());
			using (BabTTS tts = Tts(null))
				Assert.Equal(new[] { "Alice", "Old" }, tts.VoiceList);
		}

		[Fact]
		public void InstanceReadsItsVoice()
		{
			using (BabTTS tts = Tts("old"))
			{
				Assert.Equal("Old", tts.InstanceInfo.Name);
				Assert.Equal(BabTtsGender.BABTTS_GENDER_MALE, tts.InstanceInfo.Gender);
				Assert.Equal(1250, tts.GetCodePage());
				Assert.Equal(E_BABTTS_NOVOICE, tts.Open("nobody"));
				Assert.Equal(E_BABTTS_NOERROR, tts.Open("Alice"));
				Assert.Equal(1252, tts.GetCodePage());
			}
			Assert.Throws<TTSCantCreateException>(() => new BabTTS("nobody"));
		}

		[Fact]
		public void DictionariesWalkFromOneAndUnloadAll()
		{
			string dir = NewDir();
			using (BabTTS tts = Tts())
			{
				tts.Dictionaries.Load(Path.Combine(dir, "a.dic"));
				tts.Dictionaries.Load(Path.Combine(dir, "b.dic"));
				Assert.Equal(new[] { "a.dic", "b.dic" }, tts.Dictionaries.Cast<BabDictionary>().Select(d => Path.GetFileName(d.Info.Filename)));
				Assert.Null(tts.Dictionaries[3]);
				Assert.Equal(E_BABTTS_NOERROR, tts.Dictionaries.UnloadAll());
				Assert.Empty(tts.Dictionaries);
			}
		}

		[Fact]
		public void FailedLoadReturnsNull()
		{
			string dir = NewDir(), file = Path.Combine(dir, "text.dic");
			File.WriteAllText(file, "not a dictionary");
			using (BabTTS tts = Tts())
			{
				Assert.Null(tts.Dictionaries.Load(file));
				Assert.Null(tts.Dictionaries.Load(Path.Combine(dir, "missing", "x.dic")));
				Assert.Equal(0, tts.Dictionaries.Count);
			}
		}

		[Fact]
		public void WordsAddLookUpAndRemove()
		{
			using (BabTTS tts = Tts())
			{
				BabDictionary d = tts.Dictionaries.Load(Path.Combine(NewDir(), "w.dic"));
				Assert.Equal(E_BABTTS_NOERROR, d.AddWord("café", "k a f e", Noun));
				Assert.Equal(E_BABTTS_NOERROR, d.GetWordTransEx("café", out string t, out BabTtsWordType type));
				Assert.Equal(("k a f e", Noun), (t, type));
				Assert.Equal(E_BABTTS_NOERROR, d.RemoveWordEx("café"));
				Assert.Equal(E_BABTTS_WORDNOTFOUND, d.GetWordTrans("café", out t, out type));
				Assert.Equal(E_BABTTS_WORDNOTFOUND, d.LastError);
				Assert.Equal(E_BABTTS_INVALIDPHONEME, d.AddWordEx("x", "ö", Noun));
			}
		}

		[Fact]
		public void EntriesWalkFromZero()
		{
			using (BabTTS tts = Tts())
			{
				BabDictionary d = tts.Dictionaries.Load(Path.Combine(NewDir(), "e.dic"));
				foreach (string w in new[] { "b", "c", "a" })
					d.AddWord(w, w, Noun);
				Assert.Equal(new[] { "a", "b", "c" }, d.Entries.Cast<string>());
				Assert.Equal("c", d.Entries[2]);
				Assert.Null(d.Entries[3]);
			}
		}

		[Fact]
		public void EntriesFallBackToPlainCallsWithoutEx()
		{
			using (BabTTS tts = Tts("Old"))
			{
				BabDictionary d = tts.Dictionaries.Load(Path.Combine(NewDir(), "o.dic"));
				d.AddWord("żal", "Z a l", Noun);
				string w = null;
				Assert.Equal(E_BABTTS_NOTIMPLEMENTED, d.GetEntryEx(0, ref w));
				Assert.Equal("żal", d.Entries[0]);
			}
		}

		[Fact]
		public void SaveAndLoadAgain()
		{
			string file = Path.Combine(NewDir(), "s.dic");
			using (BabTTS tts = Tts())
			{
				BabDictionary d = tts.Dictionaries.Load(file);
				d.AddWord("word", "w @ r d", Noun);
				d.Info = new BABTTSDICTINFO { Language = "English", Version = "2", Description = "test", Diconame = "mine" };
				Assert.Equal(1, d.IsModified);
				Assert.Equal(E_BABTTS_NOERROR, tts.Dictionaries.SaveAll());
				Assert.Equal(0, d.IsModified);
				tts.Dictionaries.UnloadAll();
				d = tts.Dictionaries.Load(file);
				Assert.Equal(E_BABTTS_NOERROR, d.GetWordTrans("word", out string t, out _));
				Assert.Equal(("w @ r d", "mine", 1u), (t, d.Info.Diconame, d.Info.dwRevision));
				Assert.Equal(E_BABTTS_NOERROR, d.Save(file + "2"));
				Assert.Equal(file + "2", d.Info.Filename);
			}
		}

		[Fact]
		public void ExportUnlessPasswordProtected()
		{
			string dir = NewDir(), file = Path.Combine(dir, "x.txt");
			using (BabTTS tts = Tts())
			{
				BabDictionary d = tts.Dictionaries.Load(Path.Combine(dir, "x.dic"));
				d.AddWord("word", "w @ r d", Noun);
				Assert.Equal(E_BABTTS_NOERROR, d.Export(file, BabTtsExportFlags.BABTTSDICT_EXPORT_NATURENAMES));
				Assert.Equal(new[] { "word\tw @ r d\tnoun" }, File.ReadAllLines(file));
				Assert.Equal(E_BABTTS_NOERROR, d.SetPassword(null, "pw"));
				Assert.Equal(E_BABTTS_PASSWORD, d.Export(file, 0));
				Assert.Equal(E_BABTTS_PASSWORD, d.SetPassword("bad", ""));
				Assert.Equal(E_BABTTS_NOERROR, d.SetPassword("pw", ""));
				Assert.Equal(E_BABTTS_NOERROR, d.Export(file, 0));
			}
		}

		[Fact]
		public void ImportFollowsTheBadLineHandler()
		{
			var lines = new List<uint>();
			BabTtsDictProcActions action = Stop;
			using (BabTTS tts = Tts())
			{
				tts.OnDictImportBadLineFormat += (dic, line, value) => { lines.Add(line); return action; };
				BabDictionary d = tts.Dictionaries.Load(Path.Combine(NewDir(), "i.dic"));
				Assert.Equal(E_BABTTS_ABORTED, d.Import(BadLineBuffer, 0));
				Assert.Equal(1, d.NumEntries);
				action = Skip;
				Assert.Equal(E_BABTTS_NOERROR, d.Import(BadLineBuffer, 0));
				Assert.Equal(new uint[] { 2, 2 }, lines);
				Assert.Equal(new[] { "one", "three" }, d.Entries.Cast<string>());
			}
		}

		[Fact]
		public void ImportWithoutHandlersSkipsProblemLines()
		{
			using (BabTTS tts = Tts())
			{
				BabDictionary d = tts.Dictionaries.Load(Path.Combine(NewDir(), "i.dic"));
				d.AddWord("one", "o l d", Noun);
				Assert.Equal(E_BABTTS_NOERROR, d.Import(BadLineBuffer + "\n\tx\t1\nfour\t\t1\nfive\tf\tbogus\nsix\tö\t1\nthree\tx\t1", 0));
				Assert.Equal(new[] { "one", "three" }, d.Entries.Cast<string>());
				d.GetWordTrans("one", out string t, out _);
				Assert.Equal("o l d", t);
			}
		}

		[Fact]
		public void ImportContinueTakesTheLine()
		{
			OverwriteInfo seen = null;
			using (BabTTS tts = Tts())
			{
				tts.OnDictImportOverWriteWordInfo += (dic, word, info) => { seen = info; return BabTtsDictProcActions.BABTTSDICTPROC_ACTION_CONTINUE; };
				tts.OnDictImportInvalidNatureName += (dic, line, value) => BabTtsDictProcActions.BABTTSDICTPROC_ACTION_CONTINUE;
				BabDictionary d = tts.Dictionaries.Load(Path.Combine(NewDir(), "c.dic"));
				d.AddWord("one", "o l d", Noun);
				Assert.Equal(E_BABTTS_NOERROR, d.Import("one\tn e w\tbogus", BabTtsImportFlags.BABTTSDICT_IMPORT_OVERWRITEINFO));
				Assert.Equal(("o l d", "n e w"), (seen.existing, seen.replace));
				d.GetWordTrans("one", out string t, out BabTtsWordType type);
				Assert.Equal(("n e w", BabTtsWordType.BABTTSDICT_NATURE_UNDEFINED), (t, type));
			}
		}

		[Fact]
		public void EnabledAndDefList()
		{
			string dir = NewDir();
			using (BabTTS tts = Tts())
			{
				BabDictionary a = tts.Dictionaries.Load(Path.Combine(dir, "a.dic"));
				tts.Dictionaries.Load(Path.Combine(dir, "b.dic"));
				Assert.Equal("a;b", tts.DictDefList);
				a.Enabled = false;
				Assert.Equal(E_BABTTS_NOERROR, a.LastError);
				Assert.Equal(BabTtsDictProperties.BABTTSDICT_PROP_DISABLED, a.Info.dwProperties);
				Assert.Equal("b", tts.DictDefList);
				tts.DictDefList = "b;a";
				tts.DictDefList = "b;zzz";
				Assert.Equal(E_BABTTS_NOTVALIDPARAMETER, tts.LastError);
				Assert.Equal("b;a", tts.DictDefList);
				a.Unload();
				a.Enabled = true;
				Assert.Equal(E_BABTTS_NOTVALIDPARAMETER, a.LastError);
			}
		}

		[Fact]
		public void EnumDescriptionsAndValues()
		{
			Assert.Equal("Noun", Helpers.GetEnumDescription(Noun));
			Assert.Equal("BABTTS_TYPE_CUSTOM", Helpers.GetEnumDescription(BabTtsType.BABTTS_TYPE_CUSTOM));
			Assert.Equal("Wrong password", Helpers.GetEnumDescription(E_BABTTS_PASSWORD));
			Assert.Equal(Noun, Helpers.GetEnumValue(typeof(BabTtsWordType), "Noun"));
			Assert.Null(Helpers.GetEnumValue(typeof(BabTtsWordType), "noun"));
		}

		[Fact]
		public void BundleHandsTheLicenceToTheEngine()
		{
			Helpers.Release();
			Helpers.Bundle("licence-text");
			Load();
			Assert.Equal("licence-text", BabTtsEngine.Licence);
			Assert.Equal("licence-text", BriteNia.BabTTS4Net.Helpers.m_licstring);
		}

		[Fact]
		public void SpeakRaisesTheTextEvents()
		{
			var log = new List<string>();
			using (BabTTS tts = Tts())
			{
				tts.OnTextBegin += i => { log.Add($"begin {i.dwPos} {i.dwLength}"); return 0; };
				tts.OnSentence += i => { log.Add($"sentence {i.dwPos} {i.dwLength}"); return 0; };
				tts.OnWord += i => { log.Add($"word {i.dwPos} {i.dwLength} {i.dwTimeStamp}"); return 0; };
				tts.OnTextEnd += () => { log.Add("textend"); return 0; };
				tts.OnEnd += () => { log.Add("end"); return 0; };
				Assert.Equal(E_BABTTS_NOERROR, tts.Speak("Hello world. Bye!"));
			}
			Assert.Equal(new[] { "begin 0 17", "sentence 0 12", "word 0 5 0", "word 6 5 400", "sentence 13 4", "word 13 3 800", "textend", "end" }, log);
		}

		[Fact]
		public void StopEndsAsyncSpeechWithoutTextEnd()
		{
			var words = 0;
			var textEnd = false;
			BabTtsError again = E_BABTTS_NOERROR;
			using (var ended = new ManualResetEventSlim())
			using (BabTTS tts = Tts())
			{
				tts.OnWord += i => { words++; again = tts.Speak("more"); tts.Stop(); return 0; };
				tts.OnTextEnd += () => { textEnd = true; return 0; };
				tts.OnEnd += () => { ended.Set(); return 0; };
				Assert.Equal(E_BABTTS_NOERROR, tts.Speak("one two three", true));
				Assert.True(ended.Wait(10000));
			}
			Assert.Equal((1, false, E_BABTTS_BUSY), (words, textEnd, again));
		}
	}
}
