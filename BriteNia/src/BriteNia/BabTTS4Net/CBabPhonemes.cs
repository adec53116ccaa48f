using System;
using System.Runtime.CompilerServices;

namespace BriteNia.BabTTS4Net
{
	/// <summary>
	/// Summary description for BabPhoneme.
	/// </summary>
	internal class CBabPhoneme : IBabPhoneme 
	{
		private int		m_dwID;
		private string	m_szEngine;
		private string	m_szExample;
		private char	m_cIPA;

		/// <summary>
		/// Stores the values as given; null strings are not checked.
		/// </summary>
		internal CBabPhoneme(int id, string engine, char cIPA, string example)
		{
			m_dwID			= id;
			m_szEngine		= engine;
			m_szExample		= example;
			m_cIPA			= cIPA;
		}
		
		/// <summary>
		/// Return the ID of the phoneme.
		/// </summary>
		override public int ID
		{
			get{return m_dwID;}
		}
		/// <summary>
		/// Return the engine format of the phoneme.
		/// </summary>
		override public string EnginePhoneme
		{
			get{return m_szEngine;}
		}
		/// <summary>
		/// Return the IPA value of the phoneme.
		/// </summary>
		override public char IPASymbol
		{
			get{return m_cIPA;}
		}
		/// <summary>
		/// Return an example word for the phoneme.
		/// </summary>
		override public string ExampleWord
		{
			get{return m_szExample;}
		}	

	}


	/// <summary>
	/// Summary description for BabPhonemes.
	/// </summary>
	internal class CBabPhonemes : IBabPhonemes
	{
		private int nItems;
		private CBabPhoneme[] m_phonemesList;
		private IBabTTSNet m_tts;

		/// <summary>
		/// Internal constructor. Called in IBabTTSNet::Phonemes.
		/// </summary>
		internal CBabPhonemes(IBabTTSNet tts)
		{
			m_tts	= tts;
			// The count starts at zero and the list is never filled here, so Count stays 0 and the
			// indexer has no array to read.
			nItems  = 0;
		}

		/// <summary>
		/// Return the number of phonemes.
		/// </summary>
		override public uint Count
		{
			get	{return (uint)nItems;}
		}

		/// <summary>
		/// Return the current number of phonemes (meaningless in managed code)
		/// </summary>
		override public uint NumLoaded
		{
			// Reports the same value as Count.
			get {return (uint)nItems;}
		}


		/// <summary>
		/// Return a phoneme from an index.
		/// </summary>
		override public IBabPhoneme this [int idx]
		{
			get {return m_phonemesList[idx];}
		}
		
		/// <summary>
		/// Get an enumerator to enumerate the complete collection.
		/// </summary>
		override public System.Collections.IEnumerator GetEnumerator()
		{
			return new MyEnumerator(this);
		}
	}

	/// <summary>
	/// MyEnumerator class.
	/// </summary>
	internal class MyEnumerator : System.Collections.IEnumerator
	             
	{
		public MyEnumerator(IBabPhonemes coll)
		{
			collection = coll;
			// -1 puts the enumerator before the first item, so MoveNext must be called before
			// Current.
			nIndex		= -1;
		}

		virtual public void		Reset()
		{
			nIndex = -1;
		}

		virtual public bool		MoveNext()
		{
			nIndex++;
			// Compares as unsigned; the index starts at -1 and the first increment makes it 0, so
			// the cast is safe.
			bool ret = (((uint)nIndex)<collection.Count);
			GC.KeepAlive(this);
			return ret; 
		}

		virtual public object 	Current
		{
			get
			{
				// Any index outside 0 to Count-1 throws InvalidOperationException, both before the
				// first MoveNext and after the end.
				if(nIndex>=0 && ((uint)nIndex)<collection.Count)
				{
					object value=collection[nIndex];
					GC.KeepAlive(this);
					return value;
				}
				else
					throw new InvalidOperationException();
			}
		}
		#region private members
		private int nIndex;
		private IBabPhonemes 	collection;
		#endregion

	}
}
