using System;
using System.IO;
using BriteNia.BabTTSNet;

// Loads the engine (voices from the voices folder beside the program), loads the dictionary file named on the
// command line (a new one starts empty), adds the word, saves and prints the entries.
internal static class Program
{
	private static int Main(string[] args)
	{
		if (args.Length != 3)
		{
			Console.Error.WriteLine("usage: BriteNiaExample <dictionary-file> <word> <transcription>");
			return 2;
		}
		Helpers.AcaTTSPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "voices");
		if (!Helpers.Load())
		{
			Console.Error.WriteLine("cannot load the engine from " + Helpers.AcaTTSPath);
			return 1;
		}
		using (BabTTS tts = new BabTTS())
		{
			BabDictionary dic = tts.Dictionaries.Load(args[0]);
			if (dic == null)
			{
				Console.Error.WriteLine("cannot load " + args[0]);
				return 1;
			}
			BabTtsError res = dic.AddWordEx(args[1], args[2], BabTtsWordType.BABTTSDICT_NATURE_NOUN);
			if (res == BabTtsError.E_BABTTS_NOERROR)
				res = dic.Save();
			if (res != BabTtsError.E_BABTTS_NOERROR)
			{
				Console.Error.WriteLine(Helpers.GetEnumDescription(res));
				return 1;
			}
			foreach (string word in dic.Entries)
			{
				dic.GetWordTransEx(word, out string transcription, out BabTtsWordType type);
				Console.WriteLine(word + "\t" + transcription + "\t" + Helpers.GetEnumDescription(type));
			}
		}
		Helpers.Release();
		return 0;
	}
}
