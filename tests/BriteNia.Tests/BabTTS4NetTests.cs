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
				Assert.Equal(("Old", 1250, 2), (tts.InstanceInfo.Name, tts.GetCodePage(), tts.VoiceList.Length));
				tts.Dictionaries.Load(Path.Combine(dir, "a.dic"));
				tts.Dictionaries.Load(Path.Combine(dir, "b.dic"));
				Assert.Null(tts.Dictionaries.Load(Path.Combine(dir, "missing", "c.dic")));
				Assert.Equal(new[] { "a.dic", "b.dic" }, tts.Dictionaries.Cast<IBabDictionary>().Select(d => Path.GetFileName(d.Info.Filename)));
				Assert.Null(tts.Dictionary[3]);
				Assert.Equal(E_BABTTS_NOERROR, tts.Dictionaries.UnloadAll());
				Assert.Equal(0, tts.Dictionaries.Count);
			}
		}

		[Fact]
		public void WordsEntriesWithFallbackSaveLoadAndExport()
		{
			string file = Path.Combine(NewDir(), "w.dic");
			using (IBabTTSNet tts = Tts("Old"))
			{
				IBabDictionary d = tts.Dictionaries.Load(file);
				foreach (string w in new[] { "żal", "b", "a" })
					d.AddWord(w, "a", Noun);
				Assert.Equal(E_BABTTS_NOERROR, d.RemoveWord("b"));
				Assert.Equal(new[] { "a", "żal" }, d.Entries.Cast<string>());
				Assert.Equal(E_BABTTS_NOERROR, d.Save());
				tts.Dictionaries.UnloadAll();
				d = tts.Dictionaries.Load(file);
				Assert.Equal(E_BABTTS_NOERROR, d.GetWordTrans("żal", out string t, out _));
				Assert.Equal(("a", 2, 0), (t, d.NumEntries, d.IsModified));
				Assert.Equal(E_BABTTS_NOERROR, d.Export(file + ".txt", 0));
				Assert.Equal("a\ta\t1", File.ReadLines(file + ".txt").First());
				((System.IDisposable)d).Dispose();
				((System.IDisposable)d).Dispose();
			}
		}

		[Fact]
		public void ImportEnabledAndDefList()
		{
			string dir = NewDir();
			using (IBabTTSNet tts = Tts())
			{
				IBabDictionary a = tts.Dictionaries.Load(Path.Combine(dir, "a.dic"));
				IBabDictionary b = tts.Dictionaries.Load(Path.Combine(dir, "b.dic"));
				Assert.Equal(E_BABTTS_NOERROR, a.Import(BadLineBuffer, 0));
				tts.OnDictImportBadLineFormat += (dic, line, value) => line == 2 ? Stop : 0;
				Assert.Equal(E_BABTTS_ABORTED, b.Import(BadLineBuffer, 0));
				Assert.Equal((2, 1), (a.NumEntries, b.NumEntries));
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
