/*
 * Holds one phoneme as a numeric ID, an engine string, a single IPA character and an example
 * string. All four are set in the constructor and exposed read-only, and Dispose has nothing to
 * release.
 */
using System;

namespace BriteNia.BabTTSNet
{
	public class BabPhoneme: IDisposable
	{
		private int    m_dwID;
		private string m_szEngine;
		/// <summary>
		/// Held as a single char, so it holds one UTF-16 code unit.
		/// </summary>
		private char   m_cIPA;
		private string m_szExample;

		public BabPhoneme(int ID, string  engine, char cIPA, string example)
		{
			m_dwID = ID;
			m_szEngine = engine;
			m_cIPA = cIPA;
			m_szExample = example;
		}


#region Members

		public int dwID
		{
			get
			{
				return m_dwID;
			}
		}
		public string szEngine
		{
			get
			{
				return m_szEngine;
			}
		}
		public char cIPA
		{
			get
			{
				return m_cIPA;
			}
		}
		public string szExample
		{
			get
			{
				return m_szExample;
			}
		}

		#endregion

		protected virtual void Dispose(bool disposing)
		{
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}

		#endregion
	}
}
