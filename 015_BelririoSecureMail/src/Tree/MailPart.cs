/*
 * A window onto a byte array bounded by inclusive start and end indexes, so pieces of a message
 * can be searched and sliced without copying. Every index passed to IndexOf, Subpart, GetRange and
 * the indexer counts from StartIndex, not from the array's start. Subpart returns another window
 * on the same array, while GetRange and GetBytes return copies, and the indexer setter writes into
 * the shared array.
 */
using System;

using Belririo;

namespace Belririo.SecureMail.Tree
{
	public class MailPart
	{
		public MailPart(byte[] Mail, int StartIndex, int EndIndex)
		{
			// An empty array gives a zero-length part, which MailPart(byte[]) requests with
			// indexes 0 and -1; every other range must lie inside the array with start not after
			// end.
			if (StartIndex == 0 && EndIndex == -1 && Mail.Length == 0)
			{	// Special case
				m_aMail = Mail;
				m_nStartIndex = m_nEndIndex = m_nLength = 0;
				return;
			}

			if (StartIndex < 0 || EndIndex >= Mail.Length || StartIndex > EndIndex)
			{
				throw new IndexOutOfRangeException("The index is out of range in Belririo.SecureMail.Tree.MailPart.");
			}
			m_aMail = Mail;
			m_nStartIndex = StartIndex;
			m_nEndIndex = EndIndex;
			// Ends are inclusive, so indexes 3 to 7 give a length of 5.
			m_nLength = EndIndex - StartIndex + 1;
		}
		public MailPart(byte[] Mail) : this(Mail, 0, Mail.Length-1) { }

		public int StartIndex { get { return m_nStartIndex; } }
		public int EndIndex { get { return m_nEndIndex; } }
		public byte[] Mail { get { return m_aMail; } }
		public int Length { get { return m_nLength; } }

		/// <summary>
		/// Naive search: on a mismatch the scan steps back by the matched count and restarts one
		/// byte after the previous start. For "ab" in "aab", index 0 matches 'a', index 1 fails
		/// against 'b', the scan restarts at 1 and returns 1. An empty pattern returns StartIndex;
		/// no full match within Count bytes returns -1.
		/// </summary>
		public int IndexOf(byte[] Pattern, int StartIndex, int Count)
		{
			int MatchStart	= StartIndex;	// Current start position

			int End			= (StartIndex + Count);

			int SearchLen	= this.Length;
			int PatternLen	= Pattern.Length;

			// For each char in the search string 
			// starting at (zero based) character position "index"
			int j = 0;	// Matching position in the pattern
			for(int i = StartIndex; i < SearchLen && i < End && j < PatternLen; i++)
			{
				// For each char in the search pattern
				// check the character in the search string (index+j)
				// against the current character in the pattern

				if(this[MatchStart + j] == Pattern[j])
				{
					j++;
				}
				else
				{
					i -= j;
					j = 0;
					MatchStart = (i + 1);
					continue;
				}
			}
			if(j >= Pattern.Length)
			{
				return MatchStart;
			}
			return -1;
		}
		public int IndexOf(byte[] Pattern, int StartIndex) { return IndexOf(Pattern, StartIndex, this.Length - StartIndex); }
		public int IndexOf(byte[] Pattern) { return IndexOf(Pattern, 0, this.Length); }

		/// <summary>
		/// Both bounds are relative and inclusive; on a part spanning array bytes 100 to 199,
		/// Subpart(10, 19) covers bytes 110 to 119 of the same array.
		/// </summary>
		public MailPart Subpart(int StartIndex, int EndIndex)
		{
			if (StartIndex < 0 || StartIndex + this.StartIndex > this.EndIndex 
				|| EndIndex >= this.Length || StartIndex > EndIndex)
			{
				throw new IndexOutOfRangeException("The index is out of range in Belririo.SecureMail.Tree.MailPart.");
			}
			return new MailPart(this.Mail, this.StartIndex + StartIndex, this.StartIndex + EndIndex);
		}
		public MailPart Subpart(int StartIndex)
		{
			if (StartIndex < 0 || StartIndex + this.StartIndex > this.EndIndex)
			{
				throw new IndexOutOfRangeException("The index is out of range in Belririo.SecureMail.Tree.MailPart.");
			}
			return new MailPart(this.Mail, this.StartIndex + StartIndex, this.EndIndex);
		}

		public byte [] GetRange(int StartIndex, int EndIndex)
		{
			if (StartIndex < 0 || StartIndex + this.StartIndex > this.EndIndex 
				|| EndIndex >= this.Length || StartIndex > EndIndex)
			{
				throw new IndexOutOfRangeException("The index is out of range in Belririo.SecureMail.Tree.MailPart.");
			}
			byte [] ret = new byte[EndIndex - StartIndex + 1];

			Array.Copy(Mail, (this.StartIndex + StartIndex), ret, 0, (EndIndex - StartIndex + 1));

			return ret;
		}
		public byte [] GetRange(int StartIndex)
		{ return GetRange(StartIndex, this.Length - 1); }

		public byte [] GetBytes()
		{
			byte [] ret = new byte[this.Length];
			Array.Copy(Mail, StartIndex, ret, 0, Length);
			return ret;
		}

		/// <summary>
		/// Only the array's own bounds are checked, so an index past Length reaches bytes outside
		/// this part.
		/// </summary>
		public byte this[int Index] 
		{ 
			get { return Mail[Index + StartIndex]; }
			set { Mail[Index + StartIndex] = value; }
		}

		private int		m_nStartIndex;
		private int		m_nEndIndex;
		private byte	[] m_aMail;
		private int		m_nLength;
	}
}
