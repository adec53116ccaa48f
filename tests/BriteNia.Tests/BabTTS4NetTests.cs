using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BriteNia.BabTTS4Net;
using BriteNia.BabTTSNet;
using Xunit;
using static BriteNia.BabTTSNet.BabTtsError;
using static BriteNia.Tests.BabTTSNetTests;

namespace BriteNia.Tests
{
	public class BabTTS4NetTests
	{
		static IBabTTSNet Tts(string voice = "Alice")
		{
			IHelpers.AcaTTSPath = Voices;
			IHelpers.Load();
			return IBabTTSNet.Create(voice);
		}

		[Fact]
		public void CreateReadsVoiceAndWalksDictionariesFromOne()
		{
			string dir = NewDir();
			IHelpers.Release();
			Assert.Throws<TTSCantCreateException>(() => IBabTTSNet.Create());
			using (IBabTTSNet tts = Tts("Old"))
			{
				Assert.Equal(new[] { "Alice", "Old" }, tts.VoiceList);
				Assert.Equal(("Old", 1250), (tts.InstanceInfo.Name, tts.GetCodePage()));
				tts.Dictionaries.Load(Path.Combine(dir, "a.dic"));
				tts.Dictionaries.Load(Path.Combine(dir, "b.dic"));
				Assert.Equal(new[] { "a.dic", "b.dic" }, tts.Dictionaries.Cast<IBabDictionary>().Select(d => Path.GetFileName(d.Info.Filename)));
				Assert.Null(tts.Dictionary[3]);
				Assert.Null(tts.Dictionaries.Load(Path.Combine(dir, "missing", "c.dic")));
				Assert.Equal(E_BABTTS_NOERROR, tts.Dictionaries.UnloadAll());
				Assert.Equal(0, tts.Dictionaries.Count);
			}
		}

		[Fact]
		public void WordsEntriesWithFallbackAndSaveLoad()
		{
			string file = Path.Combine(NewDir(), "w.dic");
			using (IBabTTSNet tts = Tts("Old"))
			{
				IBabDictionary d = tts.Dictionaries.Load(file);
				foreach (string w in new[] { "żal", "b", "a" })
					Assert.Equal(E_BABTTS_NOERROR, d.AddWord(w, "a", BabTtsWordType.BABTTSDICT_NATURE_NOUN));
				Assert.Equal(E_BABTTS_NOERROR, d.RemoveWord("b"));
				Assert.Equal(new[] { "a", "żal" }, d.Entries.Cast<string>());
				Assert.Equal(E_BABTTS_NOERROR, d.Save());
				Assert.Equal(0, d.IsModified);
				tts.Dictionaries.UnloadAll();
				d = tts.Dictionaries.Load(file);
				Assert.Equal(E_BABTTS_NOERROR, d.GetWordTrans("żal", out string t, out _));
				Assert.Equal(("a", 2), (t, d.NumEntries));
				Assert.Equal(E_BABTTS_WORDNOTFOUND, d.GetWordTrans("b", out t, out _));
			}
		}

		[Fact]
		public void ImportFollowsTheBadLineHandler()
		{
			var lines = new List<uint>();
			using (IBabTTSNet tts = Tts())
			{
				tts.OnDictImportBadLineFormat += (dic, line, value) => { lines.Add(line); return Stop; };
				IBabDictionary d = tts.Dictionaries.Load(Path.Combine(NewDir(), "i.dic"));
				Assert.Equal(E_BABTTS_ABORTED, d.Import(BadLineBuffer, 0));
				Assert.Equal((1, 2u), (d.NumEntries, lines.Single()));
			}
			using (IBabTTSNet tts = Tts())
			{
				IBabDictionary d = tts.Dictionaries.Load(Path.Combine(NewDir(), "i.dic"));
				Assert.Equal(E_BABTTS_NOERROR, d.Import(BadLineBuffer, 0));
				Assert.Equal(2, d.NumEntries);
			}
		}

		[Fact]
		public void EnabledDefListAndExport()
		{
			string dir = NewDir(), file = Path.Combine(dir, "x.txt");
			using (IBabTTSNet tts = Tts())
			{
				IBabDictionary a = tts.Dictionaries.Load(Path.Combine(dir, "a.dic"));
				tts.Dictionaries.Load(Path.Combine(dir, "b.dic"));
				a.AddWord("word", "w @ r d", BabTtsWordType.BABTTSDICT_NATURE_VERB);
				Assert.Equal(E_BABTTS_NOERROR, a.Export(file, 0));
				Assert.Equal(new[] { "word\tw @ r d\t2" }, File.ReadAllLines(file));
				a.Enabled = false;
				Assert.Equal(E_BABTTS_NOERROR, a.LastError);
				Assert.Equal("b", tts.DictDefList);
				tts.DictDefList = "zzz";
				Assert.Equal(E_BABTTS_NOTVALIDPARAMETER, tts.LastError);
				a.Unload();
				a.Enabled = true;
				Assert.Equal(E_BABTTS_NOTVALIDPARAMETER, a.LastError);
			}
		}
	}
}
