// Stand-in for CodeBase's Data4 class: one open handle on an xBase table, with its own record
// buffer and position. Changes to the buffer are written when the handle moves, unlocks or
// closes (as d4flush does). Navigation follows the selected tag, or record order when none is
// selected; seek positions on the first tag entry whose key is >= the search key and returns
// r4success (0) when the key matches, r4after when it stopped on a greater key, r4eof when none.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace CodeBase
{
	public class Data4
	{
		public Data4()
		{
		}

		#region open, create, close

		public int open(ref Code4 oCode, string strName)
		{
			if(m_oTable != null)
				close();
			if(oCode.errorCode < 0)
				return Code4.e4codeBase;
			int nRes;
			TableFile oTable = TableFile.Open(strName, out nRes);
			if(oTable == null)
				return oCode.Error(nRes);
			Attach(oCode, oTable);
			return 0;
		}

		/// <summary>Creates the table (refused when the file exists) and leaves it open.</summary>
		public int create(ref Code4 oCode, string strName, ref Field4info oFields, ref Tag4info oTags)
		{
			if(m_oTable != null)
				close();
			if(oCode.errorCode < 0)
				return Code4.e4codeBase;
			int nRes;
			TableFile oTable = TableFile.Create(strName, oFields.m_aFields, oTags == null ? new List<TagDef>() : oTags.m_aTags, out nRes);
			if(oTable == null)
				return oCode.Error(nRes);
			Attach(oCode, oTable);
			return 0;
		}

		private void Attach(Code4 oCode, TableFile oTable)
		{
			m_oCode = oCode;
			m_oTable = oTable;
			m_aBuffer = oTable.BlankRecord();
			m_aDirty = new bool[oTable.m_aFields.Count];
			m_aMemos = new Dictionary<int, byte[]>();
			m_oRow = null;
			m_bEof = false;
			m_bAppending = false;
			m_bChanged = false;
			m_oTag = null;
			oCode.Register(this);
		}

		/// <summary>Writes pending changes, drops this handle's locks and closes it. Closing twice is harmless.</summary>
		public int close()
		{
			if(m_oTable == null)
				return 0;
			m_oCode.Unregister(this);
			return CloseFromCode();
		}

		internal int CloseFromCode()
		{
			if(m_oTable == null)
				return 0;
			int nRes = Flush();
			m_oTable.Unlock(this);
			m_oTable.Release();
			m_oTable = null;
			return nRes;
		}

		#endregion

		#region positioning

		public int top()
		{
			int nRes = Prepare();
			if(nRes != 0)
				return nRes;
			lock(m_oTable)
			{
				if(m_oTag == null)
				{
					if(m_oTable.RecCount == 0)
						return GoEof();
					Go(m_oTable.RowAt(1));
					return 0;
				}
				if(m_oTag.m_aEntries.Count == 0)
					return GoEof();
				Go(m_oTag.m_aEntries[0].m_oRow);
				return 0;
			}
		}

		public int skip()
		{
			return skip(1);
		}

		public int skip(int nCount)
		{
			int nRes = Prepare();
			if(nRes != 0)
				return nRes;
			lock(m_oTable)
			{
				int nRecords = m_oTable.RecCount;
				if(m_oTag == null)
				{
					int nTarget;
					if(m_bEof)
					{
						if(nCount >= 0)
							return Code4.r4eof;
						nTarget = nRecords + 1 + nCount;
					}
					else if(m_oRow == null)
						nTarget = nCount;
					else if(!m_oRow.m_bRemoved)
						nTarget = m_oRow.m_nRecNo + nCount;
					else
					{
						// The row was packed out: it sits between the rows around it.
						int nBefore = m_oTable.RowsBefore(m_oRow.m_nSeq);
						nTarget = nCount > 0 ? nBefore + nCount : nBefore + 1 + nCount;
					}
					if(nTarget > nRecords)
						return GoEof();
					if(nTarget < 1)
					{
						if(nRecords == 0)
							return GoEof();
						Go(m_oTable.RowAt(1));
						m_bBof = true;
						return Code4.r4bof;
					}
					Go(m_oTable.RowAt(nTarget));
					return 0;
				}

				List<TagEntry> aEntries = m_oTag.m_aEntries;
				int nIndex;
				if(m_bEof)
				{
					if(nCount >= 0)
						return Code4.r4eof;
					nIndex = aEntries.Count + nCount;
				}
				else if(m_oRow == null)
					nIndex = nCount - 1;
				else
				{
					// A record that is not in the tag (filtered out, or packed out) sits between
					// the entries around its key.
					bool bExact;
					object oKey;
					int nPos = TagPosition(m_oTag, out bExact, out oKey);
					nIndex = bExact ? nPos + nCount : (nCount > 0 ? nPos + nCount - 1 : nPos + nCount);
				}
				if(nIndex >= aEntries.Count)
					return GoEof();
				if(nIndex < 0)
				{
					if(aEntries.Count == 0)
						return GoEof();
					Go(aEntries[0].m_oRow);
					m_bBof = true;
					return Code4.r4bof;
				}
				Go(aEntries[nIndex].m_oRow);
				return 0;
			}
		}

		/// <summary>Selects a tag by name (any case); null or "" selects record order.</summary>
		public void select(string strTag)
		{
			if(m_oTable == null)
				return;
			if(String.IsNullOrEmpty(strTag))
			{
				m_oTag = null;
				return;
			}
			m_oTag = m_oTable.FindTag(strTag);
			if(m_oTag == null)
				m_oCode.Error(Code4.e4tagName);
		}

		public int seek(string strKey)
		{
			return SeekKey(strKey, -1);
		}

		public int seek(int nKey)
		{
			return SeekKey((double)nKey, -1);
		}

		public int seek(double dKey)
		{
			return SeekKey(dKey, -1);
		}

		/// <summary>Seeks with exactly nLen characters of the key (padded with blanks or cut).</summary>
		public int seekN(string strKey, int nLen)
		{
			return SeekKey(FixLength(strKey, nLen), nLen);
		}

		/// <summary>
		/// When the current record's key matches, moves to the next tag entry and returns 0 if its
		/// key matches too (r4after or r4eof if not); otherwise it seeks like seek().
		/// </summary>
		public int seekNext(string strKey)
		{
			return SeekNextKey(strKey, -1);
		}

		public int seekNext(int nKey)
		{
			return SeekNextKey((double)nKey, -1);
		}

		public int seekNext(double dKey)
		{
			return SeekNextKey(dKey, -1);
		}

		private static string FixLength(string strKey, int nLen)
		{
			if(strKey == null)
				strKey = "";
			if(nLen < 0)
				return strKey;
			return strKey.Length >= nLen ? strKey.Substring(0, nLen) : strKey.PadRight(nLen);
		}

		private int SeekKey(object oKey, int nLen)
		{
			int nRes = Prepare();
			if(nRes != 0)
				return nRes;
			lock(m_oTable)
			{
				TagDef oTag = SeekTag();
				if(oTag == null)
					return Code4.r4noTag;
				object oSearch = SearchKey(oTag, oKey, ref nLen);
				List<TagEntry> aEntries = oTag.m_aEntries;
				int nLo = 0, nHi = aEntries.Count;
				while(nLo < nHi)
				{
					int nMid = (nLo + nHi) / 2;
					if(KeyCompare(aEntries[nMid].m_oKey, oSearch, nLen) < 0)
						nLo = nMid + 1;
					else
						nHi = nMid;
				}
				if(nLo >= aEntries.Count)
					return GoEof();
				Go(aEntries[nLo].m_oRow);
				return KeyCompare(aEntries[nLo].m_oKey, oSearch, nLen) == 0 ? Code4.r4success : Code4.r4after;
			}
		}

		private int SeekNextKey(object oKey, int nLen)
		{
			int nRes = Prepare();
			if(nRes != 0)
				return nRes;
			lock(m_oTable)
			{
				TagDef oTag = SeekTag();
				if(oTag == null)
					return Code4.r4noTag;
				int nSearchLen = nLen;
				object oSearch = SearchKey(oTag, oKey, ref nSearchLen);
				if(!m_bEof && !m_bAppending && m_oRow != null)
				{
					bool bExact;
					object oCurrent;
					int nPos = TagPosition(oTag, out bExact, out oCurrent);
					if(KeyCompare(oCurrent, oSearch, nSearchLen) == 0)
					{
						// The entry after the current record's place in the tag.
						int nNext = bExact ? nPos + 1 : nPos;
						if(nNext >= oTag.m_aEntries.Count)
							return GoEof();
						Go(oTag.m_aEntries[nNext].m_oRow);
						return KeyCompare(oTag.m_aEntries[nNext].m_oKey, oSearch, nSearchLen) == 0 ? Code4.r4success : Code4.r4after;
					}
				}
				return SeekKey(oKey, nLen);
			}
		}

		/// <summary>The selected tag, or the first tag when none is selected.</summary>
		private TagDef SeekTag()
		{
			if(m_oTag != null)
				return m_oTag;
			return m_oTable.m_aTags.Count > 0 ? m_oTable.m_aTags[0] : null;
		}

		/// <summary>Turns a search value into the tag's key kind; nLen becomes the text length compared.</summary>
		private static object SearchKey(TagDef oTag, object oKey, ref int nLen)
		{
			switch(oTag.m_chKeyType)
			{
				case 'C':
				{
					string strKey = (oKey is double) ? ((double)oKey).ToString(CultureInfo.InvariantCulture) : (string)oKey;
					if(strKey.Length > oTag.m_nKeyLen)
						strKey = strKey.Substring(0, oTag.m_nKeyLen);
					nLen = strKey.Length;
					return strKey;
				}
				case 'N':
				{
					if(oKey is double)
						return oKey;
					double dKey;
					Double.TryParse(((string)oKey).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out dKey);
					return dKey;
				}
				case 'T':
					return (oKey is string) ? Field4.ParseDateTime((string)oKey) : (long)(double)oKey;
				default:
					return oKey;
			}
		}

		private static int KeyCompare(object oEntry, object oSearch, int nLen)
		{
			if(oEntry is string && oSearch is string)
				return String.CompareOrdinal((string)oEntry, 0, (string)oSearch, 0, nLen);
			return Expr4.Compare(oEntry, oSearch);
		}

		/// <summary>Where the current record stands in a tag; bExact when it has an entry there.</summary>
		private int TagPosition(TagDef oTag, out bool bExact, out object oKey)
		{
			oKey = oTag.m_oKey(m_oRow.m_aData);
			int nPos = oTag.LowerBound(oKey, m_oRow.m_nSeq);
			bExact = nPos < oTag.m_aEntries.Count && oTag.m_aEntries[nPos].m_oRow == m_oRow;
			return nPos;
		}

		private void Go(Row oRow)
		{
			m_aBuffer = m_oTable.CopyRecord(oRow);
			m_oRow = oRow;
			m_bEof = false;
			m_bBof = false;
			ClearChanges();
		}

		private int GoEof()
		{
			m_aBuffer = m_oTable.BlankRecord();
			m_oRow = null;
			m_bEof = true;
			m_bBof = false;
			ClearChanges();
			return Code4.r4eof;
		}

		#endregion

		#region writing

		/// <summary>Starts a new record; the buffer keeps the current values except memos.</summary>
		public int appendStart()
		{
			int nRes = Prepare();
			if(nRes != 0)
				return nRes;
			ClearChanges();
			m_aBuffer[0] = (byte)' ';
			foreach(FieldDef oField in m_oTable.m_aFields)
				if(oField.IsMemo)
					oField.Blank(m_aBuffer);
			m_bAppending = true;
			m_bChanged = true;
			m_oRow = null;
			m_bEof = false;
			return 0;
		}

		/// <summary>Adds the record started by appendStart and makes it current.</summary>
		public int append()
		{
			if(m_oTable == null)
				return Code4.e4data;
			if(m_oCode.errorCode < 0)
				return Code4.e4codeBase;
			if(!m_bAppending)
				return m_oCode.Error(Code4.e4append);
			Row oNew;
			int nRes = m_oTable.Append(this, m_aBuffer, m_aMemos, out oNew);
			m_bAppending = false;
			if(nRes != 0)
			{
				// The buffer keeps the values; the handle stands at end of file.
				m_bChanged = false;
				m_oRow = null;
				m_bEof = true;
				return m_oCode.Error(nRes);
			}
			Go(oNew);
			return 0;
		}

		/// <summary>Blanks every field of the record buffer.</summary>
		public void blank()
		{
			if(m_oTable == null)
				return;
			byte chDeleted = m_aBuffer[0];
			m_aBuffer = m_oTable.BlankRecord();
			m_aBuffer[0] = chDeleted;
			m_aMemos.Clear();
			for(int i = 0; i < m_aDirty.Length; i++)
				m_aDirty[i] = true;
			m_bChanged = true;
		}

		/// <summary>Marks the current record deleted; pack removes it.</summary>
		public void deleteRec()
		{
			if(m_oTable == null || m_bEof || (!m_bAppending && m_oRow == null))
				return;
			m_aBuffer[0] = (byte)'*';
			m_bDeletedDirty = true;
			m_bChanged = true;
		}

		/// <summary>Removes deleted records; the handle is then on the first record.</summary>
		public int pack()
		{
			int nRes = Prepare();
			if(nRes != 0)
				return nRes;
			nRes = m_oTable.Pack(this);
			if(nRes != 0)
				return m_oCode.Error(nRes);
			lock(m_oTable)
			{
				if(m_oTable.RecCount == 0)
					GoEof();
				else
					Go(m_oTable.RowAt(1));
			}
			return 0;
		}

		/// <summary>Writes the changed fields of the buffer to the record (d4flush).</summary>
		private int Flush()
		{
			if(!m_bChanged)
				return 0;
			if(m_bAppending)
			{
				// Moving away from appendStart without append drops the new record.
				m_bAppending = false;
				ClearChanges();
				return 0;
			}
			if(m_oRow == null || m_bEof)
			{
				ClearChanges();
				return 0;
			}
			int nRes = m_oTable.Write(this, m_oRow, m_aBuffer, m_aDirty, m_bDeletedDirty, m_aMemos);
			if(nRes != 0)
				return m_oCode.Error(nRes);
			m_aBuffer = m_oTable.CopyRecord(m_oRow);
			ClearChanges();
			return 0;
		}

		private void ClearChanges()
		{
			for(int i = 0; i < m_aDirty.Length; i++)
				m_aDirty[i] = false;
			m_bDeletedDirty = false;
			m_aMemos.Clear();
			m_bChanged = false;
		}

		/// <summary>Common start of a call that moves or writes: open, no pending error, changes flushed.</summary>
		private int Prepare()
		{
			if(m_oTable == null)
				return Code4.e4data;
			if(m_oCode.errorCode < 0)
				return Code4.e4codeBase;
			return Flush();
		}

		#endregion

		#region locks and counts

		/// <summary>Locks the whole table for this thread (waits while another thread holds a lock on it).</summary>
		public int lockAll()
		{
			if(m_oTable == null)
				return Code4.e4data;
			if(m_oCode.errorCode < 0)
				return Code4.e4codeBase;
			return m_oTable.Lock(this, 0);
		}

		public int lockRecord(int nRecNo)
		{
			if(m_oTable == null)
				return Code4.e4data;
			if(m_oCode.errorCode < 0)
				return Code4.e4codeBase;
			return m_oTable.Lock(this, nRecNo);
		}

		/// <summary>Writes pending changes, then drops every lock this handle holds.</summary>
		public int unlock()
		{
			if(m_oTable == null)
				return 0;
			int nRes = (m_oCode.errorCode < 0) ? 0 : Flush();
			m_oTable.Unlock(this);
			return nRes;
		}

		public int recNo()
		{
			if(m_oTable == null)
				return -1;
			if(m_bAppending)
				return 0;
			if(m_bEof)
				return m_oTable.RecCount + 1;
			return m_oRow == null ? 0 : m_oRow.m_nRecNo;
		}

		/// <summary>Records in the file, those marked deleted included.</summary>
		public int recCount()
		{
			if(m_oTable == null)
				return -1;
			return m_oTable.RecCount;
		}

		public short numFields()
		{
			if(m_oTable == null)
				return 0;
			return (short)m_oTable.m_aFields.Count;
		}

		#endregion

		#region field access for Field4

		internal TableFile Table
		{
			get { return m_oTable; }
		}

		internal Code4 Code
		{
			get { return m_oCode; }
		}

		internal byte[] Buffer
		{
			get { return m_aBuffer; }
		}

		internal void Changed(int nField)
		{
			m_aDirty[nField] = true;
			m_bChanged = true;
		}

		internal byte[] GetMemo(int nField)
		{
			byte[] aData;
			if(m_aMemos.TryGetValue(nField, out aData))
				return aData;
			FieldDef oField = m_oTable.m_aFields[nField];
			return m_oTable.ReadMemo(oField.GetMemoOffset(m_aBuffer), oField.GetMemoLength(m_aBuffer));
		}

		internal int GetMemoLength(int nField)
		{
			byte[] aData;
			if(m_aMemos.TryGetValue(nField, out aData))
				return aData.Length;
			return m_oTable.m_aFields[nField].GetMemoLength(m_aBuffer);
		}

		internal void SetMemo(int nField, byte[] aData)
		{
			m_aMemos[nField] = aData;
			Changed(nField);
		}

		#endregion

		private Code4 m_oCode;
		private TableFile m_oTable;
		private byte[] m_aBuffer;
		private bool[] m_aDirty;
		private bool m_bDeletedDirty;
		private Dictionary<int, byte[]> m_aMemos;
		private bool m_bChanged;
		private bool m_bAppending;
		/// <summary>Current record; null before the first move, at end of file and while appending.</summary>
		private Row m_oRow;
		private bool m_bEof;
		private bool m_bBof;
		private TagDef m_oTag;
	}
}
