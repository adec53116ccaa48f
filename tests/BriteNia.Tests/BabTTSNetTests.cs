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
		internal const BabTtsDictProcActions Stop = BabTtsDictProcActions.BABTTSDICTPROC_ACTION_STOP;
		internal const string BadLineBuffer = "one\tw V n\t1\nnot a line\nthree\tT r i\t1";
		internal static readonly string Voices = MakeVoices();

		// Alice has the Ex dictionary calls; Old (code page 1250) lacks them.
		static string MakeVoices()
		{
			string dir = NewDir();
			File.WriteAllText(Path.Combine(dir, "a.voice"), "Name=Alice");
			File.WriteAllText(Path.Combine(dir, "b.voice"), "Name=Old\nCodePage=1250\nDictEx=0");
			return dir;
		}

		internal static string NewDir()
		{
			return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "britenia-" + Guid.NewGuid().ToString("N"))).FullName;
		}

		static BabTTS Tts(string voice = "Alice")
		{
			Helpers.AcaTTSPath = Voices;
			Helpers.Load();
			return new BabTTS(voice);
		}

		[Fact]
		public void LoadCreateAndRelease()
		{
			using (BabTTS tts = Tts("old"))
			{
				Assert.False(Helpers.Load());
				Assert.Equal(new[] { "Alice", "Old" }, tts.VoiceList);
				Assert.Equal(("Old", 1250), (tts.InstanceInfo.Name, tts.GetCodePage()));
				Assert.Equal(E_BABTTS_NOVOICE, tts.Open("nobody"));
			}
			Helpers.Release();
			Assert.Throws<TTSCantCreateException>(() => new BabTTS());
			Helpers.AcaTTSPath = Path.Combine(Voices, "missing");
			Assert.False(Helpers.Load());
		}

		[Fact]
		public void DictionariesWalkFromOneAndFailedLoadsGiveNull()
		{
			string dir = NewDir(), text = Path.Combine(dir, "text.dic");
			File.WriteAllText(text, "not a dictionary");
			using (BabTTS tts = Tts())
			{
				tts.Dictionaries.Load(Path.Combine(dir, "a.dic"));
				tts.Dictionaries.Load(Path.Combine(dir, "b.dic"));
				Assert.Null(tts.Dictionaries.Load(text));
				Assert.Null(tts.Dictionaries.Load(Path.Combine(dir, "missing", "x.dic")));
				Assert.Equal(new[] { "a.dic", "b.dic" }, tts.Dictionaries.Cast<BabDictionary>().Select(d => Path.GetFileName(d.Info.Filename)));
				Assert.Null(tts.Dictionaries[3]);
				Assert.Equal(E_BABTTS_NOERROR, tts.Dictionaries.UnloadAll());
				Assert.Empty(tts.Dictionaries);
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
				d.Dispose();
				d.Dispose();
			}
		}

		[Fact]
		public void EntriesWalkFromZeroAndFallBackToPlainCalls()
		{
			using (BabTTS tts = Tts("Old"))
			{
				BabDictionary d = tts.Dictionaries.Load(Path.Combine(NewDir(), "e.dic"));
				foreach (string w in new[] { "b", "żal", "a" })
					d.AddWord(w, "a", Noun);
				string word = null;
				Assert.Equal(E_BABTTS_NOTIMPLEMENTED, d.GetEntryEx(0, ref word));
				Assert.Equal(new[] { "a", "b", "żal" }, d.Entries.Cast<string>());
				Assert.Null(d.Entries[3]);
			}
		}

		[Fact]
		public void SaveLoadAgainAndExportUnlessProtected()
		{
			string file = Path.Combine(NewDir(), "s.dic");
			using (BabTTS tts = Tts())
			{
				BabDictionary d = tts.Dictionaries.Load(file);
				d.AddWord("word", "w @ r d", Noun);
				d.Info = new BABTTSDICTINFO { Diconame = "mine" };
				Assert.Equal(E_BABTTS_NOERROR, tts.Dictionaries.SaveAll());
				Assert.Equal(0, d.IsModified);
				tts.Dictionaries.UnloadAll();
				d = tts.Dictionaries.Load(file);
				d.GetWordTrans("word", out string t, out _);
				Assert.Equal(("w @ r d", "mine", 1u), (t, d.Info.Diconame, d.Info.dwRevision));
				d.SetPassword(null, "pw");
				Assert.Equal(E_BABTTS_PASSWORD, d.Export(file, 0));
				Assert.Equal(E_BABTTS_PASSWORD, d.SetPassword("bad", ""));
				d.SetPassword("pw", "");
				Assert.Equal(E_BABTTS_NOERROR, d.Export(file, 0));
				Assert.Equal(new[] { "word\tw @ r d\t1" }, File.ReadAllLines(file));
			}
		}

		[Fact]
		public void ImportFollowsTheHandlersAndSkipsWithoutThem()
		{
			var lines = new List<uint>();
			OverwriteInfo seen = null;
			using (BabTTS tts = Tts())
			{
				BabDictionary d = tts.Dictionaries.Load(Path.Combine(NewDir(), "i.dic"));
				tts.OnDictImportBadLineFormat += (dic, line, value) => { lines.Add(line); return Stop; };
				Assert.Equal(E_BABTTS_ABORTED, d.Import(BadLineBuffer, 0));
				Assert.Equal((1, 2u), (d.NumEntries, lines.Single()));
				tts.OnDictImportOverWriteWordInfo += (dic, word, info) => { seen = info; return BabTtsDictProcActions.BABTTSDICTPROC_ACTION_CONTINUE; };
				Assert.Equal(E_BABTTS_NOERROR, d.Import("one\tn e w\t2", BabTtsImportFlags.BABTTSDICT_IMPORT_OVERWRITEINFO));
				Assert.Equal(("w V n", "n e w"), (seen.existing, seen.replace));
				d.GetWordTrans("one", out string t, out BabTtsWordType type);
				Assert.Equal(("n e w", BabTtsWordType.BABTTSDICT_NATURE_VERB), (t, type));
			}
			using (BabTTS tts = Tts())
			{
				BabDictionary d = tts.Dictionaries.Load(Path.Combine(NewDir(), "i.dic"));
				Assert.Equal(E_BABTTS_NOERROR, d.Import(BadLineBuffer, 0));
				Assert.Equal(new[] { "one", "three" }, d.Entries.Cast<string>());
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
		public void EnumDescriptionsValuesAndBundle()
		{
			Assert.Equal("Noun", Helpers.GetEnumDescription(Noun));
			Assert.Equal("BABTTS_TYPE_CUSTOM", Helpers.GetEnumDescription(BabTtsType.BABTTS_TYPE_CUSTOM));
			Assert.Equal(new[] { "No error", "Not a valid parameter", "Not implemented" }, new Enum[] { BabTTSErr_ok, BabTTSErr_bad_filename, BabTTSErr_file_empty }.Select(Helpers.GetEnumDescription));
			Assert.Equal(Noun, Helpers.GetEnumValue(typeof(BabTtsWordType), "Noun"));
			Assert.Null(Helpers.GetEnumValue(typeof(BabTtsWordType), "noun"));
			Helpers.Release();
			Helpers.Bundle("licence");
			Tts().Dispose();
		}

		[Fact]
		public void SpeakRaisesTheTextEventsAndStopEndsAsyncSpeech()
		{
			var log = new List<string>();
			BabTtsError again = E_BABTTS_NOERROR;
			using (var ended = new ManualResetEventSlim())
			using (BabTTS tts = Tts())
			{
				tts.OnTextBegin += i => { log.Add($"begin {i.dwLength}"); return 0; };
				tts.OnSentence += i => { log.Add($"sentence {i.dwPos} {i.dwLength}"); return 0; };
				tts.OnWord += i => { log.Add($"word {i.dwPos} {i.dwTimeStamp}"); return 0; };
				tts.OnTextEnd += () => { log.Add("textend"); return 0; };
				tts.OnEnd += () => { log.Add("end"); ended.Set(); return 0; };
				tts.Speak("Hi you. Bye!");
				Assert.Equal(new[] { "begin 12", "sentence 0 7", "word 0 0", "word 3 400", "sentence 8 4", "word 8 800", "textend", "end" }, log);
				log.Clear();
				ended.Reset();
				tts.OnWord += i => { again = tts.Speak("more"); tts.Stop(); return 0; };
				Assert.Equal(E_BABTTS_NOERROR, tts.Speak("one two", true));
				Assert.True(ended.Wait(10000));
			}
			Assert.Equal((E_BABTTS_BUSY, "begin 7,sentence 0 7,word 0 0,end"), (again, string.Join(",", log)));
		}
	}
}
