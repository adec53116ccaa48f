/*
 * Zero-based, read-only collection of BabPhoneme objects tied to one engine. Count and NumLoaded
 * both return nItems, which the constructor sets to 0. The enumerator uses nItems as its bound and
 * reads each item through the indexer from m_phonemesList.
 */
using System;
using System.Collections;

namespace BriteNia.BabTTSNet
{
	[System.ComponentModel.Description("List of Phonemes")]
	public class BabPhonemes :IEnumerable , IDisposable
	{
		private int					nItems;			//	number of phonemes

		private BabPhoneme[]		m_phonemesList;
		private BabTTS 				m_tts;
		
		#region constructor

		public BabPhonemes(BabTTS tts)
		{
			m_tts = tts;
			nItems = 0;
		}
		#endregion

		#region Members
		public int Count
		{
			get
			{
				return nItems;
			}
		}
		public int NumLoaded
		{
			get
			{
				return nItems;
			}
		}
		/// <summary>
		/// Reads the array directly without checking nItems; an index outside the array throws
		/// IndexOutOfRangeException.
		/// </summary>
		public BabPhoneme this[int idx]
		{
			get{ return m_phonemesList[idx];}
		}
#endregion


		#region IEnumerable Members

		public virtual IEnumerator GetEnumerator()
		{
			return new MyEnumerator(this);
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

		#region My MyEnumerator class
		public class MyEnumerator :IEnumerator
		{
			private int nIndex;
			BabPhonemes collection;
			public MyEnumerator(BabPhonemes coll)
			{
				collection = coll;
				nIndex = -1;
			}

			#region IEnumerator Members
			public virtual void Reset()
			{
				nIndex = -1;
			}

			/// <summary>
			/// Increments before comparing, so from -1 with 3 items it yields 0, 1, 2 and returns
			/// false on the fourth call; with nItems 0 the first call returns false.
			/// </summary>
			public virtual bool MoveNext()
			{
				nIndex ++;
				int nSize = collection.NumLoaded;
				bool bRes = (nIndex < nSize);
				GC.KeepAlive(this);
				return bRes;
			}

			public virtual object Current
			{
				get
				{
					// Current throws before the first MoveNext and after the end.
					if (nIndex != -1)
					{
						int nSize = collection.NumLoaded;
						
						if(nIndex<nSize)
						{
							object res = collection[nIndex];
							GC.KeepAlive(this);
							return res;
						}
					}
					throw new InvalidOperationException();
				}
			}
		#endregion
		}
		#endregion
	}
}
