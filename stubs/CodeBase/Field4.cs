// Stand-in for CodeBase's Field4 and Field4memo classes: access to one field of a Data4's
// current record buffer (the object follows the record as the Data4 moves). Field kinds: C text
// (blank-padded to its width), I integer, T date-time (read and written as "CCYYMMDDhh:mm:ss"
// text, read back with ":ttt" milliseconds), X and M memos (bytes; text is UTF-8).
// A field name that does not exist leaves e4fieldName in Code4.errorCode and gives an inert field.
using System;
using System.Globalization;
using System.Text;

namespace CodeBase
{
	public class Field4
	{
		public Field4(Data4 oData, string strName)
		{
			m_oData = oData;
			m_nField = oData.Table == null ? -1 : oData.Table.FieldIndex(strName);
			if(m_nField < 0 && oData.Code != null)
				oData.Code.Error(Code4.e4fieldName);
		}

		/// <summary>Field by number, starting at 1.</summary>
		public Field4(Data4 oData, short nField)
		{
			m_oData = oData;
			m_nField = (oData.Table == null || nField < 1 || nField > oData.Table.m_aFields.Count) ? -1 : nField - 1;
			if(m_nField < 0 && oData.Code != null)
				oData.Code.Error(Code4.e4fieldName);
		}

		protected Field4(Field4 oField)
		{
			m_oData = oField.m_oData;
			m_nField = oField.m_nField;
		}

		/// <summary>The field name in upper case.</summary>
		public string name()
		{
			return Def == null ? "" : Def.m_strName;
		}

		public char type()
		{
			return Def == null ? ' ' : Def.m_chType;
		}

		public string str()
		{
			FieldDef oDef = Def;
			if(oDef == null)
				return "";
			switch(oDef.m_chType)
			{
				case 'C': return oDef.GetText(m_oData.Buffer);
				case 'I': return oDef.GetInt(m_oData.Buffer).ToString(CultureInfo.InvariantCulture);
				case 'T': return dateTime();
				default: return Encoding.UTF8.GetString(m_oData.GetMemo(m_nField));
			}
		}

		public int getInt()
		{
			FieldDef oDef = Def;
			if(oDef == null)
				return 0;
			switch(oDef.m_chType)
			{
				case 'I': return oDef.GetInt(m_oData.Buffer);
				case 'T': return 0;
				default: return ParseInt(str());
			}
		}

		public char getChar()
		{
			string strValue = str();
			return strValue.Length > 0 ? strValue[0] : ' ';
		}

		/// <summary>"CCYYMMDDhh:mm:ss:ttt"; blanks when the field is empty.</summary>
		public string dateTime()
		{
			FieldDef oDef = Def;
			if(oDef == null)
				return "";
			if(oDef.m_chType != 'T')
				return str();
			long nTicks = oDef.GetTicks(m_oData.Buffer);
			if(nTicks < 0)
				return new string(' ', 20);
			return new DateTime(nTicks).ToString("yyyyMMddHH':'mm':'ss':'fff", CultureInfo.InvariantCulture);
		}

		public void assign(string strValue)
		{
			FieldDef oDef = Def;
			if(oDef == null)
				return;
			switch(oDef.m_chType)
			{
				case 'C': oDef.SetText(m_oData.Buffer, strValue); break;
				case 'I': oDef.SetInt(m_oData.Buffer, ParseInt(strValue)); break;
				case 'T': oDef.SetTicks(m_oData.Buffer, ParseDateTime(strValue)); break;
				default: m_oData.SetMemo(m_nField, Encoding.UTF8.GetBytes(strValue == null ? "" : strValue)); return;
			}
			m_oData.Changed(m_nField);
		}

		public void assignInt(int nValue)
		{
			FieldDef oDef = Def;
			if(oDef == null)
				return;
			switch(oDef.m_chType)
			{
				case 'I':
					oDef.SetInt(m_oData.Buffer, nValue);
					m_oData.Changed(m_nField);
					break;
				case 'C':
				{
					// Right-aligned in the field; asterisks when it does not fit.
					string strValue = nValue.ToString(CultureInfo.InvariantCulture);
					oDef.SetText(m_oData.Buffer, strValue.Length > oDef.m_nLen ? new string('*', oDef.m_nLen) : strValue.PadLeft(oDef.m_nLen));
					m_oData.Changed(m_nField);
					break;
				}
				case 'T':
					break;
				default:
					assign(nValue.ToString(CultureInfo.InvariantCulture));
					break;
			}
		}

