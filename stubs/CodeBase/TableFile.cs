// Stand-in for CodeBase's file layer: the data file (.DBF), memo file (.FPT) and index tags of one
// table. Own simple format, not dBASE's:
//   data file: "CB4STAND" magic, then the header (field list, tag list) and fixed-length records
//              (byte 0 is ' ' or '*' for deleted; C fields as UTF-16 text of their width, I as int32,
//              T as int64 ticks (-1 blank), memo fields as int64 offset + int32 length into the memo file).
//   memo file: blobs appended as int32 length + bytes; a rewritten memo gets a new blob.
// Tags live in memory, built from the key and filter expressions when the table is loaded and
// kept up to date on every write. One TableFile per file is shared by every Data4 in the process;
// writes go straight to disk. Locks are in-process and owned by threads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace CodeBase
{
	internal class FieldDef
	{
		public FieldDef(string strName, char chType, int nLen, int nDec)
		{
			m_strName = strName;
			m_chType = chType;
			m_nLen = nLen;
			m_nDec = nDec;
		}

		public bool IsMemo
		{
			get { return m_chType == 'X' || m_chType == 'M'; }
		}

		/// <summary>Bytes the field takes in a record.</summary>
		public int Size
		{
			get
			{
				switch(m_chType)
				{
					case 'C': return m_nLen * 2;
					case 'I': return 4;
					case 'T': return 8;
					default: return 12;
				}
			}
		}

		public string GetText(byte[] aRec)
		{
			return Encoding.Unicode.GetString(aRec, m_nOffset, m_nLen * 2);
		}

		public void SetText(byte[] aRec, string strValue)
		{
			if(strValue == null)
				strValue = "";
			if(strValue.Length > m_nLen)
				strValue = strValue.Substring(0, m_nLen);
			Encoding.Unicode.GetBytes(strValue.PadRight(m_nLen), 0, m_nLen, aRec, m_nOffset);
		}

		public int GetInt(byte[] aRec)
		{
			return BitConverter.ToInt32(aRec, m_nOffset);
		}

		public void SetInt(byte[] aRec, int nValue)
		{
			Buffer.BlockCopy(BitConverter.GetBytes(nValue), 0, aRec, m_nOffset, 4);
		}

		public long GetTicks(byte[] aRec)
		{
			return BitConverter.ToInt64(aRec, m_nOffset);
		}

		public void SetTicks(byte[] aRec, long nTicks)
		{
			Buffer.BlockCopy(BitConverter.GetBytes(nTicks), 0, aRec, m_nOffset, 8);
		}

		public long GetMemoOffset(byte[] aRec)
		{
			return BitConverter.ToInt64(aRec, m_nOffset);
		}

		public int GetMemoLength(byte[] aRec)
		{
			return BitConverter.ToInt32(aRec, m_nOffset + 8);
		}

		public void SetMemo(byte[] aRec, long nOffset, int nLength)
		{
			Buffer.BlockCopy(BitConverter.GetBytes(nOffset), 0, aRec, m_nOffset, 8);
			Buffer.BlockCopy(BitConverter.GetBytes(nLength), 0, aRec, m_nOffset + 8, 4);
		}

		public void Blank(byte[] aRec)
		{
			switch(m_chType)
			{
				case 'C': SetText(aRec, ""); break;
				case 'I': SetInt(aRec, 0); break;
				case 'T': SetTicks(aRec, -1); break;
				default: SetMemo(aRec, -1, 0); break;
			}
		}

		/// <summary>The field's value inside an expression.</summary>
		public object KeyValue(byte[] aRec)
		{
			switch(m_chType)
			{
				case 'C': return GetText(aRec);
				case 'I': return (double)GetInt(aRec);
				case 'T': return GetTicks(aRec);
				default: return "";
			}
		}

		public string m_strName;
		public char m_chType;
		public int m_nLen;
		public int m_nDec;
		public int m_nOffset;
	}

	internal class TagDef
	{
		public TagDef(string strName, string strExpr, string strFilter, short nUnique)
		{
			m_strName = strName;
			m_strExpr = strExpr;
			m_strFilter = strFilter == null ? "" : strFilter;
			m_nUnique = nUnique;
		}

		public bool Passes(byte[] aRec)
		{
			return m_oFilter == null || (bool)m_oFilter(aRec);
		}

		/// <summary>Binary search: first entry not less than (key, sequence).</summary>
		public int LowerBound(object oKey, long nSeq)
		{
			int nLo = 0, nHi = m_aEntries.Count;
			while(nLo < nHi)
			{
				int nMid = (nLo + nHi) / 2;
				int nCmp = Expr4.Compare(m_aEntries[nMid].m_oKey, oKey);
				if(nCmp == 0)
					nCmp = m_aEntries[nMid].m_oRow.m_nSeq.CompareTo(nSeq);
				if(nCmp < 0)
					nLo = nMid + 1;
				else
					nHi = nMid;
			}
			return nLo;
		}

		/// <summary>Index of the row's entry under oKey, or -1.</summary>
		public int Find(object oKey, Row oRow)
		{
			int nPos = LowerBound(oKey, oRow.m_nSeq);
			if(nPos < m_aEntries.Count && m_aEntries[nPos].m_oRow == oRow)
				return nPos;
			return -1;
		}

		/// <summary>True when another row already holds this key.</summary>
		public bool HasOther(object oKey, Row oRow)
		{
			for(int i = LowerBound(oKey, Int64.MinValue); i < m_aEntries.Count && Expr4.Compare(m_aEntries[i].m_oKey, oKey) == 0; i++)
				if(m_aEntries[i].m_oRow != oRow)
					return true;
			return false;
		}

		public string m_strName;
		public string m_strExpr;
		public string m_strFilter;
		public short m_nUnique;
		public Eval4 m_oKey;
		public Eval4 m_oFilter;
		/// <summary>Length of a text key; seeks compare at most this many characters.</summary>
		public int m_nKeyLen;
		/// <summary>'C' text, 'N' number, 'T' date-time ticks, 'L' logical.</summary>
		public char m_chKeyType;
		public List<TagEntry> m_aEntries = new List<TagEntry>();
	}

	/// <summary>
	/// One record. Handles and tag entries point at the row itself, so a pack by another handle
	/// (which renumbers rows) does not move them onto another record. m_nSeq keeps record order
	/// for good; m_bRemoved marks a row that a pack took out.
	/// </summary>
	internal class Row
	{
		public Row(byte[] aData, int nRecNo, long nSeq)
		{
			m_aData = aData;
			m_nRecNo = nRecNo;
			m_nSeq = nSeq;
		}

		public byte[] m_aData;
		public int m_nRecNo;
		public long m_nSeq;
		public bool m_bRemoved;
	}

	internal struct TagEntry
	{
		public TagEntry(object oKey, Row oRow)
		{
			m_oKey = oKey;
			m_oRow = oRow;
		}

		public object m_oKey;
		public Row m_oRow;
	}

	internal class LockEntry
	{
		public Data4 m_oOwner;
		public int m_nThread;
		/// <summary>Locked row, null for the whole file.</summary>
		public Row m_oRow;
	}

	internal class TableFile
	{
		private const string MAGIC = "CB4STAND";

		#region opening and creating

		/// <summary>Creates the files (refusing an existing one) and returns the table in use by one handle.</summary>
		public static TableFile Create(string strPath, List<FieldDef> aFields, List<TagDef> aTags, out int nRes)
		{
			string strFull = Path.GetFullPath(strPath);
			lock(s_oTables)
			{
				TableFile oTable = new TableFile(strFull);
				// A new table may name a field only once.
				if(new HashSet<string>(aFields.ConvertAll(oDef => oDef.m_strName), StringComparer.OrdinalIgnoreCase).Count < aFields.Count)
				{
					nRes = Code4.e4fieldName;
					return null;
				}
				try
				{
					oTable.Define(aFields, aTags);
				}
				catch(ArgumentException)
				{
					nRes = Code4.e4fieldType;
					return null;
				}
				catch(Exception)
				{
					nRes = Code4.e4tagInfo;
					return null;
				}
				if(File.Exists(strFull))
				{
					nRes = Code4.e4create;
					return null;
				}
				try
				{
					using(FileStream oData = new FileStream(strFull, FileMode.CreateNew, FileAccess.Write))
					{
						byte[] aHeader = oTable.BuildHeader();
						oData.Write(aHeader, 0, aHeader.Length);
					}
					using(FileStream oMemo = new FileStream(oTable.m_strMemoPath, FileMode.Create, FileAccess.Write))
					{
					}
				}
				catch(IOException)
				{
					nRes = Code4.e4create;
					return null;
				}
				catch(UnauthorizedAccessException)
				{
					nRes = Code4.e4create;
					return null;
				}
				oTable.TakeStamp();
				s_oTables[strFull] = oTable;
				oTable.AddUser();
				nRes = 0;
				return oTable;
			}
		}

		/// <summary>Returns the shared table for a file, loading it when it is not cached or changed on disk.</summary>
		public static TableFile Open(string strPath, out int nRes)
		{
			string strFull = Path.GetFullPath(strPath);
			lock(s_oTables)
			{
				if(!File.Exists(strFull))
				{
					nRes = Code4.e4open;
					return null;
				}
				TableFile oTable;
				if(s_oTables.TryGetValue(strFull, out oTable))
				{
					lock(oTable)
					{
						if(oTable.m_nUsers == 0 && !oTable.SameStamp())
							oTable = null;
					}
				}
				if(oTable == null)
				{
					oTable = new TableFile(strFull);
					try
					{
						oTable.Load();
					}
					catch(Exception)
					{
						nRes = Code4.e4read;
						return null;
					}
					s_oTables[strFull] = oTable;
				}
				oTable.AddUser();
				nRes = 0;
				return oTable;
			}
		}

		private TableFile(string strFull)
		{
			m_strPath = strFull;
			m_strMemoPath = Path.ChangeExtension(strFull, ".FPT");
		}

		/// <summary>Lays the fields out in the record and compiles the tags.</summary>
		private void Define(List<FieldDef> aFields, List<TagDef> aTags)
		{
			m_aFields = new List<FieldDef>();
			int nOffset = 1;
			foreach(FieldDef oDef in aFields)
			{
				if("CITXM".IndexOf(oDef.m_chType) < 0 || (oDef.m_chType == 'C' && oDef.m_nLen <= 0))
					throw new ArgumentException("Unsupported field " + oDef.m_strName + " " + oDef.m_chType);
				FieldDef oField = new FieldDef(oDef.m_strName, oDef.m_chType, oDef.m_nLen, oDef.m_nDec);
				oField.m_nOffset = nOffset;
				nOffset += oField.Size;
				m_aFields.Add(oField);
			}
			m_nRecLen = nOffset;
			m_aTags = new List<TagDef>();
			byte[] aBlank = BlankRecord();
			foreach(TagDef oDef in aTags)
			{
				TagDef oTag = new TagDef(oDef.m_strName, oDef.m_strExpr, oDef.m_strFilter, oDef.m_nUnique);
				oTag.m_oKey = Expr4.Parse(oTag.m_strExpr, this);
				if(oTag.m_strFilter.Trim().Length > 0)
					oTag.m_oFilter = Expr4.Parse(oTag.m_strFilter, this);
				object oSample = oTag.m_oKey(aBlank);
				if(oTag.m_oFilter != null && !(oTag.m_oFilter(aBlank) is bool))
					throw new FormatException("Filter is not a condition: " + oTag.m_strFilter);
				oTag.m_nKeyLen = (oSample is string) ? ((string)oSample).Length : 0;
				oTag.m_chKeyType = (oSample is string) ? 'C' : (oSample is double) ? 'N' : (oSample is long) ? 'T' : 'L';
				m_aTags.Add(oTag);
			}
		}

		private byte[] BuildHeader()
		{
			MemoryStream oStream = new MemoryStream();
			BinaryWriter oWriter = new BinaryWriter(oStream, Encoding.UTF8);
			oWriter.Write(Encoding.ASCII.GetBytes(MAGIC));
			oWriter.Write(0);	// header length, filled in below
			oWriter.Write(m_aFields.Count);
			foreach(FieldDef oField in m_aFields)
			{
				oWriter.Write(oField.m_strName);
				oWriter.Write((byte)oField.m_chType);
				oWriter.Write(oField.m_nLen);
				oWriter.Write(oField.m_nDec);
			}
			oWriter.Write(m_aTags.Count);
			foreach(TagDef oTag in m_aTags)
			{
				oWriter.Write(oTag.m_strName);
				oWriter.Write(oTag.m_strExpr);
				oWriter.Write(oTag.m_strFilter);
				oWriter.Write(oTag.m_nUnique);
			}
			oWriter.Flush();
			byte[] aHeader = oStream.ToArray();
			m_nHeaderLen = aHeader.Length;
			Buffer.BlockCopy(BitConverter.GetBytes(m_nHeaderLen), 0, aHeader, MAGIC.Length, 4);
			return aHeader;
		}

		private void Load()
		{
			using(FileStream oData = new FileStream(m_strPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
			{
				BinaryReader oReader = new BinaryReader(oData, Encoding.UTF8);
				if(Encoding.ASCII.GetString(oReader.ReadBytes(MAGIC.Length)) != MAGIC)
					throw new IOException("Not a table file: " + m_strPath);
				int nHeaderLen = oReader.ReadInt32();
				List<FieldDef> aFields = new List<FieldDef>();
				int nCount = oReader.ReadInt32();
				for(int i = 0; i < nCount; i++)
				{
					string strName = oReader.ReadString();
					char chType = (char)oReader.ReadByte();
					int nLen = oReader.ReadInt32();
					aFields.Add(new FieldDef(strName, chType, nLen, oReader.ReadInt32()));
				}
				List<TagDef> aTags = new List<TagDef>();
				nCount = oReader.ReadInt32();
				for(int i = 0; i < nCount; i++)
				{
					string strName = oReader.ReadString();
					string strExpr = oReader.ReadString();
					string strFilter = oReader.ReadString();
					aTags.Add(new TagDef(strName, strExpr, strFilter, oReader.ReadInt16()));
				}
				Define(aFields, aTags);
				m_nHeaderLen = nHeaderLen;

				m_aRecords = new List<Row>();
				oData.Position = m_nHeaderLen;
				long nRecords = (oData.Length - m_nHeaderLen) / m_nRecLen;
				for(long n = 0; n < nRecords; n++)
				{
					byte[] aRec = new byte[m_nRecLen];
					int nRead = 0;
					while(nRead < m_nRecLen)
					{
						int nPart = oData.Read(aRec, nRead, m_nRecLen - nRead);
						if(nPart <= 0)
							throw new IOException("Short read in " + m_strPath);
						nRead += nPart;
					}
					m_aRecords.Add(new Row(aRec, m_aRecords.Count + 1, ++m_nLastSeq));
				}
			}
			if(!File.Exists(m_strMemoPath))
				using(new FileStream(m_strMemoPath, FileMode.Create, FileAccess.Write)) { }
			BuildIndexes();
			TakeStamp();
		}

		private void BuildIndexes()
		{
			foreach(TagDef oTag in m_aTags)
			{
				List<TagEntry> aEntries = new List<TagEntry>(m_aRecords.Count);
				foreach(Row oRow in m_aRecords)
				{
					if(oTag.Passes(oRow.m_aData))
						aEntries.Add(new TagEntry(oTag.m_oKey(oRow.m_aData), oRow));
				}
				aEntries.Sort((a, b) =>
				{
					int nCmp = Expr4.Compare(a.m_oKey, b.m_oKey);
					return nCmp != 0 ? nCmp : a.m_oRow.m_nSeq.CompareTo(b.m_oRow.m_nSeq);
				});
				// A unique tag keeps only the first record that holds a key.
				oTag.m_aEntries = new List<TagEntry>(aEntries.Count);
				foreach(TagEntry oEntry in aEntries)
				{
					int nLast = oTag.m_aEntries.Count - 1;
					if(oTag.m_nUnique != 0 && nLast >= 0 && Expr4.Compare(oTag.m_aEntries[nLast].m_oKey, oEntry.m_oKey) == 0)
						continue;
					oTag.m_aEntries.Add(oEntry);
				}
			}
		}

		private void AddUser()
		{
			lock(this)
			{
				if(m_nUsers++ == 0)
				{
					m_oData = new FileStream(m_strPath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete);
					m_oMemo = new FileStream(m_strMemoPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete);
				}
			}
		}

		/// <summary>One handle is done with the table; the last one closes the files.</summary>
		public void Release()
		{
			lock(this)
			{
				if(--m_nUsers == 0)
				{
					m_oData.Dispose();
					m_oMemo.Dispose();
					m_oData = null;
					m_oMemo = null;
					TakeStamp();
				}
			}
		}

		private void TakeStamp()
		{
			FileInfo oData = new FileInfo(m_strPath), oMemo = new FileInfo(m_strMemoPath);
			m_strStamp = oData.Length + "/" + oData.LastWriteTimeUtc.Ticks + "/" + (oMemo.Exists ? oMemo.Length + "/" + oMemo.LastWriteTimeUtc.Ticks : "-");
		}

		private bool SameStamp()
		{
			string strOld = m_strStamp;
			TakeStamp();
			return strOld == m_strStamp;
		}

		#endregion

		#region records

		public int FieldIndex(string strName)
		{
			for(int i = 0; i < m_aFields.Count; i++)
				if(String.Equals(m_aFields[i].m_strName, strName, StringComparison.OrdinalIgnoreCase))
					return i;
			return -1;
		}

		public TagDef FindTag(string strName)
		{
			foreach(TagDef oTag in m_aTags)
				if(String.Equals(oTag.m_strName, strName, StringComparison.OrdinalIgnoreCase))
					return oTag;
			return null;
		}

		public byte[] BlankRecord()
		{
			byte[] aRec = new byte[m_nRecLen];
			aRec[0] = (byte)' ';
			foreach(FieldDef oField in m_aFields)
				oField.Blank(aRec);
			return aRec;
		}

		public int RecCount
		{
			get { lock(this) return m_aRecords.Count; }
		}

		/// <summary>Row by record number (1-based), null when out of range. Call under the table's monitor.</summary>
		public Row RowAt(int nRecNo)
		{
			return (nRecNo >= 1 && nRecNo <= m_aRecords.Count) ? m_aRecords[nRecNo - 1] : null;
		}

		/// <summary>How many rows come before a row of sequence nSeq (that may be packed out).</summary>
		public int RowsBefore(long nSeq)
		{
			int nLo = 0, nHi = m_aRecords.Count;
			while(nLo < nHi)
			{
				int nMid = (nLo + nHi) / 2;
				if(m_aRecords[nMid].m_nSeq < nSeq)
					nLo = nMid + 1;
				else
					nHi = nMid;
			}
			return nLo;
		}

		public byte[] CopyRecord(Row oRow)
		{
			lock(this)
				return (byte[])oRow.m_aData.Clone();
		}

		public byte[] ReadMemo(long nOffset, int nLength)
		{
			byte[] aData = new byte[nLength];
			if(nLength == 0 || nOffset < 0)
				return aData;
			lock(this)
			{
				m_oMemo.Position = nOffset + 4;
				int nRead = 0;
				while(nRead < nLength)
				{
					int nPart = m_oMemo.Read(aData, nRead, nLength - nRead);
					if(nPart <= 0)
						break;
					nRead += nPart;
				}
			}
			return aData;
		}

		private void WriteMemo(byte[] aRec, FieldDef oField, byte[] aData)
		{
			if(aData.Length == 0)
			{
				oField.SetMemo(aRec, -1, 0);
				return;
			}
			long nOffset = m_oMemo.Length;
			m_oMemo.Position = nOffset;
			m_oMemo.Write(BitConverter.GetBytes(aData.Length), 0, 4);
			m_oMemo.Write(aData, 0, aData.Length);
			m_oMemo.Flush();
			oField.SetMemo(aRec, nOffset, aData.Length);
		}

		private void WriteRecord(int nRecNo, byte[] aRec)
		{
			m_oData.Position = m_nHeaderLen + (long)(nRecNo - 1) * m_nRecLen;
			m_oData.Write(aRec, 0, m_nRecLen);
			m_oData.Flush();
		}

		/// <summary>
		/// Checks the unique tags for a row about to hold aNew. Returns 0, r4unique or e4unique;
		/// aSkip marks r4uniqueContinue tags that must not get the key.
		/// </summary>
		private int CheckUnique(byte[] aNew, Row oRow, bool[] aSkip)
		{
			for(int t = 0; t < m_aTags.Count; t++)
			{
				TagDef oTag = m_aTags[t];
				if(oTag.m_nUnique == 0 || !oTag.Passes(aNew) || !oTag.HasOther(oTag.m_oKey(aNew), oRow))
					continue;
				if(oTag.m_nUnique == Code4.r4uniqueContinue)
					aSkip[t] = true;
				else if(oTag.m_nUnique == Code4.r4unique)
					return Code4.r4unique;
				else
					return Code4.e4unique;
			}
			return 0;
		}

		/// <summary>
		/// Checks the unique tags for a row about to hold aNew, then writes its memos and the
		/// record. Returns 0, or the code of CheckUnique or e4write.
		/// </summary>
		private int CheckAndWrite(byte[] aNew, Row oRow, Dictionary<int, byte[]> aMemos, bool[] aSkip)
		{
			int nRes = CheckUnique(aNew, oRow, aSkip);
			if(nRes != 0)
				return nRes;
			try
			{
				foreach(KeyValuePair<int, byte[]> oMemo in aMemos)
					WriteMemo(aNew, m_aFields[oMemo.Key], oMemo.Value);
				WriteRecord(oRow.m_nRecNo, aNew);
			}
			catch(IOException)
			{
				return Code4.e4write;
			}
			return 0;
		}

		/// <summary>
		/// Writes the fields a handle changed into a row (other fields keep what other handles
		/// wrote), updates the tags and the file. Waits while another thread locks it.
		/// </summary>
		public int Write(Data4 oHandle, Row oRow, byte[] aBuffer, bool[] aDirty, bool bDeletedDirty, Dictionary<int, byte[]> aMemos)
		{
			lock(this)
			{
				int nThread = Thread.CurrentThread.ManagedThreadId;
				int nRes = WaitWhile(oHandle, () => OtherHolds(nThread, oRow));
				if(nRes != 0)
					return nRes;
				// A pack by another handle may have taken the row out meanwhile.
				if(oRow.m_bRemoved)
					return 0;
				byte[] aOld = oRow.m_aData;
				byte[] aNew = (byte[])aOld.Clone();
				if(bDeletedDirty)
					aNew[0] = aBuffer[0];
				for(int i = 0; i < m_aFields.Count; i++)
					if(aDirty[i])
						Buffer.BlockCopy(aBuffer, m_aFields[i].m_nOffset, aNew, m_aFields[i].m_nOffset, m_aFields[i].Size);
				bool[] aSkip = new bool[m_aTags.Count];
				nRes = CheckAndWrite(aNew, oRow, aMemos, aSkip);
				if(nRes != 0)
					return nRes;
				for(int t = 0; t < m_aTags.Count; t++)
				{
					TagDef oTag = m_aTags[t];
					int nPos = oTag.Find(oTag.m_oKey(aOld), oRow);
					if(nPos >= 0)
						oTag.m_aEntries.RemoveAt(nPos);
					if(!aSkip[t] && oTag.Passes(aNew))
					{
						object oKey = oTag.m_oKey(aNew);
						oTag.m_aEntries.Insert(oTag.LowerBound(oKey, oRow.m_nSeq), new TagEntry(oKey, oRow));
					}
				}
				oRow.m_aData = aNew;
				return 0;
			}
		}

		/// <summary>Adds a record; returns 0 and the new row, or a code (r4unique, or negative).</summary>
		public int Append(Data4 oHandle, byte[] aBuffer, Dictionary<int, byte[]> aMemos, out Row oNew)
		{
			lock(this)
			{
				oNew = null;
				int nThread = Thread.CurrentThread.ManagedThreadId;
				int nRes = WaitWhile(oHandle, () => OtherHoldsFile(nThread));
				if(nRes != 0)
					return nRes;
				byte[] aNew = (byte[])aBuffer.Clone();
				Row oRow = new Row(aNew, m_aRecords.Count + 1, m_nLastSeq + 1);
				bool[] aSkip = new bool[m_aTags.Count];
				nRes = CheckAndWrite(aNew, oRow, aMemos, aSkip);
				if(nRes != 0)
					return nRes;
				m_nLastSeq++;
				m_aRecords.Add(oRow);
				for(int t = 0; t < m_aTags.Count; t++)
				{
					TagDef oTag = m_aTags[t];
					if(!aSkip[t] && oTag.Passes(aNew))
					{
						object oKey = oTag.m_oKey(aNew);
						oTag.m_aEntries.Insert(oTag.LowerBound(oKey, oRow.m_nSeq), new TagEntry(oKey, oRow));
					}
				}
				oNew = oRow;
				return 0;
			}
		}

		/// <summary>Removes the records marked deleted, renumbers the rest and rebuilds the tags.</summary>
		public int Pack(Data4 oHandle)
		{
			lock(this)
			{
				int nThread = Thread.CurrentThread.ManagedThreadId;
				int nRes = WaitWhile(oHandle, () => OtherHolds(nThread, null));
				if(nRes != 0)
					return nRes;
				List<Row> aKept = m_aRecords.FindAll(oRow => oRow.m_aData[0] != (byte)'*');
				if(aKept.Count == m_aRecords.Count)
					return 0;
				try
				{
					m_oData.SetLength(m_nHeaderLen);
					m_oData.Position = m_nHeaderLen;
					foreach(Row oRow in aKept)
						m_oData.Write(oRow.m_aData, 0, m_nRecLen);
					m_oData.Flush();
				}
				catch(IOException)
				{
					return Code4.e4write;
				}
				foreach(Row oRow in m_aRecords)
					oRow.m_bRemoved = true;
				for(int i = 0; i < aKept.Count; i++)
				{
					aKept[i].m_bRemoved = false;
					aKept[i].m_nRecNo = i + 1;
				}
				m_aRecords = aKept;
				BuildIndexes();
				return 0;
			}
		}

		#endregion

		#region locks

		/// <summary>True when another thread locks the file or oRow (any lock at all when oRow is null).</summary>
		private bool OtherHolds(int nThread, Row oRow)
		{
			foreach(LockEntry oLock in m_aLocks)
				if(oLock.m_nThread != nThread && (oRow == null || oLock.m_oRow == null || oLock.m_oRow == oRow))
					return true;
			return false;
		}

		private bool OtherHoldsFile(int nThread)
		{
			foreach(LockEntry oLock in m_aLocks)
				if(oLock.m_nThread != nThread && oLock.m_oRow == null)
					return true;
			return false;
		}

		/// <summary>Waits (the table monitor released) while bBlocked holds, as Code4.lockAttempts allows.</summary>
		private int WaitWhile(Data4 oHandle, Func<bool> bBlocked)
		{
			int nAttempts = oHandle.Code.lockAttempts;
			int nTries = 0;
			while(bBlocked())
			{
				nTries++;
				if(nAttempts >= 0 && nTries >= Math.Max(1, nAttempts))
					return Code4.r4locked;
				Monitor.Wait(this, 100);
			}
			return 0;
		}

		/// <summary>Locks record nRecNo, or the whole file when nRecNo is 0, for the calling thread.</summary>
		public int Lock(Data4 oHandle, int nRecNo)
		{
			lock(this)
			{
				Row oRow = null;
				if(nRecNo != 0)
				{
					oRow = RowAt(nRecNo);
					// No such record: nothing to lock.
					if(oRow == null)
						return 0;
				}
				int nThread = Thread.CurrentThread.ManagedThreadId;
				foreach(LockEntry oLock in m_aLocks)
					if(oLock.m_oOwner == oHandle && oLock.m_oRow == oRow)
						return 0;
				int nRes = WaitWhile(oHandle, () => OtherHolds(nThread, oRow));
				if(nRes != 0)
					return nRes;
				LockEntry oNew = new LockEntry();
				oNew.m_oOwner = oHandle;
				oNew.m_nThread = nThread;
				oNew.m_oRow = oRow;
				m_aLocks.Add(oNew);
				return 0;
			}
		}

		public void Unlock(Data4 oHandle)
		{
			lock(this)
			{
				if(m_aLocks.RemoveAll(oLock => oLock.m_oOwner == oHandle) > 0)
					Monitor.PulseAll(this);
			}
		}

		#endregion

		private static Dictionary<string, TableFile> s_oTables = new Dictionary<string, TableFile>();

		private string m_strPath;
		private string m_strMemoPath;
		public List<FieldDef> m_aFields;
		public List<TagDef> m_aTags;
		private int m_nHeaderLen;
		private int m_nRecLen;
		private List<Row> m_aRecords = new List<Row>();
		private long m_nLastSeq;
		private FileStream m_oData;
		private FileStream m_oMemo;
		private int m_nUsers;
		private string m_strStamp;
		private List<LockEntry> m_aLocks = new List<LockEntry>();
	}
}