		/// <summary>Takes "CCYYMMDDhh:mm:ss[:ttt]" or "CCYYMMDD"; anything else blanks the field.</summary>
		public void assignDateTime(string strValue)
		{
			FieldDef oDef = Def;
			if(oDef == null)
				return;
			if(oDef.m_chType != 'T')
			{
				assign(strValue);
				return;
			}
			oDef.SetTicks(m_oData.Buffer, ParseDateTime(strValue));
			m_oData.Changed(m_nField);
		}

		/// <summary>Date-time text to ticks, -1 when blank or not a date. Separators may be any character.</summary>
		internal static long ParseDateTime(string strValue)
		{
			if(strValue == null || strValue.Trim().Length == 0)
				return -1;
			try
			{
				int nYear = Int32.Parse(strValue.Substring(0, 4), CultureInfo.InvariantCulture);
				int nMonth = Int32.Parse(strValue.Substring(4, 2), CultureInfo.InvariantCulture);
				int nDay = Int32.Parse(strValue.Substring(6, 2), CultureInfo.InvariantCulture);
				int nHour = 0, nMinute = 0, nSecond = 0, nMilli = 0;
				if(strValue.Length >= 16)
				{
					nHour = Int32.Parse(strValue.Substring(8, 2), CultureInfo.InvariantCulture);
					nMinute = Int32.Parse(strValue.Substring(11, 2), CultureInfo.InvariantCulture);
					nSecond = Int32.Parse(strValue.Substring(14, 2), CultureInfo.InvariantCulture);
					if(strValue.Length >= 20)
						nMilli = Int32.Parse(strValue.Substring(17, 3), CultureInfo.InvariantCulture);
				}
				return new DateTime(nYear, nMonth, nDay, nHour, nMinute, nSecond, nMilli).Ticks;
			}
			catch(Exception)
			{
				return -1;
			}
		}

		/// <summary>Leading integer of a text, as atoi reads it (0 when there is none).</summary>
		private static int ParseInt(string strValue)
		{
			if(strValue == null)
				return 0;
			strValue = strValue.Trim();
			int nEnd = 0;
			if(nEnd < strValue.Length && (strValue[nEnd] == '-' || strValue[nEnd] == '+'))
				nEnd++;
			while(nEnd < strValue.Length && Char.IsDigit(strValue[nEnd]))
				nEnd++;
			int nValue;
			Int32.TryParse(strValue.Substring(0, nEnd), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out nValue);
			return nValue;
		}

		internal FieldDef Def
		{
			get
			{
				if(m_nField < 0 || m_oData.Table == null)
					return null;
				return m_oData.Table.m_aFields[m_nField];
			}
		}

		protected Data4 m_oData;
		protected int m_nField;
	}

	public class Field4memo : Field4
	{
		public Field4memo(Data4 oData, string strName) : base(oData, strName)
		{
		}

		public Field4memo(Field4 oField) : base(oField)
		{
		}

		/// <summary>Length in bytes of the memo (the width for a text field).</summary>
		public int len()
		{
			FieldDef oDef = Def;
			if(oDef == null)
				return 0;
			if(!oDef.IsMemo)
				return str().Length;
			return m_oData.GetMemoLength(m_nField);
		}

		/// <summary>Copies up to nLen bytes of the memo into aBuffer; returns how many.</summary>
		public int bytes(byte[] aBuffer, uint nLen)
		{
			FieldDef oDef = Def;
			if(oDef == null)
				return 0;
			byte[] aData = oDef.IsMemo ? m_oData.GetMemo(m_nField) : Encoding.UTF8.GetBytes(str());
			int nCount = (int)Math.Min(Math.Min((long)nLen, aData.Length), aBuffer.Length);
			System.Buffer.BlockCopy(aData, 0, aBuffer, 0, nCount);
			return nCount;
		}

		/// <summary>Sets the memo to the first nLen bytes of aData.</summary>
		public void assignBytes(byte[] aData, uint nLen)
		{
			FieldDef oDef = Def;
			if(oDef == null)
				return;
			int nCount = (int)Math.Min((long)nLen, aData.Length);
			byte[] aCopy = new byte[nCount];
			System.Buffer.BlockCopy(aData, 0, aCopy, 0, nCount);
			if(oDef.IsMemo)
				m_oData.SetMemo(m_nField, aCopy);
			else
				assign(Encoding.UTF8.GetString(aCopy));
		}
	}
}
